namespace Wellavik.UI.Dienste;

/// <summary>Ein Ordner, den der Benutzer gewählt hat.</summary>
public abstract class Ordner
{
    /// <summary>Der lokale Pfad.</summary>
    public abstract string Pfad { get; }
}

/// <summary>Ein Ordner mit lokalem Pfad.</summary>
public sealed class Pfadordner(string pfad) : Ordner
{
    public override string Pfad { get; } = pfad;
}
