/*
 * Runs a MacHost over scripted input to check the run loop, window calls and change reports, frame
 * delivery into a screenshot, and system appearance reports. Tests collect events in lists during
 * the Ersatz.Lauf callback, then assert on them and on the printed log once the loop has ended.
 * LiesPng decodes the screenshot written by the bildschirm script line, so pixels can be compared
 * as 0xAARRGGBB values.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using Wellavik.UI.Controls;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;
using Wellavik.UI.Themes;
using Wellavik.UI.Threading;
using Xunit;

namespace Wellavik.UI.Tests.Jobs;

/// <summary>Start, Fenster, Zeichnen und Erscheinung über den echten MacHost auf dem Stand-in.</summary>
public class FensterTests
{
    [Fact]
    public void StarteLaeuftBisZumLetztenFensterUndFremdeArbeitWecktDieSchleife()
    {
        var aus = Ersatz.Lauf("adresse file:///tmp/a.txt\n", host =>
        {
            var fenster = host.ErzeugeFenster(new FensterOptionen("Start", 200, 100));
            fenster.Zeige();
            // Dispatcher.Aktuell is read here on the loop thread; the other thread only queues
            // work on it.
            var dispatcher = Dispatcher.Aktuell!;
            // Gewartet wird auf den Faden, nicht auf die Uhr: sein Auftrag weckt die Hauptschlange.
            var fremd = new Thread(() => dispatcher.Einreihen(() => fenster.SetzeTitel("von fern")));
            fremd.Start();
            // Join blocks the loop thread until the work is queued, so the title change can only
            // run once the callback returns and the loop drains its queue.
            fremd.Join();
        });
        Assert.Contains("Titel \"von fern\"", aus);
        Assert.Contains("geschlossen", aus);
    }

    [Fact]
    public void FensterBefolgtAufrufeUndMeldetAenderungen()
    {
        var arten = new List<FensterAenderungsArt>();
        IHostWindow? fenster = null;
        var (anfragen, klicks) = (0, 0);
        // Das Kind liegt über dem Besitzer und ist gesperrt; seine Größe löst es und gibt es frei, sein Klick aktiviert den Besitzer.
        var aus = Ersatz.Lauf("zeige fenster\nklick 10 10\ngroesse 120 120\nzeige fenster\nklick 10 10\n"
            + "schliessen\nminimieren\nwiederherstellen\nschliessen\n", host =>
        {
            fenster = host.ErzeugeFenster(new FensterOptionen("A", 300, 200));
            fenster.Geaendert += a => arten.Add(a.Art);
            // Only the first close request is cancelled; the script's first schliessen is refused
            // and the second one closes A, leaving anfragen at 2.
            fenster.SchliessenAngefragt += e => e.Cancel = anfragen++ == 0;
            fenster.SetzeZustand(WindowState.Maximized);
            Assert.Equal(WindowState.Maximized, fenster.Zustand);
            fenster.Zeige();
            Assert.Equal(WindowState.Maximized, fenster.Zustand);
            fenster.SetzeZustand(WindowState.Normal);
            fenster.SetzeGroesse(new Size(double.NaN, 250));
            // A NaN width is stored as 1, while the height is kept.
            Assert.Equal(new Size(1, 250), fenster.Groesse);
            var lage = (IHostLage)fenster;
            lage.SetzeLage(new Point(100, 50));
            Assert.Equal(new Point(100, 50), lage.Lage);

            var kind = host.ErzeugeFenster(new FensterOptionen("B", 100, 100));
            kind.SetzeBesitzer(fenster);
            kind.Zeige();
            kind.Sperre(true);
            kind.Geaendert += a =>
            {
                if (a.Art != FensterAenderungsArt.GroesseGeaendert) return;
                // The resize from groesse 120 120 frees the child by dropping its owner and lock,
                // so only the second click, made after that, raises input.
                kind.SetzeBesitzer(null);
                kind.Sperre(false);
            };
            kind.Eingabe += e =>
            {
                if (e.Art != EingabeArt.Abwaerts) return;
                klicks++;
                fenster.Aktiviere();
                kind.Dispose();
            };
        });
        // Die Nummern der Fenster zählt der Stand-in über alle Tests des Prozesses.
        var zeilen = aus.Split('\n');
        // The window number is the third space-separated field of the first line holding zeigt and
        // the title.
        string Nummer(string titel) => zeilen.First(z => z.Contains($"zeigt \"{titel}\"")).Split(' ')[2];
        var (a, b) = (Nummer("A"), Nummer("B"));
        var kindZeilen = zeilen.Where(z => z.StartsWith($"macos: Fenster {b} \"B\"")).ToList();
        Assert.EndsWith($"ueber Fenster {a}", kindZeilen[0]);
        Assert.DoesNotContain("ueber", kindZeilen[1]);
        Assert.Equal(1, klicks);
        var nachKlick = aus[aus.IndexOf(kindZeilen[1])..];
        // After the second window listing, the owner must come to the front before the child's
        // close is logged.
        Assert.InRange(nachKlick.IndexOf($"Fenster {a} vorne"), 0, nachKlick.IndexOf($"Fenster {b} geschlossen"));
        Assert.Equal(2, anfragen);
        Assert.Equal(WindowState.Normal, fenster!.Zustand);
        Assert.Equal(FensterAenderungsArt.Maximiert, arten.First(a => a != FensterAenderungsArt.FensterGekommen));
        Assert.Equal(FensterAenderungsArt.Geschlossen, arten[^1]);
        Assert.Superset(new HashSet<FensterAenderungsArt> { FensterAenderungsArt.Wiederhergestellt, FensterAenderungsArt.GroesseGeaendert,
            FensterAenderungsArt.LageGeaendert, FensterAenderungsArt.Minimiert }, arten.ToHashSet());
    }

    [Fact]
    public void BildTaktBringtDiePixelInDieSchicht()
    {
        var png = Path.Combine(Path.GetTempPath(), $"fenster-{Environment.ProcessId}.png");
        Ersatz.Lauf($"skalierung 2\nwarte 2\nbildschirm {png}\n", host =>
        {
            var fenster = host.ErzeugeFenster(new FensterOptionen("Bild", 40, 30));
            fenster.BildTakt += _ =>
            {
                // The surface is sized in device pixels: at skalierung 2 the 40x30 window needs
                // 80x60, which the Geaendert handler redraws after the scale changes.
                var flaeche = new PixelFlaeche((int)(40 * fenster.Skalierung), (int)(30 * fenster.Skalierung));
                Array.Fill(flaeche.Pixel, 0xFF0000FFu);
                // Index Breite + 1 is row 1, column 1, the index the screenshot check reads back.
                flaeche.Pixel[flaeche.Breite + 1] = 0xFFFF0000u;
                fenster.ZeigeBereiche([flaeche.Gesamt], flaeche);
            };
            fenster.Geaendert += _ => fenster.FordereBildAn();
            fenster.Zeige();
            fenster.FordereBildAn();
        });
        var (breite, pixel) = LiesPng(png);
        Assert.Equal(80, breite);
        Assert.Equal(0xFF0000FFu, pixel[0]);
        Assert.Equal(0xFFFF0000u, pixel[breite + 1]);
    }

    [Fact]
    public void ErscheinungWirdGelesenUndGemeldet()
    {
        var meldungen = new List<SystemDarstellung>();
        SystemDarstellung vorher = default;
        Ersatz.Lauf("erscheinung dunkel akzent 255 0 0 kontrast ruhig\nwarte 1\nerscheinung hell\n", host =>
        {
            vorher = host.LeseSystemDarstellung();
            host.SystemDarstellungGeaendert += meldungen.Add;
            host.ErzeugeFenster(new FensterOptionen("E", 50, 50)).Zeige();
        });
        Assert.False(vorher.Dunkel);
        var nachher = meldungen[0];
        // One script line sets dark mode, accent, high contrast and reduced motion, and the first
        // notification carries all of them; erscheinung hell later clears dark mode.
        Assert.True(nachher.Dunkel && nachher.HoherKontrast && nachher.BewegungGemindert);
        Assert.Equal(Color.FromRgb(255, 0, 0), nachher.Akzent);
        Assert.False(meldungen[^1].Dunkel);
    }

    /// <summary>Liest ein PNG des Stand-ins (RGBA, ein IDAT, Filter 0) als 0xAARRGGBB.</summary>
    private static (int Breite, uint[] Pixel) LiesPng(string pfad)
    {
        var d = File.ReadAllBytes(pfad);
        // Width and height sit at offsets 16 and 20, after the 8-byte signature and the IHDR
        // length and type.
        int breite = BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(16)), hoehe = BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(20));
        // The IHDR chunk takes 25 bytes (4 length, 4 type, 13 data, 4 CRC), so IDAT starts at 33,
        // and its zlib data begins 8 bytes further in.
        var idat = d.AsSpan(8 + 25).ToArray();
        var laenge = BinaryPrimitives.ReadInt32BigEndian(idat);
        var roh = new MemoryStream();
        new ZLibStream(new MemoryStream(idat, 8, laenge), CompressionMode.Decompress).CopyTo(roh);
        var b = roh.ToArray();
        var pixel = new uint[breite * hoehe];
        for (int i = 0; i < pixel.Length; i++)
        {
            // Each row is 1 filter byte plus 4 bytes per pixel; for width 80 and i = 81 (row 1,
            // column 1) that gives 321 + 1 + 4 = 326.
            var o = i / breite * (1 + breite * 4) + 1 + i % breite * 4;
            pixel[i] = (uint)b[o + 3] << 24 | (uint)b[o] << 16 | (uint)b[o + 1] << 8 | b[o + 2];
        }
        return (breite, pixel);
    }
}
