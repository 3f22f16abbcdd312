/*
 * Tests the planning and translation helpers behind the host without running it. They cover the
 * file panel plan and print settings, and map BarriereKnoten data to macOS accessibility roles,
 * values, actions, table ranges, coordinates and notifications. Each helper takes plain options or
 * nodes; the table, notification and cleanup helpers also read the small BarriereStand built by
 * Stand. Stand is rebuilt for every call, so no case sees another's state.
 */
using Wellavik.UI.Automation;
using Wellavik.UI.Dienste;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Media;
using Xunit;
using M = Wellavik.UI.Automation.AutomationMuster;
using R = Wellavik.UI.Automation.AutomationRolle;
using Z = Wellavik.UI.Automation.AutomationZustand;

namespace Wellavik.UI.Tests.Regeln;

/// <summary>Die Pläne des Hosts für Dateidialog, Druck und Barrierefreiheit.</summary>
public class MacPlanTests
{
    [Fact]
    public void DateiplanSammeltTypenOhneDoppelte()
    {
        var md = new Dateityp(["*.md"], ["net.daringfireball.markdown"]);
        var text = new Dateityp(["*.txt", "a*.c", "*."]);
        var log = new Dateityp(["*.log", "*.txt"], []);
        var plan = MacDateiplan.Oeffnen(new DateiOeffnenOptionen { Dateitypen = [text, md, md, log] });
        // md appears twice but its identifier once, and a type with identifiers adds those instead
        // of extensions, so *.md is not listed.
        Assert.Equal(["net.daringfireball.markdown"], plan.Typkennungen);
        // Only *.ext patterns survive: a*.c and the empty *. are dropped, and the second *.txt is
        // not repeated.
        Assert.Equal(["txt", "log"], plan.Endungen);

        var alle = MacDateiplan.Oeffnen(new DateiOeffnenOptionen { Dateitypen = [md, text, new Dateityp(["*.*"])] });
        // One *.* pattern clears both lists, even next to md's identifier.
        Assert.Empty(alle.Typkennungen);
        Assert.Empty(alle.Endungen);
    }

    /// <summary>
    /// The extension is added only when the suggestion has none, an empty suggestion gives no name,
    /// and the leading dot is optional, as .txt also yields Bericht.txt in the dialog tests.
    /// </summary>
    [Theory]
    [InlineData("Bericht", "pdf", "Bericht.pdf")]
    [InlineData("Bericht.txt", "pdf", "Bericht.txt")]
    [InlineData("Bericht", "", "Bericht")]
    [InlineData("", "pdf", null)]
    public void SpeichernHaengtDieEndungAn(string vorschlag, string endung, string? name)
        => Assert.Equal(name, MacDateiplan.Speichern(new DateiSpeichernOptionen { Vorschlag = vorschlag, Standardendung = endung }).Name);

    [Fact]
    public void DruckplanDrehtDasPapierQuer()
    {
        Assert.Equal(new MacDruckeinstellung((595, 842), 0, 0, 0), MacDruckplan.Plane(new Seiteneinrichtung(new Size(595, 842))));
        // Landscape swaps 595x842 to 842x595 and sets the second field to 1; the other two fields
        // stay 0.
        Assert.Equal(new MacDruckeinstellung((842, 595), 1, 0, 0), MacDruckplan.Plane(new Seiteneinrichtung(new Size(595, 842), true)));
    }

