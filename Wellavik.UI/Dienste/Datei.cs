namespace Wellavik.UI.Dienste;

/// <summary>Eine Datei, die der Benutzer gewählt hat.</summary>
public abstract class Datei
{
    /// <summary>Der lokale Pfad.</summary>
    public abstract string Pfad { get; }
}

/// <summary>Eine Datei mit lokalem Pfad.</summary>
public sealed class Pfaddatei(string pfad) : Datei
{
    public override string Pfad { get; } = pfad;
}
