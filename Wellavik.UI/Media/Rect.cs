namespace Wellavik.UI.Media;

/// <summary>Ein Rechteck in geräteunabhängigen Einheiten, Ursprung oben links.</summary>
public readonly record struct Rect(double X, double Y, double Width, double Height)
{
    /// <summary>Wahr, wenn das Rechteck keine Fläche hat.</summary>
    public bool IsEmpty => !(Width > 0 && Height > 0);
}
