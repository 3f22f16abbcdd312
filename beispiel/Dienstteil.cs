/*
 * Builds the Datei menu. Each entry awaits one service of the window (open, save, folder choice,
 * printing or color picker), and Eintrag turns the string it returns into a reported line such as
 * "Öffnen: [a b]". The file chooser cast happens once in Richte, while Drucken and Farbe cast the
 * window only when clicked. Seite renders the two print pages as pixel surfaces.
 */
using Wellavik.UI.Controls;
using Wellavik.UI.Dienste;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;

/// <summary>Die Dateidialoge, der Druck und die Pipette im Menü Datei; jeder Eintrag meldet sein Ergebnis.</summary>
internal static class Dienstteil
{
    public static void Richte(IHostWindow fenster, Menu menue)
    {
        // A direct cast throws InvalidCastException here if the window lacks the file chooser,
        // before any entry exists.
        var auswahl = (IDateiauswahl)fenster;
        var datei = new MenuItem { Header = "Datei" };
        datei.Items.AddRange(
        [
            Eintrag("Öffnen", async () => Pfade((await auswahl.OeffneAsync(new DateiOeffnenOptionen
            {
                Titel = "Öffnen",
                Mehrfach = true,
                Dateitypen = [new Dateityp(["*.txt"], ["public.plain-text"]), new Dateityp(["*.png", "*.jpg"])],
            })).Select(d => d.Pfad))),
            Eintrag("Speichern", async () => (await auswahl.SpeichereAsync(new DateiSpeichernOptionen
            {
                Titel = "Speichern",
                Startpfad = "/tmp",
                Vorschlag = "Bericht",
                Standardendung = "txt",
            }))?.Pfad ?? "null"),
            Eintrag("Ordner", async () => Pfade((await auswahl.WaehleOrdnerAsync(new OrdnerOptionen { Titel = "Ordner" })).Select(o => o.Pfad))),
            Eintrag("Drucken", async () => (await ((IDruckdienst)fenster).DruckeAsync(new Druckauftrag("Beispiel",
                new Seiteneinrichtung(new Size(595, 842), Quer: true), [Seite(1, 0xFFB0D0FF, 0xFF2050C0), Seite(2, 0xFFC0F0C0, 0xFFC03020)]))).ToString()),
            Eintrag("Farbe", async () => await ((IPipette)fenster).WaehleAsync() is { } c ? $"{c.R},{c.G},{c.B}" : "null"),
        ]);
        menue.Items.Add(datei);
    }

    private static MenuItem Eintrag(string titel, Func<Task<string>> tu)
        => new() { Header = titel, Command = async () => Program.Melde($"{titel}: {await tu()}") };

    /// <summary>
    /// Paths are joined by spaces, so an empty selection prints [] and a cancelled save prints
    /// null.
    /// </summary>
    private static string Pfade(IEnumerable<string> pfade) => "[" + string.Join(" ", pfade) + "]";

    /// <summary>Ein Blatt A4 quer (halbe Auflösung): Grund, ein Kreis und so viele Balken wie die Seitennummer.</summary>
    private static PixelFlaeche Seite(int nummer, uint grund, uint form)
    {
        // 421x298 is half of the 842x595 landscape sheet, rounded up: 842/2 = 421 and 595/2 =
        // 297.5.
        var seite = new PixelFlaeche(421, 298);
        for (var y = 0; y < seite.Hoehe; y++)
        {
            for (var x = 0; x < seite.Breite; x++)
            {
                // Bars are 18 pixels wide, repeat every 30 pixels from x = 20, and cover rows 20
                // to 79. Page 2 gives x 20 to 37 and 50 to 67.
                var balken = y is >= 20 and < 80 && x >= 20 && x < 20 + 30 * nummer && (x - 20) % 30 < 18;
                // A circle of radius 90 around (210,160). Bars are tested first, so black bars are
                // drawn over it.
                var kreis = (x - 210) * (x - 210) + (y - 160) * (y - 160) < 90 * 90;
                // The pixels are row-major, so (x,y) is at y × width + x.
                seite.Pixel[y * seite.Breite + x] = balken ? 0xFF000000 : kreis ? form : grund;
            }
        }
        return seite;
    }
}
