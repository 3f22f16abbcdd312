/*
 * Connects the window to platform services: file dialogs, the general pasteboard, native embedded
 * views, text input and IME state, window position, and drag and drop in both directions. File
 * dialogs go to a MacDateiauswahl that is created on first use for this window's handle.
 * Pasteboard calls each run inside their own autorelease pool, closed in finally. Incoming drags
 * reach static UnmanagedCallersOnly callbacks; MacKlassen.FensterVon maps the native object back
 * to its MacFenster, and any exception goes to MacKlassen.Fange instead of crossing into native
 * code. An outgoing drag stores its data, allowed effects and completion source in _hinaus from
 * ZieheHinausAsync until ZiehenBeendet, and QuellMaske and drags into the same process read it in
 * between.
 */
using System.Runtime.InteropServices;
using System.Text;
using Wellavik.UI.Dienste;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.MacOS;

public sealed partial class MacFenster
{
    // ---- Dateiauswahl ------------------------------------------------------

    private MacDateiauswahl Auswahl => _auswahl ??= new MacDateiauswahl(_fenster);

    /// <summary>
    /// All three dialog kinds are reported as available without checking the system.
    /// </summary>
    bool IDateiauswahl.KannOeffnen => true;

    bool IDateiauswahl.KannSpeichern => true;

    bool IDateiauswahl.KannOrdnerWaehlen => true;

    Task<IReadOnlyList<Datei>> IDateiauswahl.OeffneAsync(
        DateiOeffnenOptionen optionen, CancellationToken abbruch)
        => Auswahl.OeffneAsync(optionen, abbruch);

    Task<Datei?> IDateiauswahl.SpeichereAsync(
        DateiSpeichernOptionen optionen, CancellationToken abbruch)
        => Auswahl.SpeichereAsync(optionen, abbruch);

    Task<IReadOnlyList<Ordner>> IDateiauswahl.WaehleOrdnerAsync(
        OrdnerOptionen optionen, CancellationToken abbruch)
        => Auswahl.WaehleOrdnerAsync(optionen, abbruch);

    // ---- Zwischenablage ----------------------------------------------------

    public string? LeseText()
    {
        PruefeThread();
        var puffer = ObjC.PoolAuf();
        try
        {
            // The general pasteboard is asked for the plain-text type; a 0 result means it holds
            // no text.
            var text = ObjC.Id(ObjC.Id(AppKitKlassen.NSPasteboard, SelTafel),
                               SelTafelText, ObjC.Konstante(RahmenAppKit, StringType));
            return text == 0 ? null : ObjC.LiesText(text, ZwischenablageLaenge);
        }
        finally { ObjC.PoolZu(puffer); }
    }

    public bool SchreibeText(ReadOnlySpan<char> text)
    {
        PruefeThread();
        // The text is cut to a prefix whose length comes from KuerzeUtf8, so an over-long string
        // is truncated instead of rejected.
        text = text[..MacRegeln.KuerzeUtf8(text, ZwischenablageLaenge)];
        var puffer = ObjC.PoolAuf();
        try
        {
            var tafel = ObjC.Id(AppKitKlassen.NSPasteboard, SelTafel);
            // Existing contents are cleared before writing, so earlier types from other
            // applications do not stay next to the new text.
            ObjC.L(tafel, SelTafelLeeren);
            // The result reports whether setString:forType: accepted the text.
            return ObjC.B(tafel, SelTafelSetzen, ObjC.Text(text.ToString()),
                          ObjC.Konstante(RahmenAppKit, StringType)) != 0;
        }
        finally { ObjC.PoolZu(puffer); }
    }

    /// <summary>
    /// Der <c>NSPasteboardType</c> zu einem Format, oder <c>null</c>, wenn das Format
    /// nicht unterstützt wird.
    /// </summary>
    private static string? Tafeltyp(string format) => format switch
    {
        FormatHtml => HtmlType,
        FormatRtf => RtfType,
        _ => null,
    };

    public string? LeseFormat(string format)
    {
        PruefeThread();
        var typ = Tafeltyp(format);
        // An unsupported format returns null without touching the pasteboard.
        if (typ is null) return null;
        var puffer = ObjC.PoolAuf();
        try
        {
            var inhalt = ObjC.Id(ObjC.Id(AppKitKlassen.NSPasteboard, SelTafel),
                                 SelTafelText, ObjC.Konstante(RahmenAppKit, typ));
            return inhalt == 0 ? null : ObjC.LiesText(inhalt, Abschnittslaenge);
        }
        finally { ObjC.PoolZu(puffer); }
    }

