// Stand-in for macOS: NSWindow. Geometry, the key window, window states, closing, the delegate
// notifications, the screen lines of windows, and the window commands of the Bedienung.
namespace MacErsatz;

/// <summary>Ein NSWindow. Der Rahmen liegt in Bildschirmkoordinaten (Ursprung unten links).</summary>
public sealed class FensterZustand : Objekt
{
    public const nuint VollbildBit = 1 << 14;
    public int Nummer;
    public string Titel = "";
    public Rechteck Rahmen, VorZoom, VorVollbild;
    public nuint Stil;
    public nint Inhalt, Delegat, Eltern;
    public bool Sichtbar, Geschlossen, Minimiert, Gezoomt, MausBewegung;

    public bool Vollbild => (Stil & VollbildBit) != 0;
    /// <summary>Die Höhe der Titelleiste: keine im Vollbild und ohne Titel-Stil.</summary>
    public double Leiste => Vollbild || (Stil & 1) == 0 ? 0 : Fenster.Titelleiste;
    public double InhaltHoehe => Rahmen.Hoehe - Leiste;

    protected internal override void Freigeben()
    {
        Fenster.Vergiss(this);
        Laufzeit.Lass(Inhalt);
    }
}

public static class Fenster
{
    public const double Titelleiste = 28;
    /// <summary>Die offenen Fenster in der Reihenfolge ihres Entstehens.</summary>
    public static readonly List<FensterZustand> Alle = [];
    /// <summary>Die gezeigten Fenster, das vorderste zuerst.</summary>
    public static readonly List<FensterZustand> Ordnung = [];
    private static FensterZustand? _vorne;
    private static int _zaehler;

    /// <summary>Das Schlüsselfenster, sonst das zuletzt nach vorne geholte.</summary>
    public static FensterZustand? Vorderstes => _vorne ?? Ordnung.FirstOrDefault();

    public static FensterZustand Von(nint fenster) => Laufzeit.Von<FensterZustand>(fenster);

    internal static void Baue()
    {
        var k = Laufzeit.Klasse<FensterZustand>("NSWindow", "NSResponder");
        k.Gib("initWithContentRect:styleMask:backing:defer:", (s, a) =>
        {
            var f = Von(s);
            (f.Nummer, f.Stil) = (++_zaehler, (nuint)a.A);
            var r = a.Rechteck;
            f.Rahmen = new Rechteck(r.X, r.Y, r.Breite, r.Hoehe + f.Leiste);
            Alle.Add(f);
            return s;
        });
        // The flag is ignored here, so a closed window is never released by closing; AppKit
        // releases a window on close when this flag is set.
        k.Tu("setReleasedWhenClosed:", (s, a) => { });
        k.Tu("setContentView:", (s, a) =>
        {
            var f = Von(s);
            AppKit.Halte(ref f.Inhalt, a.A);
            Ansicht.Von(a.A).Fenster = s;
            PasseInhaltAn(f);
        });
        k.Tu("setDelegate:", (s, a) => Von(s).Delegat = a.A);
        // Collection behaviour is dropped in this stub; in AppKit it decides how the window takes
        // part in Spaces and full screen.
        k.Tu("setCollectionBehavior:", (s, a) => { });
        k.Tu("setAcceptsMouseMovedEvents:", (s, a) => Von(s).MausBewegung = (byte)a.A != 0);
        k.Tu("setTitle:", (s, a) => SetzeTitel(Von(s), Laufzeit.LiesText(a.A) ?? ""));
        k.Gib("backingScaleFactor", (s, a) => Schirm.Skalierung);
        k.Gib("frame", (s, a) => Von(s).Rahmen);
        k.Gib("contentRectForFrameRect:", (s, a) =>
        {
            var r = a.Rechteck;
            return new Rechteck(r.X, r.Y, r.Breite, r.Hoehe - Von(s).Leiste);
        });
        k.Gib("styleMask", (s, a) => (nint)Von(s).Stil);
        k.Gib("isZoomed", (s, a) => Von(s).Gezoomt);
        k.Gib("isMiniaturized", (s, a) => Von(s).Minimiert);
        k.Tu("center", (s, a) =>
        {
            var r = Von(s).Rahmen;
            // This stub centres the frame exactly in both directions; AppKit's center places the
            // window centred horizontally but somewhat above the middle vertically.
            Aendere(Von(s), new Rechteck((Schirm.Breite - r.Breite) / 2, (Schirm.Hoehe - r.Hoehe) / 2, r.Breite, r.Hoehe));
        });
        k.Tu("setContentSize:", (s, a) => SetzeGroesse(Von(s), a.F0, a.F1));
        k.Tu("setFrameTopLeftPoint:", (s, a) =>
        {
            var r = Von(s).Rahmen;
            Aendere(Von(s), new Rechteck(a.F0, a.F1 - r.Hoehe, r.Breite, r.Hoehe));
        });
        k.Tu("makeKeyAndOrderFront:", (s, a) => NachVorne(Von(s)));
        k.Tu("performClose:", (s, a) => FrageSchliessen(Von(s)));
        k.Tu("close", (s, a) => Schliesse(Von(s)));
        k.Tu("miniaturize:", (s, a) => Minimiere(Von(s), true));
        k.Tu("deminiaturize:", (s, a) => Minimiere(Von(s), false));
        k.Tu("zoom:", (s, a) => Zoome(Von(s)));
        k.Tu("toggleFullScreen:", (s, a) => Vollbild(Von(s)));
        k.Gib("parentWindow", (s, a) => Von(s).Eltern);
        // The ordering argument is ignored and only the parent is recorded; AppKit also orders the
        // child above or below its parent and moves it along when the parent moves.
        k.Tu("addChildWindow:ordered:", (s, a) => Von(a.A).Eltern = s);
        k.Tu("removeChildWindow:", (s, a) => Von(a.A).Eltern = 0);
    }

