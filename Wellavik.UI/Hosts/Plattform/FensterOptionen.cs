using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>Was ein neues Fenster braucht: Titel und Größe des Inhalts in geräteunabhängigen Einheiten.</summary>
public sealed class FensterOptionen(string? titel, double breite, double hoehe)
{
    /// <summary>Die kleinste Kantenlänge.</summary>
    private const double Kleinste = 1;

    /// <summary>
    /// Die größte Kantenlänge: 16384 ist die größte Textur, die übliche Grafikhardware annimmt, und
    /// hält auch bei Skalierung 2 die Pixelzahl einer Fläche im Bereich von <see cref="int"/>.
    /// </summary>
    private const double Groesste = 16384;

    public string? Titel { get; } = titel;

    /// <summary>
    /// Die Größe, die ein Host wirklich verwendet: nicht endliche Werte und solche bis 0 werden zur
    /// kleinsten Kantenlänge, zu große zur größten.
    /// </summary>
    public Size BegrenzteGroesse => new(Begrenze(breite), Begrenze(hoehe));

    private static double Begrenze(double wert) => double.IsFinite(wert) ? Math.Clamp(wert, Kleinste, Groesste) : Kleinste;
}
