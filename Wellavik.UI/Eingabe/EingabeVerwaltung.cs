namespace Wellavik.UI.Eingabe;

/// <summary>
/// Das Ablageziel eines Fensters: das Programm gibt ihm jede Eingabe des Fensters, und es hält bereit,
/// welche Wirkung ein Ablegen an der aktuellen Stelle hätte. Der Host meldet das Darüberziehen und
/// liest gleich danach <see cref="AblageWirkung"/>; darum wird sie beim Verarbeiten sofort gesetzt.
/// </summary>
/// <param name="regel">Die Wirkung zu den gezogenen Daten und den Wirkungen, die die Quelle erlaubt.</param>
public sealed class EingabeVerwaltung(Func<DataObject, DragDropEffects, DragDropEffects> regel)
{
    /// <summary>Die Daten des laufenden Ziehens; sie kommen nur mit dem Betreten.</summary>
    private DataObject? _daten;

    /// <summary>Die Wirkung, die ein Ablegen jetzt hätte.</summary>
    public DragDropEffects AblageWirkung { get; private set; }

    /// <summary>Eine Eingabe des Fensters verarbeiten; andere als die des Ziehens werden übergangen.</summary>
    public void Verarbeite(EingabeEreignis e)
    {
        switch (e.Art)
        {
            case EingabeArt.Darueber:
                _daten = e.Daten ?? _daten;
                AblageWirkung = _daten is null ? DragDropEffects.None : regel(_daten, e.Wirkungen);
                break;
            case EingabeArt.AblageVerlassen or EingabeArt.Abgelegt:
                _daten = null;
                AblageWirkung = DragDropEffects.None;
                break;
        }
    }
}
