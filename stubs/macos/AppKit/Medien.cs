// Stand-in for macOS: AVPlayerView, AVPlayer, AVPlayerItem (AVKit, AVFoundation), WKWebView,
// WKWebViewConfiguration, NSURLRequest (WebKit), and the screen lines of media, pages and hosted views.
using System.Text;

namespace MacErsatz;

/// <summary>Eine fremde Ansicht im Fenster; zeigt eine Zeile, wenn sich ändert, wo und wie sie zu sehen ist.</summary>
public class Systemansicht : AnsichtZustand
{
    public string Gezeigt = "verborgen";
    public FensterZustand? Ort;

    protected internal override void Freigeben()
    {
        if (Ort != null) MacErsatz.Fenster.Zeile(Ort, Klasse.Name + " entfernt");
        base.Freigeben();
    }
}

/// <summary>AVPlayerView; hält seinen Spieler und zeigt seine Füllung (videoGravity).</summary>
public sealed class Spielansicht : Systemansicht
{
    public nint Spieler;
    public string Fuellung = "AVLayerVideoGravityResizeAspect";

    protected internal override void Freigeben()
    {
        Laufzeit.Lass(Spieler);
        base.Freigeben();
    }
}

/// <summary>WKWebView: der Delegat (nicht gehalten) und die Navigation, die auf den nächsten Takt wartet.</summary>
public sealed class Webansicht : Systemansicht
{
    public nint Delegat, Zeitgeber;
    public string Seite = "";
    public string? Grund;
    public int Bytes;
}

/// <summary>AVPlayerItem: Dauer aus dem WAV-Kopf oder der Fehler; bereit ab dem nächsten Takt.</summary>
public sealed class Medienposten : Objekt
{
    public string Name = "";
    public double Dauer, Bereit;
    public nint Fehler;

    public nint Status => Laufzeit.Jetzt < Bereit - 1e-9 ? 0 : Fehler != 0 ? 2 : 1;

    protected internal override void Freigeben() => Laufzeit.Lass(Fehler);
}

/// <summary>AVPlayer: die Stelle <see cref="Stand"/> galt zur Zeit <see cref="Seit"/>; danach läuft sie mit der Rate.</summary>
public sealed class Spieler : Objekt
{
    public nint Posten;
    public float Rate, Lautstaerke = 1;
    public bool Stumm;
    public double Stand, Seit;

    protected internal override void Freigeben() => Laufzeit.Lass(Posten);
}

public sealed class Anfrage : Objekt
{
    public nint Url;

    protected internal override void Freigeben() => Laufzeit.Lass(Url);
}

public static class Medien
{
    private static Spieler S(nint s) => Laufzeit.Von<Spieler>(s);
    private static Medienposten? P(Spieler p) => p.Posten == 0 ? null : Laufzeit.Von<Medienposten>(p.Posten);
    private static string Name(Spieler p) => $"Medium {P(p)?.Name ?? "-"}";
    private static Webansicht W(nint s) => Laufzeit.Von<Webansicht>(s);
    private static Zeit Sekunden(double s) => new((long)Math.Round(s * 600), 600, 1, 0);

