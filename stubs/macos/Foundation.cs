// Stand-in for macOS: Foundation (NSObject, NSString, NSArray, NSNumber, NSDictionary, NSData, NSDate,
// NSURL, NSError, NSNotification, NSRunLoop, NSTimer) and the NSString constants.
using System.Runtime.InteropServices;
using System.Text;

namespace MacErsatz;

/// <summary>NSString und NSAttributedString.</summary>
public class Zeichenkette : Objekt
{
    public string Wert = "";
    nint _utf8;

    /// <summary>Der Text als nativer UTF-8-Text, solange das Objekt lebt.</summary>
    internal nint Utf8() => _utf8 != 0 ? _utf8 : _utf8 = Marshal.StringToCoTaskMemUTF8(Wert);

    protected internal override void Freigeben() => Marshal.FreeCoTaskMem(_utf8);
}

/// <summary>NSArray und NSMutableArray; hält seine Einträge.</summary>
public class Reihe : Objekt
{
    public readonly List<nint> Eintraege = new();

    protected internal override void Freigeben() => Eintraege.ForEach(Laufzeit.Lass);
}

public class Zahlwert : Objekt
{
    public double Wert;
}

public class Woerterbuch : Objekt
{
    public readonly List<(nint Schluessel, nint Wert)> Paare = new();

    protected internal override void Freigeben() => Paare.ForEach(p => { Laufzeit.Lass(p.Schluessel); Laufzeit.Lass(p.Wert); });
}

public class Datenblock : Objekt
{
    public byte[] Bytes = [];
}

/// <summary>NSURL; Wert ist absoluteString.</summary>
public class Url : Objekt
{
    public string Wert = "";

    public string Pfad => !Uri.TryCreate(Wert, UriKind.Absolute, out var u) ? Wert
        : u.IsFile ? u.LocalPath : Uri.UnescapeDataString(u.AbsolutePath);
}

public class Fehlerobjekt : Objekt
{
    public string Text = "";
}

/// <summary>NSNotification; hält Name und Objekt.</summary>
public class Meldung : Objekt
{
    public nint Name, Absender;

    protected internal override void Freigeben()
    {
        Laufzeit.Lass(Name);
        Laufzeit.Lass(Absender);
    }
}

