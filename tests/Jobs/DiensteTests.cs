/*
 * Drives the file panel, print and color picker services of a shown window through scripted
 * answers, and checks both the logged dialog lines and the task results. Each test casts the
 * window to a service interface inside the Lauf callback and stores the tasks. It awaits them only
 * after the run has ended, when the scripted answers have been consumed. Follow-up dialogs are
 * started from ContinueWith on the captured synchronization context, so they open on the host loop
 * after the previous one has returned.
 */
using Wellavik.UI.Dienste;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;
using Xunit;

namespace Wellavik.UI.Tests.Jobs;

/// <summary>Dateidialoge, Druck und Pipette über den echten MacFenster auf dem Stand-in.</summary>
public class DiensteTests
{
    /// <summary>
    /// Every test reaches its services through the one 200x100 window created and shown here, and
    /// gets back everything the run printed.
    /// </summary>
    private static string Lauf(string bedienung, Action<IHostWindow> start) => Ersatz.Lauf(bedienung, host =>
    {
        var fenster = host.ErzeugeFenster(new FensterOptionen("D", 200, 100));
        fenster.Zeige();
        start(fenster);
    });

    [Fact]
    public async Task OeffnenGibtDieGewaehltenDateienUndLaesstUnbekannteTypenWeg()
    {
        Task<IReadOnlyList<Datei>>? t = null;
        var aus = Lauf("panel /tmp/a.txt /tmp/b.png\n", f => t = ((IDateiauswahl)f).OeffneAsync(new DateiOeffnenOptionen
        {
            Titel = "Auf",
            Mehrfach = true,
            Dateitypen = [new Dateityp(["*.txt"], ["public.plain-text", "com.example.unsinn"]), new Dateityp(["*.png"])],
        }));
        // The identifier com.example.unsinn is dropped, while the bare *.png pattern is turned
        // into the public.png identifier.
        Assert.Contains("Panel Oeffnen Dateien mehrfach \"Auf\" Typen public.plain-text,public.png als Sheet", aus);
        Assert.Equal(new[] { "/tmp/a.txt", "/tmp/b.png" }, (await t!).Select(d => d.Pfad));
    }

    [Fact]
    public async Task SpeichernSchlaegtDenNamenMitEndungVorUndOrdnerWaehltOrdner()
    {
        Task<Datei?>? datei = null;
        Task<IReadOnlyList<Ordner>>? ordner = null;
        var aus = Lauf("panel\npanel /tmp\n", f =>
        {
            var auswahl = (IDateiauswahl)f;
            datei = auswahl.SpeichereAsync(new() { Startpfad = "/tmp", Vorschlag = "Bericht", Standardendung = ".txt" });
            // The folder chooser opens only once the save task has finished, and the script's
            // second line, panel /tmp, then answers it.
            datei.ContinueWith(_ => ordner = auswahl.WaehleOrdnerAsync(new()), TaskScheduler.FromCurrentSynchronizationContext());
        });
        Assert.Contains("Panel Sichern \"\" Name \"Bericht.txt\" in /tmp", aus);
        Assert.Contains("Panel Oeffnen Ordner \"\"", aus);
        Assert.Equal("/tmp/Bericht.txt", (await datei!)!.Pfad);
        Assert.Equal("/tmp", Assert.Single(await ordner!).Pfad);
    }

    [Fact]
    public async Task AbbruchGibtLeereListeUndAbgebrochenesTokenEineAbgebrocheneAufgabe()
    {
        var aufgaben = new List<Task>();
        var aus = Lauf("panel-abbrechen\nwarte 2\npanel-abbrechen\n", f =>
        {
            var auswahl = (IDateiauswahl)f;
            // An already cancelled token yields a cancelled task without opening a panel, which is
            // why only two Panel Oeffnen lines appear.
            aufgaben.Add(auswahl.OeffneAsync(new(), new CancellationToken(true)));
            aufgaben.Add(auswahl.OeffneAsync(new()));
            var quelle = new CancellationTokenSource();
            aufgaben[1].ContinueWith(_ =>
            {
                aufgaben.Add(auswahl.WaehleOrdnerAsync(new(), quelle.Token));
                // Cancelling right after opening closes the folder panel, so the task ends
                // cancelled and the second panel-abbrechen finds no panel open.
                quelle.Cancel();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        });
        Assert.True(aufgaben[0].IsCanceled);
        Assert.Empty(await (Task<IReadOnlyList<Datei>>)aufgaben[1]);
        Assert.True(aufgaben[2].IsCanceled);
        Assert.Equal(2, aus.Split("macos: Panel Oeffnen").Length - 1);
        Assert.Contains("kein Panel offen", aus);
    }

    [Fact]
    public async Task DruckenSchreibtDieSeitenQuerOhneRaenderUndNeinGibtFalsch()
    {
        var pdf = Path.GetTempFileName();
        var ergebnisse = new List<Task<bool>>();
        var aus = Lauf($"drucken ja {pdf}\ndrucken nein\n", f =>
        {
            // The true flag asks for landscape: the 595x842 paper is reported as 842x595, and the
            // PDF records both 4x3 pages as /Count 2.
            var auftrag = new Druckauftrag("Job", new Seiteneinrichtung(new Size(595, 842), true), [new PixelFlaeche(4, 3), new PixelFlaeche(4, 3)]);
            ergebnisse.Add(((IDruckdienst)f).DruckeAsync(auftrag));
            ergebnisse.Add(((IDruckdienst)f).DruckeAsync(auftrag));
        });
        Assert.Equal(new[] { true, false }, await Task.WhenAll(ergebnisse));
        Assert.Contains("Druckdialog \"Job\" Papier 842x595 quer Raender 0 0 0 0", aus);
        Assert.Contains("/Count 2", File.ReadAllText(pdf));
    }

    [Fact]
    public async Task PipetteGibtDieFarbeUndNullBeiAbbruchOderWennSchonOffen()
    {
        var farben = new List<Task<Color?>>();
        Lauf("pipette 255 128 0\npipette-abbrechen\n", f =>
        {
            var pipette = (IPipette)f;
            farben.Add(pipette.WaehleAsync());
            // Asked while the first picker is still open, this call yields null; the third call,
            // started after the first returns, gets null from the cancel line.
            farben.Add(pipette.WaehleAsync());
            farben[0].ContinueWith(_ => farben.Add(pipette.WaehleAsync()), TaskScheduler.FromCurrentSynchronizationContext());
        });
        Assert.Equal(new Color?[] { Color.FromRgb(255, 128, 0), null, null }, await Task.WhenAll(farben));
    }
}
