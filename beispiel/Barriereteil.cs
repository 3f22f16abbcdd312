/*
 * Publishes a small accessibility tree for one window: a dialog with five controls and a table
 * with a header and two rows. The tree is not stored as data. Barrierebaum receives Baue, which
 * builds every node from the captured locals each time it is called, and FuehreAus, which applies
 * an assistive-technology action to those locals and reports the change through the same tree. A
 * change made by FuehreAus therefore shows up in any later state that Baue produces.
 */
using Wellavik.UI.Automation;
using Wellavik.UI.Controls;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;

/// <summary>
/// Ein kleiner Barrierebaum für Bildschirmleser: ein Dialog mit Schaltfläche, Ankreuzfeld, Eingabefeld,
/// Kennwortfeld, Schieber und einer Tabelle mit Kopf und zwei Zeilen. Was die Hilfstechnik tut, ändert
/// das Modell und wird gemeldet.
/// </summary>
internal static class Barriereteil
{
    public static void Richte(IHostWindow fenster)
    {
        // These locals are the model. Both local functions capture them, so they live as long as
        // the tree holds those delegates.
        int gesendet = 0;
        bool ton = false;
        string name = "Anna", kennwort = "geheim";
        double lautstaerke = 30;
        // It is assigned only after construction, because FuehreAus refers to it and the tree
        // needs FuehreAus.
        Barrierebaum? baum = null;

        // A static helper for a node in state Aktiv with a default height of 24. The with
        // expressions below add the fields that belong to each pattern.
        static BarriereKnoten K(int id, int eltern, AutomationRolle rolle, string name, double x, double y, double breite, double hoehe = 24)
            => new()
            {
                Id = id, ElternId = eltern, Rolle = rolle, Name = name, Zustand = AutomationZustand.Aktiv,
                Rechteck = new Rect(x, y, breite, hoehe),
            };

        // Ids tie the nodes together. The dialog has parent 0 and lists ids 2 to 7 as children,
        // the table lists 8 to 10, and focus starts on the name field, id 4.
        BarriereStand Baue() => new(
        [
            K(1, 0, AutomationRolle.Dialog, "Einstellungen", 0, 0, 320, 200) with { Kinder = [2, 3, 4, 5, 6, 7] },
            K(2, 1, AutomationRolle.Schaltflaeche, "Senden", 10, 10, 120) with { Muster = AutomationMuster.Aufrufen },
            K(3, 1, AutomationRolle.Ankreuzfeld, "Ton", 10, 40, 120) with
            {
                Muster = AutomationMuster.Umschalter, Umschaltzustand = ton ? ToggleState.On : ToggleState.Off,
            },
            K(4, 1, AutomationRolle.Eingabefeld, "Name", 10, 70, 120) with { Muster = AutomationMuster.Wert, Wert = name },
            K(5, 1, AutomationRolle.Kennworteingabe, "Kennwort", 10, 100, 120) with
            {
                Muster = AutomationMuster.Wert, Wert = kennwort, Kennwort = true,
            },
            K(6, 1, AutomationRolle.Schieber, "Lautstärke", 10, 130, 120) with
            {
                Muster = AutomationMuster.BereichWert, Bereich = new(lautstaerke, 0, 100),
            },
            K(7, 1, AutomationRolle.Tabelle, "Dateien", 160, 10, 150, 72) with { Kinder = [8, 9, 10], ZeilenAnzahl = 2, SpaltenAnzahl = 1 },
            K(8, 7, AutomationRolle.Spaltenkopf, "Datei", 160, 10, 150) with { PositionImSatz = 1 },
            K(9, 7, AutomationRolle.Zeile, "a.txt", 160, 34, 150) with { PositionImSatz = 1 },
            K(10, 7, AutomationRolle.Zeile, "b.txt", 160, 58, 150) with { PositionImSatz = 2 },
        ], fokusId: 4);

        // Only five (id, action) pairs are handled: Rufen on Senden, Umschalten on Ton, and
        // Zuweisen on name, password and volume. Any other pair is reported and returns false
        // without raising an event.
        bool FuehreAus(int id, BarriereAktion aktion, double zahl, double zahl2, string? text)
        {
            BarriereEreignis ereignis;
            switch ((id, aktion))
            {
                case (2, BarriereAktion.Rufen):
                    // The counter is incremented before it is printed, so the first press reports
                    // 1-mal in both the console and the announcement.
                    Program.Melde($"Barriere: Senden gedrückt ({++gesendet}-mal)");
                    ereignis = new(BarriereEreignisArt.Mitteilung, 2, Text: $"Gesendet, {gesendet}-mal");
                    break;
                case (3, BarriereAktion.Umschalten):
                    ton = !ton;
                    Program.Melde($"Barriere: Ton {(ton ? "an" : "aus")}");
                    ereignis = new(BarriereEreignisArt.Geaendert, 3, BarriereEigenschaften.UmschaltzustandGeaendert);
                    break;
                case (4, BarriereAktion.Zuweisen):
                    // A null text clears the field to an empty string.
                    name = text ?? "";
                    Program.Melde($"Barriere: Name \"{name}\"");
                    ereignis = new(BarriereEreignisArt.Geaendert, 4, BarriereEigenschaften.WertGeaendert);
                    break;
                case (5, BarriereAktion.Zuweisen):
                    kennwort = text ?? "";
                    // Only the length is printed, so the password text does not reach the console.
                    Program.Melde($"Barriere: Kennwort gesetzt ({kennwort.Length} Zeichen)");
                    ereignis = new(BarriereEreignisArt.Geaendert, 5, BarriereEigenschaften.WertGeaendert);
                    break;
                case (6, BarriereAktion.Zuweisen):
                    // Volume is clamped to the slider range: 150 becomes 100 and -5 becomes 0.
                    lautstaerke = Math.Clamp(zahl, 0, 100);
                    Program.Melde($"Barriere: Lautstärke {lautstaerke}");
                    ereignis = new(BarriereEreignisArt.Geaendert, 6, BarriereEigenschaften.BereichGeaendert);
                    break;
                default:
                    Program.Melde($"Barriere: {aktion} an {id} nicht möglich");
                    return false;
            }
            // The model is changed before Melde runs, so a state that Baue builds for this event
            // already carries the new value.
            baum!.Melde(ereignis);
            return true;
        }

        baum = new Barrierebaum(Baue, FuehreAus);
        ((IHostBarriere)fenster).SetzeBarriere(baum);
    }
}
