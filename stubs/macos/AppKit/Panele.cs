// Stand-in for macOS: NSOpenPanel, NSSavePanel, UTType, printing (PDFDocument, NSPrintInfo,
// NSPrintOperation), NSColorSampler, and their Bedienung commands panel, drucken and pipette.
namespace MacErsatz;

/// <summary>Ein NSSavePanel oder NSOpenPanel: was der Host eingestellt und was der Benutzer gewählt hat.</summary>
public sealed class Panelzustand : Objekt
{
    public bool Dateien = true, Ordnerwahl, Mehrfach;
    public string Titel = "", Nachricht = "", Name = "";
    public string? Ordner;
    public List<string> Typen = [], Pfade = [];
}

/// <summary>Ein UTType, etwa "public.png".</summary>
public sealed class Typwert : Objekt
{
    public string Kennung = "";
}

/// <summary>Ein PDFDocument: die Bytes des PDF.</summary>
public sealed class Pdfdokument : Objekt
{
    public byte[] Bytes = [];
}

/// <summary>NSPrintInfo: Papier in Punkten, Ausrichtung (0 hoch, 1 quer), Ränder oben, unten, links, rechts.</summary>
public sealed class Druckeinrichtung : Objekt
{
    public Punkt Papier = new(595, 842);
    public nint Ausrichtung;
    public double[] Raender = [90, 90, 72, 72];
}

/// <summary>NSPrintOperation: das PDF, die gehaltene Einrichtung und der Titel.</summary>
public sealed class Druckvorgang : Objekt
{
    public byte[] Pdf = [];
    public nint Info;
    public string Titel = "";

    protected internal override void Freigeben() => Laufzeit.Lass(Info);
}

public static class Panele
{
    private static readonly Dictionary<string, string> Endungen = new()
    {
        ["txt"] = "public.plain-text", ["png"] = "public.png", ["jpg"] = "public.jpeg", ["jpeg"] = "public.jpeg", ["pdf"] = "com.adobe.pdf",
    };
    private static readonly HashSet<string> Kennungen = [.. Endungen.Values, "public.text", "public.image", "public.data", "public.item"];

    /// <summary>Das gezeigte Panel und sein kopierter Beendigungsblock.</summary>
    private static Panelzustand? _panel;
    private static nint _block, _pipette;
    /// <summary>Der Druckdialog, der gerade zeigt, und die Antwort darauf (Ziel null: abgebrochen).</summary>
    private static Druckvorgang? _druck;
    private static string? _ziel;
    private static bool _beantwortet;

