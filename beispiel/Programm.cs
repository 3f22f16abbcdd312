// Das Beispiel: es tut den Teil des Frameworks, legt ein Fenster an, zeichnet und gibt aus, was zurückkommt.
using Wellavik.UI;
using Wellavik.UI.Controls;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;

var host = new MacHost();
Anwendung.AdressenGeoeffnet += adressen => Melde("Adressen " + string.Join(" ", adressen));

host.Starte(() =>
{
    var darstellung = host.LeseSystemDarstellung();
    var fenster = host.ErzeugeFenster(new FensterOptionen("Beispiel", 320, 200));
    host.SystemDarstellungGeaendert += d =>
    {
        Melde($"Darstellung dunkel={d.Dunkel} akzent={d.Akzent.R},{d.Akzent.G},{d.Akzent.B} kontrast={d.HoherKontrast} ruhig={d.BewegungGemindert}");
        darstellung = d;
        fenster.FordereBildAn();
    };
    var zeiger = new Point(20, 20);
    var abgelehnt = false;

    fenster.Eingabe += e =>
    {
        Melde("Eingabe " + e);
        if (e.Art is EingabeArt.Bewegt or EingabeArt.Abwaerts) zeiger = e.Lage;
        fenster.FordereBildAn();
    };
    fenster.Geaendert += a =>
    {
        Melde("Geaendert " + a);
        fenster.FordereBildAn();
    };
    fenster.SchliessenAngefragt += e =>
    {
        // Das erste Schließen wird abgelehnt, damit man die Ablehnung sieht.
        e.Cancel = !abgelehnt;
        abgelehnt = true;
        Melde(e.Cancel ? "Schließen abgelehnt" : "Schließen erlaubt");
    };
    fenster.BildTakt += _ =>
    {
        var flaeche = Zeichne(fenster.Groesse, fenster.Skalierung, zeiger, darstellung.Dunkel, darstellung.Akzent);
        fenster.ZeigeBereiche([flaeche.Gesamt], flaeche);
    };
    // Die Dienste des Fensters, je Aufgabe ein Teil; die Menüs hängen am Fenstermenü.
    var menue = new Menu();
    Eingabeteil.Richte(fenster);
    Ablageteil.Richte(fenster, menue);
    Dienstteil.Richte(fenster, menue);
    Ansichtsteil.Richte(fenster, menue);
    Barriereteil.Richte(fenster);
    Menueteil.Richte(host, fenster, menue);
    fenster.Zeige();
    fenster.FordereBildAn();
    SetzeTitelSpaeter(fenster);
});
Melde("Ende");

// Ein Auftrag auf einem anderen Thread; sein Ergebnis kommt über den Dispatcher zurück.
static async void SetzeTitelSpaeter(IHostWindow fenster)
{
    var titel = await Task.Run(() => $"Beispiel (Thread {Environment.CurrentManagedThreadId})");
    fenster.SetzeTitel(titel);
    Melde("Titel gesetzt: " + titel);
}

// Hintergrund nach der Erscheinung, ein Quadrat in der Akzentfarbe am Zeiger.
static PixelFlaeche Zeichne(Size groesse, double skalierung, Point zeiger, bool dunkel, Color akzent)
{
    var flaeche = new PixelFlaeche((int)(groesse.Width * skalierung), (int)(groesse.Height * skalierung));
    Array.Fill(flaeche.Pixel, dunkel ? 0xFF202020u : 0xFFF0F0F0u);
    var farbe = 0xFF000000u | (uint)akzent.R << 16 | (uint)akzent.G << 8 | akzent.B;
    int x0 = (int)(zeiger.X * skalierung), y0 = (int)(zeiger.Y * skalierung), seite = (int)(20 * skalierung);
    for (var y = Math.Max(y0, 0); y < Math.Min(y0 + seite, flaeche.Hoehe); y++)
        for (var x = Math.Max(x0, 0); x < Math.Min(x0 + seite, flaeche.Breite); x++)
            flaeche.Pixel[y * flaeche.Breite + x] = farbe;
    return flaeche;
}

internal partial class Program
{
    /// <summary>Eine Zeile des Beispiels.</summary>
    internal static void Melde(string text) => Console.WriteLine("beispiel: " + text);
}
