namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Entscheidungen der macOS-Nutzeroberfläche ohne Framework: ohne Zielsystem prüfbar.
/// </summary>
internal static class MacRegeln
{
    /// <summary>
    /// Prüft, ob der Aufrufer auf dem Hauptthread läuft; für Tests austauschbar.
    /// </summary>
    internal static Func<bool> IstHauptthread = () => ObjC.HauptThread() != 0;

    /// <summary>
    /// Call before any AppKit use; it throws instead of letting the call run off the main thread.
    /// </summary>
    public static void PruefeHauptthread()
    {
        if (!IstHauptthread())
            throw new InvalidOperationException("AppKit läuft nur auf dem Hauptthread des Prozesses.");
    }

    /// <summary>
    /// Taste-Ab wird während einer laufenden Komposition nicht gemeldet, Taste-Auf nicht, wenn
    /// das zugehörige Taste-Ab unterdrückt wurde.
    /// </summary>
    public static bool TasteMelden(bool gedrueckt, bool kompositionLaeuft, bool abwaertsUnterdrueckt)
        => gedrueckt ? !kompositionLaeuft : !abwaertsUnterdrueckt;

    /// <summary>
    /// Am Zeichengrenzwert, ohne halbes Ersatzpaar.
    /// </summary>
    public static string KuerzeText(string text, int maxZeichen)
    {
        // A null text gives an empty string rather than an exception.
        if (text is null) return "";
        if (text.Length <= maxZeichen) return text;
        // A negative limit is treated as 0 and yields an empty string.
        var länge = Math.Max(maxZeichen, 0);
        // If the cut would end on a high surrogate, one more char is dropped so no half pair
        // remains.
        if (länge > 0 && char.IsHighSurrogate(text[länge - 1])) länge--;
        return text[..länge];
    }

    /// <summary>
    /// Anzahl der Zeichen, deren UTF-8-Form in <paramref name="maxBytes"/> passt, ohne ein
    /// Ersatzpaar zu teilen.
    /// </summary>
    public static int KuerzeUtf8(ReadOnlySpan<char> text, int maxBytes)
    {
        // Every UTF-16 unit takes at most 3 UTF-8 bytes, so if the worst case fits, the whole text
        // fits without counting.
        if (text.Length * 3L <= maxBytes) return text.Length;
        long bytes = 0;
        var länge = 0;
        while (länge < text.Length)
        {
            // A valid surrogate pair advances by two units; a lone surrogate counts as one unit.
            var zeichen = char.IsHighSurrogate(text[länge]) && länge + 1 < text.Length && char.IsLowSurrogate(text[länge + 1]) ? 2 : 1;
            // A pair encodes to 4 bytes; e.g. "aé" needs 1 + 2 = 3 bytes.
            var breite = text[länge] < 0x80 ? 1 : text[länge] < 0x800 ? 2 : zeichen == 2 ? 4 : 3;
            // Stops before the first character that would exceed the limit, so a pair is never
            // split.
            if (bytes + breite > maxBytes) break;
            bytes += breite;
            länge += zeichen;
        }
        return länge;
    }
}
