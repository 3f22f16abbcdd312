/*
 * Translates nodes and events of the barrier tree into the role strings, values, geometry and
 * notification names that macOS accessibility expects. Every method is static and reads only its
 * arguments, so calls can come in any order. A node's reported role can change with its state
 * flags and patterns: an edit field reports as a text area once it is multiline, and a combo box
 * reports as a popup button while closed. Mitteilungen turns one tree event into notifications
 * appended to the caller's list. Auszuraeumen collects known ids that are the root or that the
 * state no longer holds.
 */
using System;
using System.Collections.Generic;
using Wellavik.UI.Automation;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Die Mitte zwischen Standvorlage und AXUIElement.
/// </summary>
internal static class MacBarriereUebersetzung
{
    /// <summary>
    /// Upper bound used by PlatzFuer: counts 0 to 19999 leave room, while 20000 or more do not.
    /// </summary>
    public const int MaxElemente = 20000;

    /// <summary>
    /// Rollen-Attribut und Unterrolle. Ein Kombinationsfeld meldet sich nur mit geöffneter Liste als „AXComboBox“,
    /// sonst als „AXPopUpButton“.
    /// </summary>
    public static (string Rolle, string Unter) Rolle(BarriereKnoten k) => k.Rolle switch
    {
        AutomationRolle.Fenster or AutomationRolle.Gruppe => ("AXGroup", ""),
        AutomationRolle.Text => ("AXStaticText", ""),
        AutomationRolle.Schaltflaeche => ("AXButton", ""),
        AutomationRolle.Wechselschalter => ("AXCheckBox", "AXToggle"),
        AutomationRolle.Ankreuzfeld => ("AXCheckBox", ""),
        AutomationRolle.Umschalter => ("AXCheckBox", "AXSwitch"),
        AutomationRolle.Funkschalter => ("AXRadioButton", ""),
        AutomationRolle.Eingabefeld => ((k.Zustand & AutomationZustand.Mehrzeilig) != 0 ? "AXTextArea" : "AXTextField", ""),
        AutomationRolle.Kennworteingabe => ("AXTextField", "AXSecureTextField"),
        AutomationRolle.Liste => ("AXList", ""),
        AutomationRolle.Listenzeile => ("AXRow", ""),
        AutomationRolle.Baum => ("AXOutline", ""),
        AutomationRolle.Baumzeile => ("AXRow", "AXOutlineRow"),
        AutomationRolle.Reiter => ("AXTabGroup", ""),
        AutomationRolle.Reiterkopf => ("AXRadioButton", "AXTabButton"),
        AutomationRolle.Menue => ("AXMenu", ""),
        AutomationRolle.Menueleiste => ("AXMenuBar", ""),
        AutomationRolle.Menueeintrag => ("AXMenuItem", ""),
        AutomationRolle.Rollbalken => ("AXScrollBar", ""),
        AutomationRolle.Rollbereich => ("AXScrollArea", ""),
        AutomationRolle.Schieber => ("AXSlider", ""),
        AutomationRolle.Fortschritt => ("AXProgressIndicator", ""),
        AutomationRolle.Bild => ("AXImage", ""),
        AutomationRolle.Tipp => ("AXHelpTag", ""),
        AutomationRolle.Kombinationsfeld => ((k.Zustand & AutomationZustand.Offen) != 0 ? "AXComboBox" : "AXPopUpButton", ""),
        AutomationRolle.Zaehler => ("AXIncrementor", ""),
        AutomationRolle.Teiler => ("AXSplitter", ""),
        AutomationRolle.Tabelle => ("AXTable", ""),
        AutomationRolle.Zeile => ("AXRow", ""),
        AutomationRolle.Stelle => ("AXCell", ""),
        // Ein aufrufbarer Spaltenkopf ist ein Sortierknopf, sonst eine Zelle.
        AutomationRolle.Spaltenkopf => ((k.Muster & AutomationMuster.Aufrufen) != 0 ? ("AXButton", "AXSortButton") : ("AXCell", "")),
        AutomationRolle.Verweis => ("AXLink", ""),
        AutomationRolle.Trennlinie => ("AXSplitter", ""),
        AutomationRolle.Dialog => ("AXWindow", "AXDialog"),
        AutomationRolle.Region => ("AXGroup", ""),
        AutomationRolle.Zeitfeld => ("AXDateField", ""),
        AutomationRolle.Schaltknopf => ("AXMenuButton", ""),
        // Ein Suchfeld mit geöffneter Liste ist ein Kombinationsfeld, sonst ein Suchtextfeld.
        AutomationRolle.Suchfeld => ((k.Zustand & AutomationZustand.Offen) != 0 ? ("AXComboBox", "") : ("AXTextField", "AXSearchField")),
        AutomationRolle.OptionsGruppe => ("AXRadioGroup", ""),
        AutomationRolle.Werkzeugleiste => ("AXToolbar", ""),
        AutomationRolle.Mitteilung => ("AXGroup", "AXApplicationStatus"),
        AutomationRolle.Warnung => ("AXGroup", "AXApplicationAlert"),
        _ => ("AXUnknown", ""),
    };

