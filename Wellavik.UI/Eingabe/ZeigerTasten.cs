namespace Wellavik.UI.Eingabe;

/// <summary>Die Tasten eines Zeigergeräts, je ein Bit; <see cref="Keine"/> und <see cref="None"/> sind 0.</summary>
[Flags]
public enum ZeigerTasten
{
    None = 0,
    Keine = None,
    Links = 1,
    Rechts = 2,
    Mitte = 4,
    XButton1 = 8,
    XButton2 = 16,
}
