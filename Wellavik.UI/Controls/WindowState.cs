namespace Wellavik.UI.Controls;

/// <summary>Der Zustand eines Fensters. Fullscreen muss der letzte Wert bleiben: Hosts prüfen damit den Bereich.</summary>
public enum WindowState
{
    Normal = 0,
    Minimized,
    Maximized,
    Fullscreen,
}
