using Wellavik.UI.Controls;

namespace Wellavik.UI.Dienste;

/// <summary>Das Hauptmenü eines Fensters.</summary>
public interface IMenueleiste
{
    /// <summary>Wahr, wenn das System das Menü selbst zeigt (macOS) und das Fenster keine Leiste zeichnen soll.</summary>
    bool HatSystemleiste { get; }

    void SetzeMenue(Menu? menue);
}