    /// <summary>Der Rollentext, den VoiceOver statt des aus der Rolle gebauten spricht.</summary>
    public static string? Rollenbeschreibung(BarriereKnoten k) =>
        k.Rolle == AutomationRolle.Region ? Standardtexte.Text(Standardtext.WurzelBeschriftung) : null;

    /// <summary>Nur ein Dialog ist modal.</summary>
    public static bool Modal(BarriereKnoten k) => k.Rolle == AutomationRolle.Dialog;

    /// <summary>Die Ausrichtung eines Teilers: 2 für waagrecht, 1 für senkrecht, sonst 0.</summary>
    public static int Ausrichtung(BarriereKnoten k) => k.TeilerAusrichtung switch
    {
        AutomationOrientation.Horizontal => 2,
        AutomationOrientation.Vertical => 1,
        _ => 0,
    };

    /// <summary>Die Zeilen einer Tabelle, in ihrer Reihenfolge.
    /// </summary>
    public static void Zeilen(BarriereStand stand, BarriereKnoten tabelle, List<int> ziel)
    {
        // Scans at most the first 10000 children, so rows past that index are never reported. The
        // child array's order is kept.
        for (int i = 0; i < Math.Min(tabelle.Kinder.Length, 10000); i++)
        {
            // The property pattern fails on a null result, so ids the state no longer knows are
            // skipped, as are children of other roles such as column headers.
            if (stand.Knoten(tabelle.Kinder[i]) is { Rolle: AutomationRolle.Zeile })
            {
                // Appends the id rather than the node, and never clears ziel, so rows add to
                // whatever the caller's list already holds.
                ziel.Add(tabelle.Kinder[i]);
            }
        }
    }

    /// <summary>Die Spaltenköpfe einer Tabelle.</summary>
    public static void Koepfe(BarriereStand stand, BarriereKnoten tabelle, List<int> ziel)
    {
        // Headers come from the same child array as rows, under the same cap of 10000, so a
        // table's children can mix rows and headers.
        for (int i = 0; i < Math.Min(tabelle.Kinder.Length, 10000); i++)
        {
            if (stand.Knoten(tabelle.Kinder[i]) is { Rolle: AutomationRolle.Spaltenkopf })
            {
                ziel.Add(tabelle.Kinder[i]);
            }
        }
    }

    /// <summary>Die Abmessungen einer Tabelle; was keine Tabelle ist, hat null und null.</summary>
    public static (int Zeilen, int Spalten) Tabellenmasse(BarriereKnoten k) => k.Rolle == AutomationRolle.Tabelle
        ? (Math.Max(0, k.ZeilenAnzahl), Math.Max(0, k.SpaltenAnzahl))
        : (0, 0);

    /// <summary>Der Zeilenbereich einer Zeile oder Zelle im Gitter.</summary>
    public static (int Ab, int Anzahl)? Zeilenbereich(BarriereKnoten k) => k.Rolle switch
    {
        AutomationRolle.Zeile when k.PositionImSatz > 0 => (k.PositionImSatz - 1, 1),
        AutomationRolle.Stelle when k.Zeile >= 0 => (k.Zeile, 1),
        _ => null,
    };

    /// <summary>Dasselbe für die Spalten.</summary>
    public static (int Ab, int Anzahl)? Spaltenbereich(BarriereKnoten k) => k.Rolle switch
    {
        AutomationRolle.Stelle when k.Spalte >= 0 => (k.Spalte, 1),
        AutomationRolle.Spaltenkopf when k.PositionImSatz > 0 => (k.PositionImSatz - 1, 1),
        _ => null,
    };

