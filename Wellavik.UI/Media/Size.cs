namespace Wellavik.UI.Media;

/// <summary>Eine Größe in geräteunabhängigen Einheiten.</summary>
public readonly record struct Size(double Width, double Height);
