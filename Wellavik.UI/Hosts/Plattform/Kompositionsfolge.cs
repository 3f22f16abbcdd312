using Wellavik.UI.Eingabe;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>
/// Meldet, was ein Eingabeverfahren tut, als Ereignisse: den markierten Text als
/// <see cref="EingabeArt.Komposition"/> (leer, wenn die Komposition endet) und eingegebenen Text als
/// <see cref="EingabeArt.Text"/>.
/// </summary>
public sealed class Kompositionsfolge(Action<EingabeEreignis> melde)
{
    /// <summary>Der markierte Text ist jetzt <paramref name="text"/>; leer beendet die Komposition.</summary>
    public void Zeige(string text, int auswahl, long zeit) => melde(EingabeEreignis.Komposition(text, auswahl, zeit));

    /// <summary>
    /// Meldet eingegebenen Text. Steuerzeichen und die Zeichen, die das System für Funktionstasten
    /// verwendet (U+F700 bis U+F8FF), sind kein Text und fallen weg.
    /// </summary>
    public void Gib(string text, long zeit, ModifierKeys mods)
    {
        var sichtbar = string.Concat(text.Where(z => !char.IsControl(z) && z is < '\uF700' or > '\uF8FF'));
        if (sichtbar.Length > 0) melde(EingabeEreignis.Texteingabe(sichtbar, mods, zeit));
    }
}
