namespace Wellavik.UI.Dienste;

/// <summary>
/// Die Dateidialoge des Systems. Ein abgebrochener Dialog liefert eine leere Liste oder null;
/// ein abgebrochenes Token eine abgebrochene Aufgabe.
/// </summary>
public interface IDateiauswahl
{
    bool KannOeffnen { get; }

    bool KannSpeichern { get; }

    bool KannOrdnerWaehlen { get; }

    Task<IReadOnlyList<Datei>> OeffneAsync(DateiOeffnenOptionen optionen, CancellationToken abbruch = default);

    Task<Datei?> SpeichereAsync(DateiSpeichernOptionen optionen, CancellationToken abbruch = default);

    Task<IReadOnlyList<Ordner>> WaehleOrdnerAsync(OrdnerOptionen optionen, CancellationToken abbruch = default);
}