    public bool SchreibeFormate(ReadOnlySpan<char> text,
                                IReadOnlyList<(string format, string wert)> formate)
    {
        ArgumentNullException.ThrowIfNull(formate);
        PruefeThread();
        // The plain text is truncated just as in SchreibeText.
        text = text[..MacRegeln.KuerzeUtf8(text, ZwischenablageLaenge)];
        var puffer = ObjC.PoolAuf();
        try
        {
            var tafel = ObjC.Id(AppKitKlassen.NSPasteboard, SelTafel);
            ObjC.L(tafel, SelTafelLeeren);
            // Plain text is always written first, and its success starts the combined result.
            var gut = ObjC.B(tafel, SelTafelSetzen, ObjC.Text(text.ToString()),
                             ObjC.Konstante(RahmenAppKit, StringType)) != 0;
            foreach (var (format, wert) in formate)
            {
                var typ = Tafeltyp(format);
                // Unsupported or too-long values are skipped silently and leave the result
                // unchanged. Example: the text and HTML are written and the RTF value is too long,
                // so the result is true.
                if (typ is null || wert.Length > Abschnittslaenge) continue;
                // Any failing write among the supported formats makes the whole result false.
                gut &= ObjC.B(tafel, SelTafelSetzen, ObjC.Text(wert),
                              ObjC.Konstante(RahmenAppKit, typ)) != 0;
            }
            return gut;
        }
        finally { ObjC.PoolZu(puffer); }
    }

    public ISystemansicht? Erzeuge(Systemansichtsart art)
    {
        PruefeThread();
        // A closed window creates no native views, and other kinds also give null.
        if (_geschlossen) return null;
        return art switch
        {
            Systemansichtsart.Webinhalt => MacWebAnsicht.Erzeuge(this),
            Systemansichtsart.Medienquelle => MacMedienAnsicht.Erzeuge(this),
            _ => null,
        };
    }

    public void SetzeTexteingabe(TexteingabeZustand zustand)
    {
        PruefeThread();
        _texteingabe = zustand;
        // The IME counts as allowed whenever text input is inactive, so only an active field that
        // forbids it turns it off.
        _imeErlaubt = !zustand.Aktiv || zustand.ImeErlaubt;
        // Ist das IME abgeschaltet, wird eine offene Markierung verworfen.
        if (_imeErlaubt || !Markierung.HatMarkierung) return;
        // The open composition is cleared on the managed side even when the window is closed; the
        // native input context is only told while the window is open.
        Markierung.Markiere("", 0, Jetzt);
        if (_geschlossen) return;
        var puffer = ObjC.PoolAuf();
        try
        {
            var eingabe = ObjC.Id(_ansicht, SelEingabekontext);
            // The view may have no input context, and then there is nothing to discard.
            if (eingabe != 0) ObjC.V(eingabe, SelMarkierungVerwerfen);
        }
        finally { ObjC.PoolZu(puffer); }
    }

    // ---- Lage --------------------------------------------------------------

    public Point Lage
    {
        get
        {
            var lage = ObjC.Rechteck(_fenster, SelFrame);
            // AppKit's frame origin is the bottom-left corner in bottom-up screen space.
            // MacGeometrie converts it to a top-left position using the content height and the
            // first screen's height.
            return MacGeometrie.LageAusRahmen(lage.Ursprung.X, lage.Ursprung.Y,
                                              Groesse.Height, Bildschirmhoehe());
        }
    }

    public void SetzeLage(Point lage)
    {
        PruefeThread();
        if (_geschlossen) return;
        var rahmen = ObjC.Rechteck(_fenster, SelFrame);
        // Both the full frame height and the content height are passed, so the conversion can tell
        // the frame apart from the content area.
        var (x, y) = MacGeometrie.RahmenObenLinks(lage, rahmen.Groesse.Hoehe,
                                                  Groesse.Height, Bildschirmhoehe());
        ObjC.VPunkt(_fenster, SelObenLinksSetzen, new CGPoint(x, y));
    }

    internal void LageGeaendert()
    {
        if (_geschlossen) return;
        var lage = Lage;
        // Only real moves are reported. The first call always reports, because _gemeldeteLage
        // starts as null.
        if (_gemeldeteLage == lage) return;
        _gemeldeteLage = lage;
        Melde(FensterAenderungsArt.LageGeaendert);
    }

