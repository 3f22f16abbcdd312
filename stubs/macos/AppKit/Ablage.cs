// Stand-in for macOS: NSPasteboard and NSPasteboardItem, dragging in (the dragging info) and out
// (NSDraggingItem, NSDraggingSession), and the Bedienung commands of the clipboard and of dragging.
namespace MacErsatz;

/// <summary>Ein NSPasteboard: seine Einträge (NSPasteboardItem), gehalten.</summary>
public sealed class Tafel : Objekt
{
    public readonly List<nint> Eintraege = [];
    public nint Aenderungen;

    protected internal override void Freigeben() => Eintraege.ForEach(Laufzeit.Lass);
}

/// <summary>Ein NSPasteboardItem: ein Text je Typ.</summary>
public sealed class Tafeleintrag : Objekt
{
    public readonly Dictionary<string, string> Werte = [];
}

/// <summary>
/// Ein NSDraggingItem (sein Schreiber), eine NSDraggingSession (Quelle und Ziehablage) oder die
/// Auskunft über ein Ziehen (dazu Lage im Fenster und Maske der Quelle). Gehalten wird alles.
/// </summary>
public sealed class Ziehobjekt : Objekt
{
    public nint Schreiber, Quelle, Ablage, Maske;
    public Punkt Lage;

    protected internal override void Freigeben()
    {
        Laufzeit.Lass(Schreiber);
        Laufzeit.Lass(Quelle);
        Laufzeit.Lass(Ablage);
    }
}

public static class Ablage
{
    private static nint _allgemein;
    /// <summary>Das laufende Ziehen aus dem Programm (gehalten), oder 0.</summary>
    private static nint _sitzung;
    private static readonly Dictionary<string, nint> Operationen = new()
    {
        ["keine"] = 0, ["kopieren"] = 1, ["verweisen"] = 2, ["bewegen"] = 16,
    };
    private static readonly Dictionary<string, string> Typen = new()
    {
        ["datei"] = "public.file-url", ["adresse"] = "public.url", ["text"] = "public.utf8-plain-text", ["html"] = "public.html",
    };

