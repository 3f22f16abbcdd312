// Eingabe: ein eigener Zeiger aus einem Bild und eine Texteingabe mit Einfügemarke.
using System.Globalization;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;

internal static class Eingabeteil
{
    /// <summary>
    /// Der Zeiger ist ein Kreuz mit dem Hotspot in der Mitte. Ein Linksklick setzt die Einfügemarke
    /// dorthin; rechts der Mitte liegt ein Kennwortfeld, dort ist das IME aus (eine laufende
    /// Komposition wird verworfen).
    /// </summary>
    public static void Richte(IHostWindow fenster)
    {
        var pixel = new uint[11 * 11];
        for (var i = 0; i < 11; i++) pixel[5 * 11 + i] = pixel[i * 11 + 5] = 0xFF000000;
        ((IHostCursor)fenster).SetzeCursor(new Cursor(new Bitmap(11, 11, pixel), 5, 5));
        var texteingabe = (IHostTexteingabe)fenster;
        Setze(texteingabe, new Point(20, 20), true);
        fenster.Eingabe += e =>
        {
            if (e.Art == EingabeArt.Abwaerts && e.ZeigerTaste == ZeigerTasten.Links)
                Setze(texteingabe, e.Lage, e.Lage.X < fenster.Groesse.Width / 2);
        };
    }

    private static void Setze(IHostTexteingabe texteingabe, Point marke, bool ime)
    {
        texteingabe.SetzeTexteingabe(new TexteingabeZustand(true, ime, new Rect(marke.X, marke.Y, 2, 16)));
        Program.Melde(string.Create(CultureInfo.InvariantCulture,
            $"Texteingabe {(ime ? "Textfeld" : "Kennwortfeld ohne IME")}, Einfuegemarke bei {marke.X},{marke.Y}"));
    }
}
