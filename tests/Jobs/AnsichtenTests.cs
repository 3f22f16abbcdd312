using Wellavik.UI.Dienste;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Xunit;

namespace Wellavik.UI.Tests.Jobs;

/// <summary>Medien- und Webansicht über MacFenster.Erzeuge auf dem Stand-in; 60 Takte sind eine Sekunde.</summary>
public class AnsichtenTests
{
    private static readonly string Ordner = Path.GetTempPath();
    /// <summary>
    /// This path is never created, so opening it must fail.
    /// </summary>
    private static readonly string Fehlt = Path.Combine(Ordner, "ansichten-fehlt");

    [Fact]
    public void MediumSpieltBisZumEndeUndMeldetEsEinmal()
    {
        // 70 ticks is a little over the one second of audio, so the end is reported exactly once.
        var (meldungen, aus) = Medium("warte 70\n", m => m.Fuellung = Medienfuellung.Fuellen);
        Assert.Equal(["Geoeffnet 00:00:01", "Ende"], meldungen);
        Assert.Contains("oeffnet, 1 s", aus);
        // Fill is expected to become AVLayerVideoGravityResizeAspectFill.
        Assert.Contains("AVPlayerView verborgen, Fuellung AVLayerVideoGravityResizeAspectFill", aus);
    }

    [Fact]
    public void MediumInSchleifeBeginntVonVorn()
    {
        // 150 ticks is 2.5 s of a 1 s looping file. At least two jumps back to 0 s are expected
        // (more than two split parts), and no Ende.
        var (meldungen, aus) = Medium("warte 150\n", m => m.Schleife = true);
        Assert.Equal(["Geoeffnet 00:00:01"], meldungen);
        Assert.True(aus.Split("springt nach 0 s").Length > 2);
    }

    /// <summary>
    /// Setting the tempo while paused must not start playback. After Spiele, 40 ticks (about 0.67
    /// s) at double speed cover the whole second, so Ende comes last.
    /// </summary>
    [Fact]
    public void TempoImPausierenGiltErstBeimSpielen()
    {
        var spielt = true;
        var (meldungen, aus) = Medium("warte 40\n", m =>
        {
            m.Pausiere();
            m.Tempo = 2;
            spielt = m.Spielt;
            m.Spiele();
        });
        Assert.False(spielt);
        Assert.Contains("Tempo 2", aus);
        Assert.Equal("Ende", meldungen[^1]);
    }

    [Fact]
    public void FehlendesMediumMeldetDenGrundEinmal()
    {
        // A missing file gives one error with the path, and no Geoeffnet.
        var (meldungen, _) = Medium("warte 10\n", _ => { }, Fehlt + ".wav");
        Assert.Equal([$"Fehler Die Datei {Fehlt}.wav gibt es nicht."], meldungen);
    }

    [Fact]
    public void WebansichtLaedtDieSeiteUndMeldetEineFehlende()
    {
        var seite = Path.Combine(Ordner, "ansichten.html");
        File.WriteAllText(seite, "<p>Hallo</p>");
        var meldungen = new List<string>();
        Ersatz.Lauf("warte 3\n", host =>
        {
            var w = Web(host);
            // On the first successful load, the handler loads a missing page. Only one Geladen and
            // then the error are expected.
            w.Geladen += () =>
            {
                meldungen.Add("Geladen");
                w.Lade(new Uri(Fehlt + ".html"));
            };
            w.Fehler += g => meldungen.Add("Fehler " + g);
            w.Lade(new Uri(seite));
        });
        Assert.Equal(["Geladen", $"Fehler Die Datei {Fehlt}.html gibt es nicht."], meldungen);
    }

