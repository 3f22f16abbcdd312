/*
 * Checks platform helpers without a host. Pixel copies should be clipped to both source and target
 * and can be mirrored. Window sizes should be bounded. Dialog options should come out of Geprueft
 * with no nulls. The native menu plan should find entries by id, and choosing one should act on
 * its MenuItem.
 */
using Wellavik.UI.Controls;
using Wellavik.UI.Dienste;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;
using Xunit;

namespace Wellavik.UI.Tests.Framework;

/// <summary>Pixelkopie, Fenstergröße, Dialogoptionen und das native Menü.</summary>
public class PlattformTests
{
    [Theory]
    [InlineData(false, new uint[] { 0, 2, 0, 5, 0, 8, 0, 0 })]
    [InlineData(true, new uint[] { 0, 0, 0, 8, 0, 5, 0, 2 })]
    public void PixelkopieBeschneidetAufQuelleUndZiel(bool spiegeln, uint[] erwartet)
    {
        var quelle = new PixelFlaeche(3, 3);
        // The 3x3 source holds 1 to 9 row by row, so column 1 holds 2, 5 and 8.
        for (uint i = 0; i < 9; i++) quelle.Pixel[i] = i + 1;
        var ziel = new uint[8];
        // The target is 2 wide and 4 high. The rectangle starts at row -5 and is huge, but only
        // source column 1 (2, 5, 8) lands in target column 1, and rows are clipped to 0 to 2.
        // Mirrored, the same values fill the 4 target rows bottom to top.
        Pixelkopie.Kopiere(quelle, new PixelRechteck(1, -5, int.MaxValue, int.MaxValue), ziel, 2, 4, spiegeln);
        Assert.Equal(erwartet, ziel);
        // A rectangle from column 2 lies outside the 2-wide target, so the target is expected
        // unchanged.
        Pixelkopie.Kopiere(quelle, new PixelRechteck(2, 0, 5, 5), ziel, 2, 4, spiegeln);
        Assert.Equal(erwartet, ziel);
    }

    [Theory]
    [InlineData(double.NaN, 1e9, 1, 16384)]
    [InlineData(0.5, 640.5, 1, 640.5)]
    public void FenstergroesseWirdBegrenzt(double breite, double hoehe, double b, double h)
        => Assert.Equal(new Size(b, h), new FensterOptionen(null, breite, hoehe).BegrenzteGroesse);

    [Fact]
    public void GepruefteOptionenHabenKeinNull()
    {
        var typ = new Dateityp(["*.txt"]);
        // A null title becomes "" and a blank start path becomes null. Null entries are dropped
        // from the type list.
        var oeffnen = new DateiOeffnenOptionen { Titel = null!, Startpfad = " ", Dateitypen = [null!, typ] }.Geprueft();
        Assert.Equal(("", null), (oeffnen.Titel, oeffnen.Startpfad));
        Assert.Equal([typ], oeffnen.Dateitypen);
        // " .pdf" loses its space and dot and becomes "pdf". A null type list becomes empty, and a
        // null extension becomes "".
        var speichern = new DateiSpeichernOptionen { Vorschlag = null!, Standardendung = " .pdf", Startpfad = "/tmp", Dateitypen = null! }.Geprueft();
        Assert.Equal(("", "pdf", "/tmp", 0), (speichern.Vorschlag, speichern.Standardendung, speichern.Startpfad, speichern.Dateitypen.Count));
        Assert.Equal("", new DateiSpeichernOptionen { Standardendung = null!, Titel = null! }.Geprueft().Standardendung);
        var ordner = new OrdnerOptionen { Titel = null!, Startpfad = "" }.Geprueft();
        Assert.Equal(("", null), (ordner.Titel, ordner.Startpfad));
    }

    [Fact]
    public void MenueplanFindetUndWaehlt()
    {
        List<string> gerufen = [];
        var haken = new MenuItem { Header = "Raster", IsCheckable = true, Command = () => gerufen.Add("Raster") };
        var gesperrt = new MenuItem { Header = "Weg", Command = () => gerufen.Add("Weg") };
        var trenner = new MenuItem { IstTrenner = true, Command = () => gerufen.Add("Trenner") };
        // The separator gets a child, but its plan entry is still expected with no sub-entries.
        trenner.Items.Add(new MenuItem());
        var ansicht = new MenuItem { Header = "Ansicht", Items = { haken, trenner, gesperrt } };
        var menue = new Menu { Items = { ansicht } };
        Assert.Empty(NativesMenue.Aus(null));

        var plan = NativesMenue.Aus(menue);
        Assert.Empty(plan[0].Unter[1].Unter);
        // Id 0 finds no entry.
        Assert.Null(NativesMenue.Finde(plan, 0));
        // Choosing a checkable item both toggles IsChecked and runs its command.
        plan[0].Unter[0].Waehle();
        Assert.True(haken.IsChecked);
        gesperrt.IsEnabled = false;
        plan[0].Unter[2].Waehle();
        plan[0].Unter[1].Waehle();
        // Neither the disabled item nor the separator runs its command.
        Assert.Equal(["Raster"], gerufen);

        // Ein neuer Plan findet den Eintrag unter derselben Kennung, mit dem neuen Stand.
        haken.Header = "Gitter";
        Assert.Equal("Gitter", NativesMenue.Finde(NativesMenue.Aus(menue), plan[0].Unter[0].Id)!.Anzeige);
    }
}
