using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Objective-C-Blöcke mit einem zeigergroßen Argument (<c>void (^)(NSInteger)</c>,
/// <c>void (^)(id)</c>) um eine verwaltete Aktion, für die Beendigungsblöcke von AppKit.
/// </summary>
[SupportedOSPlatform("macos")]
internal static unsafe class MacBlock
{
    private const string LibSystem = "/usr/lib/libSystem.B.dylib";
    private const int MitHelfern = 1 << 25;
    private const int MitSignatur = 1 << 30;

    /// <summary>Block_descriptor mit Kopier- und Entsorgehilfe und der Signatur.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Beschreibung
    {
        public nuint Reserviert, Groesse;
        public delegate* unmanaged<nint, nint, void> Kopiere;
        public delegate* unmanaged<nint, void> Entsorge;
        public nint Signatur, Anordnung;
    }

    /// <summary>Block_layout; danach als einzige Erfassung der Griff der Aktion.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Literal
    {
        public nint Isa;
        public int Flags, Reserviert;
        public delegate* unmanaged<nint, nint, void> Rufe;
        public Beschreibung* Beschreibung;
        public nint Griff;
    }

    [DllImport(LibSystem, EntryPoint = "_Block_copy", ExactSpelling = true)]
    private static extern nint Kopie(Literal* block);

    private static readonly nint Stapelblock = NativeLibrary.GetExport(NativeLibrary.Load(LibSystem), "_NSConcreteStackBlock");

    /// <summary>Every block keeps pointing at its descriptor, so these live as long as the process.</summary>
    private static readonly Dictionary<string, nint> Beschreibungen = [];

    /// <summary>
    /// Ein Block, der <paramref name="rumpf"/> mit seinem Argument ruft, autoreleased; ein Pool muss
    /// offen sein. <paramref name="signatur"/> ist die Typkodierung des Blocks, etwa <c>"v16@?0@8"</c>.
    /// </summary>
    public static nint Erzeuge(Action<nint> rumpf, string? signatur = null)
    {
        // A stack-style literal that _Block_copy moves to the heap; the copy helper gives the copy
        // its own handle, and the dispose helper frees it when AppKit releases the last reference.
        // So the block may be invoked and released in any order, and this temporary handle goes
        // at once.
        var griff = GCHandle.Alloc(rumpf);
        try
        {
            var literal = new Literal
            {
                Isa = Stapelblock,
                Flags = MitHelfern | (signatur is null ? 0 : MitSignatur),
                Rufe = &Rufe,
                Beschreibung = BeschreibungFuer(signatur),
                Griff = GCHandle.ToIntPtr(griff),
            };
            var block = Kopie(&literal);
            ObjC.Spaeter(block);
            return block;
        }
        finally { griff.Free(); }
    }

    /// <summary>Einen Block mit einem zeigergroßen Argument aufrufen, auch einen fremden.</summary>
    public static void RufeAuf(nint block, nint wert)
        => ((Literal*)block)->Rufe(block, wert);

    private static Beschreibung* BeschreibungFuer(string? signatur)
    {
        var schluessel = signatur ?? "";
        if (!Beschreibungen.TryGetValue(schluessel, out var b))
        {
            var neu = (Beschreibung*)NativeMemory.AllocZeroed((nuint)sizeof(Beschreibung));
            neu->Groesse = (nuint)sizeof(Literal);
            neu->Kopiere = &Kopiere;
            neu->Entsorge = &Entsorge;
            if (signatur is not null) neu->Signatur = Marshal.StringToCoTaskMemUTF8(signatur);
            Beschreibungen[schluessel] = b = (nint)neu;
        }
        return (Beschreibung*)b;
    }

    [UnmanagedCallersOnly]
    private static void Rufe(nint block, nint wert)
    {
        try { ((Action<nint>)GCHandle.FromIntPtr(((Literal*)block)->Griff).Target!)(wert); }
        catch (Exception e) { MacKlassen.Fange(e); }
    }

    [UnmanagedCallersOnly]
    private static void Kopiere(nint ziel, nint quelle)
    {
        try { ((Literal*)ziel)->Griff = GCHandle.ToIntPtr(GCHandle.Alloc(GCHandle.FromIntPtr(((Literal*)quelle)->Griff).Target)); }
        catch (Exception e) { MacKlassen.Fange(e); }
    }

    [UnmanagedCallersOnly]
    private static void Entsorge(nint block)
    {
        try { GCHandle.FromIntPtr(((Literal*)block)->Griff).Free(); }
        catch (Exception e) { MacKlassen.Fange(e); }
    }
}
