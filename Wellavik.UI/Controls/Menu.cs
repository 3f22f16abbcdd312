namespace Wellavik.UI.Controls;

/// <summary>Ein Menü: die obersten Einträge, bei einer Menüleiste je einer pro Leistenmenü.</summary>
public sealed class Menu
{
    public List<MenuItem> Items { get; } = [];
}

/// <summary>Ein Menüeintrag: Text, Zustand, Befehl und Untermenü, oder ein Trenner.</summary>
public sealed class MenuItem
{
    private static int _letzteId;

    /// <summary>Eindeutig je Eintrag und fest, solange er lebt; 0 kommt nie vor.</summary>
    internal int Id { get; } = Interlocked.Increment(ref _letzteId);

    public string Header { get; set; } = "";

    public bool IsEnabled { get; set; } = true;

    public bool IsCheckable { get; set; }

    public bool IsChecked { get; set; }

    /// <summary>Ein Trenner zeigt nur eine Linie; Text, Befehl und Untermenü gelten dann nicht.</summary>
    public bool IstTrenner { get; set; }

    /// <summary>Läuft, wenn der Eintrag gewählt wird.</summary>
    public Action? Command { get; set; }

    /// <summary>Das Untermenü; leer bei einem Blatt.</summary>
    public List<MenuItem> Items { get; } = [];
}
