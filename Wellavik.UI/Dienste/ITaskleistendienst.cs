using Wellavik.UI.Controls;

namespace Wellavik.UI.Dienste;

/// <summary>Zeigt Symbole im Statusbereich des Systems; vom Host bereitgestellt.</summary>
public interface ITaskleistendienst
{
    /// <summary>Zeigt das Symbol oder frischt Bild, Tipp und Menü auf.</summary>
    void Zeige(TrayIcon symbol);
}
