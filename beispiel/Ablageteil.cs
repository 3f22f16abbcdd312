// Zwischenablage, Ablegen ins Fenster und Hinausziehen: das Menü "Bearbeiten" und ein Ablageziel.
using Wellavik.UI.Controls;
using Wellavik.UI.Dienste;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Plattform;

internal static class Ablageteil
{
    public static void Richte(IHostWindow fenster, Menu menue)
    {
        // Direct casts throw InvalidCastException if the window lacks the clipboard or drag
        // interface, before any menu is built.
        var ablage = (IZwischenablageFormate)fenster;
        var ziehen = (IHostZiehen)fenster;
        var bearbeiten = new MenuItem { Header = "Bearbeiten" };
        // Each entry prints the result of its call. Einfügen reads plain text and the text/html
        // format separately, so after Kopieren als HTML both readings can be compared.
        bearbeiten.Items.AddRange(
        [
            new MenuItem { Header = "Kopieren", Command = () => Program.Melde("Kopieren " + ablage.SchreibeText("Hallo aus dem Beispiel")) },
            new MenuItem
            {
                Header = "Kopieren als HTML",
                Command = () => Program.Melde("Kopieren als HTML " + ablage.SchreibeFormate("fett", [("text/html", "<b>fett</b>")])),
            },
            new MenuItem
            {
                Header = "Einfügen",
                Command = () => Program.Melde($"Einfügen Text \"{ablage.LeseText()}\" HTML \"{ablage.LeseFormat("text/html")}\""),
            },
            new MenuItem
            {
                Header = "Hinausziehen",
                Command = async () => Program.Melde("Hinausziehen endet mit " + await ziehen.ZieheHinausAsync(
                    new DataObject(["/tmp/beispiel.txt"], [new Uri("https://example.org/")], "gezogen"),
                    DragDropEffects.Copy | DragDropEffects.Move)),
            },
        ]);
        // The menu reaches the window only when Menueteil.Richte later passes it to SetzeMenue, so
        // entries have to be added before that call.
        menue.Items.Add(bearbeiten);

        // Das Ablageziel nimmt Dateien, Adressen und Text als Kopie; nur HTML lehnt es ab.
        var verwaltung = new EingabeVerwaltung((daten, erlaubt) =>
            daten.AlleDateipfade().Any() || daten.GetAdressen().Any() || daten.GetText() is not null
                ? erlaubt & DragDropEffects.Copy : DragDropEffects.None);
        // The same EingabeVerwaltung receives the window's input and serves as drop target. A file
        // dragged with Copy|Move allowed yields Copy, HTML alone yields None, and a source that
        // allows only Move also yields None.
        fenster.Eingabe += verwaltung.Verarbeite;
        ((IHostAblage)fenster).SetzeAblageziel(verwaltung);
    }
}
