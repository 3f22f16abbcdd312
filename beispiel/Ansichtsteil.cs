/*
 * Builds the Extras menu, whose entries create one shared media view and one web view on first
 * use, play a WAV tone written to the temp folder, and load a local HTML page. Both views live in
 * static fields: the local functions Medium and Seite create them and attach their handlers, and
 * Ansichten schliessen disposes and clears them, so the next entry creates fresh ones. A BildTakt
 * handler calls Pruefe on the open medium and requests another frame, so it keeps polling only
 * while _medium is set.
 */
using Wellavik.UI.Controls;
using Wellavik.UI.Dienste;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;

/// <summary>
/// Das Menü "Extras": ein Ton, den das Beispiel selbst schreibt, in einer Medienansicht (abspielen,
/// Schleife, springen, Tempo im Pausieren, fehlende Datei) und eine eigene Seite in einer Webansicht.
/// </summary>
internal static class Ansichtsteil
{
    /// <summary>
    /// The temp folder holds the tone, the page and the absent paths that the two error entries
    /// open.
    /// </summary>
    private static readonly string Ordner = Path.GetTempPath();
    private static IMedienAnsicht? _medium;
    private static IWebAnsicht? _seite;

    public static void Richte(IHostWindow fenster, Menu menue)
    {
        var ansichten = (IHostSystemansichten)fenster;
        // Der Teil des Frameworks: solange ein Medium offen ist, wird es in jedem Bild geprüft.
        fenster.BildTakt += _ =>
        {
            if (_medium is null) return;
            _medium.Pruefe();
            fenster.FordereBildAn();
        };
        IMedienAnsicht Medium()
        {
            if (_medium is not null) return _medium;
            _medium = (IMedienAnsicht)ansichten.Erzeuge(Systemansichtsart.Medienquelle)!;
            // The handlers are attached only when the view is created, so opening or playing the
            // same medium again adds no duplicate reports.
            _medium.Geoeffnet += () => Program.Melde($"Medium geoeffnet, Dauer {_medium.Dauer?.TotalSeconds:0.##} s");
            _medium.Ende += () => Program.Melde("Medium Ende");
            _medium.Fehler += grund => Program.Melde("Medium Fehler: " + grund);
            // The placement below is computed once from the current window size. At 320x200 the
            // visible part of (250,200,200,150) is clamp(70,0,200) = 70 wide and clamp(0,0,150) =
            // 0 high, and nothing here recomputes it on resize.
            _medium.Fuellung = Medienfuellung.Fuellen;
            // Rechts unten, zum Teil außerhalb des Fensters: nur der sichtbare Teil wird gezeigt.
            Lege(_medium, new Rect(250, 200, 200, 150), fenster.Groesse);
            // Requesting a frame starts the BildTakt handler, which then keeps requesting frames
            // while this medium exists.
            fenster.FordereBildAn();
            return _medium;
        }
        IWebAnsicht Seite()
        {
            if (_seite is not null) return _seite;
            _seite = (IWebAnsicht)ansichten.Erzeuge(Systemansichtsart.Webinhalt)!;
            _seite.Geladen += () => Program.Melde("Seite geladen");
            _seite.Fehler += grund => Program.Melde("Seite Fehler: " + grund);
            // At 320x200 the page at (10,10,200,120) lies wholly inside the window, so its visible
            // rectangle equals its placement.
            Lege(_seite, new Rect(10, 10, 200, 120), fenster.Groesse);
            return _seite;
        }

        var extras = new MenuItem { Header = "Extras" };
        void Eintrag(string titel, Action tu) => extras.Items.Add(new MenuItem { Header = titel, Command = tu });
        Eintrag("Medium abspielen", () =>
        {
            // Every press rewrites the WAV file, then opens it and plays it on the same view.
            Medium().Oeffne(new Uri(SchreibeTon()));
            _medium!.Spiele();
        });
        Eintrag("Medium in Schleife", () =>
        {
            Medium().Schleife = true;
            _medium!.Spiele();
            Program.Melde("Medium in Schleife");
        });
        Eintrag("Medium springen", () =>
        {
            // Position is read back right after it is set, so the line shows what the view reports
            // for the requested 0.25 s.
            Medium().Position = TimeSpan.FromSeconds(0.25);
            Program.Melde($"Medium Position {_medium!.Position.TotalSeconds:0.##} s");
        });
        Eintrag("Medium Tempo", () =>
        {
            // Tempo is changed while paused, and Spielt is reported before and after Spiele, which
            // shows whether the rate change alone started playback.
            Medium().Pausiere();
            _medium!.Tempo = 2;
            Program.Melde($"Medium Tempo 2 im Pausieren, spielt={_medium.Spielt}");
            _medium.Spiele();
            Program.Melde($"Medium spielt={_medium.Spielt}");
        });
        // This path is under the temp folder, but this code never writes it.
        Eintrag("Medium fehlt", () => Medium().Oeffne(new Uri(Path.Combine(Ordner, "beispiel-fehlt.wav"))));
        Eintrag("Seite laden", () => Seite().Lade(new Uri(SchreibeSeite())));
        Eintrag("Seite fehlt", () => Seite().Lade(new Uri(Path.Combine(Ordner, "beispiel-fehlt.html"))));
        // Clearing both fields lets the next entry create new views and stops the per-frame
        // polling.
        Eintrag("Ansichten schliessen", () =>
        {
            _medium?.Dispose();
            _seite?.Dispose();
            (_medium, _seite) = (null, null);
        });
        menue.Items.Add(extras);
    }

    /// <summary>Legt die Ansicht hin; sichtbar ist nur der Teil innerhalb des Fensters.</summary>
    private static void Lege(ISystemansicht ansicht, Rect lage, Size fenster)
        => ansicht.SetzeLage(lage, lage with
        {
            Width = Math.Clamp(fenster.Width - lage.X, 0, lage.Width),
            Height = Math.Clamp(fenster.Height - lage.Y, 0, lage.Height),
        }, true);

    /// <summary>Eine Sekunde Ton (440 Hz) als WAV: 16 Bit PCM, mono, 8000 Hz.</summary>
    private static string SchreibeTon()
    {
        const int rate = 8000;
        var pfad = Path.Combine(Ordner, "beispiel-ton.wav");
        // File.Create overwrites any earlier tone. Disposing the writer closes the stream when the
        // method returns, so the file is complete before the caller opens it.
        using var w = new BinaryWriter(File.Create(pfad));
        w.Write("RIFF"u8);
        // The RIFF size is the 36 header bytes after this field plus the data: 36 + 8000 × 2 =
        // 16036.
        w.Write(36 + rate * 2);
        w.Write("WAVEfmt "u8);
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(rate);
        // The byte rate is 8000 samples × 2 bytes = 16000. The block align below is 2 bytes per
        // mono 16-bit frame.
        w.Write(rate * 2);
        w.Write((short)2);
        w.Write((short)16);
        w.Write("data"u8);
        w.Write(rate * 2);
        // Each sample is 8000·sin(2π·440·i/8000), which peaks at 8000 of the 16-bit range.
        // BinaryWriter writes little-endian, as WAV expects.
        for (var i = 0; i < rate; i++) w.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
        return pfad;
    }

    private static string SchreibeSeite()
    {
        var pfad = Path.Combine(Ordner, "beispiel-seite.html");
        File.WriteAllText(pfad, "<!DOCTYPE html><title>Beispiel</title><p>Eine Seite des Beispiels.</p>");
        return pfad;
    }
}
