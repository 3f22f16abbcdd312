using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Die Messlehre der AppKit-Welt, ohne Laufzeit und Fenster prüfbar.
/// Wellavik misst von oben, AppKit von unten.
/// </summary>
internal static class MacGeometrie
{
    /// <summary>Wellavik-Position (oben links, im Inhaltsbereich) nach Cocoa-Rechteck in Bildschirmkoordinaten.</summary>
    public static (double X, double Y, double Breite, double Hoehe) CaretAufBildschirm(
        double inhaltX, double inhaltY, double inhaltHoehe, Rect caret)
    {
        // Non-finite inputs are treated as 0, and width and height are at least 1 so the rectangle
        // is never empty.
        var x = Endlich(caret.X);
        var y = Endlich(caret.Y);
        var breite = Math.Max(Endlich(caret.Width), 1);
        var hoehe = Math.Max(Endlich(caret.Height), 1);
        var basis = Endlich(inhaltHoehe);
        // Flips to bottom-up: the caret bottom edge, y + height, is measured from the content
        // bottom; e.g. content height 500, caret y 100 and height 20 give y 380 above the content
        // origin.
        return (Endlich(inhaltX) + x, Endlich(inhaltY) + basis - (y + hoehe), breite, hoehe);
    }

    /// <summary>
    /// Cocoas Inhaltsrahmen (untere linke Ecke, aufsteigende y-Achse) als Kuonens Fensterort
    /// (obere linke Ecke, absteigende y-Achse) gegen den Hauptschirm.
    /// </summary>
    public static Point LageAusRahmen(double rahmenX, double rahmenY, double inhaltHoehe, double bildschirmHoehe)
        => new(Endlich(rahmenX), Endlich(bildschirmHoehe) - (Endlich(rahmenY) + Endlich(inhaltHoehe)));

    /// <summary>
    /// Rahmenanteile sind an die Stilmaske gebunden und deshalb aus Rahmen minus Inhalt abzuleiten,
    /// nicht zu raten. Das Ergebnis ist der Ort der Fensterecke oben links in Cocoa-Bildschirmkoordinaten.
    /// </summary>
    public static (double X, double Y) RahmenObenLinks(Point lage, double rahmenHoehe, double inhaltHoehe, double bildschirmHoehe)
    {
        // The frame part below the content comes from frame height minus content height, never
        // negative.
        var unten = Math.Max(Endlich(rahmenHoehe) - Endlich(inhaltHoehe), 0);
        // Flips the top-down y back to bottom-up against the main screen height and adds the part
        // below the content.
        return (Endlich(lage.X), Endlich(bildschirmHoehe) - Endlich(lage.Y) + unten);
    }

    private static double Endlich(double wert) => double.IsFinite(wert) ? wert : 0;
}
