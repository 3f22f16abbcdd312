/*
 * Exposes a window's accessibility tree to AppKit by giving each tree node a native object of a
 * runtime-built NSAccessibilityElement subclass and answering the accessibility callbacks on it.
 * Two maps are kept in step: each window's BarriereElemente goes from node id to native element,
 * and the static Elemente goes back from element to window and node id. Node callbacks start with
 * Lies, which resolves the calling element against the window's current BarriereStand, so an
 * element whose node has left the tree answers with nil, zero or a fallback instead of stale data.
 * Child, row and selection lists go through Feld, which creates missing elements on demand, while
 * Raeume and Vergiss drop elements and hand them to ObjC.Spaeter. Every callback catches its own
 * exceptions and passes them to Fange.
 */
namespace Wellavik.UI.Hosts.MacOS;

using System.Buffers;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Wellavik.UI.Automation;
using Wellavik.UI.Hosts.Barriere;

// Baut Barrierebaum fuer AppKit:
//
//   Grundwort: Rolle, Name, Hilfetext. Wert: AXValue. Zahlenwert: Minimum,
// Maximum, AXValueIndicator. Entscheidungswort: AXEnabled, AXFocused, AXSelected,
// AXExpanded, AXIndex, AXRange. Satz: AXChildren. Tabelle: AXRows, AXColumns,
// AXSelectedRows, AXSelectedColumns.
//
// Baut unter macOS.
[SupportedOSPlatform("macos")]
internal static partial class MacBarriere
{
    /// <summary>
    /// Selectors are looked up once, on first use of S, and reused for every message send below.
    /// </summary>
    private static class S
    {
        public static readonly nint Alloc = ObjC.Sel("alloc");
        public static readonly nint Init = ObjC.Sel("init");
        public static readonly nint Feld = ObjC.Sel("arrayWithObjects:count:");
        public static readonly nint Zahl = ObjC.Sel("numberWithDouble:");
        public static readonly nint Doppelt = ObjC.Sel("doubleValue");
        public static readonly nint Woerter = ObjC.Sel("dictionaryWithObjects:forKeys:count:");
        public static readonly nint Ganz = ObjC.Sel("numberWithInteger:");
    }

    // NSAccessibility ist in AppKit, NSNumber in Foundation.
    [LibraryImport("/System/Library/Frameworks/AppKit.framework/AppKit", EntryPoint = "NSAccessibilityPostNotification")]
    private static partial void Mitteilung(nint element, nint name);

    /// <summary>
    /// Like Mitteilung, plus a userInfo dictionary, which IdWoerter can build from parallel value
    /// and key arrays.
    /// </summary>
    [LibraryImport("/System/Library/Frameworks/AppKit.framework/AppKit", EntryPoint = "NSAccessibilityPostNotificationWithUserInfo")]
    private static partial void MitteilungMit(nint element, nint name, nint info);

    /// <summary>
    /// Returns the system description for a role and an optional subrole; Rollenbeschreibung passes
    /// 0 as subrole when there is none.
    /// </summary>
    [LibraryImport("/System/Library/Frameworks/AppKit.framework/AppKit", EntryPoint = "NSAccessibilityRoleDescription")]
    private static partial nint StandardRollenbeschreibung(nint rolle, nint unterrolle);