    internal static void Baue()
    {
        var t = Laufzeit.Klasse<Tafel>("NSPasteboard", "NSObject");
        t.Meta.Gib("generalPasteboard", (s, a) => Allgemein());
        t.Gib("clearContents", (s, a) =>
        {
            var z = Laufzeit.Von<Tafel>(s);
            z.Eintraege.ForEach(Laufzeit.Lass);
            z.Eintraege.Clear();
            return ++z.Aenderungen;
        });
        // Wie bei macOS schreibt die Tafel in ihren ersten Eintrag.
        t.Gib("setString:forType:", (s, a) =>
        {
            var z = Laufzeit.Von<Tafel>(s);
            if (z.Eintraege.Count == 0) z.Eintraege.Add(Laufzeit.Neu("NSPasteboardItem"));
            if (s == _allgemein) Laufzeit.Zeige($"Zwischenablage {Laufzeit.LiesText(a.B)} \"{Laufzeit.LiesText(a.A)}\"");
            return Laufzeit.SendeJa(z.Eintraege[0], "setString:forType:", a.A, a.B);
        });
        t.Gib("stringForType:", (s, a) => Laufzeit.Von<Tafel>(s).Eintraege
            .Select(e => Laufzeit.Sende(e, "stringForType:", a.A)).FirstOrDefault(x => x != 0));
        t.Gib("pasteboardItems", (s, a) => Laufzeit.Feld([.. Laufzeit.Von<Tafel>(s).Eintraege]));

        var e = Laufzeit.Klasse<Tafeleintrag>("NSPasteboardItem", "NSObject");
        e.Gib("setString:forType:", (s, a) =>
        {
            Laufzeit.Von<Tafeleintrag>(s).Werte[Laufzeit.LiesText(a.B) ?? ""] = Laufzeit.LiesText(a.A) ?? "";
            return true;
        });
        e.Gib("stringForType:", (s, a) => Laufzeit.Von<Tafeleintrag>(s).Werte
            .TryGetValue(Laufzeit.LiesText(a.A) ?? "", out var w) ? Laufzeit.Text(w) : 0);

        var d = Laufzeit.Klasse<Ziehobjekt>("NSDraggingItem", "NSObject");
        d.Gib("initWithPasteboardWriter:", (s, a) => { Von(s).Schreiber = Laufzeit.Behalte(a.A); return s; });
        d.Tu("setDraggingFrame:contents:", (s, a) => { });
        Laufzeit.Klasse<Ziehobjekt>("NSDraggingSession", "NSObject");
        var i = Laufzeit.Klasse<Ziehobjekt>("NSDraggingInfo", "NSObject");
        i.Gib("draggingPasteboard", (s, a) => Von(s).Ablage);
        i.Gib("draggingLocation", (s, a) => Von(s).Lage);
        i.Gib("draggingSourceOperationMask", (s, a) => Von(s).Maske);
        i.Gib("draggingSource", (s, a) => Von(s).Quelle);

        // Kehrt sofort zurück; die Bedienung beendet das Ziehen (hinaus, ablegen ohne Typen).
        // Ohne Elemente beginnt kein Ziehen, und die Quelle erfährt kein Ende.
        Laufzeit.Finde("NSView")!.Gib("beginDraggingSessionWithItems:event:source:", (s, a) =>
        {
            if (Laufzeit.Eintraege(a.A).Count == 0)
            {
                Laufzeit.Zeige("Ziehen ohne Elemente abgelehnt");
                return 0;
            }
            var z = Laufzeit.Neu<Ziehobjekt>("NSDraggingSession");
            (z.Quelle, z.Ablage) = (Laufzeit.Behalte(a.C), Laufzeit.Neu("NSPasteboard"));
            foreach (var element in Laufzeit.Eintraege(a.A))
                Laufzeit.Von<Tafel>(z.Ablage).Eintraege.Add(Laufzeit.Behalte(Von(element).Schreiber));
            Laufzeit.Lass(_sitzung);
            _sitzung = z.Adresse;
            Laufzeit.Zeige("Ziehen beginnt: " + string.Join(", ", Werte(z.Ablage).Select(w => $"{w.Key} \"{w.Value}\"")));
            return Laufzeit.Spaeter(Laufzeit.Behalte(_sitzung));
        });
    }

    private static Ziehobjekt Von(nint objekt) => Laufzeit.Von<Ziehobjekt>(objekt);

    private static nint Allgemein() => _allgemein != 0 ? _allgemein : _allgemein = Laufzeit.Neu("NSPasteboard");

    /// <summary>Alle Typen und Texte der Einträge einer Tafel.</summary>
    private static IEnumerable<KeyValuePair<string, string>> Werte(nint tafel)
        => Laufzeit.Von<Tafel>(tafel).Eintraege.SelectMany(e => Laufzeit.Von<Tafeleintrag>(e).Werte);

    private static string Name(nint operation) => Operationen.FirstOrDefault(o => o.Value == operation).Key;

    [Befehl("zwischenablage-setze")]
    private static void Setze(string[] w)
    {
        Laufzeit.Sende(Allgemein(), "clearContents");
        Laufzeit.Sende(Allgemein(), "setString:forType:", Laufzeit.Text(Bedienung.Rest), Laufzeit.Text(Typen["text"]));
    }

    [Befehl("zeige zwischenablage")]
    private static void ZeigeZwischenablage(string[] w)
    {
        if (!Werte(Allgemein()).Any()) Laufzeit.Zeige("Zwischenablage leer");
        foreach (var (typ, wert) in Werte(Allgemein())) Laufzeit.Zeige($"Zwischenablage hat {typ} \"{wert}\"");
    }

