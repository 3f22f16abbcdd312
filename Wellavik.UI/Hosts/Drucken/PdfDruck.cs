using System.Globalization;
using System.IO.Compression;
using System.Text;
using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.Drucken;

/// <summary>
/// Schreibt einen <see cref="Druckauftrag"/> als PDF 1.4: je Seite ein Blatt in Papiergröße (quer vertauscht),
/// das die Pixel der Seite als RGB-Bild ganz ausfüllen.
/// </summary>
public static class PdfDruck
{
    /// <summary>Schreibt das Dokument; wirft <see cref="OperationCanceledException"/>, wenn vor einer Seite abgebrochen ist.</summary>
    public static void Schreibe(Druckauftrag auftrag, Stream ziel, CancellationToken abbruch)
    {
        var seiten = auftrag.Seiten;
        var papier = auftrag.Einrichtung.SeiteInPunkten;
        var (breite, hoehe) = auftrag.Einrichtung.Quer ? (papier.Height, papier.Width) : (papier.Width, papier.Height);
        var b = breite.ToString("0.###", CultureInfo.InvariantCulture);
        var h = hoehe.ToString("0.###", CultureInfo.InvariantCulture);

        // Objekt 1 ist der Katalog, 2 der Seitenbaum, dann je Seite Blatt, Inhalt und Bild.
        var lagen = new long[3 + 3 * seiten.Count];
        long stelle = 0;
        void Text(string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            ziel.Write(bytes);
            stelle += bytes.Length;
        }
        void Objekt(int nummer, string text)
        {
            lagen[nummer] = stelle;
            Text($"{nummer} 0 obj\n{text}\nendobj\n");
        }
        void Datenstrom(int nummer, string woerterbuch, byte[] daten)
        {
            lagen[nummer] = stelle;
            Text($"{nummer} 0 obj\n<< {woerterbuch}/Length {daten.Length} >>\nstream\n");
            ziel.Write(daten);
            stelle += daten.Length;
            Text("\nendstream\nendobj\n");
        }

        Text("%PDF-1.4\n");
        Objekt(1, "<< /Type /Catalog /Pages 2 0 R >>");
        var kinder = string.Join(" ", Enumerable.Range(0, seiten.Count).Select(i => $"{3 + 3 * i} 0 R"));
        Objekt(2, $"<< /Type /Pages /Kids [{kinder}] /Count {seiten.Count} >>");

        for (var i = 0; i < seiten.Count; i++)
        {
            abbruch.ThrowIfCancellationRequested();
            var seite = seiten[i];
            var blatt = 3 + 3 * i;
            Objekt(blatt, $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {b} {h}] " +
                $"/Resources << /XObject << /Seite {blatt + 2} 0 R >> >> /Contents {blatt + 1} 0 R >>");
            // Eine leere Fläche ergibt ein leeres Blatt, denn ein Bild ohne Pixel ist kein gültiges PDF.
            if (seite.Breite == 0 || seite.Hoehe == 0)
            {
                Datenstrom(blatt + 1, "", []);
                Objekt(blatt + 2, "null");
                continue;
            }
            // Das Bild (Einheitsquadrat) wird auf das ganze Blatt gezogen.
            Datenstrom(blatt + 1, "", Encoding.ASCII.GetBytes($"q {b} 0 0 {h} 0 0 cm /Seite Do Q"));
            Datenstrom(blatt + 2, $"/Type /XObject /Subtype /Image /Width {seite.Breite} /Height {seite.Hoehe} " +
                "/ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /FlateDecode ", Bild(seite));
        }

        var verzeichnis = stelle;
        Text($"xref\n0 {lagen.Length}\n0000000000 65535 f \n");
        for (var nummer = 1; nummer < lagen.Length; nummer++)
        {
            Text($"{lagen[nummer]:D10} 00000 n \n");
        }
        Text($"trailer\n<< /Size {lagen.Length} /Root 1 0 R >>\nstartxref\n{verzeichnis}\n%%EOF\n");
    }

    /// <summary>
    /// Die Pixel als RGB-Zeilen von oben, gepackt. Die Pixel sind mit Alpha vormultipliziert; Durchsichtiges
    /// liegt auf weißem Papier, also kommt zu jedem Anteil (255 − Alpha) hinzu.
    /// </summary>
    private static byte[] Bild(Raster.PixelFlaeche seite)
    {
        using var puffer = new MemoryStream();
        using (var packer = new ZLibStream(puffer, CompressionLevel.Optimal, leaveOpen: true))
        {
            var zeile = new byte[seite.Breite * 3];
            for (var y = 0; y < seite.Hoehe; y++)
            {
                for (var x = 0; x < seite.Breite; x++)
                {
                    var p = seite.Pixel[y * seite.Breite + x];
                    var weiss = 255 - (int)(p >> 24);
                    zeile[3 * x] = (byte)Math.Min(255, (int)(p >> 16 & 0xFF) + weiss);
                    zeile[3 * x + 1] = (byte)Math.Min(255, (int)(p >> 8 & 0xFF) + weiss);
                    zeile[3 * x + 2] = (byte)Math.Min(255, (int)(p & 0xFF) + weiss);
                }
                packer.Write(zeile);
            }
        }
        return puffer.ToArray();
    }
}