    // ---- Zeilen und Mitteilungen ----------------------------------------------

    public static void Zeile(FensterZustand f, string text) => Laufzeit.Zeige($"Fenster {f.Nummer} {text}");

    public static string Groesse(FensterZustand f) => AppKit.Z(f.Rahmen.Breite, f.InhaltHoehe, 'x');

    /// <summary>Die obere linke Ecke des Inhalts, vom oberen linken Rand des Bildschirms gemessen.</summary>
    public static string Lage(FensterZustand f) => AppKit.Z(f.Rahmen.X, Schirm.Hoehe - f.Rahmen.Y - f.InhaltHoehe);

    /// <summary>Ein Rechteck in Fensterkoordinaten als „X,Y BxH“, gezählt wie die Bedienung (Inhalt oben links 0,0).</summary>
    public static string Text(FensterZustand f, Rechteck r)
        => $"{AppKit.Z(r.X, f.InhaltHoehe - r.Y - r.Hoehe)} {AppKit.Z(r.Breite, r.Hoehe, 'x')}";

    /// <summary>Die Stelle X Y der Bedienung (Inhalt oben links 0,0) in Fensterkoordinaten.</summary>
    public static Punkt AusBedienung(FensterZustand f, string[] w) => new(AppKit.Zahl(w[0]), f.InhaltHoehe - AppKit.Zahl(w[1]));

    public static void Melde(FensterZustand f, string sel) => AppKit.Melde(f.Delegat, sel, f.Adresse);

    // ---- Geometrie -------------------------------------------------------------

    /// <summary>
    /// Setzt den Rahmen, passt die Inhaltsansicht an, zeigt Größe und Lage, wenn sie sich ändern,
    /// und meldet windowDidResize: und windowDidMove:.
    /// </summary>
    public static void Aendere(FensterZustand f, Rechteck neu, Action? vorher = null)
    {
        var (alt, groesse, lage) = (f.Rahmen, Groesse(f), Lage(f));
        vorher?.Invoke();
        f.Rahmen = neu;
        PasseInhaltAn(f);
        var gewachsen = Groesse(f) != groesse;
        if (f.Sichtbar && gewachsen) Zeile(f, "Groesse " + Groesse(f));
        if (f.Sichtbar && Lage(f) != lage) Zeile(f, "Lage " + Lage(f));
        if (gewachsen) Melde(f, "windowDidResize:");
        if (neu.X != alt.X || neu.Y != alt.Y) Melde(f, "windowDidMove:");
    }

