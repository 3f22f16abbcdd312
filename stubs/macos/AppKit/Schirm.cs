// Stand-in for macOS: the screen and the system look. NSScreen, NSAppearance, NSColor,
// NSColorSpace, NSWorkspace, and the Bedienung commands that change them.
namespace MacErsatz;

/// <summary>Eine NSColor in sRGB, Anteile 0 bis 1.</summary>
public sealed class Farbwert : Objekt
{
    public double R, G, B;

    /// <summary>Eine neue NSColor, autoreleased.</summary>
    public static nint Neu(double r, double g, double b)
    {
        var f = Laufzeit.Neu<Farbwert>("NSColor");
        (f.R, f.G, f.B) = (r, g, b);
        return Laufzeit.Spaeter(f.Adresse);
    }
}

/// <summary>Der eine Bildschirm und das Aussehen des Systems.</summary>
public static class Schirm
{
    /// <summary>Größe des Hauptbildschirms in Punkten; oben liegt eine Menüleiste.</summary>
    public const double Breite = 1440, Hoehe = 900, Menueleiste = 24;
    public static double Skalierung = 1;
    public static bool Dunkel, Kontrast, Ruhig;
    /// <summary>Die Akzentfarbe; anfangs das Systemblau.</summary>
    public static (double R, double G, double B) Akzent = Systemblau;
    private static (double, double, double) Systemblau => (0, 122 / 255.0, 1);
    private static nint _schirm, _srgb, _arbeitsplatz;

    public static Rechteck Rahmen => new(0, 0, Breite, Hoehe);
    /// <summary>Ein gezoomtes Fenster füllt den Bildschirm unter der Menüleiste.</summary>
    public static Rechteck Zoomrahmen => new(0, 0, Breite, Hoehe - Menueleiste);

    internal static void Baue()
    {
        var s = Laufzeit.Klasse("NSScreen", "NSObject");
        s.Meta.Gib("screens", (k, a) => Laufzeit.Feld(_schirm != 0 ? _schirm : _schirm = Laufzeit.Neu("NSScreen")));
        s.Gib("frame", (k, a) => Rahmen);

        Laufzeit.Klasse("NSAppearance", "NSObject")
            .Gib("name", (k, a) => Laufzeit.Text(Dunkel ? "NSAppearanceNameDarkAqua" : "NSAppearanceNameAqua"));

        var c = Laufzeit.Klasse<Farbwert>("NSColor", "NSObject");
        c.Meta.Gib("controlAccentColor", (k, a) => Farbwert.Neu(Akzent.R, Akzent.G, Akzent.B));
        c.Gib("colorUsingColorSpace:", (k, a) => k);
        c.Gib("redComponent", (k, a) => Laufzeit.Von<Farbwert>(k).R);
        c.Gib("greenComponent", (k, a) => Laufzeit.Von<Farbwert>(k).G);
        c.Gib("blueComponent", (k, a) => Laufzeit.Von<Farbwert>(k).B);

        Laufzeit.Klasse("NSColorSpace", "NSObject")
            .Meta.Gib("sRGBColorSpace", (k, a) => _srgb != 0 ? _srgb : _srgb = Laufzeit.Neu("NSColorSpace"));

        var w = Laufzeit.Klasse("NSWorkspace", "NSObject");
        w.Meta.Gib("sharedWorkspace", (k, a) => _arbeitsplatz != 0 ? _arbeitsplatz : _arbeitsplatz = Laufzeit.Neu("NSWorkspace"));
        w.Gib("accessibilityDisplayShouldIncreaseContrast", (k, a) => Kontrast);
        w.Gib("accessibilityDisplayShouldReduceMotion", (k, a) => Ruhig);
    }

    /// <summary>
    /// <c>erscheinung dunkel|hell [akzent R G B] [kontrast] [ruhig]</c>, Farbanteile 0 bis 255;
    /// was fehlt, gilt als aus bzw. Systemblau. Jede Ansicht erfährt es.
    /// </summary>
    [Befehl("erscheinung")]
    private static void Erscheinung(string[] w)
    {
        if (w[0] is not ("dunkel" or "hell")) throw new FormatException();
        (Dunkel, Akzent, Kontrast, Ruhig) = (w[0] == "dunkel", Systemblau, false, false);
        for (var i = 1; i < w.Length; i++)
        {
            if (w[i] == "akzent")
            {
                Akzent = (AppKit.Zahl(w[i + 1]) / 255, AppKit.Zahl(w[i + 2]) / 255, AppKit.Zahl(w[i + 3]) / 255);
                i += 3;
            }
            else if (w[i] == "kontrast") Kontrast = true;
            else if (w[i] == "ruhig") Ruhig = true;
            else throw new FormatException();
        }
        Laufzeit.Zeige("Erscheinung " + string.Join(' ', w));
        foreach (var f in Fenster.Alle.ToArray())
            if (f.Inhalt != 0) Ansicht.Erscheinung(f.Inhalt);
    }

    /// <summary><c>skalierung F</c>: der Bildschirm bekommt einen anderen Maßstab.</summary>
    [Befehl("skalierung")]
    private static void Skaliere(string[] w)
    {
        Skalierung = AppKit.Zahl(w[0]);
        Laufzeit.Zeige("Skalierung " + AppKit.Z(Skalierung));
        foreach (var f in Fenster.Alle.ToArray()) Fenster.Melde(f, "windowDidChangeBackingProperties:");
    }
}