    /// <summary>Die Höhe des ersten Bildschirms, auf den sich die Koordinaten von AppKit beziehen.</summary>
    private static double Bildschirmhoehe()
    {
        var bildschirme = ObjC.Id(ObjC.Klasse("NSScreen"), SelBildschirme);
        // Without screens, 0 is returned, so positions are then converted against a height of 0.
        if (bildschirme == 0 || ObjC.U(bildschirme, SelAnzahlLage) == 0) return 0d;
        return ObjC.Rechteck(ObjC.Id(bildschirme, SelAnStelle, 0),
                             SelFrame).Groesse.Hoehe;
    }

    // ---- Ablegen -----------------------------------------------------------

    public void SetzeAblageziel(EingabeVerwaltung? ziel) => _ablageziel = ziel;

    private void MeldeZiehtypenAn()
    {
        var puffer = ObjC.PoolAuf();
        try
        {
            // An autoreleased NSMutableArray filled with the type strings; the pool around it is
            // closed after registration.
            var typen = ObjC.Id(ObjC.Klasse("NSMutableArray"), SelLeer);
            foreach (var typ in MacZiehen.Angemeldet)
                ObjC.V(typen, SelHinzu, ObjC.Text(typ));
            ObjC.V(_ansicht, SelRegistriere, typen);
        }
        finally { ObjC.PoolZu(puffer); }
    }

    [UnmanagedCallersOnly]
    private static nuint Betreten(nint selbst, nint cmd, nint info)
    {
        // betreten: true makes Darueber read the dragged data. A window that is no longer
        // registered answers 0, which refuses the drag.
        try { return MacKlassen.FensterVon(selbst)?.Darueber(info, betreten: true) ?? 0; }
        catch (Exception fehler) { MacKlassen.Fange(fehler); return 0; }
    }

    [UnmanagedCallersOnly]
    private static nuint Aktualisiert(nint selbst, nint cmd, nint info)
    {
        // Updates during the drag report the position again but carry no data.
        try { return MacKlassen.FensterVon(selbst)?.Darueber(info, betreten: false) ?? 0; }
        catch (Exception fehler) { MacKlassen.Fange(fehler); return 0; }
    }

    [UnmanagedCallersOnly]
    private static void Verlassen(nint selbst, nint cmd, nint info)
    {
        // Leaving sends a drop-leave event with no position, no data and no effect.
        try { MacKlassen.FensterVon(selbst)?.Gib(EingabeEreignis.Ablage(EingabeArt.AblageVerlassen, default, null, DragDropEffects.None, ModifierKeys.None, Jetzt)); }
        catch (Exception fehler) { MacKlassen.Fange(fehler); }
    }

    [UnmanagedCallersOnly]
    private static byte Vorbereiten(nint selbst, nint cmd, nint info)
    {
        try { return 1; }
        catch (Exception fehler) { MacKlassen.Fange(fehler); return 0; }
    }

    [UnmanagedCallersOnly]
    private static byte Ablegen(nint selbst, nint cmd, nint info)
    {
        // Only a LegeAb result of true reports the drop as performed.
        try { return MacKlassen.FensterVon(selbst)?.LegeAb(info) == true ? (byte)1 : (byte)0; }
        catch (Exception fehler) { MacKlassen.Fange(fehler); return 0; }
    }

    /// <summary>
    /// <c>draggingSession:sourceOperationMaskForDraggingContext:</c> der
    /// <c>NSDraggingSource</c>: die beim Hinausziehen erlaubten Wirkungen.
    /// </summary>
    [UnmanagedCallersOnly]
    private static nuint QuellMaske(nint selbst, nint cmd, nint sitzung, nint kontext)
    {
        // No outgoing drag, or an unknown sender, offers no operations at all.
        try { return MacKlassen.FensterVon(selbst)?._hinaus is { } v ? MacZiehen.Maske(v.wirkung) : 0; }
        catch (Exception fehler) { MacKlassen.Fange(fehler); return 0; }
    }

    [UnmanagedCallersOnly]
    private static void SitzungEnde(nint selbst, nint cmd, nint sitzung, CGPoint punkt, nuint operation)
    {
        // The end point and session are ignored; only the final operation is passed on.
        try { MacKlassen.FensterVon(selbst)?.ZiehenBeendet(operation); }
        catch (Exception fehler) { MacKlassen.Fange(fehler); }
    }

