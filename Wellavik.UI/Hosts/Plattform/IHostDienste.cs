using Wellavik.UI.Dienste;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>Ein Fenster, das den Mauszeiger über seinem Inhalt setzt.</summary>
public interface IHostCursor
{
    void SetzeCursor(Cursor cursor);
}

/// <summary>Ein Fenster, das einen Barrierebaum den Hilfstechniken des Systems zeigt.</summary>
public interface IHostBarriere
{
    void SetzeBarriere(Barrierebaum? baum);
}

/// <summary>Ein Fenster, das den Zustand der Texteingabe an das Eingabeverfahren des Systems gibt.</summary>
public interface IHostTexteingabe
{
    void SetzeTexteingabe(TexteingabeZustand zustand);
}

/// <summary>Ein Fenster, das Ansichten des Systems (Webinhalt, Medien) einbetten kann.</summary>
public interface IHostSystemansichten
{
    /// <summary>Eine neue Ansicht, oder <c>null</c>, wenn das Fenster zu ist oder die Art fehlt.</summary>
    ISystemansicht? Erzeuge(Systemansichtsart art);
}

/// <summary>Ein Fenster mit einer Lage auf dem Bildschirm: oben links, y nach unten.</summary>
public interface IHostLage
{
    Point Lage { get; }

    void SetzeLage(Point lage);
}

/// <summary>Ein Fenster, auf dem etwas abgelegt werden kann.</summary>
public interface IHostAblage
{
    void SetzeAblageziel(EingabeVerwaltung? ziel);
}

/// <summary>Ein Fenster, aus dem Daten hinausgezogen werden können.</summary>
public interface IHostZiehen
{
    bool KannZiehenHinaus { get; }

    /// <summary>Endet mit der Wirkung, die das Ziel gewählt hat.</summary>
    Task<DragDropEffects> ZieheHinausAsync(DataObject daten, DragDropEffects erlaubt);
}