    [Fact]
    public void SetzeLageSchneidetZuUndVerbirgtDisposeEntferntUndBeendetDasLaden()
    {
        var geladen = false;
        var aus = Ersatz.Lauf("warte 3\n", host =>
        {
            var w = Web(host);
            w.Geladen += () => geladen = true;
            // The full frame and the visible part are expected in the output. With false, the view
            // is reported hidden.
            w.SetzeLage(new Rect(100, 50, 200, 100), new Rect(120, 70, 150, 80), true);
            w.SetzeLage(new Rect(100, 50, 200, 100), new Rect(120, 70, 150, 80), false);
            w.Lade(new Uri(Path.Combine(Ordner, "ansichten.html")));
            // Dispose removes the view. The load started above never reports Geladen, and the
            // SetzeLage after it writes nothing.
            w.Dispose();
            w.SetzeLage(new Rect(0, 0, 10, 10), new Rect(0, 0, 10, 10), true);
        });
        // Keeps each matching output line from "WKWebView" onward.
        var zeilen = aus.Split('\n').Where(z => z.Contains("WKWebView")).Select(z => z[z.IndexOf("WKWebView")..]);
        Assert.Equal(["WKWebView bei 100,50 200x100, sichtbar 120,70 150x80", "WKWebView verborgen", "WKWebView entfernt"], zeilen);
        Assert.False(geladen);
    }

    private static IWebAnsicht Web(MacHost host)
    {
        var fenster = host.ErzeugeFenster(new FensterOptionen("W", 300, 200));
        fenster.Zeige();
        return (IWebAnsicht)((IHostSystemansichten)fenster).Erzeuge(Systemansichtsart.Webinhalt)!;
    }

    /// <summary>Öffnet eine Sekunde Ton (oder <paramref name="quelle"/>) und spielt; Pruefe läuft in jedem Bild wie im Framework.</summary>
    private static (List<string> Meldungen, string Aus) Medium(string bedienung, Action<IMedienAnsicht> geoeffnet, string? quelle = null)
    {
        var meldungen = new List<string>();
        var aus = Ersatz.Lauf(bedienung, host =>
        {
            var fenster = host.ErzeugeFenster(new FensterOptionen("M", 200, 100));
            var m = (IMedienAnsicht)((IHostSystemansichten)fenster).Erzeuge(Systemansichtsart.Medienquelle)!;
            m.Geoeffnet += () =>
            {
                meldungen.Add("Geoeffnet " + m.Dauer);
                geoeffnet(m);
            };
            m.Ende += () => meldungen.Add("Ende");
            m.Fehler += g => meldungen.Add("Fehler " + g);
            // Requesting the next frame from inside BildTakt keeps frames coming, so Pruefe runs
            // on every frame for the whole script.
            fenster.BildTakt += _ =>
            {
                m.Pruefe();
                fenster.FordereBildAn();
            };
            fenster.Zeige();
            m.Oeffne(new Uri(quelle ?? Ton()));
            m.Spiele();
            fenster.FordereBildAn();
        });
        return (meldungen, aus);
    }

    /// <summary>Eine Sekunde Stille als WAV: 16 Bit PCM, mono, 1000 Hz.</summary>
    private static string Ton()
    {
        // The process id keeps parallel test processes from sharing one file.
        var pfad = Path.Combine(Ordner, $"ansichten-{Environment.ProcessId}.wav");
        using var w = new BinaryWriter(File.Create(pfad));
        w.Write("RIFF"u8);
        // The RIFF size is the 36 header bytes after this field plus 2000 data bytes.
        w.Write(36 + 2000);
        w.Write("WAVEfmt "u8);
        w.Write(16);
        // Little-endian, this writes audio format 1 (PCM) and then 1 channel.
        w.Write(0x0001_0001);
        w.Write(1000);
        // The byte rate is 1000 samples × 2 bytes.
        w.Write(2000);
        // Block align 2, then 16 bits per sample.
        w.Write(0x0010_0002);
        w.Write("data"u8);
        // 2000 bytes are 1000 two-byte samples, one second at 1000 Hz.
        w.Write(2000);
        w.Write(new byte[2000]);
        return pfad;
    }
}
