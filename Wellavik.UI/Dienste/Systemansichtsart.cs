namespace Wellavik.UI.Dienste;

/// <summary>Die Arten von Systemansichten, die ein Fenster erzeugen kann.</summary>
public enum Systemansichtsart
{
    Webinhalt,
    Medienquelle,
}
