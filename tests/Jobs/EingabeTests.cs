/*
 * Feeds scripted pointer, keyboard, input-method and cursor actions to a MacFenster placed at
 * 100,50. It compares the events the window raises, as ToString lines, or the logged cursor lines,
 * with an expected sequence. The Lauf helper subscribes to Eingabe and runs the optional setup
 * before Zeige, so text-input state, cursor and extra handlers are in place before the first
 * scripted event. Handlers added in setup react to pointer-down events to change state mid-run.
 */
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Xunit;

namespace Wellavik.UI.Tests.Jobs;

/// <summary>Zeiger, Tasten, Eingabemethode und Mauszeiger über den echten MacFenster auf dem Stand-in.</summary>
public class EingabeTests
{
    /// <summary>Ein Fenster 200x100 oben links bei 100,50; gibt die Eingaben als Zeilen und die Ausgabe zurück.</summary>
    private static (List<string> Eingaben, string Aus) Lauf(string bedienung, Action<MacFenster>? richte = null)
    {
        var eingaben = new List<string>();
        var aus = Ersatz.Lauf(bedienung, host =>
        {
            var fenster = (MacFenster)host.ErzeugeFenster(new FensterOptionen("Eingabe", 200, 100));
            fenster.SetzeLage(new Point(100, 50));
            fenster.Eingabe += e => eingaben.Add(e.ToString());
            richte?.Invoke(fenster);
            fenster.Zeige();
        });
        return (eingaben, aus);
    }

    [Fact]
    public void KnoepfeZiehenRadUndVerlassenKommenMitLageKnoepfenUndUmschaltern()
    {
        // The click yields move, down and up at 10,20; the pressed field shows the buttons held
        // after each event, and Shift rides along while the modifier is down.
        var (eingaben, _) = Lauf("umschalter umschalt\nklick 10 20 rechts\ndruecke 5 5 mitte\nbewege 30 40\n" +
                                 "lasse 30 40 mitte\nrad 0 -3\nrad 20 0 fein\nverlasse\numschalter\n");
        // With fein, the 20 becomes -0.5: fine deltas are divided by 40 and dx is negated, which
        // also turns the plain 0 into -0, while dy keeps its sign.
        Assert.Equal([
            "TasteAb LeftShift Shift",
            "Bewegt Maus (10, 20) None gedrückt None Shift",
            "Abwaerts Maus (10, 20) Rechts gedrückt Rechts Shift",
            "Aufwaerts Maus (10, 20) Rechts gedrückt None Shift",
            "Abwaerts Maus (5, 5) Mitte gedrückt Mitte Shift",
            "Bewegt Maus (30, 40) None gedrückt Mitte Shift",
            "Aufwaerts Maus (30, 40) Mitte gedrückt None Shift",
            "Rad (30, 40) dx=-0 dy=-3 Shift",
            "Rad (30, 40) dx=-0.5 dy=0 Shift",
            "Verlassen Maus (30, 40) None gedrückt None Shift",
            "TasteAuf LeftShift",
        ], eingaben);
    }

    [Fact]
    public void TastenUmschalterUndTextOhneTextFuerCtrlUndBefehl()
    {
        // Each typed character gives down, text and up; a repeated key sends a second down and
        // text before one up, while Command, Control and Enter produce no Text event.
        var (eingaben, _) = Lauf("tippe aB\ntaste a umschalt wiederholt\ntaste k befehl\ntaste k ctrl\n" +
                                 "umschalter wahl\numschalter\ntaste enter\n");
        Assert.Equal([
            "TasteAb A", "Text \"a\"", "TasteAuf A", "TasteAb B Shift", "Text \"B\"", "TasteAuf B Shift",
            "TasteAb A Shift", "Text \"A\"", "TasteAb A Shift Wiederholung", "Text \"A\"", "TasteAuf A Shift",
            "TasteAb K Command", "TasteAuf K Command", "TasteAb K Control", "TasteAuf K Control",
            "TasteAb LeftAlt Alt", "TasteAuf LeftAlt", "TasteAb Enter", "TasteAuf Enter",
        ], eingaben);
    }

    [Fact]
    public void EingabemethodeSetztZusammenUebergibtUndWirdMitAbgeschaltetemImeVerworfen()
    {
        // The key typed during composition lands in the composition string rather than as key
        // events, and finishing first clears the composition, then delivers its text.
        var (eingaben, aus) = Lauf("ime ka\ntaste a\nime kan\nime-fertig\nime x\nklick 1 1\n", fenster =>
        {
            fenster.SetzeTexteingabe(new TexteingabeZustand(true, true, new Rect(10, 20, 2, 16)));
            fenster.Eingabe += e =>
            {
                // Any pointer-down switches the input method off, so the click discards the open
                // composition x without delivering it as text.
                if (e.Art == EingabeArt.Abwaerts) fenster.SetzeTexteingabe(new TexteingabeZustand(true, false, default));
            };
        });
        Assert.Equal([
            "Komposition \"ka\" 2", "Komposition \"kaa\" 3", "Komposition \"kan\" 3", "Komposition \"\" 0", "Text \"kan\"",
            "Komposition \"x\" 1", "Komposition \"\" 0",
        ], eingaben.Where(e => e.StartsWith("Komposition") || e.StartsWith("Text") || e.StartsWith("Taste")));
        // Das Kandidatenfenster steht unter der Einfügemarke: Inhalt bei 100,50, Marke 10,20 und 16 hoch.
        Assert.Contains("Eingabemethode \"ka\" Kandidaten bei 110,86", aus);
        Assert.Contains("Eingabemethode verworfen", aus);
    }

    [Fact]
    public void JederZeigerWirdGesetztUndBeimBetretenWieder()
    {
        // Nine cursors for nine clicks, one dequeued per pointer-down; a tenth click would throw
        // on the empty queue.
        var zeiger = new Queue<Cursor>([.. new[] { CursorArt.Hand, CursorArt.Kreuz, CursorArt.Verboten, CursorArt.Greifen,
            CursorArt.GroesseNordSued, CursorArt.GroesseWestOst, CursorArt.Pfeil, CursorArt.Keiner }.Select(a => new Cursor(a)),
            new Cursor(new Bitmap(4, 2, [.. Enumerable.Repeat(0xFF000000u, 8)]), 1, 1)]);
        var (_, aus) = Lauf("skalierung 1\nbewege 5 5\n" + string.Concat(Enumerable.Repeat("klick 5 5\n", 9)) + "verlasse\nbewege 6 6\n", fenster =>
        {
            fenster.SetzeCursor(new Cursor(CursorArt.Text));
            fenster.Eingabe += e =>
            {
                if (e.Art == EingabeArt.Abwaerts) fenster.SetzeCursor(zeiger.Dequeue());
            };
        });
        // Keiner is logged as verborgen; after verlasse the arrow is logged, and re-entry with
        // bewege 6 6 restores the bitmap cursor set last.
        Assert.Equal([
            "IBeamCursor", "pointingHandCursor", "crosshairCursor", "operationNotAllowedCursor", "openHandCursor",
            "resizeUpDownCursor", "resizeLeftRightCursor", "arrowCursor", "verborgen", "Bild 4x2 Hotspot 1,1",
            "arrowCursor", "Bild 4x2 Hotspot 1,1",
        ], aus.Split('\n').Where(z => z.StartsWith("macos: Zeiger ")).Select(z => z["macos: Zeiger ".Length..]));
    }
}
