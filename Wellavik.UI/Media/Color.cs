namespace Wellavik.UI.Media;

/// <summary>Eine Farbe aus Alpha, Rot, Grün und Blau, je ein Byte.</summary>
public readonly record struct Color(byte A, byte R, byte G, byte B)
{
    /// <summary>Eine deckende Farbe aus Rot, Grün und Blau.</summary>
    public static Color FromRgb(byte r, byte g, byte b) => new(255, r, g, b);
}
