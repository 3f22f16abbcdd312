/*
 * Builds native `NSMenu` and `NSMenuItem` objects and routes their actions back into managed code.
 * `NeuesZiel` creates an instance of an `NSObject` subclass built at run time with the
 * `NSMenuDelegate` protocol, and records in `Quellen` which `IMacMenuequelle` that instance
 * serves. The unmanaged callbacks look the receiving instance up there and forward click,
 * selection, quit and menu refresh. `Loese` removes the entry and releases the instance. `Fuelle`
 * turns a list of `NativerMenueeintrag` into items, recursing into submenus.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.MacOS;

[SupportedOSPlatform("macos")]
internal static partial class MacMenue
{
    /// <summary>
    /// Keys are target object pointers. A callback for a target no longer registered does nothing.
    /// </summary>
    private static readonly Dictionary<nint, IMacMenuequelle> Quellen = [];

    private static readonly nint SelAlloc = ObjC.Sel("alloc");
    private static readonly nint SelInit = ObjC.Sel("init");
    private static readonly nint SelZiel = ObjC.Sel("setTarget:");
    private static readonly nint SelDelegat = ObjC.Sel("setDelegate:");
    private static readonly nint SelAutomatisch = ObjC.Sel("setAutoenablesItems:");
    private static readonly nint SelFuege = ObjC.Sel("addItem:");
    private static readonly nint SelTrenner = ObjC.Sel("separatorItem");
    private static readonly nint SelEintrag = ObjC.Sel("initWithTitle:action:keyEquivalent:");
    private static readonly nint SelMarke = ObjC.Sel("setTag:");
    private static readonly nint SelAn = ObjC.Sel("setEnabled:");
    private static readonly nint SelZustand = ObjC.Sel("setState:");
    private static readonly nint SelUnter = ObjC.Sel("setSubmenu:");
    private static readonly nint SelMitTitel = ObjC.Sel("initWithTitle:");
    /// <summary>
    /// Public so other menu code can use these selectors as item actions, for example the quit
    /// entry of the application menu.
    /// </summary>
    public static readonly nint SelWahl = ObjC.Sel("wellavikWahl:");
    public static readonly nint SelKlick = ObjC.Sel("wellavikKlick:");
    public static readonly nint SelBeenden = ObjC.Sel("wellavikBeenden:");
    private static readonly nint SelMarkeLesen = ObjC.Sel("tag");

    private static nint _klasse;

    public static nint NeuesZiel(IMacMenuequelle quelle)
    {
        if (_klasse == 0)
            _klasse = ObjCKlasse.Baue("WellavikMenueZiel", "NSObject", ZielMethoden(), ["NSMenuDelegate"]);

        var ziel = ObjC.Id(ObjC.Id(_klasse, SelAlloc), SelInit);
        // A target that could not be created is not registered and comes back as 0.
        if (ziel != 0) Quellen[ziel] = quelle;
        return ziel;
    }

    public static void Loese(nint ziel)
    {
        if (ziel == 0) return;
        Quellen.Remove(ziel);
        ObjC.Frei(ziel);
    }

    /** `delegat` ist das Ziel des jeweiligen Menues - nicht das der Eintraege. */
    public static nint NeuesMenue(string titel, nint delegat)
    {
        var menue = ObjC.Id(ObjC.Id(ObjC.Klasse("NSMenu"), SelAlloc), SelMitTitel, ObjC.Text(titel));
        if (menue == 0) return 0;
        // Auto-enabling is switched off, so the state set through `setEnabled:` stays as set.
        ObjC.VBool(menue, SelAutomatisch, 0);
        if (delegat != 0) ObjC.V(menue, SelDelegat, delegat);
        return menue;
    }

    public static nint NeuerEintrag(string titel, nint aktion, nint ziel, string taste = "")
    {
        var eintrag = ObjC.Id(ObjC.Id(ObjC.Klasse("NSMenuItem"), SelAlloc), SelEintrag, ObjC.Text(titel), aktion, ObjC.Text(taste));
        // A target is set only when both an action and a target are given. An item with an action
        // but no target is sent along the AppKit responder chain.
        if (eintrag != 0 && aktion != 0 && ziel != 0) ObjC.V(eintrag, SelZiel, ziel);
        return eintrag;
    }

    public static void Trenner(nint menue) => ObjC.V(menue, SelFuege, ObjC.Id(ObjC.Klasse("NSMenuItem"), SelTrenner));

    public static void Fuelle(nint menue, IReadOnlyList<NativerMenueeintrag> eintraege, nint ziel)
    {
        foreach (var eintrag in eintraege)
        {
            if (eintrag.IstTrenner) { Trenner(menue); continue; }

            var punkt = NeuerEintrag(MacTaskleistenplan.Titel(eintrag),
                MacTaskleistenplan.HatAktion(eintrag) ? SelWahl : 0,
                ziel);
            if (punkt == 0) continue;

            // The tag carries the entry id, which `Wahl` reads back from the sender and passes to
            // `Waehle`.
            ObjC.V(punkt, SelMarke, eintrag.Id);
            ObjC.VBool(punkt, SelAn, eintrag.IsEnabled ? (byte)1 : (byte)0);
            ObjC.V(punkt, SelZustand, MacTaskleistenplan.Zustand(eintrag));

            if (eintrag.Unter.Count > 0)
            {
                var unter = NeuesMenue(MacTaskleistenplan.Titel(eintrag), 0);
                if (unter != 0)
                {
                    Fuelle(unter, eintrag.Unter, ziel);
                    ObjC.V(punkt, SelUnter, unter);
                    // The local reference is given up once the parent item holds the submenu. The
                    // same applies to the item after it is added to its menu.
                    ObjC.Frei(unter);
                }
            }
            ObjC.V(menue, SelFuege, punkt);
            ObjC.Frei(punkt);
        }
    }

    // ------------------------------------------------------------------ Rueckrufe

    [UnmanagedCallersOnly]
    private static void Klick(nint selbst, nint cmd, nint sender)
    {
        // Exceptions are caught because they must not unwind out of an `UnmanagedCallersOnly`
        // method into the native caller.
        try { if (Quellen.TryGetValue(selbst, out var q)) q.Klick(); }
        catch (Exception ausnahme) { MacKlassen.Fange(ausnahme); }
    }

    [UnmanagedCallersOnly]
    private static void Wahl(nint selbst, nint cmd, nint sender)
    {
        // The sender is the chosen menu item, and its tag is the entry id set by `Fuelle`.
        try { if (Quellen.TryGetValue(selbst, out var q)) q.Waehle((int)ObjC.L(sender, SelMarkeLesen)); }
        catch (Exception ausnahme) { MacKlassen.Fange(ausnahme); }
    }

    [UnmanagedCallersOnly]
    private static void Beenden(nint selbst, nint cmd, nint sender)
    {
        try { if (Quellen.TryGetValue(selbst, out var q)) q.Beende(); }
        catch (Exception ausnahme) { MacKlassen.Fange(ausnahme); }
    }

    [UnmanagedCallersOnly]
    private static void Auffrischen(nint selbst, nint cmd, nint menue)
    {
        try { if (Quellen.TryGetValue(selbst, out var q)) q.Auffrischen(menue); }
        catch (Exception ausnahme) { MacKlassen.Fange(ausnahme); }
    }
}