    internal static void Baue()
    {
        var p = Laufzeit.Klasse<Panelzustand>("NSSavePanel", "NSObject");
        p.Meta.Gib("savePanel", (s, a) => Laufzeit.Spaeter(Laufzeit.Neu(s)));
        p.Tu("setTitle:", (s, a) => P(s).Titel = Laufzeit.LiesText(a.A) ?? "");
        p.Tu("setMessage:", (s, a) => P(s).Nachricht = Laufzeit.LiesText(a.A) ?? "");
        p.Tu("setNameFieldStringValue:", (s, a) => P(s).Name = Laufzeit.LiesText(a.A) ?? "");
        p.Tu("setDirectoryURL:", (s, a) => P(s).Ordner = Laufzeit.Von<Url>(a.A).Pfad);
        p.Tu("setAllowedContentTypes:", (s, a) => P(s).Typen = [.. Laufzeit.Eintraege(a.A).Select(t => Laufzeit.Von<Typwert>(t).Kennung)]);
        // The option is ignored in this stub, whereas NSSavePanel lets the user create new folders
        // while it is turned on.
        p.Tu("setCanCreateDirectories:", (s, a) => { });
        p.Gib("URL", (s, a) => P(s).Pfade.Count > 0 ? Datei(P(s).Pfade[0]) : 0);
        p.Tu("beginSheetModalForWindow:completionHandler:", (s, a) =>
        {
            Zeige(P(s), $" als Sheet an Fenster {Fenster.Von(a.A).Nummer}");
            (_panel, _block) = (P(s), Laufzeit.BlockKopie(a.B));
        });
        p.Tu("cancel:", (s, a) =>
        {
            if (_panel?.Adresse == s) Beende(0);
        });

        var o = Laufzeit.Klasse<Panelzustand>("NSOpenPanel", "NSSavePanel");
        o.Meta.Gib("openPanel", (s, a) => Laufzeit.Spaeter(Laufzeit.Neu(s)));
        o.Tu("setCanChooseFiles:", (s, a) => P(s).Dateien = (byte)a.A != 0);
        o.Tu("setCanChooseDirectories:", (s, a) => P(s).Ordnerwahl = (byte)a.A != 0);
        o.Tu("setAllowsMultipleSelection:", (s, a) => P(s).Mehrfach = (byte)a.A != 0);
        o.Gib("URLs", (s, a) => Laufzeit.Feld([.. P(s).Pfade.Select(Datei)]));

        // Unbekannte Kennungen und unsinnige Endungen geben nil; eine unbekannte Endung einen dynamischen Typ.
        var ut = Laufzeit.Klasse<Typwert>("UTType", "NSObject");
        // Only the identifiers in Kennungen give a type in this stub; UTType knows many more
        // system-declared identifiers and gives nil only for ones it does not know.
        ut.Meta.Gib("typeWithIdentifier:", (s, a) => Typ(Laufzeit.LiesText(a.A) is { } k && Kennungen.Contains(k) ? k : null));
        // Only five extensions map to known types here, and any other gives an identifier that is
        // just "dyn." plus the extension, whereas UTType knows many more extensions and encodes
        // its dynamic identifiers.
        ut.Meta.Gib("typeWithFilenameExtension:", (s, a) => Typ(Laufzeit.LiesText(a.A) is { Length: > 0 } e && !e.Contains('/')
            ? Endungen.GetValueOrDefault(e.ToLowerInvariant()) ?? "dyn." + e : null));

        var d = Laufzeit.Klasse<Pdfdokument>("PDFDocument", "NSObject");
        d.Gib("initWithData:", (s, a) =>
        {
            var bytes = Laufzeit.Von<Datenblock>(a.A).Bytes;
            // Any data that starts with the PDF header counts as a document in this stub; PDFKit
            // parses the data and gives nil for content it cannot read.
            if (!bytes.AsSpan().StartsWith("%PDF-"u8))
            {
                Laufzeit.Lass(s);
                return 0;
            }
            Laufzeit.Von<Pdfdokument>(s).Bytes = bytes;
            return s;
        });
        d.Gib("printOperationForPrintInfo:scalingMode:autoRotate:", (s, a) =>
        {
            var v = Laufzeit.Neu<Druckvorgang>("NSPrintOperation");
            (v.Pdf, v.Info) = (Laufzeit.Von<Pdfdokument>(s).Bytes, Laufzeit.Behalte(a.A));
            return Laufzeit.Spaeter(v.Adresse);
        });

        var i = Laufzeit.Klasse<Druckeinrichtung>("NSPrintInfo", "NSObject");
        nint geteilt = 0;
        i.Meta.Gib("sharedPrintInfo", (s, a) => geteilt != 0 ? geteilt : geteilt = Laufzeit.Neu(s));
        i.Gib("copy", (s, a) =>
        {
            var (q, n) = (E(s), Laufzeit.Neu<Druckeinrichtung>("NSPrintInfo"));
            (n.Papier, n.Ausrichtung, n.Raender) = (q.Papier, q.Ausrichtung, [.. q.Raender]);
            return n.Adresse;
        });
        i.Tu("setPaperSize:", (s, a) => E(s).Papier = a.Punkt);
        i.Tu("setOrientation:", (s, a) => E(s).Ausrichtung = a.A);
        string[] raender = ["setTopMargin:", "setBottomMargin:", "setLeftMargin:", "setRightMargin:"];
        for (var r = 0; r < 4; r++)
        {
            var n = r;
            i.Tu(raender[n], (s, a) => E(s).Raender[n] = a.F0);
        }

        var op = Laufzeit.Klasse<Druckvorgang>("NSPrintOperation", "NSObject");
        op.Tu("setJobTitle:", (s, a) => Laufzeit.Von<Druckvorgang>(s).Titel = Laufzeit.LiesText(a.A) ?? "");
        // Der Druckdialog ist modal: die Bedienung antwortet gleich hier; ohne Antwort gilt er als abgebrochen.
        op.Gib("runOperation", (s, a) =>
        {
            var (druck, e) = (Laufzeit.Von<Druckvorgang>(s), E(Laufzeit.Von<Druckvorgang>(s).Info));
            Laufzeit.Zeige($"Druckdialog \"{druck.Titel}\" Papier {AppKit.Z(e.Papier.X, e.Papier.Y, 'x')} "
                + $"{(e.Ausrichtung == 1 ? "quer" : "hoch")} Raender {string.Join(' ', e.Raender.Select(AppKit.Z))}");
            (_druck, _ziel, _beantwortet) = (druck, null, false);
            Bedienung.Modal(() => _beantwortet);
            _druck = null;
            if (_ziel == null)
            {
                Laufzeit.Zeige("Druck abgebrochen");
                return false;
            }
            // Nothing reaches a printer here: the PDF bytes go straight to the file named by the
            // drucken command, unlike NSPrintOperation, which hands the job to the print system.
            File.WriteAllBytes(_ziel, druck.Pdf);
            Laufzeit.Zeige($"Druck: PDF nach {_ziel} ({druck.Pdf.Length} Bytes)");
            return true;
        });

        Laufzeit.Klasse("NSColorSampler", "NSObject").Tu("showSamplerWithSelectionHandler:", (s, a) =>
        {
            _pipette = Laufzeit.BlockKopie(a.A);
            Laufzeit.Zeige("Pipette zeigt");
        });
    }

