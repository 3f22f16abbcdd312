namespace Wellavik.UI.Hosts.Barriere;

/// <summary>Was Hilfstechnik an einem Knoten auslösen will (<see cref="Barrierebaum.FuehreAus"/>).</summary>
public enum BarriereAktion
{
    /// <summary>Auslösen.</summary>
    Rufen,
    Umschalten,
    /// <summary>Einen Funkschalter setzen.</summary>
    Setzen,
    Aufklappen,
    Einklappen,
    Erhoehen,
    Verringern,
    /// <summary>Den Wert zuweisen: <c>zahl</c> bei einem Zahlenwert, sonst <c>text</c>.</summary>
    Zuweisen,
    Fokussieren,
    Auswaehlen,
    /// <summary>Abwählen oder einklappen.</summary>
    Abwaehlen,
    /// <summary>Die Textauswahl setzen: <c>zahl</c> ist der Anfang, <c>zahl2</c> die Länge.</summary>
    TextauswahlSetzen,
}