    /// <summary>
    /// Der Wert eines Knotens mit seiner Art (0 leer, 1 Zeichenkette, 2 Zahl). Kennwortfelder liefern keinen Text.
    /// </summary>
    public static (MacWertArt Art, string Zeichenkette, double Zahl) Wert(BarriereKnoten k)
    {
        // The order of checks decides the value when a node has several patterns: range value wins
        // over toggle, and toggle wins over text. For example, a node with both BereichWert and
        // Wert reports its numeric range value.
        if ((k.Muster & AutomationMuster.BereichWert) != 0)
        {
            return (MacWertArt.Zahl, "", k.Bereich.Wert);
        }
        if ((k.Muster & AutomationMuster.Umschalter) != 0)
        {
            // Encodes the toggle state as 0 for off, 1 for on and 2 for indeterminate. Any other
            // state falls to 0.
            int zustand = k.Umschaltzustand switch { ToggleState.On => 1, ToggleState.Indeterminate => 2, _ => 0 };
            return (MacWertArt.Zahl, "", zustand);
        }
        if ((k.Muster & AutomationMuster.Wert) != 0)
        {
            // A password node keeps the kind Text but has its contents replaced by an empty
            // string.
            return (MacWertArt.Text, k.Kennwort ? "" : k.Wert, 0);
        }
        // Radio buttons and tab headers that have no value pattern report whether they are
        // selected as the number 1 or 0, taken from the Markiert flag.
        if (k.Rolle is AutomationRolle.Funkschalter or AutomationRolle.Reiterkopf)
        {
            return (MacWertArt.Zahl, "", (k.Zustand & AutomationZustand.Markiert) != 0 ? 1 : 0);
        }
        return (MacWertArt.Keiner, "", 0);
    }

    /// <summary>
    /// Reads Bereich without checking the node's patterns, so for a node without BereichWert it
    /// returns whatever Bereich holds.
    /// </summary>
    public static (double Von, double Bis) Grenzen(BarriereKnoten k) => (k.Bereich.Minimum, k.Bereich.Maximum);

    /// <summary>Die Aktion, die ein Drücken auf dem Knoten auslöst, oder keine.</summary>
    public static BarriereAktion? Druecken(BarriereKnoten k)
    {
        // Checks are made in priority order: invoke, then toggle, then radio select, then expand.
        // A node with both Aufrufen and Umschalter therefore presses as Rufen.
        if ((k.Muster & AutomationMuster.Aufrufen) != 0)
        {
            return BarriereAktion.Rufen;
        }
        if ((k.Muster & AutomationMuster.Umschalter) != 0)
        {
            return BarriereAktion.Umschalten;
        }
        if ((k.Muster & AutomationMuster.Funkschalter) != 0)
        {
            return BarriereAktion.Setzen;
        }
        // A leaf node gets no expand action. An expanded node collapses, and any other state,
        // collapsed or partially expanded, expands.
        if ((k.Muster & AutomationMuster.Aufklappen) != 0 && k.Klappzustand != ExpandCollapseState.LeafNode)
        {
            return k.Klappzustand == ExpandCollapseState.Expanded ? BarriereAktion.Einklappen : BarriereAktion.Aufklappen;
        }
        // Null means a press has no action on this node.
        return null;
    }

    /// <summary>
    /// An empty rect skips the caret conversion and yields a zero-size frame at the content origin.
    /// </summary>
    public static (double X, double Y, double B, double H) Bildschirm(Rect einheiten, double inhaltX, double inhaltY, double inhaltHoehe) =>
        einheiten.IsEmpty
            ? (inhaltX, inhaltY, 0, 0)
            : MacGeometrie.CaretAufBildschirm(inhaltX, inhaltY, inhaltHoehe, einheiten);

    /// <summary>AppKit-Bildschirmpunkt in Ansichtskoordinaten, mit umgekehrter y-Achse.</summary>
    public static Point Ansicht(double x, double y, double inhaltX, double inhaltY, double inhaltHoehe) =>
        double.IsFinite(x) && double.IsFinite(y) ? new Point(x - inhaltX, inhaltY + inhaltHoehe - y) : new Point(-1, -1);

