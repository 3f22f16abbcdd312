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
        markiert.Entmarkiere(1);
        markiert.Markiere("", 0, 2);
        markiert.Markiere("ka", 9, 3);
        Assert.True(markiert.HatMarkierung);
        markiert.Markiere("か", -1, 4);
        markiert.Entmarkiere(5);
        Assert.False(markiert.HatMarkierung);
        markiert.Markiere("n", 1, 6);
        markiert.Markiere("", 0, 7);
        markiert.Markiere("x", 1, 9);
        markiert.Fuege("ä\r\uF700\uF8FF", 10, ModifierKeys.Shift);
        markiert.Fuege("\t\uF701", 11, ModifierKeys.None);
        Assert.Equal(
            ["Komposition \"ka\" 2", "Komposition \"か\" 0", "Komposition \"\" 0", "Text \"か\"",
             "Komposition \"n\" 1", "Komposition \"\" 0",
             "Komposition \"x\" 1", "Komposition \"\" 0", "Text \"ä\" Shift"],
            folge);
    }

    [Fact]
    public void ZiehformateLesenAdressenTextUndHtml()
    {
        var pfad = Path.Combine(Path.GetTempPath(), "ä b#1%.txt");
        var liste = $"# Kommentar\r\n{Ziehformate.DateiAdresse(pfad).AbsoluteUri}\r\n  https://x.org/a?b=1 \nkeine Adresse\n";
        var daten = Ziehformate.AusTypen(new Dictionary<string, byte[]>
        {
            ["text/uri-list"] = Encoding.UTF8.GetBytes(liste),
            ["text/plain;charset=utf-8"] = Encoding.UTF8.GetBytes("Grüße"),
        });
        Assert.Equal($"Datei {pfad}, Adresse https://x.org/a?b=1, Text \"Grüße\"", daten.ToString());
        Assert.Equal(Path.GetFullPath("a.txt"), Ziehformate.DateiAdresse("a.txt").LocalPath);
        Assert.Equal("Html \"<b/>\"", Ziehformate.AusTypen(new Dictionary<string, byte[]> { ["text/html"] = "<b/>"u8.ToArray() }).ToString());
        Assert.Throws<ArgumentNullException>(() => Ziehformate.AusTypen(null!));
    }

    [Theory]
    [InlineData(2, "a")]
    [InlineData(5, "aé")]
    [InlineData(6, "aé€")]
    [InlineData(99, "aé€\U0001F600")]
    public unsafe void Utf8WirdVorEinemZeichenGekuerzt(int maxBytes, string erwartet)
    {
        var bytes = Encoding.UTF8.GetBytes("aé€\U0001F600\0z");
        fixed (byte* zeiger = bytes)
        {
            Assert.Equal(erwartet, Textumwandlung.AusUtf8Zeiger(zeiger, maxBytes));
        }
        Assert.Equal("", Textumwandlung.AusUtf8Zeiger(null, maxBytes));
    }
}
