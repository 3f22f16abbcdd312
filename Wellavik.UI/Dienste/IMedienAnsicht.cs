namespace Wellavik.UI.Dienste;

/// <summary>Der Mediaplayer des Systems als Ansicht im Fenster.</summary>
public interface IMedienAnsicht : ISystemansicht
{
    bool Spielt { get; }

    TimeSpan Position { get; set; }

    /// <summary>null, solange die Dauer unbekannt ist.</summary>
    TimeSpan? Dauer { get; }

    /// <summary>0 bis 1.</summary>
    double Lautstaerke { set; }

    bool Stumm { set; }

    double Tempo { set; }

    bool Schleife { set; }

    Medienfuellung Fuellung { set; }

    event Action? Geoeffnet;

    event Action? Ende;

    event Action<string>? Fehler;

    void Oeffne(Uri quelle);

    void Spiele();

    void Pausiere();

    void Stoppe();

    /// <summary>Prüft Zustand und Ende und meldet sie; muss regelmäßig gerufen werden.</summary>
    void Pruefe();
}

/// <summary>Wie das Bild die Ansicht füllt.</summary>
public enum Medienfuellung
{
    /// <summary>Ganz sichtbar, Seitenverhältnis bleibt.</summary>
    Einpassen,

    /// <summary>Füllt ganz, Seitenverhältnis bleibt, Ränder werden abgeschnitten.</summary>
    Fuellen,

    /// <summary>Auf die Ansicht gestreckt.</summary>
    Zielen,
}
