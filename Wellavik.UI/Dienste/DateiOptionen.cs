namespace Wellavik.UI.Dienste;

/// <summary>Wie der Dialog zum Öffnen von Dateien erscheint.</summary>
public sealed record DateiOeffnenOptionen
{
    public string Titel { get; init; } = "";

    /// <summary>Der Ordner, in dem der Dialog beginnt; null = der des Systems.</summary>
    public string? Startpfad { get; init; }

    public bool Mehrfach { get; init; }

    public IReadOnlyList<Dateityp> Dateitypen { get; init; } = [];

    /// <summary>Eine bereinigte Kopie: nichts ist null, ein leerer Startpfad wird null.</summary>
    public DateiOeffnenOptionen Geprueft() => this with
    {
        Titel = Titel ?? "",
        Startpfad = Optionen.Pfad(Startpfad),
        Dateitypen = Optionen.Typen(Dateitypen),
    };
}

/// <summary>Wie der Dialog zum Speichern einer Datei erscheint.</summary>
public sealed record DateiSpeichernOptionen
{
    public string Titel { get; init; } = "";

    /// <summary>Der Ordner, in dem der Dialog beginnt; null = der des Systems.</summary>
    public string? Startpfad { get; init; }

    /// <summary>Der vorgeschlagene Dateiname.</summary>
    public string Vorschlag { get; init; } = "";

    /// <summary>Die Endung, die ein Vorschlag ohne Endung bekommt, ohne Punkt ("pdf").</summary>
    public string Standardendung { get; init; } = "";

    public IReadOnlyList<Dateityp> Dateitypen { get; init; } = [];

    /// <summary>Eine bereinigte Kopie: nichts ist null, ein leerer Startpfad wird null, die Endung verliert ihren Punkt.</summary>
    public DateiSpeichernOptionen Geprueft() => this with
    {
        Titel = Titel ?? "",
        Startpfad = Optionen.Pfad(Startpfad),
        Vorschlag = Vorschlag ?? "",
        Standardendung = (Standardendung ?? "").Trim().TrimStart('.'),
        Dateitypen = Optionen.Typen(Dateitypen),
    };
}

/// <summary>Wie der Dialog zur Wahl von Ordnern erscheint.</summary>
public sealed record OrdnerOptionen
{
    public string Titel { get; init; } = "";

    /// <summary>Der Ordner, in dem der Dialog beginnt; null = der des Systems.</summary>
    public string? Startpfad { get; init; }

    public bool Mehrfach { get; init; }

    /// <summary>Eine bereinigte Kopie: der Titel ist nicht null, ein leerer Startpfad wird null.</summary>
    public OrdnerOptionen Geprueft() => this with
    {
        Titel = Titel ?? "",
        Startpfad = Optionen.Pfad(Startpfad),
    };
}

/// <summary>Gemeinsame Regeln der Dialogoptionen.</summary>
file static class Optionen
{
    public static string? Pfad(string? pfad) => string.IsNullOrWhiteSpace(pfad) ? null : pfad;

    public static IReadOnlyList<Dateityp> Typen(IReadOnlyList<Dateityp>? typen) => [.. (typen ?? []).Where(t => t is not null)];
}
