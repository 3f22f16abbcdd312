using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Plattform;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Die Zuordnung der Zeigerarten zu AppKit-Zeigern und ihre Maße.
/// </summary>
internal static class MacCursor
{
    /// <summary>
    /// Der NSCursor-Selektor für eine Zeigerart, oder keiner, wenn der Zeiger verborgen wird.
    /// </summary>
    public static string? Selektor(CursorArt art) => art switch
    {
        CursorArt.Text => "IBeamCursor",
        CursorArt.Hand => "pointingHandCursor",
        CursorArt.Kreuz => "crosshairCursor",
        CursorArt.Verboten => "operationNotAllowedCursor",
        CursorArt.Greifen => "openHandCursor",
        CursorArt.GroesseNordSued => "resizeUpDownCursor",
        CursorArt.GroesseWestOst => "resizeLeftRightCursor",
        CursorArt.Keiner => null,
        _ => "arrowCursor",
    };

    /// <summary>
    /// Größe und Hotspot des Zeigers in geräteunabhängigen Einheiten; ohne Bild eins mal eins ohne Versatz.
    /// </summary>
    public static (double B, double H, double X, double Y) Masse(Cursor cursor, double skalierung)
    {
        if (cursor.Bild is not { } bild)
        {
            // Without an image, the cursor is one unit square with its hotspot at the origin.
            return (1, 1, 0, 0);
        }
        // The scale is clamped before use as a divisor. Example: a 64-pixel image at scale 2 gives
        // 32 units, and a hotspot at pixel 10 gives 5.
        double g = Plattformmass.Begrenze(skalierung);
        return (bild.PixelWidth / g, bild.PixelHeight / g, cursor.HotspotX / g, cursor.HotspotY / g);
    }
}
