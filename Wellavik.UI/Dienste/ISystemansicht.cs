using Wellavik.UI.Media;

namespace Wellavik.UI.Dienste;

/// <summary>Eine Ansicht des Systems (Webinhalt, Medien), die im Fenster liegt.</summary>
public interface ISystemansicht : IDisposable
{
    /// <summary>
    /// Setzt die ganze Lage und den sichtbaren Ausschnitt davon, beide im Fensterinhalt; <paramref name="zeigen"/>
    /// = false verbirgt die Ansicht. Nach Dispose ohne Wirkung.
    /// </summary>
    void SetzeLage(Rect lage, Rect sichtbar, bool zeigen);
}
