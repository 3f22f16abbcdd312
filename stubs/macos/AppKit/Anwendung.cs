// Stand-in for macOS: NSApplication and NSEvent, the event queue, and the opening of addresses.
namespace MacErsatz;

/// <summary>Ein NSEvent.</summary>
public sealed class Ereignis : Objekt
{
    public nint Typ, Flags, Fensternummer;
    public Punkt Lage;
    // Maus, Rad und Tasten (Eingabe.cs).
    public nint Knopf, Code;
    public double Dx, Dy;
    public bool Fein, Wiederholung;
    public string Zeichen = "", Ohne = "";
}

public static class Anwendung
{
    /// <summary>NSApp, sobald jemand sharedApplication fragt; der Delegat wird nicht gehalten.</summary>
    public static nint Geteilt, Delegat;
    private static nint _erscheinung;
    private static readonly List<nint> Schlange = [];

    internal static void Baue()
    {
        var k = Laufzeit.Klasse("NSApplication", "NSResponder");
        k.Meta.Gib("sharedApplication", (s, a) => Geteilt != 0 ? Geteilt : Geteilt = Laufzeit.Neu("NSApplication"));
        k.Gib("setActivationPolicy:", (s, a) => true);
        k.Tu("setDelegate:", (s, a) => Delegat = a.A);
        k.Tu("finishLaunching", (s, a) => AppKit.Melde(Delegat, "applicationDidFinishLaunching:", s));
        k.Tu("activateIgnoringOtherApps:", (s, a) => { });
        k.Gib("effectiveAppearance", (s, a) => _erscheinung != 0 ? _erscheinung : _erscheinung = Laufzeit.Neu("NSAppearance"));
        k.Gib("nextEventMatchingMask:untilDate:inMode:dequeue:", (s, a) => Bedienung.Naechstes());
        k.Tu("updateWindows", (s, a) => { });
        k.Tu("postEvent:atStart:", (s, a) => Stelle(a.A, (byte)a.B != 0));

        var e = Laufzeit.Klasse<Ereignis>("NSEvent", "NSObject");
        e.Meta.Gib("otherEventWithType:location:modifierFlags:timestamp:windowNumber:context:subtype:data1:data2:", (s, a) =>
        {
            var z = Laufzeit.Neu<Ereignis>("NSEvent");
            (z.Typ, z.Lage, z.Flags, z.Fensternummer) = (a.A, a.Punkt, a.B, a.C);
            return Laufzeit.Spaeter(z.Adresse);
        });
        e.Gib("type", (s, a) => Laufzeit.Von<Ereignis>(s).Typ);
        e.Gib("locationInWindow", (s, a) => Laufzeit.Von<Ereignis>(s).Lage);
        e.Gib("modifierFlags", (s, a) => Laufzeit.Von<Ereignis>(s).Flags);
    }

    /// <summary>Reiht ein Ereignis ein (von jedem Faden) und weckt die wartende Schleife.</summary>
    public static void Stelle(nint ereignis, bool vorn = false)
    {
        Laufzeit.Behalte(ereignis);
        lock (Schlange) Schlange.Insert(vorn ? 0 : Schlange.Count, ereignis);
        Laufzeit.Wecke();
    }

    /// <summary>Das nächste eingereihte Ereignis, autoreleased, oder 0.</summary>
    internal static nint Nimm()
    {
        nint e;
        lock (Schlange)
        {
            if (Schlange.Count == 0) return 0;
            e = Schlange[0];
            Schlange.RemoveAt(0);
        }
        return Laufzeit.Spaeter(e);
    }

    /// <summary>Das System öffnet Adressen mit dem Programm; ein Pfad wird zur file:-Adresse.</summary>
    [Befehl("adresse")]
    private static void Adresse(string[] w)
    {
        var urls = w.Select(u => Laufzeit.Adresse(u.StartsWith('/') ? new Uri(u).AbsoluteUri : u)).ToArray();
        if (Laufzeit.Versteht(Delegat, "application:openURLs:"))
            Laufzeit.Sende(Delegat, "application:openURLs:", Geteilt, Laufzeit.Feld(urls));
    }
}
