using Wellavik.UI.Media;

namespace Wellavik.UI.Eingabe;

/// <summary>
/// Was das Programm über die Texteingabe sagt: ob gerade ein Textfeld den Fokus hat, ob dort ein
/// Eingabeverfahren (IME) erlaubt ist, und wo die Einfügemarke steht (Inhaltskoordinaten, oben links).
/// </summary>
public readonly record struct TexteingabeZustand(bool Aktiv, bool ImeErlaubt, Rect Caret);
