/*
 * Drives the visible side of one macOS window: showing it, title, size, window state, owner,
 * activation, the frame clock, copying rendered pixels into the view's layer, and turning native
 * mouse, wheel, key and modifier events into EingabeEreignis values. Public entry points first
 * check the owning thread, and most of them do nothing once the window is closed. FordereBildAn
 * sets a request flag and starts or resumes the frame clock. The clock calls Takt, which raises
 * BildTakt and pauses a display link when no new request came in. The native event handlers call
 * Maus, Rad, Taste and Umschalttaste, and all of them pass through Gib, which drops events while
 * the window is locked or closed.
 */
using Wellavik.UI.Controls;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;

namespace Wellavik.UI.Hosts.MacOS;

public sealed partial class MacFenster
{
    /// <summary>
    /// Raised from Gib for each input event, but only while the window is neither locked nor
    /// closed.
    /// </summary>
    public event Action<EingabeEreignis>? Eingabe;
    /// <summary>
    /// Raised through Melde, carrying the size and scale that are current at that moment.
    /// </summary>
    public event Action<FensterAenderung>? Geaendert;
    /// <summary>
    /// The argument is Jetzt, a millisecond timestamp taken from Environment.TickCount64.
    /// </summary>
    public event Action<long>? BildTakt;
    /// <summary>
    /// Raised by SollSchliessen; a handler that sets Cancel keeps the window open.
    /// </summary>
    public event Action<System.ComponentModel.CancelEventArgs>? SchliessenAngefragt;

    // ---- Darstellung -------------------------------------------------------

    public void Zeige()
    {
        PruefeThread();
        // Repeated calls do nothing, and a closed window is never shown again.
        if (_geschlossen || _sichtbar) return;
        // The flag is set before the wished state is applied, because SetzeZustand only acts on a
        // visible window and would otherwise just store the request again.
        _sichtbar = true;
        ObjC.V(_fenster, SelZeige, 0);
        // Activates the whole application through the shared NSApplication, not just this window.
        ObjC.VBool(ObjC.Id(AppKitKlassen.NSApplication, SelGeteilt), SelAktiviere, 1);
        // Der vor dem Anzeigen gewünschte Zustand wird jetzt umgesetzt.
        if (_gewuenscht != WindowState.Normal) SetzeZustand(_gewuenscht);
        // Requests a first frame so that the newly shown window gets content.
        FordereBildAn();
    }

    public void SetzeTitel(string titel)
    {
        PruefeThread();
        if (_geschlossen) return;
        // Native calls that may produce autoreleased objects run inside their own pool, which is
        // closed in finally even when the call throws.
        var puffer = ObjC.PoolAuf();
        // The title is cut to TitelLaenge by MacRegeln.KuerzeText before it becomes an NSString.
        try { ObjC.V(_fenster, SelTitel, ObjC.Text(MacRegeln.KuerzeText(titel, TitelLaenge))); }
        finally { ObjC.PoolZu(puffer); }
    }

    public void SetzeGroesse(Size groesse)
    {
        PruefeThread();
        if (_geschlossen) return;
        // A throwaway FensterOptionen is built only to reuse its BegrenzteGroesse clamping, so the
        // empty title has no effect. Groesse itself is not changed here; GroesseGeaendert updates
        // it once AppKit reports the new bounds.
        var grenze = new FensterOptionen("", groesse.Width, groesse.Height).BegrenzteGroesse;
        // Die innere Größe setzen, ohne Titelleiste.
        ObjC.VGroesse(_fenster, SelGroesseSetzen, new CGSize(grenze.Width, grenze.Height));
    }