    /// <summary>
    /// Ein Ziehen über der Ansicht melden — beim Betreten mit den Daten — und die
    /// Operation zurückgeben, die das Ablageziel annimmt.
    /// </summary>
    private nuint Darueber(nint info, bool betreten)
    {
        // The source's operation mask becomes the offered effects for the event and for the reply.
        var wirkung = MacZiehen.Wirkungen(ObjC.U(info, SelZiehMaske));
        Gib(EingabeEreignis.Ablage(EingabeArt.Darueber, ZiehLage(info),
            betreten ? LiesZiehdaten(info) : null, wirkung, Umschalter(), Jetzt));
        // The reply is the intersection of what the target accepts and what the source offers.
        // Example: offered Copy|Move and accepted Copy gives Copy; with no target set, None.
        return MacZiehen.Operation((_ablageziel?.AblageWirkung ?? DragDropEffects.None) & wirkung);
    }

    /// <summary>Die Lage des Ziehens in Koordinaten der Ansicht.</summary>
    private Point ZiehLage(nint info)
    {
        var lage = ObjC.Punkt(_ansicht, SelUmrechnen, ObjC.Punkt(info, SelZiehLage), 0);
        // Unlike LageIm, non-finite values are not replaced here.
        return new Point(lage.X, lage.Y);
    }

    /// <summary>Die aktuell gedrückten Umschalttasten.</summary>
    private static ModifierKeys Umschalter() => MacEingabe.Modifikatoren(
        ObjC.U(AppKitKlassen.NSEvent, ObjC.Sel("modifierFlags")));

    /// <summary>
    /// Die Daten eines Ziehens: kommt es aus einem eigenen Fenster, dessen Daten; sonst
    /// Dateien, Adressen, Text und HTML aus der Ziehablage.
    /// </summary>
    private DataObject LiesZiehdaten(nint info)
    {
        var quelle = ObjC.Id(info, SelZiehQuelle);
        // The source is this process's own view during ZieheHinausAsync. In that case the stored
        // DataObject is returned directly, with no round trip through the pasteboard.
        if (quelle != 0 && MacKlassen.FensterVon(quelle) is { } verwandt && verwandt._hinaus is { } v)
            return v.daten;
        var puffer = ObjC.PoolAuf();
        try
        {
            var ablage = ObjC.Id(info, SelZiehAblage);
            var eintraege = ObjC.Id(ablage, SelEintraege);
            var urls = new StringBuilder();
            string? text = null, html = null;
            // At most 10000 items are read, and a missing item list reads none.
            var anzahl = eintraege == 0 ? 0u : Math.Min(ObjC.U(eintraege, SelAnzahl), 10_000);
            for (var i = 0u; i < anzahl; i++)
            {
                var eintrag = ObjC.Id(eintraege, SelAn, (nint)i);
                // File URLs take priority over plain URLs for each item. Every entry ends with
                // CRLF, as the text/uri-list format uses.
                if (LiesEintrag(eintrag, "public.file-url") is { } datei)
                    urls.Append(datei).Append("\r\n");
                else if (LiesEintrag(eintrag, "public.url") is { } url)
                    urls.Append(url).Append("\r\n");
                // Only the first text and the first HTML value among the items are kept.
                text ??= LiesEintrag(eintrag, "public.utf8-plain-text");
                html ??= LiesEintrag(eintrag, "public.html");
            }
            // Keys are MIME type names with ordinal comparison; each value is UTF-8 bytes, and
            // Ziehformate.AusTypen builds the DataObject from them.
            var typen = new Dictionary<string, byte[]>(StringComparer.Ordinal);
            if (urls.Length > 0) typen["text/uri-list"] = Encoding.UTF8.GetBytes(urls.ToString());
            if (text != null) typen["text/plain;charset=utf-8"] = Encoding.UTF8.GetBytes(text);
            if (html != null) typen["text/html"] = Encoding.UTF8.GetBytes(html);
            return Ziehformate.AusTypen(typen);
        }
        finally { ObjC.PoolZu(puffer); }
    }

    // ---- Ziehen hinaus (IHostZiehen) ---------------------------------------

    public bool KannZiehenHinaus => _hinaus is null && _ansicht != 0;

