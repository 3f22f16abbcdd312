using Wellavik.UI.Dienste;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;
using Xunit;

namespace Wellavik.UI.Tests.Jobs;

/// <summary>Zwischenablage, Ablegen und Hinausziehen über den echten MacHost auf dem Stand-in.</summary>
public class AblageTests
{
    /// <summary>
    /// File, URL and text, but no HTML.
    /// </summary>
    private static DataObject Daten() => new(["/tmp/a.txt"], [new Uri("https://x.org/")], "Hallo");

    [Fact]
    public void ZwischenablageNimmtHtmlUndRtfUndLiestWasEinAnderesProgrammSchrieb()
    {
        // spaeterHtml starts as "?", so the later null check proves it was read again.
        string? spaeter = null, spaeterHtml = "?";
        // The script line has another program write "von fern" to the clipboard.
        var aus = Ersatz.Lauf("zwischenablage-setze von fern\n", host =>
        {
            var ablage = (IZwischenablageFormate)host.ErzeugeFenster(new FensterOptionen("A", 100, 100));
            // png is not a text format that is kept, so it reads back as null and never reaches
            // the output.
            Assert.True(ablage.SchreibeFormate("fett", [("text/html", "<b>fett</b>"), ("text/rtf", "{\\rtf1 fett}"), ("image/png", "x")]));
            Assert.Equal("fett", ablage.LeseText());
            Assert.Equal("<b>fett</b>", ablage.LeseFormat("text/html"));
            Assert.Equal("{\\rtf1 fett}", ablage.LeseFormat("text/rtf"));
            Assert.Null(ablage.LeseFormat("image/png"));
            ((IHostWindow)ablage).SchliessenAngefragt += _ => (spaeter, spaeterHtml) = (ablage.LeseText(), ablage.LeseFormat("text/html"));
        });
        Assert.DoesNotContain("png", aus);
        Assert.Equal("von fern", spaeter);
        // After the other program wrote plain text, the earlier HTML is gone.
        Assert.Null(spaeterHtml);
    }

    [Fact]
    public void AblegenMeldetDieDatenUndLegtNurAbWasDasZielNimmt()
    {
        var ereignisse = new List<EingabeEreignis>();
        // The first drop at (10,20) carries file, address, text and HTML. The second, at (5,5),
        // carries only HTML.
        Ersatz.Lauf("ablegen 10 20 datei /tmp/a.txt adresse https://x.org/ text Hallo html <i/>\nablegen 5 5 html <b/>\n", host =>
        {
            var fenster = host.ErzeugeFenster(new FensterOptionen("A", 100, 100));
            // The target takes only Copy, and only when the data holds text, so the HTML-only drop
            // is refused.
            var ziel = new EingabeVerwaltung((d, erlaubt) => d.GetText() is null ? DragDropEffects.None : erlaubt & DragDropEffects.Copy);
            fenster.Eingabe += ereignisse.Add;
            fenster.Eingabe += ziel.Verarbeite;
            ((IHostAblage)fenster).SetzeAblageziel(ziel);
            fenster.Zeige();
        });
        // Each drop yields two Darueber events. The accepted drop then ends with Abgelegt, and the
        // refused one with AblageVerlassen.
        Assert.Equal([EingabeArt.Darueber, EingabeArt.Darueber, EingabeArt.Abgelegt, EingabeArt.Darueber, EingabeArt.Darueber,
            EingabeArt.AblageVerlassen], ereignisse.Select(e => e.Art));
        Assert.Equal("Abgelegt (10, 20) Copy [Datei /tmp/a.txt, Adresse https://x.org/, Text \"Hallo\", Html \"<i/>\"]", ereignisse[2].ToString());
        // Only the first Darueber carries the data.
        Assert.Null(ereignisse[1].Daten);
    }

    [Fact]
    public async Task HinausziehenEndetMitDerWirkungDesZielsSoweitErlaubtUndLaesstDieTasteLos()
    {
        Task<DragDropEffects>? ziehen = null, leer = null;
        var ereignisse = new List<EingabeArt>();
        var aus = Ersatz.Lauf("hinaus verweisen\n", host =>
        {
            var fenster = host.ErzeugeFenster(new FensterOptionen("A", 100, 100));
            fenster.Eingabe += e => ereignisse.Add(e.Art);
            // Nur HTML gibt kein Element: das endet sofort, und ein weiteres Ziehen bleibt möglich.
            leer = ((IHostZiehen)fenster).ZieheHinausAsync(new DataObject(html: "<i/>"), DragDropEffects.Copy);
            // The pasteboard types are expected as file URL, URL and UTF-8 text.
            ziehen = ((IHostZiehen)fenster).ZieheHinausAsync(Daten(), DragDropEffects.Copy | DragDropEffects.Move);
        });
        Assert.Equal(DragDropEffects.None, await leer!.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Contains("Ziehen beginnt: public.file-url \"file:///tmp/a.txt\", public.url \"https://x.org/\", public.utf8-plain-text \"Hallo\"", aus);
        Assert.Equal(DragDropEffects.None, await ziehen!);
        // A single release (Aufwaerts) is expected in total.
        Assert.Equal([EingabeArt.Aufwaerts], ereignisse);
    }

    [Fact]
    public async Task ZiehenInEinAnderesFensterGibtDemDieselbenDaten()
    {
        var daten = Daten();
        Task<DragDropEffects>? ziehen = null;
        DataObject? abgelegt = null;
        Ersatz.Lauf("ablegen 10 10\n", host =>
        {
            var quelle = host.ErzeugeFenster(new FensterOptionen("Quelle", 100, 100));
            var ziel = host.ErzeugeFenster(new FensterOptionen("Ziel", 100, 100));
            // The target allows only Move, so from Copy or Move the drag is expected to end with
            // Move.
            var verwaltung = new EingabeVerwaltung((d, erlaubt) => erlaubt & DragDropEffects.Move);
            ziel.Eingabe += e => abgelegt = e.Art == EingabeArt.Abgelegt ? e.Daten : abgelegt;
            ziel.Eingabe += verwaltung.Verarbeite;
            ((IHostAblage)ziel).SetzeAblageziel(verwaltung);
            quelle.Zeige();
            ziel.Zeige();
            ziehen = ((IHostZiehen)quelle).ZieheHinausAsync(daten, DragDropEffects.Copy | DragDropEffects.Move);
        });
        // The target receives the very DataObject that was dragged, not a copy rebuilt from the
        // pasteboard.
        Assert.Same(daten, abgelegt);
        Assert.Equal(DragDropEffects.Move, await ziehen!);
    }
}