    public void SetzeZustand(WindowState zustand)
    {
        PruefeThread();
        // Values above Fullscreen, such as an out-of-range cast, are ignored and leave the stored
        // wish unchanged.
        if (_geschlossen || zustand > WindowState.Fullscreen) return;
        // The wish is stored before the visibility check, so Zustand reports it and Zeige can
        // apply it later.
        _gewuenscht = zustand;
        // Ein verborgenes Fenster übernimmt den Zustand erst beim Anzeigen.
        if (!_sichtbar) return;
        // Vollbild wird umgeschaltet, wenn gewünschter und aktueller Vollbildstand abweichen.
        if (MacZustand.Umschalten(zustand, (ObjC.U(_fenster, SelStil) & MacZustand.StilVollbild) != 0)) ObjC.V(_fenster, SelVollbild, 0);
        // For full screen the work ends after the toggle, and minimize and zoom are left
        // untouched.
        if (zustand == WindowState.Fullscreen) return;
        // Both flags are read once before any change, so the switch decides from the state at
        // entry.
        var minimiert = ObjC.B(_fenster, SelMinimiert) != 0;
        var gezoomt = ObjC.B(_fenster, SelGezoomt) != 0;
        switch (zustand)
        {
            case WindowState.Minimized:
                if (!minimiert) ObjC.V(_fenster, SelMinimiere, 0);
                break;
            // Maximized first brings a minimized window back, then zooms only if it is not zoomed
            // yet, because zoom: switches both ways.
            case WindowState.Maximized:
                if (minimiert) ObjC.V(_fenster, SelEntminimiere, 0);
                if (!gezoomt) ObjC.V(_fenster, SelZoom, 0);
                break;
            // Normal undoes minimizing and sends a second zoom: to leave the zoomed state.
            case WindowState.Normal:
                if (minimiert) ObjC.V(_fenster, SelEntminimiere, 0);
                if (gezoomt) ObjC.V(_fenster, SelZoom, 0);
                break;
        }
    }

    public void SetzeBesitzer(IHostWindow? besitzer)
    {
        PruefeThread();
        if (_geschlossen) return;
        // Any current parent is detached first, so a null owner, a closed owner or an owner that
        // is not a MacFenster leaves the window with no parent. The `not 0` pattern skips a nil
        // parent.
        if (ObjC.Id(_fenster, SelEltern) is { } alt and not 0) ObjC.V(alt, SelKindWeg, _fenster);
        // Über dem Besitzer einordnen (NSWindowAbove).
        if (besitzer is MacFenster besitzerFenster && !besitzerFenster._geschlossen)
            ObjC.V(besitzerFenster._fenster, SelKind, _fenster, 1);
    }

    public void Sperre(bool gesperrt)
    {
        PruefeThread();
        // This only sets a flag. Gib checks it, so locking suppresses input and drag events but
        // not frames or state changes.
        _gesperrt = gesperrt;
    }

    public void Aktiviere()
    {
        PruefeThread();
        // Unlike Zeige, this does not make a hidden window visible.
        if (_geschlossen || !_sichtbar) return;
        ObjC.VBool(ObjC.Id(AppKitKlassen.NSApplication, SelGeteilt), SelAktiviere, 1);
        ObjC.V(_fenster, SelZeige, 0);
    }

    /// <summary>
    /// Ein Bild anfordern: der Bildtakt wird bei Bedarf angelegt oder fortgesetzt und
    /// meldet beim nächsten Takt <see cref="BildTakt"/>.
    /// </summary>
    public void FordereBildAn()
    {
        PruefeThread();
        if (_geschlossen) return;
        // Takt consumes this flag, so several requests before the next tick produce one BildTakt.
        _angefordert = true;
        // The first request creates the clock and returns, because the newly made link or timer
        // already ticks.
        if (_bildtakt == 0) { LegeBildtaktAn(); return; }
        // Only a display link is paused between requests. A timer keeps firing, and Takt simply
        // returns on those ticks.
        if (_istLink) ObjC.VBool(_bildtakt, SelPause, 0);
    }

    /// <summary>
    /// Den Bildtakt anlegen: ein Display-Link der Ansicht, wo es ihn gibt, sonst ein
    /// NSTimer mit 60 Takten je Sekunde.
    /// </summary>
    private void LegeBildtaktAn()
    {
        // respondsToSelector: checks at run time whether the view offers
        // displayLinkWithTarget:selector:. If it does not, the timer below is used instead.
        if (ObjC.B(_ansicht, SelAntwortet, SelLink) != 0)
        {
            // The link targets the view with the wellavikTakt: selector. The retain keeps it alive
            // until Geschlossen invalidates and releases it.
            _bildtakt = ObjC.Id(ObjC.Id(_ansicht, SelLink, _ansicht, SelTakt), SelHalten);
            // The link is added to the main run loop in the common modes, not only the default
            // mode.
            ObjC.V(_bildtakt, SelInSchleife,
                   ObjC.Id(AppKitKlassen.NSRunLoop, SelLaufschleife),
                   ObjC.Konstante(RahmenFoundation, "NSRunLoopCommonModes"));
            // Marks the clock as pausable; Takt and FordereBildAn both check this flag.
            _istLink = true;
            return;
        }
        // A repeating scheduled timer with an interval of 1/60 s, the same target and the same
        // selector, also retained; _istLink stays false.
        _bildtakt = ObjC.Id(ObjC.IdZeitgeber(ObjC.Klasse("NSTimer"), SelZeitgeber,
                                              1d / 60d, _ansicht, SelTakt, 0, 1), SelHalten);
    }

