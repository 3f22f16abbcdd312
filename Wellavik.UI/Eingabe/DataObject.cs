namespace Wellavik.UI.Eingabe;

/// <summary>
/// Die Daten eines Ziehens oder Ablegens: Dateien, Adressen, Text und HTML, jedes davon kann fehlen.
/// </summary>
public sealed class DataObject(IEnumerable<string>? dateipfade = null, IEnumerable<Uri>? adressen = null,
                               string? text = null, string? html = null)
{
    private readonly string[] _dateipfade = [.. dateipfade ?? []];
    private readonly Uri[] _adressen = [.. adressen ?? []];

    /// <summary>Die Pfade der Dateien.</summary>
    public IEnumerable<string> AlleDateipfade() => _dateipfade;

    /// <summary>Die Adressen, die keine Dateien sind.</summary>
    public IEnumerable<Uri> GetAdressen() => _adressen;

    /// <summary>Der Text, oder <c>null</c>.</summary>
    public string? GetText() => text;

    /// <summary>Alle Teile in einer Zeile, etwa <c>Datei /tmp/a.txt, Text "Hallo"</c>.</summary>
    public override string ToString()
    {
        List<string> teile = [.. _dateipfade.Select(p => "Datei " + p), .. _adressen.Select(a => "Adresse " + a.AbsoluteUri)];
        if (text is not null) teile.Add($"Text \"{text}\"");
        if (html is not null) teile.Add($"Html \"{html}\"");
        return string.Join(", ", teile);
    }
}
