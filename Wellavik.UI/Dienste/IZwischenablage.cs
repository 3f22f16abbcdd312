namespace Wellavik.UI.Dienste;

/// <summary>Text in der Zwischenablage des Systems.</summary>
public interface IZwischenablage
{
    /// <summary>Der Text, oder null, wenn keiner da ist.</summary>
    string? LeseText();

    bool SchreibeText(ReadOnlySpan<char> text);
}

/// <summary>Weitere Formate der Zwischenablage, nach MIME-Typ ("text/html", "text/rtf").</summary>
public interface IZwischenablageFormate : IZwischenablage
{
    /// <summary>Der Inhalt im Format, oder null, wenn keiner da ist oder das Format nicht geht.</summary>
    string? LeseFormat(string format);

    /// <summary>Schreibt den Text und dazu dieselben Daten in weiteren Formaten.</summary>
    bool SchreibeFormate(ReadOnlySpan<char> text, IReadOnlyList<(string format, string wert)> formate);
}
