/*
 * Pairs a start position with a length that defaults to zero.
 */
namespace Wellavik.UI.Hosts.MacOS;

internal record struct NSRange(nuint Anfang, nuint Laenge = 0)
{
    /// <summary>
    /// Unchecked, so on 32-bit platforms this truncates to uint.MaxValue.
    /// </summary>
    public static readonly nuint NichtGefunden = unchecked((nuint)long.MaxValue);
}
