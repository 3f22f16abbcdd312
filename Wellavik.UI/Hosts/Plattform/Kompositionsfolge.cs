using Wellavik.UI.Eingabe;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>
/// Meldet Texteingabe und Kompositionen eines Eingabeverfahrens als Folge von Ereignissen: jede
/// Änderung des markierten Textes als <see cref="EingabeArt.Komposition"/> mit dem ganzen markierten
/// Text, das Ende einer Komposition als <see cref="EingabeArt.Komposition"/> mit leerem Text, und
/// eingegebenen Text als <see cref="EingabeArt.Text"/>, stets nach dem Ende der Komposition.
/// </summary>
public sealed class Kompositionsfolge(Action<EingabeEreignis> melde)
{
    private bool _laeuft;

    /// <summary>Der markierte Text ist jetzt <paramref name="text"/>; leer beendet die Komposition.</summary>
    public void Zeige(string text, int auswahl, long zeit)
    {
        if (text.Length == 0 && !_laeuft) return;
        _laeuft = text.Length > 0;
        melde(EingabeEreignis.Komposition(text, auswahl, zeit));
    }

    /// <summary>
    /// Beendet eine laufende Komposition und meldet den Text. Steuerzeichen und die Zeichen, die das
    /// System für Funktionstasten verwendet (U+F700 bis U+F8FF), sind kein Text und fallen weg.
    /// </summary>
    public void Gib(string text, long zeit, ModifierKeys mods)
    {
        Zeige("", 0, zeit);
        var sichtbar = string.Concat(text.Where(z => !char.IsControl(z) && z is < '\uF700' or > '\uF8FF'));
        if (sichtbar.Length > 0) melde(EingabeEreignis.Texteingabe(sichtbar, mods, zeit));
    }
}
