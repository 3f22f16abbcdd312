using Wellavik.UI.Eingabe;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>
/// Der markierte Text, den ein Eingabeverfahren (IME) gerade zusammensetzt, und die Einfügemarke
/// darin. Jede Änderung geht an die <see cref="Kompositionsfolge"/>; eingegebener Text stets nach
/// dem Ende der Komposition.
/// </summary>
public sealed class MarkierterText(Kompositionsfolge folge)
{
    /// <summary>Ob gerade eine Komposition läuft.</summary>
    public bool HatMarkierung => Text.Length > 0;

    /// <summary>Der markierte Text; leer ohne Komposition.</summary>
    public string Text { get; private set; } = "";

    /// <summary>Die Einfügemarke im markierten Text, 0 bis <c>Text.Length</c>.</summary>
    public int Auswahl { get; private set; }

    /// <summary>Setzt den markierten Text; ein leerer beendet eine laufende Komposition ohne Text.</summary>
    public void Markiere(string text, int auswahl, long zeit)
    {
        if (text.Length == 0 && !HatMarkierung) return;
        Text = text;
        Auswahl = Math.Clamp(auswahl, 0, text.Length);
        folge.Zeige(Text, Auswahl, zeit);
    }

    /// <summary>Übernimmt den markierten Text, wie er ist, als eingegebenen Text.</summary>
    public void Entmarkiere(long zeit) => Fuege(Text, zeit, ModifierKeys.None);

    /// <summary>Beendet eine laufende Komposition und gibt <paramref name="text"/> ein.</summary>
    public void Fuege(string text, long zeit, ModifierKeys mods)
    {
        Markiere("", 0, zeit);
        folge.Gib(text, zeit, mods);
    }
}
