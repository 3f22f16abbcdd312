/*
 * Checks the macOS menu bar built from each window's Menu and the status icon. Entries are chosen
 * through scripted menue, taste and status lines, and the test records which commands ran. The
 * menu bar follows the front window and starts with an app menu named after the process file.
 */
using Wellavik.UI.Controls;
using Wellavik.UI.Dienste;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Xunit;

namespace Wellavik.UI.Tests.Jobs;

/// <summary>Menüleiste und Statussymbol über den echten MacHost auf dem Stand-in.</summary>
public class MenueTests
{
    [Fact]
    public void MenueleisteZeigtDasVordereFensterUndFuehrtEintraegeAus()
    {
        var name = Path.GetFileNameWithoutExtension(Environment.ProcessPath);
        var lief = new List<string>();
        MenuItem Blatt(string titel) => new() { Header = titel, Command = () => lief.Add(titel) };
        // Once schliessen has closed B, the A paths work; the disabled Aus never runs, and Blatt
        // is reached through the Unter submenu.
        var aus = Ersatz.Lauf($"menue B/Zwei\nschliessen\nmenue A/Haken\nmenue A\nmenue A/Aus\nmenue A/Unter/Blatt\n"
            + $"menue {name}/{name} beenden\ntaste q befehl\nmenue A/Unter/Blatt\n", host =>
        {
            var haken = Blatt("Haken");
            haken.IsCheckable = true;
            var gesperrt = Blatt("Aus");
            gesperrt.IsEnabled = false;
            var a = host.ErzeugeFenster(new FensterOptionen("A", 100, 100));
            // Lief is checked before Schliessen is added, so only the first request is refused and
            // both requests show up in lief.
            a.SchliessenAngefragt += e => { e.Cancel = !lief.Contains("Schliessen"); lief.Add("Schliessen"); };
            ((IMenueleiste)a).SetzeMenue(new Menu
            {
                Items = { new MenuItem { Header = "A", Items = { haken, gesperrt, new MenuItem { Header = "Unter", Items = { Blatt("Blatt") } } } } },
            });
            a.Zeige();
            var b = host.ErzeugeFenster(new FensterOptionen("B", 100, 100));
            ((IMenueleiste)b).SetzeMenue(new Menu { Items = { new MenuItem { Header = "B", Items = { Blatt("Zwei") } } } });
            b.Zeige();
        });
        // Beenden fragt A (abgelehnt), Befehl-Q noch einmal; dann ist die Schleife aus und die letzte Zeile bleibt ungelesen.
        Assert.Equal(["Zwei", "Haken", "Blatt", "Schliessen", "Schliessen"], lief);
        Assert.Contains($"Menueleiste: {name} | B", aus);
        // The listing comes after Haken was chosen and shows it ticked, with the disabled entry
        // and the submenu marked.
        Assert.Contains("Menue A: [x] Haken | Aus (gesperrt) | Unter >", aus);
    }

    [Fact]
    public void StatussymbolZeigtBildTippUndMenueUndGehtAmEnde()
    {
        var lief = new List<string>();
        var aus = Ersatz.Lauf("status-menue Eins\numschalter wahl\nstatus\numschalter\nzeige status\n", host =>
        {
            host.ErzeugeFenster(new FensterOptionen("S", 100, 100)).Zeige();
            var symbol = new TrayIcon
            {
                Bild = new Bitmap(32, 16, new uint[32 * 16]),
                Tipp = "T",
                Menue = new Menu { Items = { new MenuItem { Header = "Eins", Command = () => lief.Add("Eins") } } },
            };
            symbol.Klick += () => lief.Add("Klick");
            symbol.Zeige();
        });
        // Mit der Wahltaste meldet ein Klick das Symbol, statt das Menü aufzuklappen.
        Assert.Equal(["Eins", "Klick"], lief);
        // The 32x16 image is reported as 36x18, keeping the 2:1 ratio at height 18.
        Assert.Contains("Statussymbol Bild 36x18 Tipp \"T\"", aus);
        Assert.EndsWith("Statussymbol weg", aus.TrimEnd());
    }
}