    internal static void Baue()
    {
        var v = Laufzeit.Klasse<Spielansicht>("AVPlayerView", "NSView");
        v.Tu("setFrame:", SetzeRahmen);
        v.Tu("setPlayer:", (s, a) => AppKit.Halte(ref Laufzeit.Von<Spielansicht>(s).Spieler, a.A));
        v.Tu("setControlsStyle:", (s, a) => { });
        v.Tu("setVideoGravity:", (s, a) =>
        {
            Laufzeit.Von<Spielansicht>(s).Fuellung = Laufzeit.LiesText(a.A)!;
            ZeigeLage(s);
        });

        var p = Laufzeit.Klasse<Spieler>("AVPlayer", "NSObject");
        p.Gib("currentItem", (s, a) => S(s).Posten);
        p.Tu("replaceCurrentItemWithPlayerItem:", (s, a) =>
        {
            AppKit.Halte(ref S(s).Posten, a.A);
            (S(s).Stand, S(s).Seit) = (0, Laufzeit.Jetzt);
        });
        p.Gib("rate", (s, a) => Schreibe(S(s)).Rate);
        p.Tu("setRate:", (s, a) => SetzeRate(S(s), Arg.AlsFloat(a.F0)));
        p.Tu("pause", (s, a) => SetzeRate(S(s), 0));
        p.Gib("currentTime", (s, a) => Sekunden(Schreibe(S(s)).Stand));
        p.Tu("seekToTime:", (s, a) =>
        {
            Schreibe(S(s)).Stand = Math.Max(0, (double)a.Zeit.Wert / a.Zeit.Skala);
            Laufzeit.Zeige($"{Name(S(s))} springt nach {AppKit.Z(S(s).Stand)} s");
        });
        p.Tu("setVolume:", (s, a) => S(s).Lautstaerke = Arg.AlsFloat(a.F0));
        p.Tu("setMuted:", (s, a) => S(s).Stumm = (byte)a.A != 0);

        var i = Laufzeit.Klasse<Medienposten>("AVPlayerItem", "NSObject");
        i.Meta.Gib("playerItemWithURL:", (s, a) => Laufzeit.Spaeter(Oeffne(Laufzeit.Von<Url>(a.A)).Adresse));
        i.Gib("status", (s, a) => Laufzeit.Von<Medienposten>(s).Status);
        i.Gib("error", (s, a) => Laufzeit.Von<Medienposten>(s) is { Status: 2 } x ? x.Fehler : 0);
        // Unbekannt, solange der Posten nicht bereit ist (kCMTimeIndefinite).
        i.Gib("duration", (s, a) => Laufzeit.Von<Medienposten>(s) is { Status: 1 } x ? Sekunden(x.Dauer) : new Zeit(0, 0, 17, 0));

        Laufzeit.Klasse("WKWebViewConfiguration", "NSObject");
        Laufzeit.Klasse<Anfrage>("NSURLRequest", "NSObject").Meta.Gib("requestWithURL:", (s, a) =>
        {
            var x = Laufzeit.Neu<Anfrage>("NSURLRequest");
            x.Url = Laufzeit.Behalte(a.A);
            return Laufzeit.Spaeter(x.Adresse);
        });

        var w = Laufzeit.Klasse<Webansicht>("WKWebView", "NSView");
        w.Gib("initWithFrame:configuration:", (s, a) => { W(s).Rahmen = a.Rechteck; return s; });
        w.Tu("setFrame:", SetzeRahmen);
        w.Tu("setNavigationDelegate:", (s, a) => W(s).Delegat = a.A);
        w.Gib("loadRequest:", (s, a) => Lade(s, Laufzeit.Von<Url>(Laufzeit.Von<Anfrage>(a.A).Url), false));
        w.Gib("loadFileURL:allowingReadAccessToURL:", (s, a) => Lade(s, Laufzeit.Von<Url>(a.A), true));
        w.Tu("stopLoading", (s, a) =>
        {
            Laufzeit.Sende(W(s).Zeitgeber, "invalidate");
            W(s).Zeitgeber = 0;
        });
        w.Tu("ersatzNavigationFertig:", (s, a) => Navigiert(s));
    }

    // ---- Medien -----------------------------------------------------------------

    /// <summary>Ein Posten für eine Adresse: nur eine vorhandene WAV-Datei lässt sich öffnen.</summary>
    private static Medienposten Oeffne(Url url)
    {
        var x = Laufzeit.Neu<Medienposten>("AVPlayerItem");
        (x.Name, x.Bereit) = (Path.GetFileName(url.Pfad), Laufzeit.Jetzt + Bedienung.Takt);
        var grund = !url.Wert.StartsWith("file:") ? $"Kein Netz: {url.Wert} ist keine Datei."
            : !File.Exists(url.Pfad) ? $"Die Datei {url.Pfad} gibt es nicht."
            : LiesWav(File.ReadAllBytes(url.Pfad), out x.Dauer);
        if (grund != null) x.Fehler = Laufzeit.Behalte(Laufzeit.Fehler(grund));
        Laufzeit.Zeige($"Medium {x.Name} " + (grund is null ? $"oeffnet, {AppKit.Z(x.Dauer)} s" : "Fehler: " + grund));
        return x;
    }

