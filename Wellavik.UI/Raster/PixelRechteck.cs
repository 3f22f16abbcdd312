namespace Wellavik.UI.Raster;

/// <summary>Ein Rechteck in Pixeln, Ursprung oben links.</summary>
public readonly record struct PixelRechteck(int X, int Y, int Breite, int Hoehe);