    /// <summary>
    /// objc_msgSend has no fixed signature, so it is imported once per argument shape; this one
    /// carries a C array of object pointers and a count, as arrayWithObjects:count: expects.
    /// </summary>
    [LibraryImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
    private static unsafe partial nint IdFeld(nint obj, nint sel, nint* objekte, nuint anzahl);

    /// <summary>
    /// Variant carrying one double, matching numberWithDouble:.
    /// </summary>
    [LibraryImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
    private static partial nint IdZahl(nint obj, nint sel, double wert);

    /// <summary>
    /// Variant carrying one pointer-sized integer, matching numberWithInteger:.
    /// </summary>
    [LibraryImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
    private static partial nint IdGanz(nint obj, nint sel, nint wert);

    /// <summary>
    /// Variant carrying value and key arrays plus a count, matching
    /// dictionaryWithObjects:forKeys:count:; both arrays must hold at least anzahl entries.
    /// </summary>
    [LibraryImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
    private static unsafe partial nint IdWoerter(nint obj, nint sel, nint* werte, nint* schluessel, nuint anzahl);

    // Element -> (Fenster, Knotenkennung)
    private static readonly Dictionary<nint, (MacFenster Fenster, int Id)> Elemente = [];

    // Oberklasse der Elemente ist NSAccessibilityElement.
    private static nint _elementKlasse;

    /// <summary>
    /// Builds the subclass with the methods from ElementMethoden at first access and caches it; 0
    /// in _elementKlasse means it has not been built yet.
    /// </summary>
    private static nint ElementKlasse => _elementKlasse != 0
        ? _elementKlasse
        : _elementKlasse = ObjCKlasse.Baue(
            "WellavikBarriereElement", "NSAccessibilityElement", ElementMethoden());

    // ---- Bildbestand ----

    // Ein Element je Knotenkennung, gemerkt bis zum Raeumen; ohne Platz keines.
    internal static nint Element(MacFenster fenster, int id)
    {
        // An id that already has an element gets the same one back, so repeated child or parent
        // queries give AppKit the same object.
        if (fenster.BarriereElemente.TryGetValue(id, out var vorhanden))
            return vorhanden;
        // PlatzFuer decides from the current count whether another element may be created; a
        // refusal returns 0, which Feld skips and ElementOder replaces with its fallback.
        if (!MacBarriereUebersetzung.PlatzFuer(fenster.BarriereElemente.Count))
            return 0;

        // alloc then init on the subclass creates the element, which stays referenced by both maps
        // until Vergiss or Raeume removes it.
        var element = ObjC.Id(ObjC.Id(ElementKlasse, S.Alloc), S.Init);
        // Both maps are written together: Element finds elements by id, Lies finds the node by
        // element pointer, and an entry in only one of them would leave the element either
        // unreachable or unanswerable.
        fenster.BarriereElemente[id] = element;
        Elemente[element] = (fenster, id);
        return element;
    }

    internal static void Vergiss(MacFenster fenster)
    {
        foreach (var element in fenster.BarriereElemente.Values)
        {
            // The reverse entry goes first, so from here on Lies returns null for this pointer and
            // its callbacks fall back to defaults.
            Elemente.Remove(element);
            ObjC.Spaeter(element);
        }
        fenster.BarriereElemente.Clear();
    }

    // Mit jedem neuen Stand raeumen: Knoten, die weg sind, geben ihr Element frei.
    private static void Raeume(MacFenster fenster, BarriereStand stand)
    {
        // With no elements yet there is nothing to compare against the new state.
        if (fenster.BarriereElemente.Count == 0)
            return;
        // Ids are collected first and removed afterwards, because Auszuraeumen reads the Keys of
        // the same dictionary that the loop then shrinks.
        var ids = new List<int>();
        MacBarriereUebersetzung.Auszuraeumen(fenster.BarriereElemente.Keys, stand, ids);
        foreach (var id in ids)
        {
            // Remove with out yields the element in the same lookup; an id that is no longer
            // mapped is skipped.
            if (fenster.BarriereElemente.Remove(id, out var element))
            {
                Elemente.Remove(element);
                ObjC.Spaeter(element);
            }
        }
    }
    /// <summary>
    /// Resolves a native element to window, node and current state; null when the pointer is not in
    /// Elemente, the window has no tree or no state, or the node id no longer exists in that state.
    /// </summary>
    private static (MacFenster Fenster, BarriereKnoten Knoten, BarriereStand Stand)? Lies(nint selbst)
    {
        if (!Elemente.TryGetValue(selbst, out var kopf) ||
            kopf.Fenster.Barriere?.Stand is not { } stand ||
            stand.Knoten(kopf.Id) is not { } knoten)
            return null;
        return (kopf.Fenster, knoten, stand);
    }

    /// <summary>
    /// Turns node ids into an NSArray of their elements, creating elements as needed; ids whose
    /// element cannot be created are left out, so the array can be shorter than ids.
    /// </summary>
    private static unsafe nint Feld(MacFenster fenster, ReadOnlySpan<int> ids)
    {
        // Bis 128 Elemente auf dem Stapel, darueber aus dem ArrayPool; hoechstens 10000.
        var masse = Math.Min(ids.Length, 10000);
        nint[]? gemietet = null;
        Span<nint> stapel = stackalloc nint[128];
        // With 300 ids the 128-slot stack buffer is too small, so an array of at least 300 entries
        // is rented and sliced to exactly 300; with 20000 ids only the first 10000 are turned into
        // elements.
        var feld = masse <= stapel.Length
            ? stapel
            : (gemietet = ArrayPool<nint>.Shared.Rent(masse)).AsSpan(0, masse);
        try
        {
            var zaehler = 0;
            for (var i = 0; i < masse; i++)
            {
                var element = Element(fenster, ids[i]);
                // zaehler counts only created elements, so the array handed to NSArray holds no
                // zero pointers.
                if (element != 0) feld[zaehler++] = element;
            }
            // fixed pins the buffer, stack or rented, for the native call, which reads only the
            // first zaehler slots.
            fixed (nint* zeiger = feld)
                return IdFeld(AppKitKlassen.NSArray, S.Feld, zeiger, (nuint)zaehler);
        }
        finally
        {
            // The rented array goes back to the pool even when element creation or the native call
            // throws.
            if (gemietet is not null)
                ArrayPool<nint>.Shared.Return(gemietet);
        }
    }

    // Rueckrufe fangen alle Ausnahmen: keine darf die native Grenze ueberqueren.

    private static bool Fuehre(
        nint selbst, BarriereAktion aktion, double zahl = 0, double zahl2 = 0, string? text = null)
        => Lies(selbst) is var (fenster, knoten, _) &&
            fenster.Barriere!.FuehreAus(knoten.Id, aktion, zahl, zahl2, text);

    // Zeile vor Position im Satz vor Stelle im Eltern.
    private static int StelleUnterGeschwistern(BarriereStand stand, BarriereKnoten k)
    {
        // A row with Zeile 4 gives 4; an item with Zeile -1 and PositionImSatz 3 gives 2, turning
        // the 1-based position into a 0-based index; without either, the place in the parent is
        // used and a negative result becomes 0.
        if (k.Zeile >= 0) return k.Zeile;
        if (k.PositionImSatz > 0) return k.PositionImSatz - 1;
        return Math.Max(0, stand.StelleImEltern(k));
    }

    /// <summary>
    /// Every catch block below sends its exception here, so none of them rethrows into Objective-C.
    /// </summary>
    private static void Fange(Exception e) => MacKlassen.Fange(e);

    // Zahl als NSNumber; nicht endliche Werte als 0
    private static nint Zahl(double wert) => IdZahl(
        ObjC.Klasse("NSNumber"), S.Zahl, double.IsFinite(wert) ? wert : 0);

    // Knotenkennung auf ihr Element; der Ersatz, wenn es keines gibt
    private static nint ElementOder(MacFenster fenster, int id, nint ersatz)
    {
        // Element gives 0 when no slot is free, and then the caller's fallback is returned.
        var element = Element(fenster, id);
        return element != 0 ? element : ersatz;
    }

    // Ansichtselement zu Fremdzeiger; 0 statt Ausnahme
    private static nint AnsichtVon(nint element)
    {
        try
        {
            // Pointers not in Elemente give 0; Eltern calls this from its catch block, where a
            // second exception must not escape.
            return Elemente.TryGetValue(element, out var kopf) ? kopf.Fenster.AnsichtZeiger : 0;
        }
        catch
        {
            return 0;
        }
    }

    private static nint TextOderNull(string text)
    {
        try
        {
            // Lets a catch block produce a string without risking a second exception; on failure
            // it gives nil.
            return ObjC.Text(text);
        }
        catch
        {
            return 0;
        }
    }

    // ---- Grundwort ----

    [UnmanagedCallersOnly]
    private static byte Nein(nint selbst, nint cmd)
    {
        // Answers NO regardless of the element.
        try { return 0; }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static byte Ja(nint selbst, nint cmd)
    {
        // Answers YES regardless of the element.
        try { return 1; }
        catch (Exception e) { Fange(e); return 1; }
    }

    // Ansichtsebene als AXGroup, nicht als Fenster.
    [UnmanagedCallersOnly]
    private static nint AnsichtRolle(nint selbst, nint cmd)
    {
        try { return ObjC.Text("AXGroup"); }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nint AnsichtKinder(nint selbst, nint cmd)
    {
        try
        {
            // The view finds its window through MacKlassen.FensterVon; no window or no tree yields
            // nil.
            if (MacKlassen.FensterVon(selbst) is not { } fenster ||
                fenster.Barriere is not { } baum)
                return 0;
            // The tree is activated on each query before its state is read; a state that is still
            // null afterwards yields nil.
            baum.Aktiviere();
            // Only the root's children are listed, because the root itself is represented by the
            // view and not by an element.
            return baum.Stand is { } stand ? Feld(fenster, stand.Wurzel.Kinder) : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nint AnsichtTreffer(nint selbst, nint cmd, CGPoint punkt)
    {
        try
        {
            // Without a window or tree the view answers the hit test itself.
            if (MacKlassen.FensterVon(selbst) is not { } fenster || fenster.Barriere is not { } b)
                return selbst;
            b.Aktiviere();
            if (b.Stand is not { } stand)
                return selbst;
            // The incoming screen point is converted with the content origin fx, fy and scale sp
            // into the tree's view coordinates before KnotenBei searches the nodes.
            var (fx, fy, sp) = fenster.InhaltAufBildschirm();
            var treffer = stand.KnotenBei(
                MacBarriereUebersetzung.Ansicht(punkt.X, punkt.Y, fx, fy, sp));
            // A hit on the root means no deeper node, so the view is returned; otherwise the
            // node's element, or the view if no element can be created.
            return treffer.Id == stand.Wurzel.Id ? selbst : ElementOder(fenster, treffer.Id, selbst);
        }
        catch (Exception e) { Fange(e); return selbst; }
    }

    [UnmanagedCallersOnly]
    private static nint AnsichtFokus(nint selbst, nint cmd)
    {
        try
        {
            if (MacKlassen.FensterVon(selbst) is not { } fenster || fenster.Barriere is not { } b)
                return selbst;
            b.Aktiviere();
            // A FokusId of 0 or below, a null state, or focus on the root all return the view; any
            // other focus returns that node's element, or the view if none can be created.
            return (b.Stand) switch
            {
                { FokusId: > 0 } stand when stand.FokusId != stand.Wurzel.Id =>
                    ElementOder(fenster, stand.FokusId, selbst),
                _ => selbst,
            };
        }
        catch (Exception e) { Fange(e); return selbst; }
    }

    [UnmanagedCallersOnly]
    private static nint Rolle(nint selbst, nint cmd)
    {
        try
        {
            // Role and subrole both come from MacBarriereUebersetzung.Rolle; the catch uses
            // TextOderNull so building the fallback string cannot throw out of the handler.
            return Lies(selbst) is var (_, k, _)
                ? ObjC.Text(MacBarriereUebersetzung.Rolle(k).Rolle)
                : ObjC.Text("AXUnknown"); // Fremdelement: kein NULL ans API
        }
        catch (Exception e) { Fange(e); return TextOderNull("AXUnknown"); }
    }

    [UnmanagedCallersOnly]
    private static nint Unterrolle(nint selbst, nint cmd)
    {
        try
        {
            // An empty subrole is reported as nil rather than an empty string.
            return Lies(selbst) is var (_, k, _)
                   && MacBarriereUebersetzung.Rolle(k).Unter is { Length: > 0 } unter
                ? ObjC.Text(unter)
                : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nint Rollenbeschreibung(nint selbst, nint cmd)
    {
        try
        {
            // Unknown elements get nil here, unlike Rolle, which answers AXUnknown.
            if (Lies(selbst) is not var (_, k, _))
                return 0;
            // A non-empty description from the translation wins; only otherwise is AppKit asked
            // for its standard text.
            if (MacBarriereUebersetzung.Rollenbeschreibung(k) is { Length: > 0 } eingebaut)
                return ObjC.Text(eingebaut);

            // die Systemsaetze der Rolle (NSAccessibilityRoleDescription)
            var (rolle, unter) = MacBarriereUebersetzung.Rolle(k);
            // The subrole is passed as 0 when it is empty, so the system describes the role alone.
            return StandardRollenbeschreibung(
                ObjC.Text(rolle), unter.Length > 0 ? ObjC.Text(unter) : 0);
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nint Name(nint selbst, nint cmd)
    {
        try
        {
            // The name is passed as is, even when empty; Hilfe, by contrast, turns an empty text
            // into nil.
            return Lies(selbst) is var (_, k, _) ? ObjC.Text(k.Name) : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nint Hilfe(nint selbst, nint cmd)
    {
        try
        {
            return Lies(selbst) is var (_, k, _) && k.Hilfetext.Length > 0
                ? ObjC.Text(k.Hilfetext)
                : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    // ---- Wert ----

    [UnmanagedCallersOnly]
    private static nint Wert(nint selbst, nint cmd)
    {
        try
        {
            // The translation decides the kind: text becomes an NSString, a number an NSNumber
            // with non-finite values turned into 0 by Zahl, and any other kind gives nil.
            return Lies(selbst) is var (_, k, _)
                ? MacBarriereUebersetzung.Wert(k) switch
                {
                    (MacWertArt.Text, var text, _) => ObjC.Text(text),
                    (MacWertArt.Zahl, _, var zahl) => Zahl(zahl),
                    _ => 0,
                }
                : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    // ---- Zahlenwert ----

    [UnmanagedCallersOnly]
    private static nint Ausrichtung(nint selbst, nint cmd)
    {
        try
        {
            // The translation supplies the orientation as a pointer-sized value that is returned
            // unchanged.
            return Lies(selbst) is var (_, k, _) ? MacBarriereUebersetzung.Ausrichtung(k) : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nint Minimum(nint selbst, nint cmd)
    {
        try
        {
            // Bounds come from Grenzen: Von here as minimum, Bis in Maximum as maximum, each
            // wrapped as NSNumber.
            return Lies(selbst) is var (_, k, _) ? Zahl(MacBarriereUebersetzung.Grenzen(k).Von) : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nint Maximum(nint selbst, nint cmd)
    {
        try
        {
            return Lies(selbst) is var (_, k, _) ? Zahl(MacBarriereUebersetzung.Grenzen(k).Bis) : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    // ---- Entscheidungswort ----

    [UnmanagedCallersOnly]
    private static CGRect Rahmen(nint selbst, nint cmd)
    {
        try
        {
            // Unknown elements get a zero rectangle.
            if (Lies(selbst) is not var (fenster, k, _))
                return default;
            var (fx, fy, sp) = fenster.InhaltAufBildschirm();
            // Bildschirm maps the node rectangle to screen coordinates with the same origin and
            // scale that AnsichtTreffer uses in the other direction.
            var (x, y, breite, hoehe) = MacBarriereUebersetzung.Bildschirm(k.Rechteck, fx, fy, sp);
            return new(new CGPoint(x, y), new CGSize(breite, hoehe));
        }
        catch (Exception e) { Fange(e); return default; }
    }

    [UnmanagedCallersOnly]
    private static nint Eltern(nint selbst, nint cmd)
    {
        // Even on failure a parent is sought: the catch asks AnsichtVon for the window's view, or
        // 0.
        try
        {
            // Nodes directly under the root, and nodes whose parent is missing from the state,
            // report the view as parent, matching AnsichtKinder, which lists the root's children
            // under the view.
            return Lies(selbst) is var (fenster, k, stand)
                ? k.ElternId == stand.Wurzel.Id || stand.Knoten(k.ElternId) is null
                    ? fenster.AnsichtZeiger
                    : ElementOder(fenster, k.ElternId, fenster.AnsichtZeiger)
                : 0;
        }
        catch (Exception e) { Fange(e); return AnsichtVon(selbst); }
    }

    [UnmanagedCallersOnly]
    private static nint Kinder(nint selbst, nint cmd)
    {
        try
        {
            // Child elements are created on demand by Feld.
            return Lies(selbst) is var (fenster, k, _) ? Feld(fenster, k.Kinder) : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    // ---- Satz ----

    [UnmanagedCallersOnly]
    private static nint Zeilen(nint selbst, nint cmd)
    {
        try
        {
            if (Lies(selbst) is not var (fenster, k, stand))
                return 0;
            // For any role but a table the rows are the children.
            if (k.Rolle != AutomationRolle.Tabelle)
                return Feld(fenster, k.Kinder);

            // bei Tabellen die Zeilenknoten
            var ids = new List<int>();
            // For tables MacBarriereUebersetzung.Zeilen collects the row node ids into ids.
            MacBarriereUebersetzung.Zeilen(stand, k, ids);
            // CollectionsMarshal.AsSpan hands the list's storage to Feld without copying, so the
            // list must not change until Feld returns.
            return Feld(fenster, CollectionsMarshal.AsSpan(ids));
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    // ---- Tabelle ----

    [UnmanagedCallersOnly]
    private static nint ZeilenAnzahl(nint selbst, nint cmd)
    {
        try
        {
            // Row and column counts both come from Tabellenmasse; unknown elements give 0.
            return Lies(selbst) is var (_, k, _) ? MacBarriereUebersetzung.Tabellenmasse(k).Zeilen : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nint SpaltenAnzahl(nint selbst, nint cmd)
    {
        try
        {
            return Lies(selbst) is var (_, k, _) ? MacBarriereUebersetzung.Tabellenmasse(k).Spalten : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nint Spaltenkoepfe(nint selbst, nint cmd)
    {
        try
        {
            // Column headers are reported only for table nodes; other roles get nil.
            if (Lies(selbst) is not var (fenster, k, stand) ||
                k.Rolle != AutomationRolle.Tabelle)
                return 0;
            var ids = new List<int>();
            MacBarriereUebersetzung.Koepfe(stand, k, ids);
            return Feld(fenster, CollectionsMarshal.AsSpan(ids));
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static NSRange Zeilenbereich(nint selbst, nint cmd)
    {
        try
        {
            // The translation gives start and length, cast to nuint for the NSRange; unknown
            // elements get the empty range at 0.
            return Lies(selbst) is var (_, k, _) &&
                MacBarriereUebersetzung.Zeilenbereich(k) is var (a, l)
                ? new((nuint)a, (nuint)l)
                : default;
        }
        catch (Exception e) { Fange(e); return default; }
    }

    [UnmanagedCallersOnly]
    private static NSRange Spaltenbereich(nint selbst, nint cmd)
    {
        try
        {
            // Same as Zeilenbereich, with the range from Spaltenbereich.
            return Lies(selbst) is var (_, k, _) &&
                MacBarriereUebersetzung.Spaltenbereich(k) is var (a, l)
                ? new((nuint)a, (nuint)l)
                : default;
        }
        catch (Exception e) { Fange(e); return default; }
    }

    [UnmanagedCallersOnly]
    private static nint Gewaehlte(nint selbst, nint cmd)
    {
        try
        {
            // The node's Gewaehlt ids become an array of elements through Feld.
            return Lies(selbst) is var (fenster, k, _) ? Feld(fenster, k.Gewaehlt) : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static byte Aktiv(nint selbst, nint cmd)
    {
        try
        {
            // Enabled state is the Aktiv flag of Zustand.
            return Lies(selbst) is var (_, k, _) && (k.Zustand & AutomationZustand.Aktiv) != 0 ? (byte)1 : (byte)0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static byte Fokussiert(nint selbst, nint cmd)
    {
        try
        {
            // Focus is read from the state's FokusId rather than from a node flag, so only the
            // node with that id answers YES.
            return Lies(selbst) is var (_, k, stand) && stand.FokusId == k.Id ? (byte)1 : (byte)0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static byte Gewaehlt(nint selbst, nint cmd)
    {
        try
        {
            // This answers for the node itself from the Gewaehlt flag of Zustand, whereas
            // Gewaehlte lists the node's Gewaehlt ids.
            return Lies(selbst) is var (_, k, _) && (k.Zustand & AutomationZustand.Gewaehlt) != 0
                ? (byte)1
                : (byte)0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static byte Aufgeklappt(nint selbst, nint cmd)
    {
        try
        {
            // Only Expanded counts; any other Klappzustand reports NO.
            return Lies(selbst) is var (_, k, _) &&
                k.Klappzustand == ExpandCollapseState.Expanded
                ? (byte)1
                : (byte)0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    // ---- Zahlenwort ----

    [UnmanagedCallersOnly]
    private static nint Ebene(nint selbst, nint cmd)
    {
        try
        {
            // The level is shifted to start at 0: Ebene 1 gives 0, Ebene 3 gives 2, and 0 or below
            // stays 0.
            return Lies(selbst) is var (_, k, _) ? Math.Max(0, k.Ebene - 1) : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nint Index(nint selbst, nint cmd)
    {
        try
        {
            // The index follows StelleUnterGeschwistern: row first, then position in the set, then
            // place in the parent.
            return Lies(selbst) is var (_, k, stand) ? StelleUnterGeschwistern(stand, k) : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nint Zeichenzahl(nint selbst, nint cmd)
    {
        try
        {
            // Password nodes report 0 characters; others report the length of Wert.
            return Lies(selbst) is var (_, k, _) && !k.Kennwort ? k.Wert.Length : 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    // ---- Zahlenwerte ----

    [UnmanagedCallersOnly]
    private static NSRange Textauswahl(nint selbst, nint cmd)
    {
        try
        {
            // A negative selection start or length becomes 0; password nodes and unknown elements
            // get the empty range at 0.
            return Lies(selbst) is { } kopf && !kopf.Knoten.Kennwort
                ? new((nuint)Math.Max(0, kopf.Knoten.Text.AuswahlAnfang),
                      (nuint)Math.Max(0, kopf.Knoten.Text.AuswahlLaenge))
                : default;
        }
        catch (Exception e) { Fange(e); return default; }
    }

    [UnmanagedCallersOnly]
    private static nint TextIn(nint selbst, nint cmd, NSRange bereich)
    {
        try
        {
            // Only non-password nodes return text; otherwise nil.
            if (Lies(selbst) is { Knoten.Kennwort: false } kopf)
            {
                // Fremdzahlen werden auf den Text geklemmt.
                var wert = kopf.Knoten.Wert;
                // With a Wert of 5 characters and range (3, 10): anfang 3, laenge min(10, 2) = 2,
                // giving the last two characters; range (8, 1) clamps to anfang 5, laenge 0 and
                // gives an empty string.
                var anfang = (int)Math.Min(bereich.Anfang, (nuint)wert.Length);
                var laenge = (int)Math.Min(bereich.Laenge, (nuint)(wert.Length - anfang));
                return ObjC.Text(wert.Substring(anfang, laenge));
            }
            return 0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    // ---- Zustaende ----

    [UnmanagedCallersOnly]
    private static byte Druecke(nint selbst, nint cmd)
    {
        try
        {
            // Druecken chooses the press action for the node; when it gives none, or Fuehre fails,
            // NO is returned.
            return Lies(selbst) is var (_, k, _)
                   && MacBarriereUebersetzung.Druecken(k) is { } aktion
                   && Fuehre(selbst, aktion) ? (byte)1 : (byte)0;
        }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static byte Erhoehe(nint selbst, nint cmd)
    {
        // Fuehre resolves the element again through Lies and passes the action to the window
        // tree's FuehreAus; YES only when that returns true.
        try { return Fuehre(selbst, BarriereAktion.Erhoehen) ? (byte)1 : (byte)0; }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static byte Verringere(nint selbst, nint cmd)
    {
        try { return Fuehre(selbst, BarriereAktion.Verringern) ? (byte)1 : (byte)0; }
        catch (Exception e) { Fange(e); return 0; }
    }

    [UnmanagedCallersOnly]
    private static void SetzeWert(nint selbst, nint cmd, nint wert)
    {
        try
        {
            // A nil value or an unknown element is ignored.
            if (Lies(selbst) is not var (_, k, _) || wert == 0)
                return;
            // A range value is checked first and reads the incoming object with doubleValue; a
            // text value is read with LiesText under the limit 65536; with neither pattern nothing
            // happens.
            if ((k.Muster & AutomationMuster.BereichWert) != 0)
                Fuehre(selbst, BarriereAktion.Zuweisen, ObjC.D(wert, S.Doppelt));
            else if ((k.Muster & AutomationMuster.Wert) != 0)
                Fuehre(selbst, BarriereAktion.Zuweisen, text: ObjC.LiesText(wert, 65536));
            // sonst: nur lesbar
        }
        catch (Exception e) { Fange(e); }
    }

    [UnmanagedCallersOnly]
    private static void SetzeFokus(nint selbst, nint cmd, byte wert)
    {
        // Only a request to focus is acted on; setting focus to NO does nothing.
        try { if (wert != 0) Fuehre(selbst, BarriereAktion.Fokussieren); }
        catch (Exception e) { Fange(e); }
    }

    [UnmanagedCallersOnly]
    private static void SetzeGewaehlt(nint selbst, nint cmd, byte wert)
    {
        // YES selects the node, NO deselects it.
        try { Fuehre(selbst, wert != 0 ? BarriereAktion.Auswaehlen : BarriereAktion.Abwaehlen); }
        catch (Exception e) { Fange(e); }
    }

    [UnmanagedCallersOnly]
    private static void SetzeAufgeklappt(nint selbst, nint cmd, byte wert)
    {
        // YES expands the node, NO collapses it.
        try { Fuehre(selbst, wert != 0 ? BarriereAktion.Aufklappen : BarriereAktion.Einklappen); }
        catch (Exception e) { Fange(e); }
    }

    // ---- Zahlenwerte ----

    [UnmanagedCallersOnly]
    private static void SetzeTextauswahl(nint selbst, nint cmd, NSRange bereich)
    {
        try
        {
            // NSRange fields are unsigned native integers; each is capped at int.MaxValue before
            // being passed as the two numeric arguments, so start 5 and length 2 pass unchanged
            // while larger values arrive as int.MaxValue.
            unchecked
            {
                Fuehre(
                    selbst,
                    BarriereAktion.TextauswahlSetzen,
                    Math.Min(bereich.Anfang, int.MaxValue),
                    Math.Min(bereich.Laenge, int.MaxValue));
            }
        }
        catch (Exception e) { Fange(e); }
    }
}