    internal void Takt()
    {
        // A tick that arrives after closing does nothing.
        if (_geschlossen) return;
        // Ohne Anforderung ruht der Display-Link bis zur nächsten.
        if (!_angefordert)
        {
            // An idle tick pauses the link until FordereBildAn unpauses it.
            if (_istLink) ObjC.VBool(_bildtakt, SelPause, 1);
            return;
        }
        // The flag is cleared before the handlers run, so a handler that calls FordereBildAn sets
        // it again.
        _angefordert = false;
        BildTakt?.Invoke(Jetzt);
        // Example: an animating handler requests again, the flag is true, and the link keeps
        // running; otherwise the link pauses right after this frame.
        if (!_angefordert && _istLink) ObjC.VBool(_bildtakt, SelPause, 1);
    }

    /// <summary>
    /// Die geänderten Bereiche der Fläche in den Bitmap-Kontext kopieren und als Inhalt
    /// der Schicht setzen; ein neu angelegter Kontext wird ganz gefüllt.
    /// </summary>
    public unsafe void ZeigeBereiche(ReadOnlySpan<PixelRechteck> geaendert, PixelFlaeche flaeche)
    {
        ArgumentNullException.ThrowIfNull(flaeche);
        PruefeThread();
        // A surface with zero width or zero height draws nothing.
        if (_geschlossen || flaeche.Breite == 0 || flaeche.Hoehe == 0) return;
        // If no bitmap context can be made, the frame is dropped.
        if (!Kontext(flaeche.Breite, flaeche.Hoehe, out var neu)) return;
        // The context's memory is viewed as one uint per pixel, matching the 4-byte pixels Kontext
        // requests; 800 × 600 gives 480000 elements.
        var ziel = new Span<uint>(ObjC.BitmapDaten(_kontext), _kontextB * _kontextH);
        // A new context does not hold the previous frame, so the whole surface is copied and the
        // change list is ignored. Otherwise only the changed rectangles are copied over the kept
        // pixels.
        if (neu)
            Pixelkopie.Kopiere(flaeche, flaeche.Gesamt, ziel, _kontextB, _kontextH, false);
        else
            foreach (var bereich in geaendert)
                Pixelkopie.Kopiere(flaeche, bereich, ziel, _kontextB, _kontextH, false);
        // A fresh image of the context is made for each frame and set as the layer's contents; the
        // local reference is then released.
        var frisch = ObjC.BildAusKontext(_kontext);
        ObjC.V(_layer, SelInhaltBild, frisch);
        ObjC.BildFrei(frisch);
    }

    /// <summary>Kontext passend machen; <paramref name="neu"/> ist true, wenn er neu angelegt wurde.</summary>
    private unsafe bool Kontext(int breite, int hoehe, out bool neu)
    {
        neu = false;
        // An unchanged size keeps the context and its pixels, which is what lets ZeigeBereiche
        // copy only the changed areas.
        if (_kontext != 0 && _kontextB == breite && _kontextH == hoehe) return true;
        if (_kontext != 0) ObjC.KontextFrei(_kontext);
        // The sRGB colour space is made once and reused; Geschlossen releases it. Passing null
        // lets Core Graphics allocate the pixels, and rows are breite × 4 bytes, for example 3200
        // bytes for 800 pixels.
        if (_farbraum == 0) _farbraum = ObjC.Srgb();
        // Alpha vormultipliziert vorn, 32 Bit Little Endian (BGRA).
        _kontext = ObjC.BitmapKontext(null, (nuint)breite, (nuint)hoehe, 8,
                                      (nuint)breite * 4, _farbraum, ObjC.BgraVormultipliziert);
        // The size is recorded even when creation failed. Because _kontext is then 0, the next
        // call tries again.
        _kontextB = breite; _kontextH = hoehe; neu = true;
        return _kontext != 0;
    }