    /// <summary>
    /// Daten aus dem Fenster hinausziehen: je Datei, Adresse und Text ein
    /// <c>NSDraggingItem</c>, dann <c>beginDraggingSessionWithItems:event:source:</c>.
    /// Die Aufgabe endet mit der Wirkung, die das Ziel gewählt hat; ohne ein Element beginnt
    /// kein Ziehen, und sie endet gleich mit None.
    /// </summary>
    public Task<DragDropEffects> ZieheHinausAsync(DataObject daten, DragDropEffects erlaubt)
    {
        ArgumentNullException.ThrowIfNull(daten);
        // Only one outgoing drag can run at a time; KannZiehenHinaus reports the same condition.
        if (_hinaus is not null) throw new InvalidOperationException("Es wird schon hinaus gezogen.");
        var puffer = ObjC.PoolAuf();
        try
        {
            var eintraege = ObjC.Id(ObjC.Klasse("NSMutableArray"), SelLeer);
            var anzahl = 0;
            // Each value becomes an NSPasteboardItem wrapped in an NSDraggingItem with a 32 × 32
            // frame. The array keeps both, so the local references are released at once.
            void Fuege(string typ, string wert)
            {
                // Counts the items so that an empty drag can be detected below.
                anzahl++;
                var schreiber = ObjC.Id(ObjC.Id(ObjC.Klasse("NSPasteboardItem"), SelZiehAlloc), SelZiehInit);
                ObjC.V(schreiber, SelSetzeText, ObjC.Text(wert), ObjC.Text(typ));
                var element = ObjC.Id(ObjC.Id(ObjC.Klasse("NSDraggingItem"), SelZiehAlloc), SelMitSchreiber, schreiber);
                ObjC.IdRechteckId(element, SelRahmen, new CGRect(new CGPoint(0, 0), new CGSize(32, 32)), 0);
                ObjC.V(eintraege, SelHinzu, element);
                ObjC.Frei(element);
                ObjC.Frei(schreiber);
            }
            foreach (var datei in daten.AlleDateipfade())
                Fuege("public.file-url", Ziehformate.DateiAdresse(datei).AbsoluteUri);
            foreach (var adresse in daten.GetAdressen())
                Fuege("public.url", adresse.AbsoluteUri);
            if (daten.GetText() is { } text) Fuege("public.utf8-plain-text", text);
            // AppKit starts no session without items, so such a drag would never end.
            if (anzahl == 0) return Task.FromResult(DragDropEffects.None);
            // The current event serves as the event that starts the session.
            var ereignis = ObjC.Id(ObjC.Id(AppKitKlassen.NSApplication, SelGeteilt), SelEreignis);
            // Continuations run asynchronously, so code awaiting the result does not run inside
            // the native end callback.
            var quelle = new TaskCompletionSource<DragDropEffects>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Only Copy, Move and Link are kept. _hinaus is set before the session starts, so
            // QuellMaske already sees it.
            _hinaus = (daten, erlaubt & (DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link), quelle);
            ObjC.Id(_ansicht, SelSitzung, eintraege, ereignis, _ansicht);
            return quelle.Task;
        }
        finally { ObjC.PoolZu(puffer); }
    }

    /// <summary>
    /// Das Hinausziehen ist beendet: die Wirkung melden und ein Loslassen der linken
    /// Taste an der aktuellen Mauslage nachreichen.
    /// </summary>
    private void ZiehenBeendet(nuint operation)
    {
        // A second end report, or one with no drag running, is ignored.
        if (_hinaus is not { } v) return;
        // This is cleared before completing the task, so a continuation can start the next drag.
        _hinaus = null;
        // The effect the target chose is reduced to the allowed ones; for example, Move chosen
        // with only Copy allowed reports None.
        v.quelle.TrySetResult(MacZiehen.Wirkungen(operation) & v.wirkung);
        // The current mouse position is read outside the event stream and converted to view
        // coordinates for the synthetic release.
        var lage = ObjC.Punkt(_ansicht, SelUmrechnen,
            ObjC.Punkt(_fenster, ObjC.Sel("mouseLocationOutsideOfEventStream")), 0);
        // A left-button release with no held buttons and no modifiers, so input that saw the press
        // also sees it end.
        Gib(EingabeEreignis.Zeiger(EingabeArt.Aufwaerts, MacEingabe.MausId, ZeigerArt.Maus, new Point(lage.X, lage.Y),
            ZeigerTasten.None, ZeigerTasten.Links, ModifierKeys.None, Jetzt, 0.5f));
    }
}
