namespace Wellavik.UI.Eingabe;

/// <summary>Die gehaltenen Umschalttasten, je ein Bit.</summary>
[Flags]
public enum ModifierKeys
{
    None = 0,
    Shift = 1,
    Control = 2,
    Alt = 4,
    /// <summary>Die Systemtaste neben Alt: die Windows-Taste, unter macOS die Befehlstaste ⌘.</summary>
    Windows = 8,
    /// <summary>
    /// Dieselbe Taste wie <see cref="Windows"/>. Sie steht zuletzt, damit <c>ToString</c> ihren Namen
    /// schreibt.
    /// </summary>
    Command = Windows,
}
