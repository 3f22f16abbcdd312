namespace Wellavik.UI.Dienste;

/// <summary>
/// Ein Dateifilter: Muster wie "*.txt" ("*.*" heißt alle Dateien) und, für macOS, wahlweise
/// Typkennungen wie "public.plain-text", die dann allein gelten.
/// </summary>
public sealed record Dateityp(IReadOnlyList<string> Muster, IReadOnlyList<string>? AppleTypen = null)
{
    /// <summary>Die Endungen ohne Punkt aus den Mustern der Form "*.endung".</summary>
    public IEnumerable<string> Endungen =>
        Muster.Where(m => m.Length > 2 && m.StartsWith("*.", StringComparison.Ordinal) && m.IndexOf('*', 1) < 0)
              .Select(m => m[2..]);
}