    /// <summary>
    /// The subrole is empty unless stated, leaving a trailing space; combo and search fields change
    /// role with Offen, and a column header is a sort button with Aufrufen but a cell with
    /// Umschalter.
    /// </summary>
    [Theory]
    [InlineData(R.Eingabefeld, Z.Mehrzeilig, M.Keines, "AXTextArea ")]
    [InlineData(R.Eingabefeld, Z.Offen, M.Keines, "AXTextField ")]
    [InlineData(R.Kombinationsfeld, Z.Offen, M.Keines, "AXComboBox ")]
    [InlineData(R.Kombinationsfeld, Z.Mehrzeilig, M.Keines, "AXPopUpButton ")]
    [InlineData(R.Suchfeld, Z.Offen, M.Keines, "AXComboBox ")]
    [InlineData(R.Suchfeld, Z.Keiner, M.Keines, "AXTextField AXSearchField")]
    [InlineData(R.Spaltenkopf, Z.Keiner, M.Aufrufen, "AXButton AXSortButton")]
    [InlineData(R.Spaltenkopf, Z.Keiner, M.Umschalter, "AXCell ")]
    [InlineData(R.Unbekannt, Z.Keiner, M.Keines, "AXUnknown ")]
    public void RolleFolgtZustandUndMuster(R rolle, Z zustand, M muster, string erwartet)
    {
        var (ax, unter) = MacBarriereUebersetzung.Rolle(new BarriereKnoten { Rolle = rolle, Zustand = zustand, Muster = muster });
        Assert.Equal(erwartet, $"{ax} {unter}");
    }

    [Fact]
    public void WertFolgtDemVorrangDerMuster()
    {
        // Node by node: range beats toggle and value, Indeterminate counts 2 and On 1, a password
        // value shows as empty text, and the value pattern beats the radio role. Without patterns,
        // a checked tab counts 1, a radio with Gewaehlt 0, and a checkbox gives Keiner.
        BarriereKnoten[] knoten =
        [
            new() { Muster = M.BereichWert | M.Umschalter | M.Wert, Bereich = new(3.5, 0, 9) },
            new() { Muster = M.Umschalter | M.Wert, Umschaltzustand = ToggleState.Indeterminate, Wert = "w" },
            new() { Muster = M.Umschalter, Umschaltzustand = ToggleState.On },
            new() { Muster = M.Wert, Wert = "geheim", Kennwort = true },
            new() { Muster = M.Wert, Wert = "abc", Rolle = R.Funkschalter },
            new() { Rolle = R.Reiterkopf, Zustand = Z.Markiert },
            new() { Rolle = R.Funkschalter, Zustand = Z.Gewaehlt },
            new() { Rolle = R.Ankreuzfeld, Zustand = Z.Markiert, Wert = "x" },
        ];
        Assert.Equal(["Zahl  3.5", "Zahl  2", "Zahl  1", "Text  0", "Text abc 0", "Zahl  1", "Zahl  0", "Keiner  0"],
            knoten.Select(MacBarriereUebersetzung.Wert).Select(w => FormattableString.Invariant($"{w.Art} {w.Zeichenkette} {w.Zahl}")));
    }

    /// <summary>
    /// Aufrufen beats Umschalter, which beats Funkschalter, which beats Aufklappen; Aufklappen
    /// alone follows the fold state, and a leaf or the value pattern gives no action.
    /// </summary>
    [Theory]
    [InlineData(M.Aufrufen | M.Umschalter, ExpandCollapseState.Expanded, BarriereAktion.Rufen)]
    [InlineData(M.Umschalter | M.Funkschalter, ExpandCollapseState.Expanded, BarriereAktion.Umschalten)]
    [InlineData(M.Funkschalter | M.Aufklappen, ExpandCollapseState.Expanded, BarriereAktion.Setzen)]
    [InlineData(M.Aufklappen, ExpandCollapseState.Expanded, BarriereAktion.Einklappen)]
    [InlineData(M.Aufklappen, ExpandCollapseState.Collapsed, BarriereAktion.Aufklappen)]
    [InlineData(M.Aufklappen, ExpandCollapseState.LeafNode, null)]
    [InlineData(M.Wert, ExpandCollapseState.Collapsed, null)]
    public void DrueckenNachVorrang(M muster, ExpandCollapseState klapp, BarriereAktion? aktion)
        => Assert.Equal(aktion, MacBarriereUebersetzung.Druecken(new BarriereKnoten { Muster = muster, Klappzustand = klapp }));