    private static void PasseInhaltAn(FensterZustand f)
    {
        if (f.Inhalt != 0) Ansicht.Von(f.Inhalt).Rahmen = new Rechteck(0, 0, f.Rahmen.Breite, f.InhaltHoehe);
    }

    /// <summary>Neue Inhaltsgröße; die obere linke Ecke bleibt, wo sie ist.</summary>
    public static void SetzeGroesse(FensterZustand f, double breite, double hoehe)
    {
        var r = f.Rahmen;
        var h = hoehe + f.Leiste;
        Aendere(f, new Rechteck(r.X, r.Y + r.Hoehe - h, breite, h), () => f.Gezoomt = false);
    }

    /// <summary>Setzt die obere linke Ecke des Inhalts, gemessen wie <see cref="Lage"/>.</summary>
    public static void SetzeLage(FensterZustand f, double x, double y)
        => Aendere(f, new Rechteck(x, Schirm.Hoehe - y - f.InhaltHoehe, f.Rahmen.Breite, f.Rahmen.Hoehe));

    private static void Zoome(FensterZustand f)
    {
        Zeile(f, f.Gezoomt ? "nicht mehr gezoomt" : "gezoomt");
        if (!f.Gezoomt) f.VorZoom = f.Rahmen;
        Aendere(f, f.Gezoomt ? f.VorZoom : Schirm.Zoomrahmen, () => f.Gezoomt = !f.Gezoomt);
    }

    private static void Vollbild(FensterZustand f)
    {
        var an = !f.Vollbild;
        Zeile(f, an ? "Vollbild" : "Vollbild aus");
        if (an) f.VorVollbild = f.Rahmen;
        Aendere(f, an ? Schirm.Rahmen : f.VorVollbild, () => f.Stil ^= FensterZustand.VollbildBit);
        // Only the did-enter and did-exit messages reach the delegate, at once and without
        // animation; AppKit also sends windowWillEnterFullScreen: and windowWillExitFullScreen:
        // before the change.
        Melde(f, an ? "windowDidEnterFullScreen:" : "windowDidExitFullScreen:");
    }

    // ---- Zeigen, Schlüsselfenster, Zustände, Schließen -----------------------------

    private static void SetzeTitel(FensterZustand f, string titel)
    {
        if (titel == f.Titel) return;
        f.Titel = titel;
        if (f.Sichtbar) Zeile(f, $"Titel \"{titel}\"");
    }

    public static void NachVorne(FensterZustand f)
    {
        if (f.Geschlossen) return;
        if (!f.Sichtbar)
        {
            f.Sichtbar = true;
            Zeile(f, $"zeigt \"{f.Titel}\" {Groesse(f)} bei {Lage(f)}");
        }
        Ordnung.Remove(f);
        Ordnung.Insert(0, f);
        if (f.Minimiert) Minimiere(f, false);
        else PruefeVorne();
    }

    /// <summary>Das vorderste nicht minimierte Fenster wird Schlüsselfenster; beide erfahren es.</summary>
    private static void PruefeVorne()
    {
        var neu = Ordnung.FirstOrDefault(f => !f.Minimiert);
        if (neu == _vorne) return;
        var alt = _vorne;
        _vorne = neu;
        if (alt is { Geschlossen: false }) Melde(alt, "windowDidResignKey:");
        if (neu is null) return;
        Zeile(neu, "vorne");
        Melde(neu, "windowDidBecomeKey:");
    }

    public static void Minimiere(FensterZustand f, bool ja)
    {
        if (f.Minimiert == ja || f.Geschlossen) return;
        f.Minimiert = ja;
        if (!ja) { Ordnung.Remove(f); Ordnung.Insert(0, f); }
        Zeile(f, ja ? "minimiert" : "wiederhergestellt");
        Melde(f, ja ? "windowDidMiniaturize:" : "windowDidDeminiaturize:");
        PruefeVorne();
    }

