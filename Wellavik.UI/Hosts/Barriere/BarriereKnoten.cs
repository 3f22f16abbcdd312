using Wellavik.UI.Automation;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.Barriere;

/// <summary>Ein Element des Barrierebaums, wie es ein Host in einem <see cref="BarriereStand"/> sieht.</summary>
public sealed record BarriereKnoten
{
    /// <summary>Die Kennung; größer als 0 und eindeutig im Stand.</summary>
    public int Id { get; init; }

    /// <summary>Die Kennung des Elternknotens; 0 bei der Wurzel.</summary>
    public int ElternId { get; init; }

    /// <summary>Die Kennungen der Kinder in ihrer Reihenfolge.</summary>
    public int[] Kinder { get; init; } = [];

    /// <summary>Die Kennungen der gewählten Kinder.</summary>
    public int[] Gewaehlt { get; init; } = [];

    public AutomationRolle Rolle { get; init; }

    public AutomationZustand Zustand { get; init; }

    public AutomationMuster Muster { get; init; }

    public string Name { get; init; } = "";

    public string Hilfetext { get; init; } = "";

    /// <summary>Der Textwert (Muster <see cref="AutomationMuster.Wert"/>).</summary>
    public string Wert { get; init; } = "";

    /// <summary>Ein Kennwortfeld: Hosts geben weder Text noch Länge noch Auswahl heraus.</summary>
    public bool Kennwort { get; init; }

    /// <summary>Der Zahlenwert (Muster <see cref="AutomationMuster.BereichWert"/>).</summary>
    public BarriereBereich Bereich { get; init; }

    /// <summary>Die Textauswahl in <see cref="Wert"/>.</summary>
    public BarriereTextauswahl Text { get; init; }

    public ToggleState Umschaltzustand { get; init; }

    public ExpandCollapseState Klappzustand { get; init; }

    public AutomationOrientation TeilerAusrichtung { get; init; }

    /// <summary>Zeilen und Spalten einer Tabelle.</summary>
    public int ZeilenAnzahl { get; init; }

    public int SpaltenAnzahl { get; init; }

    /// <summary>Die Stelle in einem Satz gleichartiger Elemente, ab 1; 0 = keine.</summary>
    public int PositionImSatz { get; init; }

    /// <summary>Zeile einer Tabellenstelle, ab 0; -1 = keine.</summary>
    public int Zeile { get; init; } = -1;

    /// <summary>Spalte einer Tabellenstelle, ab 0; -1 = keine.</summary>
    public int Spalte { get; init; } = -1;

    /// <summary>Die Ebene in einem Baum, ab 1.</summary>
    public int Ebene { get; init; }

    /// <summary>Die Lage im Fensterinhalt, in Einheiten, Ursprung oben links.</summary>
    public Rect Rechteck { get; init; }
}

/// <summary>Ein Zahlenwert mit seinen Grenzen.</summary>
public readonly record struct BarriereBereich(double Wert, double Minimum, double Maximum);

/// <summary>Die Auswahl in einem Text, in Zeichen.</summary>
public readonly record struct BarriereTextauswahl(int AuswahlAnfang, int AuswahlLaenge);
