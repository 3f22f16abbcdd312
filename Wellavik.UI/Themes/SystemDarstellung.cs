using Wellavik.UI.Media;

namespace Wellavik.UI.Themes;

/// <summary>
/// Die Darstellung, die das System vorgibt: Akzentfarbe, dunkel oder hell, hoher Kontrast, Systemschrift,
/// ihre Größe (null = unbekannt) und ob Bewegungen gemindert werden sollen.
/// </summary>
public readonly record struct SystemDarstellung(
    Color Akzent,
    bool Dunkel,
    bool HoherKontrast,
    string Schrift,
    double? Schriftgroesse,
    bool BewegungGemindert);
