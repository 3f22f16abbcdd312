namespace Wellavik.UI.Media;

/// <summary>Ein Punkt in geräteunabhängigen Einheiten.</summary>
public readonly record struct Point(double X, double Y);
