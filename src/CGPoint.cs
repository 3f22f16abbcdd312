namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Ein Punkt in CoreGraphics-Koordinaten.
/// </summary>
internal record struct CGPoint(double X, double Y);
