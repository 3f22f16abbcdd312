namespace Wellavik.UI.Automation;

/// <summary>Zustände eines Elements. Die Werte sind fest: Hosts prüfen die Bits als Zahlen.</summary>
[Flags]
public enum AutomationZustand
{
    Keiner = 0,
    /// <summary>Das Element ist bedienbar.</summary>
    Aktiv = 1,
    /// <summary>Ein Eingabefeld mit mehreren Zeilen.</summary>
    Mehrzeilig = 2,
    /// <summary>Die Liste eines Kombinations- oder Suchfelds ist offen.</summary>
    Offen = 4,
    /// <summary>Das Element ist ausgewählt (Zeile, Eintrag).</summary>
    Gewaehlt = 8,
    /// <summary>Ein Funkschalter oder Reiterkopf ist gesetzt.</summary>
    Markiert = 16,
}