    [Fact]
    public void TabellenZeilenKoepfeUndBereiche()
    {
        var stand = Stand();
        List<int> zeilen = [], koepfe = [];
        // Children 4, 5, 9 and 6 of table 3 yield rows 4 and 6: header 5 goes to Koepfe, and
        // unknown id 9 is skipped.
        MacBarriereUebersetzung.Zeilen(stand, stand.Knoten(3)!, zeilen);
        MacBarriereUebersetzung.Koepfe(stand, stand.Knoten(3)!, koepfe);
        Assert.Equal([4, 6], zeilen);
        Assert.Equal([5], koepfe);
        zeilen.Clear();
        // With 10000 unknown ids ahead of row 4, nothing is collected, so the scan stops before
        // reaching that position.
        MacBarriereUebersetzung.Zeilen(stand, new BarriereKnoten { Kinder = [.. Enumerable.Repeat(99, 10000), 4] }, zeilen);
        Assert.Empty(zeilen);

        // A negative row count becomes 0, and roles other than Tabelle report no size.
        Assert.Equal((0, 3), MacBarriereUebersetzung.Tabellenmasse(new BarriereKnoten { Rolle = R.Tabelle, ZeilenAnzahl = -2, SpaltenAnzahl = 3 }));
        Assert.Equal((0, 0), MacBarriereUebersetzung.Tabellenmasse(new BarriereKnoten { Rolle = R.Liste, ZeilenAnzahl = 2, SpaltenAnzahl = 3 }));
        var zeile = new BarriereKnoten { Rolle = R.Zeile, PositionImSatz = 3, Zeile = 7, Spalte = 7 };
        var zelle = new BarriereKnoten { Rolle = R.Stelle, PositionImSatz = 3, Zeile = 4, Spalte = 0 };
        var kopf = new BarriereKnoten { Rolle = R.Spaltenkopf, PositionImSatz = 2, Zeile = 1 };
        // A row's range is PositionImSatz minus one (3 gives (2, 1)) and a cell's comes from
        // Zeile; a header or position 0 gives none.
        Assert.Equal([(2, 1), (4, 1), null, null], new[] { zeile, zelle, kopf, zeile with { PositionImSatz = 0 } }.Select(MacBarriereUebersetzung.Zeilenbereich));
        // For columns, a row gives none, a cell uses Spalte, a header uses PositionImSatz minus
        // one (2 gives (1, 1)), and a negative Spalte gives none.
        Assert.Equal([null, (0, 1), (1, 1), null], new[] { zeile, zelle, kopf, zelle with { Spalte = -1 } }.Select(MacBarriereUebersetzung.Spaltenbereich));
    }

    [Fact]
    public void BildschirmUndAnsichtKehrenDieAchseUm()
    {
        Assert.Equal((100d, 50d, 0d, 0d), MacBarriereUebersetzung.Bildschirm(new Rect(10, 20, 0, 40), 100, 50, 500));
        // Y is flipped against the last argument: x = 100 + 10 = 110 and y = 50 + 500 - (20 + 40)
        // = 490; a zero-width rect gives the origin with no size.
        Assert.Equal((110d, 490d, 30d, 40d), MacBarriereUebersetzung.Bildschirm(new Rect(10, 20, 30, 40), 100, 50, 500));
        // The inverse of the case above: x = 110 - 100 = 10 and y = 500 - (490 - 50) = 60; NaN
        // input gives -1, -1.
        Assert.Equal(new Point(10, 60), MacBarriereUebersetzung.Ansicht(110, 490, 100, 50, 500));
        Assert.Equal(new Point(-1, -1), MacBarriereUebersetzung.Ansicht(double.NaN, 0, 100, 50, 500));
    }

