using System.Text;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>Text aus dem Speicher des Systems.</summary>
public static class Textumwandlung
{
    /// <summary>
    /// Liest eine mit NUL endende UTF-8-Zeichenkette, höchstens <paramref name="maxBytes"/> Bytes; ein
    /// Nullzeiger gibt "". Wird gekürzt, dann vor einem Zeichen, nie mitten in seiner Bytefolge.
    /// </summary>
    public static unsafe string AusUtf8Zeiger(byte* zeiger, int maxBytes)
    {
        if (zeiger == null) return "";
        int laenge = 0;
        while (laenge < maxBytes && zeiger[laenge] != 0) laenge++;
        // Ist das erste nicht gelesene Byte ein Folgebyte, gehören die letzten gelesenen zu einem
        // angeschnittenen Zeichen. Das Byte dahinter existiert: die Kette endet erst mit ihrer NUL.
        while (laenge > 0 && (zeiger[laenge] & 0xC0) == 0x80) laenge--;
        return Encoding.UTF8.GetString(zeiger, laenge);
    }
}