    private static Panelzustand P(nint panel) => Laufzeit.Von<Panelzustand>(panel);

    private static Druckeinrichtung E(nint info) => Laufzeit.Von<Druckeinrichtung>(info);

    private static nint Datei(string pfad) => Laufzeit.Adresse(new Uri(pfad).AbsoluteUri);

    private static nint Typ(string? kennung)
    {
        if (kennung == null) return 0;
        var t = Laufzeit.Neu<Typwert>("UTType");
        t.Kennung = kennung;
        return Laufzeit.Spaeter(t.Adresse);
    }

    /// <summary>Die Zeile des Panels: Art, Titel, Nachricht, Typen, Name, Ordner.</summary>
    private static void Zeige(Panelzustand p, string wo)
    {
        var art = p.Klasse.Name == "NSSavePanel" ? "Sichern"
            : "Oeffnen" + (p.Dateien ? " Dateien" : "") + (p.Ordnerwahl ? " Ordner" : "") + (p.Mehrfach ? " mehrfach" : "");
        Laufzeit.Zeige($"Panel {art} \"{p.Titel}\"" + (p.Nachricht != p.Titel ? $" Nachricht \"{p.Nachricht}\"" : "")
            + (p.Typen.Count > 0 ? " Typen " + string.Join(',', p.Typen) : "") + (p.Name.Length > 0 ? $" Name \"{p.Name}\"" : "")
            + (p.Ordner != null ? " in " + p.Ordner : "") + wo);
    }

    /// <summary>Schließt das Panel mit 1 (OK) oder 0 und ruft dann seinen Block (nur beim Sheet).</summary>
    private static void Beende(nint antwort)
    {
        Laufzeit.Zeige(antwort == 1 ? "Panel gewaehlt " + string.Join(' ', _panel!.Pfade) : "Panel abgebrochen");
        var block = _block;
        (_panel, _block) = (null, 0);
        Laufzeit.RufeBlock(block, antwort);
        Laufzeit.BlockFrei(block);
    }

    /// <summary>
    /// <c>panel PFAD ...</c>: der Benutzer wählt die Pfade (nur mit mehrfach mehr als einen). Beim
    /// Sichern ohne Pfad gilt der vorgeschlagene Name im Ordner des Panels.
    /// </summary>
    [Befehl("panel")]
    private static void Waehle(string[] w)
    {
        if (_panel is not { } p)
        {
            Laufzeit.Zeige("kein Panel offen");
            return;
        }
        var sichern = p.Klasse.Name == "NSSavePanel";
        if (w.Length > (p.Mehrfach ? int.MaxValue : 1) || (w.Length == 0 && !sichern)) throw new FormatException();
        p.Pfade = w.Length > 0 ? [.. w.Select(Path.GetFullPath)] : [Path.Combine(p.Ordner ?? Environment.CurrentDirectory, p.Name)];
        Beende(1);
    }

    [Befehl("panel-abbrechen")]
    private static void Abbrechen(string[] w)
    {
        if (_panel == null) Laufzeit.Zeige("kein Panel offen");
        else Beende(0);
    }

    /// <summary><c>drucken ja DATEI</c> schreibt das PDF nach DATEI; <c>drucken nein</c> bricht ab.</summary>
    [Befehl("drucken")]
    private static void Drucke(string[] w)
    {
        if (_druck == null)
        {
            Laufzeit.Zeige("kein Druckdialog offen");
            return;
        }
        _ziel = w[0] switch { "ja" => w[1], "nein" => null, _ => throw new FormatException() };
        _beantwortet = true;
    }

    /// <summary><c>pipette R G B</c> (0 bis 255): die Pipette nimmt diese Farbe.</summary>
    [Befehl("pipette")]
    private static void Pipette(string[] w)
        => Nimm(Farbwert.Neu(AppKit.Zahl(w[0]) / 255, AppKit.Zahl(w[1]) / 255, AppKit.Zahl(w[2]) / 255), "Pipette nimmt " + string.Join(' ', w));

    [Befehl("pipette-abbrechen")]
    private static void PipetteAbbrechen(string[] w) => Nimm(0, "Pipette abgebrochen");

    private static void Nimm(nint farbe, string zeile)
    {
        if (_pipette == 0)
        {
            Laufzeit.Zeige("keine Pipette offen");
            return;
        }
        Laufzeit.Zeige(zeile);
        var block = _pipette;
        _pipette = 0;
        Laufzeit.RufeBlock(block, farbe);
        Laufzeit.BlockFrei(block);
    }
}
