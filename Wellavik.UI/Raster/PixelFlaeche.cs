namespace Wellavik.UI.Raster;

/// <summary>
/// Eine Zeichenfläche in Pixeln: Zeile für Zeile von oben, je Pixel ein <see cref="uint"/> 0xAARRGGBB
/// mit vormultipliziertem Alpha (im Speicher B, G, R, A).
/// </summary>
public sealed class PixelFlaeche
{
    public PixelFlaeche(int breite, int hoehe)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(breite);
        ArgumentOutOfRangeException.ThrowIfNegative(hoehe);
        Breite = breite;
        Hoehe = hoehe;
        Pixel = new uint[breite * hoehe];
    }

    public int Breite { get; }

    public int Hoehe { get; }

    /// <summary>Die Pixel, <see cref="Breite"/> je Zeile.</summary>
    public uint[] Pixel { get; }

    /// <summary>Die ganze Fläche als Rechteck.</summary>
    public PixelRechteck Gesamt => new(0, 0, Breite, Hoehe);
}
