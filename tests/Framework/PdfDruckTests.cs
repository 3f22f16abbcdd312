/*
 * Writes a two-page print job as PDF and checks that each entry of the cross-reference table
 * points at its object. The file is then rasterized with the external pdftoppm at 72 dpi, and page
 * sizes and sample colours are compared. Process.Start needs pdftoppm on the path. A cancelled
 * token must make Schreibe throw.
 */
using System.Diagnostics;
using System.Text;
using Wellavik.UI.Dienste;
using Wellavik.UI.Hosts.Drucken;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;
using Xunit;

namespace Wellavik.UI.Tests.Framework;

/// <summary>Das PDF des Drucks, von pdftoppm gerastert.</summary>
public class PdfDruckTests
{
    [Fact]
    public void PdftoppmZeigtDieSeitenAufWeissemPapier()
    {
        var bild = new PixelFlaeche(4, 2);
        // The top row holds opaque red, a fully transparent pixel, a half-transparent blue and
        // opaque green; the bottom row is black. The transparent pixel is expected as white paper,
        // and the half-transparent one as 0x7F7FFF.
        uint[] pixel = [0xFFFF0000, 0, 0x80000080, 0xFF00FF00, 0xFF000000, 0xFF000000, 0xFF000000, 0xFF000000];
        pixel.CopyTo(bild.Pixel, 0);
        // A 36 by 72 point page in landscape comes out 72 pixels wide and 36 high. The empty 0x0
        // surface still gives a second, white page.
        var auftrag = new Druckauftrag("t", new Seiteneinrichtung(new Size(36, 72), Quer: true), [bild, new PixelFlaeche(0, 0)]);
        var ordner = Directory.CreateTempSubdirectory();
        try
        {
            var pdf = Path.Combine(ordner.FullName, "d.pdf");
            using (var datei = File.Create(pdf)) PdfDruck.Schreibe(auftrag, datei, default);
            var text = Encoding.Latin1.GetString(File.ReadAllBytes(pdf));
            // The number after "startxref" is the byte offset of the xref table. Latin1 maps each
            // byte to one char, so it works as a string index.
            var zeilen = text[int.Parse(text.Split("startxref\n")[1].Split('\n')[0])..].Split('\n');
            // "0 9" means nine entries, objects 0 to 8, and object 0 is the free head.
            Assert.Equal(("xref", "0 9"), (zeilen[0], zeilen[1]));
            for (var n = 1; n < 9; n++) Assert.StartsWith($"{n} 0 obj", text[int.Parse(zeilen[2 + n][..10])..]);
            // At 72 dpi one point is one pixel. The prefix "s" makes pdftoppm write s-1.ppm,
            // s-2.ppm and so on, which Order sorts.
            var lauf = Process.Start(new ProcessStartInfo("pdftoppm", ["-r", "72", pdf, Path.Combine(ordner.FullName, "s")])
            {
                RedirectStandardError = true,
            })!;
            // Stderr is read before WaitForExit, so a full pipe cannot block the child while the
            // test waits.
            var fehler = lauf.StandardError.ReadToEnd();
            lauf.WaitForExit();
            Assert.Equal((0, ""), (lauf.ExitCode, fehler));

            var seiten = Directory.GetFiles(ordner.FullName, "s-*.ppm").Order().Select(Ppm).ToArray();
            Assert.Equal(2, seiten.Length);
            var (breite, hoehe, farbe) = seiten[0];
            Assert.Equal((72, 36), (breite, hoehe));
            // The 4 by 2 image fills 72 by 36 pixels, so each image pixel becomes an 18 by 18
            // square. (9,9), (27,9), (45,9) and (63,9) are centres in the top row, and (63,27) is
            // in the black bottom row.
            Assert.Equal([0xFF0000, 0xFFFFFF, 0x7F7FFF, 0x00FF00, 0x000000], new[] { (9, 9), (27, 9), (45, 9), (63, 9), (63, 27) }.Select(p => farbe(p.Item1, p.Item2)));
            Assert.Equal((72, 36, 0xFFFFFF), (seiten[1].Breite, seiten[1].Hoehe, seiten[1].Farbe(36, 18)));
        }
        finally { ordner.Delete(true); }

        Assert.Throws<OperationCanceledException>(() => PdfDruck.Schreibe(auftrag, Stream.Null, new CancellationToken(true)));
    }

    /// <summary>Liest ein binäres PPM (P6, 8 Bit).</summary>
    private static (int Breite, int Hoehe, Func<int, int, int> Farbe) Ppm(string pfad)
    {
        var bytes = File.ReadAllBytes(pfad);
        // The header "P6 width height 255" fits in the first 20 bytes for these small pages. It is
        // split on single spaces and newlines into at most five parts.
        var kopf = Encoding.ASCII.GetString(bytes, 0, 20).Split((char[])[' ', '\n'], 5);
        Assert.Equal(("P6", "255"), (kopf[0], kopf[3]));
        // The pixels are taken as the last width × height × 3 bytes, so the header's length is
        // never parsed.
        int breite = int.Parse(kopf[1]), start = bytes.Length - breite * int.Parse(kopf[2]) * 3;
        return (breite, int.Parse(kopf[2]), (x, y) =>
        {
            var i = start + (y * breite + x) * 3;
            // Packs the three bytes as 0xRRGGBB.
            return bytes[i] << 16 | bytes[i + 1] << 8 | bytes[i + 2];
        });
    }
}
