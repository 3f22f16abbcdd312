namespace Wellavik.UI.Automation;

/// <summary>Die Schlüssel der eingebauten Texte.</summary>
public enum Standardtext
{
    /// <summary>Die Rollenbeschreibung der Wurzelregion eines Fensters.</summary>
    WurzelBeschriftung,
}

/// <summary>Die eingebauten Texte, die Bildschirmleser vorlesen.</summary>
public static class Standardtexte
{
    /// <summary>Der deutsche Text zu <paramref name="schluessel"/>.</summary>
    public static string Text(Standardtext schluessel) => schluessel switch
    {
        Standardtext.WurzelBeschriftung => "Fensterinhalt",
        _ => "",
    };
}
