using Wellavik.UI.Media;

namespace Wellavik.UI.Dienste;

/// <summary>Nimmt eine Farbe vom Bildschirm.</summary>
public interface IPipette
{
    bool KannWaehlen { get; }

    /// <summary>Die gewählte Farbe; null, wenn nichts gewählt wurde oder schon eine Wahl läuft.</summary>
    Task<Color?> WaehleAsync(CancellationToken abbruch = default);
}