public static unsafe partial class Laufzeit
{
    static void BaueFoundation(nint h)
    {
        var o = NeueKlasse("NSObject", null);
        o.Meta.Gib("alloc", (s, a) => Neu(s));
        o.Gib("init", (s, a) => s);
        o.Gib("retain", (s, a) =>
        {
            Von(s)?.Zaehler += 1;
            return s;
        });
        o.Tu("release", (s, a) => Loese(s));
        o.Gib("autorelease", (s, a) => Spaeter(s));
        o.Gib("respondsToSelector:", (s, a) => Versteht(s, a.A));
        o.Gib("isEqual:", (s, a) => s == a.A);

        var text = Klasse<Zeichenkette>("NSString", "NSObject");
        text.Meta.Gib("string", (s, a) => Text(""));
        text.Gib("initWithBytes:length:encoding:", (s, a) =>
        {
            Von<Zeichenkette>(s).Wert = a.B == 0 ? "" : Encoding.UTF8.GetString((byte*)a.A, (int)a.B);
            return s;
        });
        text.Gib("UTF8String", (s, a) => Von<Zeichenkette>(s).Utf8());
        text.Gib("length", (s, a) => (nint)Von<Zeichenkette>(s).Wert.Length);
        text.Gib("isEqual:", (s, a) => Gleich(s, a.A));
        text.Gib("isEqualToString:", (s, a) => Gleich(s, a.A));
        var attr = Klasse<Zeichenkette>("NSAttributedString", "NSObject");
        attr.Gib("initWithString:", (s, a) =>
        {
            Von<Zeichenkette>(s).Wert = LiesText(a.A) ?? "";
            return s;
        });
        attr.Gib("string", (s, a) => Text(Von<Zeichenkette>(s).Wert));

        var feld = Klasse<Reihe>("NSArray", "NSObject");
        feld.Meta.Gib("array", (s, a) => Spaeter(Neu(s)));
        feld.Meta.Gib("arrayWithObject:", (s, a) => FeldAus(s, [a.A]));
        feld.Meta.Gib("arrayWithObjects:count:", (s, a) => FeldAus(s, new ReadOnlySpan<nint>((void*)a.A, (int)a.B)));
        feld.Gib("count", (s, a) => (nint)Von<Reihe>(s).Eintraege.Count);
        feld.Gib("objectAtIndex:", (s, a) => Von<Reihe>(s).Eintraege[(int)a.A]);
        Klasse("NSMutableArray", "NSArray").Tu("addObject:", (s, a) => Von<Reihe>(s).Eintraege.Add(Behalte(a.A)));

        var zahl = Klasse<Zahlwert>("NSNumber", "NSObject");
        zahl.Meta.Gib("numberWithDouble:", (s, a) => Zahl(s, a.F0));
        zahl.Meta.Gib("numberWithInteger:", (s, a) => Zahl(s, a.A));
        zahl.Gib("doubleValue", (s, a) => Von<Zahlwert>(s).Wert);
        zahl.Gib("integerValue", (s, a) => (nint)Von<Zahlwert>(s).Wert);

        var wb = Klasse<Woerterbuch>("NSDictionary", "NSObject");
        wb.Meta.Gib("dictionaryWithObjects:forKeys:count:", (s, a) =>
        {
            var w = Von<Woerterbuch>(Neu(s));
            for (int i = 0; i < a.C; i++)
            {
                w.Paare.Add((Behalte(((nint*)a.B)[i]), Behalte(((nint*)a.A)[i])));
            }

            return Spaeter(w.Adresse);
        });
        wb.Gib("objectForKey:", (s, a) => Von<Woerterbuch>(s).Paare.Find(p => Gleich(p.Schluessel, a.A)).Wert);
        wb.Gib("count", (s, a) => (nint)Von<Woerterbuch>(s).Paare.Count);

        var daten = Klasse<Datenblock>("NSData", "NSObject");
        daten.Meta.Gib("dataWithBytes:length:", (s, a) =>
        {
            var d = Von<Datenblock>(Neu(s));
            d.Bytes = new ReadOnlySpan<byte>((void*)a.A, (int)a.B).ToArray();
            return Spaeter(d.Adresse);
        });
        daten.Gib("length", (s, a) => (nint)Von<Datenblock>(s).Bytes.Length);

        nint fern = 0, schleife = 0;
        Klasse("NSDate", "NSObject").Meta.Gib("distantFuture", (s, a) => fern != 0 ? fern : fern = Neu(s));
        Klasse("NSRunLoop", "NSObject").Meta.Gib("mainRunLoop", (s, a) => schleife != 0 ? schleife : schleife = Neu(s));

        var url = Klasse<Url>("NSURL", "NSObject");
        url.Meta.Gib("fileURLWithPath:", (s, a) => Adresse(new Uri(Path.GetFullPath(LiesText(a.A)!)).AbsoluteUri));
        url.Meta.Gib("URLWithString:", (s, a) => Uri.TryCreate(LiesText(a.A), UriKind.RelativeOrAbsolute, out _)
            ? Adresse(LiesText(a.A)!) : 0);
        url.Gib("isFileURL", (s, a) => Von<Url>(s).Wert.StartsWith("file:"));
        url.Gib("absoluteString", (s, a) => Text(Von<Url>(s).Wert));
        url.Gib("path", (s, a) => Text(Von<Url>(s).Pfad));

        Klasse<Fehlerobjekt>("NSError", "NSObject").Gib("localizedDescription", (s, a) => Text(Von<Fehlerobjekt>(s).Text));

        var meldung = Klasse<Meldung>("NSNotification", "NSObject");
        meldung.Gib("name", (s, a) => Von<Meldung>(s).Name);
        meldung.Gib("object", (s, a) => Von<Meldung>(s).Absender);

        BaueZeitgeber();
        BaueGrafik();
        BaueBloecke(h);

        foreach (var (name, wert) in new[] { ("kCGColorSpaceSRGB", "kCGColorSpaceSRGB"),
            ("NSDefaultRunLoopMode", "kCFRunLoopDefaultMode"), ("NSRunLoopCommonModes", "kCFRunLoopCommonModes"),
            ("NSPasteboardTypeString", "public.utf8-plain-text"), ("NSPasteboardTypeHTML", "public.html"),
            ("NSPasteboardTypeRTF", "public.rtf"), ("AVLayerVideoGravityResizeAspect", "AVLayerVideoGravityResizeAspect"),
            ("AVLayerVideoGravityResizeAspectFill", "AVLayerVideoGravityResizeAspectFill"),
            ("AVLayerVideoGravityResize", "AVLayerVideoGravityResize"),
            ("NSAccessibilityAnnouncementKey", "AXAnnouncementKey"), ("NSAccessibilityPriorityKey", "AXPriorityKey") })
        {
            *(nint*)NativeLibrary.GetExport(h, name) = Konstante(wert);
        }
    }

    static nint FeldAus(nint klasse, ReadOnlySpan<nint> eintraege)
    {
        var r = Von<Reihe>(Neu(klasse));
        foreach (var e in eintraege)
        {
            r.Eintraege.Add(Behalte(e));
        }

        return Spaeter(r.Adresse);
    }

    static nint Zahl(nint klasse, double wert)
    {
        var z = Von<Zahlwert>(Neu(klasse));
        z.Wert = wert;
        return Spaeter(z.Adresse);
    }

    /// <summary>Ein NSString, der nie freigegeben wird.</summary>
    public static nint Konstante(string wert)
    {
        var t = Neu<Zeichenkette>("NSString");
        t.Wert = wert;
        return t.Adresse;
    }

    /// <summary>Ein autoreleased NSString.</summary>
    public static nint Text(string wert) => Spaeter(Konstante(wert));

    /// <summary>Der Text eines NSString oder NSAttributedString; nil gibt null.</summary>
    public static string? LiesText(nint obj) => (Von(obj) as Zeichenkette)?.Wert;

    /// <summary>Gleich als Objekt oder als Texte gleichen Werts.</summary>
    public static bool Gleich(nint a, nint b) => a == b || (Von(a) is Zeichenkette x && Von(b) is Zeichenkette y && x.Wert == y.Wert);

    public static nint Feld(params nint[] eintraege) => FeldAus(Finde("NSArray")!.Adresse, eintraege);

    public static IReadOnlyList<nint> Eintraege(nint feld) => Von<Reihe>(feld).Eintraege;

    public static nint Adresse(string wert)
    {
        var u = Neu<Url>("NSURL");
        u.Wert = wert;
        return Spaeter(u.Adresse);
    }

    public static nint Fehler(string text)
    {
        var f = Neu<Fehlerobjekt>("NSError");
        f.Text = text;
        return Spaeter(f.Adresse);
    }

    public static nint Mitteilung(string name, nint objekt)
    {
        var m = Neu<Meldung>("NSNotification");
        m.Name = Behalte(Text(name));
        m.Absender = Behalte(objekt);
        return Spaeter(m.Adresse);
    }
}