    // ---- Eingabe -----------------------------------------------------------

    internal void Gib(EingabeEreignis e)
    {
        // This is the single gate for all input, including composition events from Markierung and
        // drag events.
        if (_gesperrt || _geschlossen) return;
        Eingabe?.Invoke(e);
    }

    /// <summary>Die Lage eines Ereignisses in Koordinaten der Ansicht; nicht endliche Werte werden 0.</summary>
    private Point LageIm(nint ereignis)
    {
        // convertPoint:fromView: with nil converts from window coordinates to the view's own
        // coordinates.
        var lage = ObjC.Punkt(_ansicht, SelUmrechnen, ObjC.Punkt(ereignis, SelOrt), 0);
        // NaN or infinite coordinates become 0, so no such value reaches the handlers.
        return new Point(double.IsFinite(lage.X) ? lage.X : 0d,
                          double.IsFinite(lage.Y) ? lage.Y : 0d);
    }

    internal void Maus(nint ereignis)
    {
        var art = (ulong)ObjC.U(ereignis, SelTyp);
        var lage = LageIm(ereignis);
        var marken = MacEingabe.Modifikatoren(ObjC.U(ereignis, SelFlags));
        // Held buttons come from NSEvent's class-wide pressedMouseButtons, so they show the
        // current state and not a per-event value.
        var gedrueckt = MacEingabe.Gedrueckt(ObjC.U(AppKitKlassen.NSEvent, SelGedrueckt));
        EingabeArt eingabeart;
        switch (art)
        {
            case 1 or 3 or 25: eingabeart = EingabeArt.Abwaerts; break;    // links, rechts, andere gedrückt
            case 2 or 4 or 26: eingabeart = EingabeArt.Aufwaerts; break;   // links, rechts, andere losgelassen
            case 9: eingabeart = EingabeArt.Verlassen; break;              // Maus verlässt die Ansicht
            default: eingabeart = EingabeArt.Bewegt; break;                // bewegt, gezogen, betreten
        }
        // Every event except leaving counts as being over the view. SetzeCursor uses this to
        // decide whether to apply the cursor at once.
        _mausDrin = eingabeart != EingabeArt.Verlassen;
        // The changed button is read only for presses and releases; moves report None.
        var taste = eingabeart is EingabeArt.Abwaerts or EingabeArt.Aufwaerts
                    ? MacEingabe.Knopf(ObjC.L(ereignis, SelKnopf)) : ZeigerTasten.None;
        // Pressure is 0.5 while any button is held and 0 otherwise; for example, a drag with the
        // left button down reports 0.5.
        Gib(EingabeEreignis.Zeiger(eingabeart, MacEingabe.MausId, ZeigerArt.Maus, lage, gedrueckt, taste,
                                   marken, Jetzt, gedrueckt == ZeigerTasten.None ? 0f : 0.5f));
    }

    internal void Rad(nint ereignis)
    {
        var (x, y) = MacEingabe.Rad(ObjC.D(ereignis, SelDx), ObjC.D(ereignis, SelDy),
                                    ObjC.B(ereignis, SelPraezise) != 0);
        // A wheel event that converts to no movement on either axis is not reported.
        if (x == 0 && y == 0) return;
        Gib(EingabeEreignis.Rad(MacEingabe.MausId, LageIm(ereignis), x, y,
                                MacEingabe.Modifikatoren(ObjC.U(ereignis, SelFlags)), Jetzt));
    }

