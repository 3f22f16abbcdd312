using Wellavik.UI.Automation;

namespace Wellavik.UI.Hosts.Barriere;

/// <summary>Was im Barrierebaum geschehen ist.</summary>
public enum BarriereEreignisArt
{
    /// <summary>Der Baum hat eine (neue) Wurzel.</summary>
    WurzelGesetzt,
    /// <summary>Knoten sind hinzugekommen, weggefallen oder umgehängt.</summary>
    BaumGeaendert,
    /// <summary>Der Knoten <see cref="BarriereEreignis.Id"/> ist weg.</summary>
    Verworfen,
    FokusGesetzt,
    /// <summary>Eigenschaften des Knotens haben sich geändert, siehe <see cref="BarriereEreignis.Eigenschaften"/>.</summary>
    Geaendert,
    /// <summary>Ein Text zum Vorlesen.</summary>
    Mitteilung,
    /// <summary>Ein Text zum Vorlesen, der warnt.</summary>
    Warnung,
}

/// <summary>Welche Eigenschaften sich bei <see cref="BarriereEreignisArt.Geaendert"/> geändert haben.</summary>
[Flags]
public enum BarriereEigenschaften
{
    Keine = 0,
    NameGeaendert = 1,
    WertGeaendert = 2,
    BereichGeaendert = 4,
    UmschaltzustandGeaendert = 8,
    KlappzustandGeaendert = 16,
    AuswahlGeaendert = 32,
    TextAuswahlGeaendert = 64,
}

/// <summary>Ein Ereignis des Barrierebaums.</summary>
/// <param name="Id">Der betroffene Knoten.</param>
/// <param name="Text">Der Text einer Mitteilung oder Warnung.</param>
public readonly record struct BarriereEreignis(
    BarriereEreignisArt Art,
    int Id,
    BarriereEigenschaften Eigenschaften = BarriereEigenschaften.Keine,
    string? Text = null,
    AutomationLiveSetting Dringlichkeit = AutomationLiveSetting.Polite);
