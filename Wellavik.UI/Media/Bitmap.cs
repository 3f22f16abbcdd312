namespace Wellavik.UI.Media;

/// <summary>
/// Ein Bild aus Pixeln, Zeile für Zeile von oben, je Pixel ein <see cref="uint"/> 0xAARRGGBB mit
/// vormultipliziertem Alpha; dient als Zeiger- und Statusbild.
/// </summary>
public sealed class Bitmap(int pixelWidth, int pixelHeight, uint[] pixel)
{
    public int PixelWidth { get; } = pixelWidth;

    public int PixelHeight { get; } = pixelHeight;

    public uint[] Pixel { get; } = pixel;
}