    [Fact]
    public void MitteilungenJeEreignis()
    {
        // 127 sets the seven low flag bits at once.
        const BarriereEigenschaften alle = (BarriereEigenschaften)127;
        List<(int, string, string?, int)> ziel = [];
        BarriereEreignis[] ereignisse =
        [
            new(BarriereEreignisArt.WurzelGesetzt, 1),
            new(BarriereEreignisArt.BaumGeaendert, 2),
            new(BarriereEreignisArt.Verworfen, 8),
            new(BarriereEreignisArt.FokusGesetzt, 2),
            new(BarriereEreignisArt.Geaendert, 2, alle),
            new(BarriereEreignisArt.Geaendert, 1, BarriereEigenschaften.KlappzustandGeaendert | BarriereEigenschaften.AuswahlGeaendert),
            new(BarriereEreignisArt.Geaendert, 4, BarriereEigenschaften.BereichGeaendert),
            new(BarriereEreignisArt.Geaendert, 8, alle),
            new(BarriereEreignisArt.Mitteilung, 1),
            new(BarriereEreignisArt.Warnung, 1, Text: "Achtung", Dringlichkeit: AutomationLiveSetting.Assertive),
        ];
        foreach (var e in ereignisse) MacBarriereUebersetzung.Mitteilungen(Stand(), e, ziel);
        // Root and tree changes report on id 0, and expanded list 2 gets five notices for all
        // flags. Group 1 reports collapsed and selected children, and unknown node 8 gets a
        // destroyed notice but nothing for its change. Announcements carry the text, empty when
        // none is given, with 90 for the assertive warning and 50 for the plain Mitteilung.
        Assert.Equal(
        [
            (0, "AXLayoutChanged", null, 0), (0, "AXLayoutChanged", null, 0), (8, "AXUIElementDestroyed", null, 0),
            (2, "AXFocusedUIElementChanged", null, 0), (2, "AXTitleChanged", null, 0), (2, "AXValueChanged", null, 0),
            (2, "AXRowExpanded", null, 0), (2, "AXSelectedRowsChanged", null, 0), (2, "AXSelectedTextChanged", null, 0),
            (1, "AXRowCollapsed", null, 0), (1, "AXSelectedChildrenChanged", null, 0), (4, "AXValueChanged", null, 0),
            (1, "AXAnnouncementRequested", "", 50), (1, "AXAnnouncementRequested", "Achtung", 90),
        ], ziel);
    }

    [Fact]
    public void AufraeumenPlatzUndBeschreibung()
    {
        List<int> weg = [];
        MacBarriereUebersetzung.Auszuraeumen([1, 2, 8, 4], Stand(), weg);
        // Of 1, 2, 8 and 4, ids 1 and 8 are listed: 8 is absent from the state and 1 is the one
        // node without a parent id, while 2 and 4 have parents.
        Assert.Equal([1, 8], weg);
        Assert.True(MacBarriereUebersetzung.PlatzFuer(MacBarriereUebersetzung.MaxElemente - 1));
        // MaxElemente itself no longer fits, while one less still does.
        Assert.False(MacBarriereUebersetzung.PlatzFuer(MacBarriereUebersetzung.MaxElemente));
        Assert.Equal("Fensterinhalt", MacBarriereUebersetzung.Rollenbeschreibung(new BarriereKnoten { Rolle = R.Region }));
        Assert.Null(MacBarriereUebersetzung.Rollenbeschreibung(new BarriereKnoten { Rolle = R.Gruppe }));
        Assert.Equal([2, 1, 0], new[] { AutomationOrientation.Horizontal, AutomationOrientation.Vertical, AutomationOrientation.None }
            .Select(a => MacBarriereUebersetzung.Ausrichtung(new BarriereKnoten { TeilerAusrichtung = a })));
    }

    /// <summary>Gruppe 1 mit Liste 2 (aufgeklappt) und Tabelle 3: Zeile 4, Kopf 5, unbekannt 9, Zeile 6.</summary>
    private static BarriereStand Stand() => new(
    [
        new BarriereKnoten { Id = 1, Kinder = [2, 3], Rolle = R.Gruppe },
        new BarriereKnoten { Id = 2, ElternId = 1, Rolle = R.Liste, Klappzustand = ExpandCollapseState.Expanded },
        new BarriereKnoten { Id = 3, ElternId = 1, Kinder = [4, 5, 9, 6], Rolle = R.Tabelle },
        new BarriereKnoten { Id = 4, ElternId = 3, Rolle = R.Zeile },
        new BarriereKnoten { Id = 5, ElternId = 3, Rolle = R.Spaltenkopf },
        new BarriereKnoten { Id = 6, ElternId = 3, Rolle = R.Zeile },
    ]);
}
