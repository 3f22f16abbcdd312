namespace Wellavik.UI.Dienste;

/// <summary>Die Webansicht des Systems im Fenster.</summary>
public interface IWebAnsicht : ISystemansicht
{
    event Action? Geladen;

    event Action<string>? Fehler;

    void Lade(Uri adresse);
}