    /// <summary>
    /// <c>ablegen X Y TYP WERT ...</c>: von außen Gezogenes wird bei X,Y im vordersten Fenster abgelegt.
    /// Ohne Typen wird das laufende Ziehen aus dem Programm dort abgelegt und endet damit.
    /// </summary>
    [Befehl("ablegen")]
    private static void Ablegen(string[] w) => Fenster.MitVorderstem(f =>
    {
        if (w.Length == 2 && _sitzung == 0)
        {
            Laufzeit.Zeige("kein Ziehen");
            return;
        }
        var info = Laufzeit.Neu<Ziehobjekt>("NSDraggingInfo");
        Laufzeit.Spaeter(info.Adresse);
        info.Lage = Fenster.AusBedienung(f, w);
        if (w.Length == 2)
        {
            var z = Von(_sitzung);
            (info.Quelle, info.Ablage) = (Laufzeit.Behalte(z.Quelle), Laufzeit.Behalte(z.Ablage));
            info.Maske = Laufzeit.Sende(z.Quelle, "draggingSession:sourceOperationMaskForDraggingContext:", _sitzung, 1);
        }
        else
        {
            // Eine fremde Quelle erlaubt alles: kopieren, verweisen, allgemein, bewegen.
            (info.Ablage, info.Maske) = (Laufzeit.Neu("NSPasteboard"), 23);
            for (var n = 2; n < w.Length; n += 2)
            {
                var typ = Typen.TryGetValue(w[n], out var t) ? t : throw new FormatException();
                var e = Laufzeit.Neu<Tafeleintrag>("NSPasteboardItem");
                e.Werte[typ] = w[n] == "datei" ? new Uri(Path.GetFullPath(w[n + 1])).AbsoluteUri : w[n + 1];
                Laufzeit.Von<Tafel>(info.Ablage).Eintraege.Add(e.Adresse);
            }
        }
        var v = f.Inhalt;
        nint op = 0;
        if (!Werte(info.Ablage).Any(x => Ansicht.Von(v).Ziehtypen.Contains(x.Key)))
            Fenster.Zeile(f, "nimmt keinen der gezogenen Typen an");
        else
        {
            Laufzeit.Sende(v, "draggingEntered:", info.Adresse);
            op = Laufzeit.Sende(v, "draggingUpdated:", info.Adresse);
            if (op == 0) Laufzeit.Sende(v, "draggingExited:", info.Adresse);
            else if (!Laufzeit.SendeJa(v, "prepareForDragOperation:", info.Adresse)
                     || !Laufzeit.SendeJa(v, "performDragOperation:", info.Adresse)) op = 0;
            Fenster.Zeile(f, $"Ablegen bei {w[0]},{w[1]}: {Name(op)}");
        }
        if (w.Length == 2) Beende(op, new Punkt(f.Rahmen.X + info.Lage.X, f.Rahmen.Y + info.Lage.Y));
    });

    /// <summary>
    /// <c>hinaus kopieren|bewegen|verweisen|keine</c>: das Ziehen endet außerhalb des Programms mit der
    /// Operation des Ziels, soweit die Quelle sie erlaubt.
    /// </summary>
    [Befehl("hinaus")]
    private static void Hinaus(string[] w)
    {
        if (_sitzung == 0)
        {
            Laufzeit.Zeige("kein Ziehen");
            return;
        }
        var gewaehlt = Operationen.TryGetValue(w[0], out var o) ? o : throw new FormatException();
        Beende(gewaehlt & Laufzeit.Sende(Von(_sitzung).Quelle,
            "draggingSession:sourceOperationMaskForDraggingContext:", _sitzung, 0), new Punkt(0, 0));
    }

    /// <summary>Das laufende Ziehen endet: die Quelle erfährt den Punkt am Bildschirm und die Operation.</summary>
    private static unsafe void Beende(nint operation, Punkt punkt)
    {
        var (sitzung, quelle) = (_sitzung, Von(_sitzung).Quelle);
        _sitzung = 0;
        Laufzeit.Zeige("Ziehen endet: " + Name(operation));
        var sel = Laufzeit.Sel("draggingSession:endedAtPoint:operation:");
        ((delegate* unmanaged<nint, nint, nint, Punkt, nint, void>)Laufzeit.Imp(quelle, sel))(quelle, sel, sitzung, punkt, operation);
        Laufzeit.Lass(sitzung);
    }
}
