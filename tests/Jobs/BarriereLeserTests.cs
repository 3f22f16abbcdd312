using Wellavik.UI.Automation;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Xunit;

namespace Wellavik.UI.Tests.Jobs;

/// <summary>Der Barrierebaum eines Fensters, gelesen und bedient vom Bildschirmleser des Stand-ins.</summary>
public class BarriereLeserTests
{
    /// <summary>
    /// Every node is active and has its own row: y is 10 × id, so node 2 is at 10,20.
    /// </summary>
    private static BarriereKnoten K(int id, int eltern, AutomationRolle rolle, string name, AutomationMuster muster = 0) => new()
    {
        Id = id, ElternId = eltern, Rolle = rolle, Name = name, Muster = muster, Zustand = AutomationZustand.Aktiv,
        Rechteck = new Rect(10, 10 * id, 100, 10),
    };

    /// <summary>Ein Dialog mit Schaltfläche, Kennwortfeld, Eingabefeld, Schieber und Tabelle (Kopf, Zeile).</summary>
    private static BarriereStand Dialog() => new(
    [
        K(1, 0, AutomationRolle.Dialog, "Dialog") with { Kinder = [2, 3, 4, 5, 6] },
        K(2, 1, AutomationRolle.Schaltflaeche, "Senden", AutomationMuster.Aufrufen),
        K(3, 1, AutomationRolle.Kennworteingabe, "Kennwort", AutomationMuster.Wert) with { Wert = "geheim", Kennwort = true },
        K(4, 1, AutomationRolle.Eingabefeld, "Name", AutomationMuster.Wert) with { Wert = "Anna" },
        K(5, 1, AutomationRolle.Schieber, "Stufe", AutomationMuster.BereichWert) with { Bereich = new(3, 0, 10) },
        K(6, 1, AutomationRolle.Tabelle, "Dateien") with { Kinder = [7, 8], ZeilenAnzahl = 1, SpaltenAnzahl = 1 },
        K(7, 6, AutomationRolle.Spaltenkopf, "Datei") with { PositionImSatz = 1 },
        K(8, 6, AutomationRolle.Zeile, "a.txt") with { PositionImSatz = 1 },
    ]);

    /// <summary>
    /// Creates a window, hands it the tree built from it and shows it. The script then runs against
    /// that window.
    /// </summary>
    private static string Lauf(string bedienung, Func<MacFenster, Barrierebaum> baum)
        => Ersatz.Lauf(bedienung, host =>
        {
            var fenster = (MacFenster)host.ErzeugeFenster(new FensterOptionen("Barriere", 200, 100));
            fenster.SetzeBarriere(baum(fenster));
            fenster.Zeige();
        });

    [Fact]
    public void VorlesenZeigtDenBaumOhneKennworttext()
    {
        // The action callback refuses everything, since only reading is checked.
        var aus = Lauf("vorlesen\n", _ => new Barrierebaum(Dialog, (_, _, _, _, _) => false));
        Assert.Contains("Unterrolle AXDialog", aus);
        Assert.Contains("Barriere-Mitteilung AXLayoutChanged an Ansicht", aus);
        Assert.Contains("AXGroup, 5 Kinder", aus);
        Assert.Contains("  AXButton (button) \"Senden\" bei 10,20 100x10\n", aus);
        // A password field reads as an empty value, and "geheim" never appears.
        Assert.Contains("AXTextField/AXSecureTextField (secure text field) \"Kennwort\" Wert \"\" bei", aus);
        Assert.DoesNotContain("geheim", aus);
        Assert.Contains("AXSlider (slider) \"Stufe\" Wert 3 von 0 bis 10", aus);
        Assert.Contains("AXTable (table) \"Dateien\" bei 10,60 100x10 Zeilen(1) \"a.txt\" Spaltenkoepfe(1) \"Datei\"", aus);
        // PositionImSatz 1 is expected as row 0.
        Assert.Contains("    AXRow (row) \"a.txt\" bei 10,80 100x10 Zeile 0", aus);
    }

    [Fact]
    public void DrueckenUndWerteErreichenFuehreAusUndMelden()
    {
        var aktionen = new List<string>();
        Barrierebaum? baum = null;
        // Presses Senden, sets Name to the text "Bert B" (with a space) and sets Stufe to 7.
        var aus = Lauf("vorlesen\nvorlesen-druecke Senden\nvorlesen-wert Name Bert B\nvorlesen-wert Stufe 7\n", _ => baum = new(Dialog,
            (id, aktion, zahl, _, text) =>
            {
                aktionen.Add($"{id} {aktion} {zahl} {text}");
                // Pressing is answered with an assertive warning, and any other action with a
                // changed value.
                baum!.Melde(aktion == BarriereAktion.Rufen
                    ? new BarriereEreignis(BarriereEreignisArt.Warnung, id, Text: "los", Dringlichkeit: AutomationLiveSetting.Assertive)
                    : new BarriereEreignis(BarriereEreignisArt.Geaendert, id, BarriereEigenschaften.WertGeaendert));
                return true;
            }));
        // The text goes in the text argument for the edit field; for the slider, 7 arrives as the
        // number with empty text.
        Assert.Equal(["2 Rufen 0 ", "4 Zuweisen 0 Bert B", "5 Zuweisen 7 "], aktionen);
        // An assertive warning is expected as an announcement with priority 90.
        Assert.Contains("AXAnnouncementRequested an AXButton \"Senden\": \"los\" Prioritaet 90", aus);
        Assert.Contains("AXValueChanged an AXSlider \"Stufe\"", aus);
    }

    [Fact]
    public void NeuerStandRaeumtWegfallendeUndGleichtDieFensterrolleAn()
    {
        var weg = false;
        var elementNochDa = true;
        Barrierebaum? baum = null;
        // The first state has a Dialog root with button Weg. After the press, the rebuilt state
        // drops node 2 and its root becomes a group.
        var aus = Lauf("vorlesen\nvorlesen-druecke Weg\nvorlesen\n", fenster => baum = new(() => new(weg
            ? [K(1, 0, AutomationRolle.Gruppe, "Wurzel") with { Kinder = [3] }, K(3, 1, AutomationRolle.Text, "Bleibt")]
            : [K(1, 0, AutomationRolle.Dialog, "Wurzel") with { Kinder = [2, 3] },
               K(2, 1, AutomationRolle.Schaltflaeche, "Weg", AutomationMuster.Aufrufen), K(3, 1, AutomationRolle.Text, "Bleibt")]),
            (id, _, _, _, _) =>
            {
                weg = true;
                baum!.Melde(new(BarriereEreignisArt.Verworfen, id), new(BarriereEreignisArt.BaumGeaendert, 1));
                // Checked right after Melde returns: the discarded element must already be gone.
                elementNochDa = fenster.BarriereElemente.ContainsKey(id);
                return true;
            }));
        // Once the root is a group, the window is reported as a standard, non-modal window.
        Assert.Contains("Unterrolle AXStandardWindow", aus);
        Assert.Contains("nicht modal", aus);
        // The removed element is reported destroyed, and by then it shows as AXUnknown.
        Assert.Contains("Barriere-Mitteilung AXUIElementDestroyed an AXUnknown", aus);
        Assert.False(elementNochDa);
        Assert.Contains("AXGroup, 1 Kinder", aus);
    }
}
