namespace Wellavik.UI.Eingabe;

/// <summary>Die Art eines <see cref="EingabeEreignis"/>.</summary>
public enum EingabeArt
{
    /// <summary>Eine Zeigertaste wurde gedrückt.</summary>
    Abwaerts,
    /// <summary>Eine Zeigertaste wurde losgelassen.</summary>
    Aufwaerts,
    /// <summary>Der Zeiger hat die Fläche verlassen.</summary>
    Verlassen,
    /// <summary>Der Zeiger wurde bewegt.</summary>
    Bewegt,
    /// <summary>Das Mausrad wurde gedreht.</summary>
    Rad,
    /// <summary>Eine Taste der Tastatur wurde gedrückt.</summary>
    TasteAb,
    /// <summary>Eine Taste der Tastatur wurde losgelassen.</summary>
    TasteAuf,
    /// <summary>Text wurde eingegeben.</summary>
    Text,
    /// <summary>Der markierte Text einer Komposition hat sich geändert; leer, wenn sie endet.</summary>
    Komposition,
    /// <summary>Etwas wird über die Fläche gezogen.</summary>
    Darueber,
    /// <summary>Das Ziehen hat die Fläche verlassen.</summary>
    AblageVerlassen,
    /// <summary>Das Gezogene wurde auf der Fläche abgelegt.</summary>
    Abgelegt,
}