    /// <summary>
    /// Eine Taste melden und, ohne Steuer- oder Befehlstaste, ihren Text über das IME
    /// oder direkt an die Markierung geben.
    /// </summary>
    internal void Taste(nint ereignis, bool gedrueckt)
    {
        var code = ObjC.KurzU(ereignis, SelCode);
        // Up to 64 characters ignoring modifiers; only the first one, or '\0' when there are none,
        // helps identify the key.
        var ohne = ObjC.LiesText(ObjC.Id(ereignis, SelOhne), 64);
        var marken = MacEingabe.Modifikatoren(ObjC.U(ereignis, SelFlags));
        // TasteMelden decides whether a key event is raised, based on press or release, whether a
        // composition is open, and whether this key's press was held back.
        var mitText = MacRegeln.TasteMelden(gedrueckt, Markierung.HatMarkierung, Unterdrueckt(code));
        // A held-back press sets the key's bit, and any other call clears it. This way the
        // matching release can be recognised by TasteMelden, after which the bit is gone.
        MerkeUnterdrueckt(code, !mitText && gedrueckt);
        // The repeat flag is only checked for presses.
        if (mitText)
            Gib(EingabeEreignis.Taste(gedrueckt, MacEingabe.Taste(code, ohne.Length > 0 ? ohne[0] : '\0'),
                                      marken, gedrueckt && ObjC.B(ereignis, SelWiederholung) != 0, Jetzt));
        // The text handling below runs whether or not a key event was raised. It stops here for
        // releases and for Control or Windows combinations.
        if (!gedrueckt || (marken & (ModifierKeys.Control | ModifierKeys.Windows)) != 0) return;
        // With IME allowed, the event goes to interpretKeyEvents: on the view. Otherwise up to 256
        // characters go straight into Markierung.
        if (_imeErlaubt)
            ObjC.V(_ansicht, SelInterpretiere, ObjC.Id(AppKitKlassen.NSArray, SelFeldMit, ereignis));
        else
            Markierung.Fuege(ObjC.LiesText(ObjC.Id(ereignis, SelZeichen), 256), Jetzt, marken);
    }

    /// <summary>Ob das Drücken dieses Tastencodes (unter 128) nicht gemeldet wurde.</summary>
    private bool Unterdrueckt(ushort code)
        => code < 128 && ((code < 64 ? _unterdruecktA >> code : _unterdruecktB >> (code - 64)) & 1) != 0;

    /// <summary>
    /// Example: code 70 uses _unterdruecktB with bit 70 &amp; 63 = 6, which is mask 64.
    /// Unterdrueckt reads the same bit by shifting right by 70 − 64 = 6.
    /// </summary>
    private void MerkeUnterdrueckt(ushort code, bool wert)
    {
        // Codes of 128 and above are neither stored nor ever reported as held back.
        if (code >= 128) return;
        var bit = 1UL << (code & 63);
        if (code < 64) _unterdruecktA = wert ? _unterdruecktA | bit : _unterdruecktA & ~bit;
        else _unterdruecktB = wert ? _unterdruecktB | bit : _unterdruecktB & ~bit;
    }

    /// <summary>NSEvent <c>flagsChanged</c> — eine Umschalttaste wurde gedrückt oder losgelassen.</summary>
    internal void Umschalttaste(nint ereignis)
    {
        var code = ObjC.KurzU(ereignis, SelCode);
        var flags = ObjC.U(ereignis, SelFlags);
        // A null result from UmschaltGedrueckt drops the event.
        if (MacEingabe.UmschaltGedrueckt(code, flags) is not { } gedrueckt) return;
        // Modifier key events carry no text and never count as repeats.
        Gib(EingabeEreignis.Taste(gedrueckt, MacEingabe.AusCode(code),
                                  MacEingabe.Modifikatoren(flags), false, Jetzt));
    }

    /// <summary>
    /// Appearance changes are passed on to the host's PruefeSystemDarstellung.
    /// </summary>
    internal void ErscheinungGeaendert() => _host.PruefeSystemDarstellung();

    // ---- Texteingabe -------------------------------------------------------

    /// <summary>Die Einfügemarke der Texteingabe in Bildschirmkoordinaten.</summary>
    internal CGRect CaretAufBildschirm()
    {
        var rahmen = ObjC.Rechteck(_fenster, SelFrame);
        // The frame origin is in AppKit's bottom-left screen space; MacGeometrie combines it with
        // the content height and the caret from _texteingabe.
        var (x, y, breite, hoehe) = MacGeometrie.CaretAufBildschirm(rahmen.Ursprung.X, rahmen.Ursprung.Y,
                                                                     Groesse.Height, _texteingabe.Caret);
        return new CGRect(new CGPoint(x, y), new CGSize(breite, hoehe));
    }
}
