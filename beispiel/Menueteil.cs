using Wellavik.UI.Controls;
using Wellavik.UI.Dienste;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;

/// <summary>
/// Das Menü "Fenster" (Haken, gesperrter Eintrag, Trenner, Untermenü, ein zweites Fenster mit eigenem
/// Menü), dann das ganze Menü am Fenster; dazu ein Statussymbol mit Bild, Tipp und eigenem Menü.
/// </summary>
internal static class Menueteil
{
    public static void Richte(MacHost host, IHostWindow fenster, Menu menue)
    {
        var raster = new MenuItem { Header = "Raster", IsCheckable = true };
        raster.Command = () => Program.Melde("Menue: Raster " + (raster.IsChecked ? "an" : "aus"));
        var gesperrt = Eintrag("Gesperrt");
        gesperrt.IsEnabled = false;
        menue.Items.Add(new MenuItem
        {
            Header = "Fenster",
            Items =
            {
                raster,
                gesperrt,
                new MenuItem { IstTrenner = true },
                new MenuItem { Header = "Mehr", Items = { Eintrag("Unterpunkt") } },
                Eintrag("Neues Fenster", () => NeuesFenster(host)),
            },
        });
        ((IMenueleiste)fenster).SetzeMenue(menue);

        // Ein 16x16-Bild: ein Rahmen in der Akzentfarbe.
        var pixel = new uint[16 * 16];
        for (var i = 0; i < pixel.Length; i++)
            pixel[i] = i % 16 is 0 or 15 || i / 16 is 0 or 15 ? 0xFFFF5000u : 0u;
        var symbol = new TrayIcon { Bild = new Bitmap(16, 16, pixel), Tipp = "Beispiel" };
        symbol.Menue = new Menu
        {
            Items =
            {
                Eintrag("Hallo"),
                Eintrag("Tipp aendern", () =>
                {
                    symbol.Tipp = "Beispiel, neuer Tipp";
                    symbol.Zeige();
                }),
            },
        };
        symbol.Klick += () => Program.Melde("Statussymbol geklickt");
        symbol.Zeige();
    }

    /// <summary>Ein Eintrag, der meldet, dass er lief, und dann <paramref name="tu"/> ausführt.</summary>
    private static MenuItem Eintrag(string titel, Action? tu = null) => new()
    {
        Header = titel,
        Command = () =>
        {
            Program.Melde($"Menue: {titel}");
            tu?.Invoke();
        },
    };

    /// <summary>Ein zweites Fenster mit eigenem Menü; vorne ersetzt es das Menü des ersten.</summary>
    private static void NeuesFenster(MacHost host)
    {
        var zweites = host.ErzeugeFenster(new FensterOptionen("Zweites", 200, 120));
        ((IMenueleiste)zweites).SetzeMenue(new Menu { Items = { new MenuItem { Header = "Zweites", Items = { Eintrag("Hallo zwei") } } } });
        zweites.Zeige();
    }
}
