using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Übersetzung der macOS-Darstellungsumgebung (Erscheinung, Akzentfarbe, Systemschrift).
/// </summary>
internal static class MacDarstellung
{
    /// <summary>Familienname der macOS-Systemschrift.</summary>
    public const string Systemschrift = "SF Pro";

    /// <summary>Aus dem Namen, nicht aus Farben gerechnet: <c>NSAppearanceNameDarkAqua</c> und
    /// Verwandte enthalten <c>Dark</c>. <c>null</c> gilt als hell.</summary>
    public static bool IstDunkel(string? erscheinung)
        => erscheinung is not null && erscheinung.Contains("Dark", StringComparison.Ordinal);

    /// <summary>
    /// Akzentfarbe aus sRGB-Anteilen zwischen 0 und 1; bei ungültigen Werten das Systemblau.
    /// </summary>
    public static Color Akzent(double r, double g, double b)
    {
        // Values outside 0 to 1 are clamped first, e.g. 1.2 gives 255 and 0.5 rounds to 128.
        static byte Byte(double anteil) => (byte)Math.Round(Math.Clamp(anteil, 0, 1) * 255);
        // Any NaN or infinite component replaces the whole colour with the fallback blue, not just
        // that channel.
        if (!double.IsFinite(r) || !double.IsFinite(g) || !double.IsFinite(b))
            return Color.FromRgb(0x00, 0x7A, 0xFF);
        return Color.FromRgb(Byte(r), Byte(g), Byte(b));
    }
}
