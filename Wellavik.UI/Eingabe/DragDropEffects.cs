namespace Wellavik.UI.Eingabe;

/// <summary>Was ein Ablegen mit den gezogenen Daten tut, je ein Bit.</summary>
[Flags]
public enum DragDropEffects
{
    None = 0,
    Copy = 1,
    Move = 2,
    Link = 4,
}
