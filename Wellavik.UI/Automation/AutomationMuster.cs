namespace Wellavik.UI.Automation;

/// <summary>Was sich an einem Element bedienen lässt. Die Werte sind fest: Hosts prüfen die Bits als Zahlen.</summary>
[Flags]
public enum AutomationMuster
{
    Keines = 0,
    /// <summary>Lässt sich auslösen (Schaltfläche).</summary>
    Aufrufen = 1,
    /// <summary>Hat einen Umschaltzustand (Ankreuzfeld).</summary>
    Umschalter = 2,
    /// <summary>Lässt sich setzen (Funkschalter).</summary>
    Funkschalter = 4,
    /// <summary>Lässt sich auf- und einklappen.</summary>
    Aufklappen = 8,
    /// <summary>Hat einen Textwert.</summary>
    Wert = 32,
    /// <summary>Hat einen Zahlenwert in einem Bereich.</summary>
    BereichWert = 64,
}
