/*
 * Turns the open, save and folder option objects into one positional record of panel settings:
 * whether files or folders can be picked, multiple selection, save mode, title, suggested name,
 * start path and type filters. Open and save pass their file types through Typen, which splits
 * them into Apple type identifiers and plain extensions, while folder selection always carries
 * empty filter lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>Leitet die AppKit-Panel-Optionen aus den Wellavik-Optionen her. Bewusst ohne Frameworkbindung.</summary>
internal sealed record MacDateiplan(
    bool Dateien,
    bool OrdnerWaehlbar,
    bool Mehrfach,
    bool IstSpeichern,
    string Titel,
    string? Name,
    string? Startpfad,
    IReadOnlyList<string> Typkennungen,
    IReadOnlyList<string> Endungen)
{
    public static MacDateiplan Oeffnen(DateiOeffnenOptionen o)
    {
        var (typen, endungen) = Typen(o.Dateitypen);
        return new MacDateiplan(true, false, o.Mehrfach, false, o.Titel, null, o.Startpfad, typen, endungen);
    }

    public static MacDateiplan Speichern(DateiSpeichernOptionen o)
    {
        var (typen, endungen) = Typen(o.Dateitypen);
        var name = o.Vorschlag;
        // The default extension is added only when both the suggestion and the default extension
        // are non-empty and the suggestion has no extension, so "Bericht" with "pdf" becomes
        // "Bericht.pdf" while "Bericht.txt" stays as it is.
        if (name.Length > 0 && o.Standardendung.Length > 0 && !Path.HasExtension(name))
            name = name + "." + o.Standardendung;
        // An empty suggestion is stored as null rather than as an empty name.
        return new MacDateiplan(true, false, false, true, o.Titel, name.Length > 0 ? name : null, o.Startpfad, typen, endungen);
    }

    public static MacDateiplan Ordner(OrdnerOptionen o)
        => new(false, true, o.Mehrfach, false, o.Titel, null, o.Startpfad, System.Array.Empty<string>(), System.Array.Empty<string>());

    private static (IReadOnlyList<string> Typkennungen, IReadOnlyList<string> Endungen) Typen(IReadOnlyList<Dateityp> typen)
    {
        var apple = new List<string>();
        var endungen = new List<string>();
        foreach (var t in typen)
        {
            // A type whose patterns include "*.*" ends the loop at once with two empty lists,
            // dropping whatever earlier types had already added.
            if (t.Muster.Contains("*.*"))
                return (new List<string>(), new List<string>());
            // A type that has Apple identifiers contributes only those and its extensions are
            // skipped; the Contains checks drop duplicates and keep first-seen order.
            if (t.AppleTypen is { Count: > 0 } at)
            {
                foreach (var k in at)
                    if (!apple.Contains(k)) apple.Add(k);
            }
            else
            {
                foreach (var e in t.Endungen)
                    if (!endungen.Contains(e)) endungen.Add(e);
            }
        }
        return (apple, endungen);
    }
}
