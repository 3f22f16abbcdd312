using Wellavik.UI.Dienste;
using Wellavik.UI.Media;

namespace Wellavik.UI.Controls;

/// <summary>Ein Symbol im Statusbereich des Systems (Taskleiste, Menüleiste), mit Tipp, Menü und Klick.</summary>
public sealed class TrayIcon
{
    /// <summary>Der Dienst des Hosts, der die Symbole zeigt; der Host setzt ihn beim Start.</summary>
    public static ITaskleistendienst? Dienst { get; set; }

    public Bitmap? Bild { get; set; }

    public string Tipp { get; set; } = "";

    public Menu? Menue { get; set; }

    public event Action? Klick;

    /// <summary>Zeigt das Symbol oder frischt es nach Änderungen auf.</summary>
    public void Zeige() => Dienst?.Zeige(this);

    /// <summary>Vom Dienst des Hosts gerufen, wenn das Symbol angeklickt wird.</summary>
    public void MeldeKlick() => Klick?.Invoke();
}
