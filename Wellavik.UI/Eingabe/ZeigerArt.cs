namespace Wellavik.UI.Eingabe;

/// <summary>Das Gerät hinter einem Zeiger.</summary>
public enum ZeigerArt
{
    Maus,
}