    /// <summary>
    /// Die AppKit-Mitteilungen, die ein Ereignis des Barrierebaums nach sich zieht.
    /// </summary>
    public static void Mitteilungen(BarriereStand stand, BarriereEreignis e, List<(int Id, string Name, string? Text, int Hoeflichkeit)> ziel)
    {
        // Each listed event kind adds one notification. Geaendert is the exception: it can add up
        // to five, one per changed property group. Kinds not listed add nothing.
        switch (e.Art)
        {
            case BarriereEreignisArt.WurzelGesetzt:
            case BarriereEreignisArt.BaumGeaendert:
                // Layout changes are posted with id 0 instead of a node's id, since they concern
                // the whole tree.
                ziel.Add((0, "AXLayoutChanged", null, 0));
                break;
            case BarriereEreignisArt.Verworfen:
                ziel.Add((e.Id, "AXUIElementDestroyed", null, 0));
                break;
            case BarriereEreignisArt.FokusGesetzt:
                ziel.Add((e.Id, "AXFocusedUIElementChanged", null, 0));
                break;
            case BarriereEreignisArt.Geaendert:
                // If the state no longer knows the node, a change event posts nothing at all.
                if (stand.Knoten(e.Id) is { } k)
                {
                    if ((e.Eigenschaften & BarriereEigenschaften.NameGeaendert) != 0)
                    {
                        ziel.Add((e.Id, "AXTitleChanged", null, 0));
                    }
                    // Changes to the value, the range or the toggle state all collapse into a
                    // single AXValueChanged.
                    if ((e.Eigenschaften & (BarriereEigenschaften.WertGeaendert | BarriereEigenschaften.BereichGeaendert | BarriereEigenschaften.UmschaltzustandGeaendert)) != 0)
                    {
                        ziel.Add((e.Id, "AXValueChanged", null, 0));
                    }
                    if ((e.Eigenschaften & BarriereEigenschaften.KlappzustandGeaendert) != 0)
                    {
                        // The node's expand state is read when the event is translated. Any state
                        // other than Expanded, including a partially expanded one, is reported as
                        // collapsed.
                        ziel.Add((e.Id, k.Klappzustand == ExpandCollapseState.Expanded ? "AXRowExpanded" : "AXRowCollapsed", null, 0));
                    }
                    if ((e.Eigenschaften & BarriereEigenschaften.AuswahlGeaendert) != 0)
                    {
                        // Lists, trees and tables announce selected rows, while every other role
                        // announces selected children.
                        ziel.Add((e.Id, k.Rolle is AutomationRolle.Liste or AutomationRolle.Baum or AutomationRolle.Tabelle ? "AXSelectedRowsChanged" : "AXSelectedChildrenChanged", null, 0));
                    }
                    if ((e.Eigenschaften & BarriereEigenschaften.TextAuswahlGeaendert) != 0)
                    {
                        ziel.Add((e.Id, "AXSelectedTextChanged", null, 0));
                    }
                }
                break;
            case BarriereEreignisArt.Mitteilung or BarriereEreignisArt.Warnung:
                // An assertive live setting maps to priority 90, and any other setting maps to 50.
                // A null text becomes an empty string, so the announcement always carries a text.
                ziel.Add((e.Id, "AXAnnouncementRequested", e.Text ?? "", e.Dringlichkeit == AutomationLiveSetting.Assertive ? 90 : 50));
                break;
        }
    }

    /// <summary>
    /// Ob noch Platz für ein weiteres Element ist.
    /// </summary>
    public static bool PlatzFuer(int anzahl) => anzahl < MaxElemente;

    /// <summary>
    /// Die bekannten Kennungen, die die Wurzel sind oder deren Knoten der Stand nicht mehr kennt.
    /// </summary>
    public static void Auszuraeumen(IEnumerable<int> bekannt, BarriereStand stand, List<int> ziel)
    {
        // The order of bekannt is kept, and an id that appears twice in bekannt is added twice.
        foreach (int k in bekannt)
        {
            // The root's id is always collected, even though the state still holds the root.
            if (k == stand.Wurzel.Id || stand.Knoten(k) is null)
            {
                ziel.Add(k);
            }
        }
    }
}