    /// <summary>Wie der Schließknopf: erst windowShouldClose:, dann close.</summary>
    public static void FrageSchliessen(FensterZustand f)
    {
        if (f.Geschlossen) return;
        if (Laufzeit.Versteht(f.Delegat, "windowShouldClose:")
            && !Laufzeit.SendeJa(f.Delegat, "windowShouldClose:", f.Adresse)) return;
        Schliesse(f);
    }

    /// <summary>
    /// Schließt das Fenster; windowWillClose: geht noch in diesem Aufruf hinaus. Das Objekt bleibt
    /// gültig, bis der Aufrufer seinen Pool leert.
    /// </summary>
    public static void Schliesse(FensterZustand f)
    {
        if (f.Geschlossen) return;
        f.Geschlossen = true;
        Alle.Remove(f);
        Ordnung.Remove(f);
        if (f.Sichtbar) Zeile(f, "geschlossen");
        Melde(f, "windowWillClose:");
        PruefeVorne();
    }

    internal static void Vergiss(FensterZustand f)
    {
        Alle.Remove(f);
        Ordnung.Remove(f);
        if (_vorne == f) _vorne = null;
    }

    private static string Zustand(FensterZustand f)
        => !f.Sichtbar ? "verborgen" : f.Minimiert ? "minimiert" : f.Vollbild ? "Vollbild" : f.Gezoomt ? "gezoomt" : "normal";

    // ---- Bedienung ----------------------------------------------------------------

    /// <summary>Das vorderste Fenster für einen Befehl, oder eine Zeile, dass es keines gibt.</summary>
    internal static void MitVorderstem(Action<FensterZustand> tu)
    {
        if (Vorderstes is { } f) tu(f);
        else Laufzeit.Zeige("kein Fenster");
    }

    [Befehl("schliessen")]
    private static void Schliessen(string[] w) => MitVorderstem(FrageSchliessen);

    [Befehl("groesse")]
    private static void Groesse(string[] w) => MitVorderstem(f => SetzeGroesse(f, AppKit.Zahl(w[0]), AppKit.Zahl(w[1])));

    [Befehl("lage")]
    private static void Lage(string[] w) => MitVorderstem(f => SetzeLage(f, AppKit.Zahl(w[0]), AppKit.Zahl(w[1])));

    [Befehl("minimieren")]
    private static void Minimieren(string[] w) => MitVorderstem(f => Minimiere(f, true));

    /// <summary>Holt ein minimiertes Fenster zurück, sonst verlässt das vorderste Vollbild oder Zoom.</summary>
    [Befehl("wiederherstellen")]
    private static void Wiederherstellen(string[] w)
    {
        if (Ordnung.FirstOrDefault(f => f.Minimiert) is { } m) { Minimiere(m, false); return; }
        MitVorderstem(f =>
        {
            if (f.Vollbild) Vollbild(f);
            else if (f.Gezoomt) Zoome(f);
        });
    }

    [Befehl("zoomen")]
    private static void Zoomen(string[] w) => MitVorderstem(Zoome);

    [Befehl("vollbild")]
    private static void Vollbild(string[] w) => MitVorderstem(Vollbild);

    [Befehl("vorne")]
    private static void Vorne(string[] w)
    {
        var n = int.Parse(w[0]);
        if (Alle.FirstOrDefault(f => f.Nummer == n) is { } f) NachVorne(f);
        else Laufzeit.Zeige($"kein Fenster {n}");
    }

    [Befehl("zeige fenster")]
    private static void ZeigeFenster(string[] w)
    {
        if (Alle.Count == 0) Laufzeit.Zeige("keine Fenster");
        foreach (var f in Alle)
            Zeile(f, $"\"{f.Titel}\" {Groesse(f)} bei {Lage(f)} {Zustand(f)}{(f == _vorne ? " vorne" : "")}"
                + (f.Eltern != 0 ? $" ueber Fenster {Von(f.Eltern).Nummer}" : ""));
    }
}
