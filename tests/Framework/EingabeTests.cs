/*
 * Checks three input helpers. Marked text should turn into composition and text events. Dragged
 * data should be read from bytes keyed by MIME type. UTF-8 should be decoded from a pointer with a
 * byte limit.
 */
using System.Text;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Plattform;
using Xunit;

namespace Wellavik.UI.Tests.Framework;

/// <summary>Komposition, gezogene Daten und Text aus dem Speicher.</summary>
public class EingabeTests
{
    [Fact]
    public void KompositionMeldetAenderungEndeUndText()
    {
        List<string> folge = [];
        var markiert = new MarkierterText(new Kompositionsfolge(e => folge.Add(e.ToString())));
        // Unmarking when nothing is marked yields no event; the expected list starts with "ka".
        markiert.Entmarkiere(1);
        // The cursor 9 is beyond "ka" and is reported as 2. The cursor -1 below it is reported as
        // 0, so the cursor is expected inside 0 to the text length.
        markiert.Markiere("ka", 9, 3);
        Assert.True(markiert.HatMarkierung);
        markiert.Markiere("か", -1, 4);
        // Ending a marking reports an empty composition and then commits the marked "か" as text.
        markiert.Entmarkiere(5);
        Assert.False(markiert.HatMarkierung);
        markiert.Markiere("n", 1, 6);
        // An empty marking reports an empty composition but commits nothing.
        markiert.Markiere("", 0, 7);
        markiert.Markiere("x", 1, 9);
        markiert.Fuege("ä\r\uF700\uF8FF", 10, ModifierKeys.Shift);
        Assert.Equal(
            ["Komposition \"ka\" 2", "Komposition \"か\" 0", "Komposition \"\" 0", "Text \"か\"",
             "Komposition \"n\" 1", "Komposition \"\" 0",
             "Komposition \"x\" 1", "Komposition \"\" 0", "Text \"ä\" Shift"],
            folge);
    }

    [Fact]
    public void ZiehformateLesenAdressenTextUndHtml()
    {
        // The file name holds a space, a non-ASCII letter, '#' and '%', so the file URI has to
        // escape and unescape them.
        var pfad = Path.Combine(Path.GetTempPath(), "ä b#1%.txt");
        // The list has a comment line, a URL padded with spaces, a bare \n line end and a line
        // that is no URI. Only the file and the https address are expected.
        var liste = $"# Kommentar\r\n{Ziehformate.DateiAdresse(pfad).AbsoluteUri}\r\n  https://x.org/a?b=1 \nkeine Adresse\n";
        var daten = Ziehformate.AusTypen(new Dictionary<string, byte[]>
        {
            ["text/uri-list"] = Encoding.UTF8.GetBytes(liste),
            ["text/plain;charset=utf-8"] = Encoding.UTF8.GetBytes("Grüße"),
            ["text/html"] = "<b/>"u8.ToArray(),
        });
        Assert.Equal($"Datei {pfad}, Adresse https://x.org/a?b=1, Text \"Grüße\", Html \"<b/>\"", daten.ToString());
        Assert.Equal(Path.GetFullPath("a.txt"), Ziehformate.DateiAdresse("a.txt").LocalPath);
    }

    [Fact]
    public unsafe void Utf8WirdVorEinemZeichenGekuerzt()
    {
        // The bytes are a(1), é(2), €(3), the emoji(4), then \0 and z. With a limit of 5, € would
        // end at byte 6, so the text stops after "aé". With 99, decoding stops at \0 and z is
        // never read.
        fixed (byte* zeiger = Encoding.UTF8.GetBytes("aé€\U0001F600\0z"))
        {
            Assert.Equal("aé", Textumwandlung.AusUtf8Zeiger(zeiger, 5));
            Assert.Equal("aé€\U0001F600", Textumwandlung.AusUtf8Zeiger(zeiger, 99));
        }
        // A null pointer yields an empty string.
        Assert.Equal("", Textumwandlung.AusUtf8Zeiger(null, 9));
    }
}
