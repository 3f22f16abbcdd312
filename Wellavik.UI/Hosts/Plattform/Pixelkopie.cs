using Wellavik.UI.Raster;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>Kopiert Bereiche einer Pixelfläche in den Pixelpuffer eines Systems.</summary>
public static class Pixelkopie
{
    /// <summary>
    /// Kopiert <paramref name="bereich"/> der Fläche an dieselbe Stelle im Ziel, beschnitten auf
    /// Fläche und Ziel. Das Ziel hat dasselbe Pixelformat und <paramref name="zielBreite"/> Pixel je
    /// Zeile. Mit <paramref name="spiegeln"/> liegen die Zeilen im Ziel von unten nach oben.
    /// </summary>
    public static void Kopiere(PixelFlaeche quelle, PixelRechteck bereich, Span<uint> ziel,
                               int zielBreite, int zielHoehe, bool spiegeln)
    {
        int links = Math.Max(bereich.X, 0), oben = Math.Max(bereich.Y, 0);
        int rechts = (int)Math.Min((long)bereich.X + bereich.Breite, Math.Min(quelle.Breite, zielBreite));
        int unten = (int)Math.Min((long)bereich.Y + bereich.Hoehe, Math.Min(quelle.Hoehe, zielHoehe));
        int breite = rechts - links;
        if (breite <= 0) return;
        for (int y = oben; y < unten; y++)
        {
            int zielZeile = spiegeln ? zielHoehe - 1 - y : y;
            quelle.Pixel.AsSpan(y * quelle.Breite + links, breite)
                  .CopyTo(ziel.Slice(zielZeile * zielBreite + links, breite));
        }
    }
}