    /// <summary>Die Dauer aus dem Kopf: Größe des data-Blocks durch die Bytes je Sekunde des fmt-Blocks.</summary>
    private static string? LiesWav(byte[] d, out double dauer)
    {
        dauer = 0;
        if (d.Length < 12 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE")
            return "Keine WAV-Datei.";
        var jeSekunde = 0;
        for (var i = 12; i + 8 <= d.Length; i += 8 + BitConverter.ToInt32(d, i + 4))
        {
            var block = Encoding.ASCII.GetString(d, i, 4);
            if (block == "fmt ") jeSekunde = BitConverter.ToInt32(d, i + 16);
            if (block == "data" && jeSekunde > 0)
            {
                dauer = (double)BitConverter.ToInt32(d, i + 4) / jeSekunde;
                return null;
            }
        }
        return "Keine WAV-Datei.";
    }

    /// <summary>Schreibt die Stelle bis jetzt fort; am Ende hält der Spieler an.</summary>
    private static Spieler Schreibe(Spieler p)
    {
        if (P(p) is { Status: 1 } x)
        {
            p.Stand += Math.Max(0, Laufzeit.Jetzt - Math.Max(p.Seit, x.Bereit)) * p.Rate;
            if (p.Stand >= x.Dauer) (p.Stand, p.Rate) = (x.Dauer, 0);
        }
        p.Seit = Laufzeit.Jetzt;
        return p;
    }

    private static void SetzeRate(Spieler p, float rate)
    {
        var alt = Schreibe(p).Rate;
        p.Rate = rate;
        var name = Name(p);
        if (alt == 0 && rate != 0)
            Laufzeit.Zeige($"{name} spielt ab {AppKit.Z(p.Stand)} s, Tempo {AppKit.Z(rate)}, Lautstaerke {AppKit.Z(p.Lautstaerke)}{(p.Stumm ? ", stumm" : "")}");
        else if (alt != 0 && rate == 0) Laufzeit.Zeige($"{name} pausiert bei {AppKit.Z(p.Stand)} s");
        else if (alt != rate) Laufzeit.Zeige($"{name} Tempo {AppKit.Z(rate)}");
    }

    // ---- Web --------------------------------------------------------------------

    /// <summary>
    /// Liest eine file:-Adresse, wenn der Lesezugriff gewährt ist (nur loadFileURL:allowingReadAccessToURL:);
    /// der Delegat erfährt das Ergebnis erst im nächsten Takt.
    /// </summary>
    private static nint Lade(nint s, Url url, bool zugriff)
    {
        Laufzeit.Sende(s, "stopLoading");
        var w = W(s);
        w.Seite = url.Wert;
        w.Grund = !url.Wert.StartsWith("file:") ? "Kein Netz: nur file:-Adressen lassen sich laden."
            : !zugriff ? $"Kein Lesezugriff auf {url.Pfad}: loadRequest: gewaehrt keinen."
            : !File.Exists(url.Pfad) ? $"Die Datei {url.Pfad} gibt es nicht." : null;
        if (w.Grund == null) w.Bytes = File.ReadAllBytes(url.Pfad).Length;
        // Ein NSTimer auf den nächsten Takt; er hält die Ansicht, bis er feuert.
        var z = Laufzeit.Neu<Zeitgeber>("NSTimer");
        (z.Faellig, z.Ziel, z.Selektor) = (Laufzeit.Jetzt, Laufzeit.Behalte(s), Laufzeit.Sel("ersatzNavigationFertig:"));
        Laufzeit.ZeitgeberListe.Add(z);
        w.Zeitgeber = z.Adresse;
        return 0;
    }

    private static void Navigiert(nint s)
    {
        var w = W(s);
        w.Zeitgeber = 0;
        Laufzeit.Zeige($"Seite {w.Seite} " + (w.Grund is null ? $"geladen, {w.Bytes} Bytes" : "nicht geladen: " + w.Grund));
        if (w.Grund is null && Laufzeit.Versteht(w.Delegat, "webView:didFinishNavigation:"))
            Laufzeit.Sende(w.Delegat, "webView:didFinishNavigation:", s, 0);
        else if (w.Grund is not null && Laufzeit.Versteht(w.Delegat, "webView:didFailProvisionalNavigation:withError:"))
            Laufzeit.Sende(w.Delegat, "webView:didFailProvisionalNavigation:withError:", s, 0, Laufzeit.Fehler(w.Grund));
    }

    // ---- Lage im Fenster --------------------------------------------------------------

    private static void SetzeRahmen(nint s, Arg a)
    {
        Ansicht.Von(s).Rahmen = a.Rechteck;
        ZeigeLage(s);
    }

    /// <summary>
    /// Zeigt, wo die Ansicht im Inhalt ihres Fensters liegt (oben links 0,0) und welcher Teil davon
    /// sichtbar ist (geschnitten mit jeder Oberansicht, deren Schicht zuschneidet), oder dass sie verborgen ist;
    /// ein Spieler dazu seine Füllung. Andere Ansichten übergeht es.
    /// </summary>
    internal static void ZeigeLage(nint ansicht)
    {
        var fenster = Ansicht.Fenster(ansicht);
        if (Laufzeit.Von(ansicht) is not Systemansicht z || fenster == 0) return;
        z.Ort = Fenster.Von(fenster);
        var ganz = Ansicht.ImFenster(ansicht);
        var (sichtbar, verborgen) = (ganz, false);
        for (var o = ansicht; o != 0; o = Ansicht.Von(o).Ober)
        {
            var v = Ansicht.Von(o);
            verborgen |= v.Versteckt;
            if (v.Schicht != 0 && Laufzeit.Von<SchichtZustand>(v.Schicht).Schneidet) sichtbar = Schnitt(sichtbar, Ansicht.ImFenster(o));
        }
        var text = (verborgen ? "verborgen" : $"bei {Fenster.Text(z.Ort, ganz)}, sichtbar {Fenster.Text(z.Ort, sichtbar)}")
            + (z is Spielansicht p ? ", Fuellung " + p.Fuellung : "");
        if (text == z.Gezeigt) return;
        z.Gezeigt = text;
        Fenster.Zeile(z.Ort, $"{z.Klasse.Name} {text}");
    }

    private static Rechteck Schnitt(Rechteck a, Rechteck b)
    {
        double x = Math.Max(a.X, b.X), y = Math.Max(a.Y, b.Y);
        return new(x, y, Math.Max(0, Math.Min(a.X + a.Breite, b.X + b.Breite) - x), Math.Max(0, Math.Min(a.Y + a.Hoehe, b.Y + b.Hoehe) - y));
    }
}
