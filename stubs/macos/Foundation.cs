// Stand-in for macOS: Foundation (NSObject, NSString, NSArray, NSNumber, NSDictionary, NSData, NSDate,
// NSURL, NSError, NSNotification, NSRunLoop) and the NSString constants.
using System.Runtime.InteropServices;
using System.Text;

namespace MacErsatz;

/// <summary>NSString.</summary>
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

        var text = Klasse<Zeichenkette>("NSString", "NSObject");
        text.Meta.Gib("string", (s, a) => Text(""));
        text.Gib("initWithBytes:length:encoding:", (s, a) =>
        {
            Von<Zeichenkette>(s).Wert = a.B == 0 ? "" : Encoding.UTF8.GetString((byte*)a.A, (int)a.B);
            return s;
        });
        text.Gib("UTF8String", (s, a) => Von<Zeichenkette>(s).Utf8());

        var feld = Klasse<Reihe>("NSArray", "NSObject");
        feld.Meta.Gib("array", (s, a) => Spaeter(Neu(s)));
        feld.Meta.Gib("arrayWithObject:", (s, a) => FeldAus(s, [a.A]));
        feld.Meta.Gib("arrayWithObjects:count:", (s, a) => FeldAus(s, new ReadOnlySpan<nint>((void*)a.A, (int)a.B)));
        feld.Gib("count", (s, a) => (nint)Von<Reihe>(s).Eintraege.Count);
        feld.Gib("objectAtIndex:", (s, a) => Von<Reihe>(s).Eintraege[(int)a.A]);
        Klasse("NSMutableArray", "NSArray").Tu("addObject:", (s, a) => Von<Reihe>(s).Eintraege.Add(Behalte(a.A)));

        var zahl = Klasse<Zahlwert>("NSNumber", "NSObject");
        zahl.Meta.Gib("numberWithDouble:", (s, a) => Spaeter(Neu(s, new Zahlwert { Wert = a.F0 })));
        zahl.Meta.Gib("numberWithInteger:", (s, a) => Spaeter(Neu(s, new Zahlwert { Wert = a.A })));
        zahl.Gib("doubleValue", (s, a) => Von<Zahlwert>(s).Wert);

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
        wb.Gib("objectForKey:", (s, a) => Von<Woerterbuch>(s).Paare.Find(p => LiesText(p.Schluessel) == LiesText(a.A)).Wert);

        Klasse<Datenblock>("NSData", "NSObject").Meta.Gib("dataWithBytes:length:",
            (s, a) => Spaeter(Neu(s, new Datenblock { Bytes = new ReadOnlySpan<byte>((void*)a.A, (int)a.B).ToArray() })));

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
        Klasse("NSNotification", "NSObject");

        BaueZeitgeber();
        BaueGrafik();
        BaueBloecke(h);

        foreach (var (name, wert) in new[] { ("kCGColorSpaceSRGB", "kCGColorSpaceSRGB"),
            ("NSDefaultRunLoopMode", "kCFRunLoopDefaultMode"), ("NSRunLoopCommonModes", "kCFRunLoopCommonModes"),
            ("NSPasteboardTypeString", "public.utf8-plain-text"), ("NSPasteboardTypeHTML", "public.html"),
            ("NSPasteboardTypeRTF", "public.rtf"), ("AVLayerVideoGravityResizeAspect", "AVLayerVideoGravityResizeAspect"),
            ("AVLayerVideoGravityResizeAspectFill", "AVLayerVideoGravityResizeAspectFill"),
            ("AVLayerVideoGravityResize", "AVLayerVideoGravityResize") })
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

    /// <summary>Ein NSString, der nie freigegeben wird.</summary>
    public static nint Konstante(string wert) => Neu("NSString", new Zeichenkette { Wert = wert });

    /// <summary>Ein autoreleased NSString.</summary>
    public static nint Text(string wert) => Spaeter(Konstante(wert));

    /// <summary>Der Text eines NSString; nil gibt null.</summary>
    public static string? LiesText(nint obj) => (Von(obj) as Zeichenkette)?.Wert;

    public static nint Feld(params nint[] eintraege) => FeldAus(Finde("NSArray")!.Adresse, eintraege);

    public static IReadOnlyList<nint> Eintraege(nint feld) => Von<Reihe>(feld).Eintraege;

    public static nint Adresse(string wert) => Spaeter(Neu("NSURL", new Url { Wert = wert }));

    public static nint Fehler(string text) => Spaeter(Neu("NSError", new Fehlerobjekt { Text = text }));

    /// <summary>Eine NSNotification; ihr Empfänger fragt nicht nach Name und Objekt.</summary>
    public static nint Mitteilung(string name, nint objekt) => Spaeter(Neu("NSNotification"));
}
