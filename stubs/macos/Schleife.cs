// Stand-in for macOS: the main queue (dispatch_async_f), NSTimer, stand-in time, blocks (_Block_copy,
// _Block_release) and the NSAccessibility C functions.
using System.Runtime.InteropServices;

namespace MacErsatz;

/// <summary>NSTimer; solange er läuft, hält die Laufschleife ihn und er sein Ziel.</summary>
public class Zeitgeber : Objekt
{
    public double Abstand, Faellig;
    public nint Ziel, Selektor;
    public bool Wiederholen;

    internal void Beende()
    {
        if (Laufzeit.ZeitgeberListe.Remove(this))
        {
            Laufzeit.Lass(Ziel);
            Laufzeit.Lass(Adresse);
        }
    }
}

public static unsafe partial class Laufzeit
{
    static readonly Queue<(nint Funktion, nint Kontext)> _arbeit = new();
    static bool _geweckt;
    internal static readonly List<Zeitgeber> ZeitgeberListe = new();

    /// <summary>Die Zeit des Ersatzes in Sekunden; Takt schiebt sie vor.</summary>
    public static double Jetzt { get; private set; }

    [UnmanagedCallersOnly]
    static void dispatch_async_f(nint schlange, nint kontext, nint funktion)
    {
        lock (_arbeit)
        {
            _arbeit.Enqueue((funktion, kontext));
            Wecke();
        }
    }

    /// <summary>Weckt Warte, von jedem Thread aus.</summary>
    public static void Wecke()
    {
        lock (_arbeit)
        {
            _geweckt = true;
            Monitor.PulseAll(_arbeit);
        }
    }

    /// <summary>Wartet höchstens so lange (echte Zeit) auf Arbeit für die Hauptschlange oder Wecke.</summary>
    public static void Warte(double sekunden)
    {
        lock (_arbeit)
        {
            if (!_geweckt)
            {
                Monitor.Wait(_arbeit, TimeSpan.FromSeconds(sekunden));
            }

            _geweckt = false;
        }
    }

    /// <summary>Führt die Arbeit aus, die jetzt in der Hauptschlange steht, jede in ihrem Pool.</summary>
    public static void ArbeiteAb()
    {
        (nint Funktion, nint Kontext)[] jetzt;
        lock (_arbeit)
        {
            jetzt = _arbeit.ToArray();
            _arbeit.Clear();
        }

        foreach (var a in jetzt)
        {
            ImPool(() => ((delegate* unmanaged<nint, void>)a.Funktion)(a.Kontext));
        }
    }

    /// <summary>Schiebt die Zeit vor und feuert die fälligen Zeitgeber, jeden in seinem Pool.</summary>
    public static void Takt(double sekunden)
    {
        Jetzt += sekunden;
        foreach (var z in ZeitgeberListe.ToArray())
        {
            if (z.Faellig > Jetzt + 1e-9 || !ZeitgeberListe.Contains(z))
            {
                continue;
            }

            z.Faellig = Math.Max(z.Faellig + z.Abstand, Jetzt + 1e-6);
            Behalte(z.Adresse);
            ImPool(() => Sende(z.Ziel, z.Selektor, z.Adresse));
            if (!z.Wiederholen)
            {
                z.Beende();
            }

            Lass(z.Adresse);
        }
    }

    static void BaueZeitgeber()
    {
        var k = Klasse<Zeitgeber>("NSTimer", "NSObject");
        k.Meta.Gib("scheduledTimerWithTimeInterval:target:selector:userInfo:repeats:", (s, a) =>
        {
            var z = Von<Zeitgeber>(Neu(s));
            (z.Abstand, z.Faellig, z.Ziel, z.Selektor, z.Wiederholen) = (a.F0, Jetzt + a.F0, Behalte(a.A), a.B, (byte)a.D != 0);
            ZeitgeberListe.Add(z);
            return z.Adresse;
        });
        k.Tu("invalidate", (s, a) => Von<Zeitgeber>(s).Beende());
    }

    const int BlockFreizugeben = 1 << 24, BlockMitHelfern = 1 << 25;
    static nint _heapBlock;

    static void BaueBloecke(nint h)
    {
        var k = Klasse("NSBlock", "NSObject");
        k.Gib("retain", (s, a) => BlockKopie(s));
        k.Tu("release", (s, a) => BlockFrei(s));
        foreach (var n in new[] { "Stack", "Malloc" })
        {
            NeueKlasse("__NS" + n + "Block", k, NativeLibrary.GetExport(h, "_NSConcrete" + n + "Block"));
        }

        _heapBlock = NativeLibrary.GetExport(h, "_NSConcreteMallocBlock");
    }

    /// <summary>_Block_copy: ein Stapelblock wird auf den Heap kopiert, ein Heapblock gezählt.</summary>
    public static nint BlockKopie(nint block)
    {
        var b = (nint*)block;
        var flags = (int*)(block + 8);
        if ((*flags & BlockFreizugeben) != 0)
        {
            Interlocked.Add(ref *flags, 2);
            return block;
        }

        var groesse = ((nint*)b[3])[1];
        var neu = (nint*)NativeMemory.Alloc((nuint)groesse);
        Buffer.MemoryCopy(b, neu, groesse, groesse);
        neu[0] = _heapBlock;
        ((int*)neu)[2] = (*flags & ~0xffff) | BlockFreizugeben | 2;
        if ((*flags & BlockMitHelfern) != 0)
        {
            ((delegate* unmanaged<nint*, nint*, void>)((nint*)b[3])[2])(neu, b);
        }

        return (nint)neu;
    }

    /// <summary>_Block_release: beim letzten Heapverweis laufen dispose und free.</summary>
    public static void BlockFrei(nint block)
    {
        var b = (nint*)block;
        if ((((int*)b)[2] & BlockFreizugeben) == 0 || (Interlocked.Add(ref ((int*)b)[2], -2) & 0xfffe) != 0)
        {
            return;
        }

        if ((((int*)b)[2] & BlockMitHelfern) != 0)
        {
            ((delegate* unmanaged<nint*, void>)((nint*)b[3])[3])(b);
        }

        NativeMemory.Free(b);
    }

    /// <summary>Ruft invoke(block, arg) im eigenen Pool.</summary>
    public static void RufeBlock(nint block, nint arg)
        => ImPool(() => ((delegate* unmanaged<nint, nint, void>)((nint*)block)[2])(block, arg));

    [UnmanagedCallersOnly]
    static nint _Block_copy(nint block) => BlockKopie(block);

    [UnmanagedCallersOnly]
    static void _Block_release(nint block) => BlockFrei(block);

    [UnmanagedCallersOnly]
    static void NSAccessibilityPostNotification(nint element, nint name) => Barriere.Poste(element, name, 0);

    [UnmanagedCallersOnly]
    static void NSAccessibilityPostNotificationWithUserInfo(nint element, nint name, nint info)
        => Barriere.Poste(element, name, info);

    [UnmanagedCallersOnly]
    static nint NSAccessibilityRoleDescription(nint rolle, nint unterrolle) => Barriere.Beschreibung(rolle, unterrolle);
}
