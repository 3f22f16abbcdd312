/*
 * Builds two Objective-C classes at runtime, a view derived from NSView and a window delegate, and
 * routes their native callbacks to the MacFenster that owns each instance. Both classes are
 * created on the first call to Klassen and kept for the process; Melde binds a view and delegate
 * pointer to a window and Vergiss unbinds them. Callbacks find their window by the receiving
 * object pointer and do nothing when it is not registered. Every callback catches its own
 * exceptions and hands them to Fange, which stores them and pokes the MacHost loop so they are
 * rethrown on the managed side.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Wellavik.UI.Controls;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Plattform;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Die beiden Klassen für ein Programmfenster: eine Ansicht, in die AppKit Ereignisse stellt, und ein
/// Fensterdelegat, der ihm die Dinge meldet, auf die es für Fokus, Schließen und Größe gebunden ist.
/// </summary>
[SupportedOSPlatform("macos")]
internal static partial class MacKlassen
{
    // Die Klassen werden einmal gebaut und bleiben für die Lebensdauer des Prozesses.
    private static nint _ansicht;
    private static nint _delegat;

    // Die Fenster zu den Ansichten und Delegaten; die Rückrufe kennen nur deren Zeiger.
    private static readonly Dictionary<nint, MacFenster> Ansichten = [];
    /// <summary>
    /// View and delegate are separate objects with their own pointers, so each kind has its own
    /// map.
    /// </summary>
    private static readonly Dictionary<nint, MacFenster> Delegaten = [];

    /// <summary>
    /// Each class is built on its first request; later calls return the same pointers.
    /// </summary>
    public static (nint Ansicht, nint Delegat) Klassen()
    {
        // The view class joins this file's methods with those from MacBarriere and MacFenster and
        // declares the text input and drag source protocols.
        if (_ansicht == 0)
            _ansicht = ObjCKlasse.Baue("WellavikAnsicht", "NSView",
                [.. AnsichtMethoden(), .. MacBarriere.AnsichtMethoden(), .. MacFenster.ZiehMethoden()],
                "NSTextInputClient", "NSDraggingSource");
        if (_delegat == 0)
            _delegat = ObjCKlasse.Baue("WellavikFensterDelegat", "NSObject", DelegatMethoden(), "NSWindowDelegate");
        return (_ansicht, _delegat);
    }

    public static void Melde(nint ansicht, nint delegat, MacFenster fenster)
    {
        // Indexer assignment replaces an existing entry, so registering a pointer again rebinds it
        // instead of throwing.
        Ansichten[ansicht] = fenster;
        Delegaten[delegat] = fenster;
    }

    public static void Vergiss(nint ansicht, nint delegat)
    {
        // Callbacks that still arrive for these pointers afterwards find no window and return.
        Ansichten.Remove(ansicht);
        Delegaten.Remove(delegat);
    }

    /// <summary>
    /// Unknown pointers give null, which turns each ?. call below into a no-op.
    /// </summary>
    private static MacFenster? A(nint selbst) => Ansichten.GetValueOrDefault(selbst);

    /// <summary>Das Fenster zu einer Ansicht — für Stellen, die die Ansicht nur als Zeiger kennen.</summary>
    internal static MacFenster? FensterVon(nint ansicht) => A(ansicht);
    private static MacFenster? D(nint selbst) => Delegaten.GetValueOrDefault(selbst);

    /// <summary>
    /// Runs inside native callbacks, so both steps swallow their own failures; an exception thrown
    /// here would escape into AppKit.
    /// </summary>
    internal static void Fange(Exception e)
    {
        try { Ausnahmefalle.Merke(e); } catch { }
        // Die Schleife anstoßen, damit sie die gemerkte Ausnahme bald wirft.
        try { MacHost.StosseSchleifeAn(); } catch { }
    }

    /// <summary>
    /// Constant yes answers, wrapped like the other callbacks.
    /// </summary>
    [UnmanagedCallersOnly]
    private static byte Ja(nint selbst, nint cmd) { try { return 1; } catch (Exception e) { Fange(e); return 1; } }

    [UnmanagedCallersOnly]
    private static byte JaMit(nint selbst, nint cmd, nint a) { try { return 1; } catch (Exception e) { Fange(e); return 1; } }

    /// <summary>
    /// Input events are forwarded with the raw NSEvent pointer; key down and key up share Taste and
    /// differ only by the flag.
    /// </summary>
    [UnmanagedCallersOnly]
    private static void Maus(nint selbst, nint cmd, nint ereignis)
    { try { A(selbst)?.Maus(ereignis); } catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void ZeigerAktualisieren(nint selbst, nint cmd, nint ereignis)
    { try { A(selbst)?.ZeigerAktualisieren(); } catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void Rad(nint selbst, nint cmd, nint ereignis)
    { try { A(selbst)?.Rad(ereignis); } catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void TasteAb(nint selbst, nint cmd, nint ereignis)
    { try { A(selbst)?.Taste(ereignis, true); } catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void TasteAuf(nint selbst, nint cmd, nint ereignis)
    { try { A(selbst)?.Taste(ereignis, false); } catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void Umschalt(nint selbst, nint cmd, nint ereignis)
    { try { A(selbst)?.Umschalttaste(ereignis); } catch (Exception e) { Fange(e); } }

    /// <summary>Das Erscheinungsbild der Ansicht hat sich geändert.</summary>
    [UnmanagedCallersOnly]
    private static void Erscheinung(nint selbst, nint cmd)
    {
        // The window hears first; the superclass call still runs if its handler threw, since each
        // step is caught on its own.
        try { A(selbst)?.ErscheinungGeaendert(); } catch (Exception e) { Fange(e); }
        // Auch die Basisklasse erfährt von der Änderung.
        try { ObjC.Super(selbst, AppKitKlassen.NSView, ObjC.Sel("viewDidChangeEffectiveAppearance")); }
        catch (Exception e) { Fange(e); }
    }

    /// <summary>
    /// Ein Bildtakt der Anzeige.
    /// </summary>
    [UnmanagedCallersOnly]
    private static void Takt(nint selbst, nint cmd, nint verbindung)
    { try { A(selbst)?.Takt(); } catch (Exception e) { Fange(e); } }

    // Die Eingabemethoden von NSTextInputClient, an das Fenster weitergereicht.

    [UnmanagedCallersOnly]
    private static byte HatMarkierung(nint selbst, nint cmd)
    { try { var m = A(selbst)?.Markierung; return m is not null && m.HatMarkierung ? (byte)1 : (byte)0; }
      catch (Exception e) { Fange(e); return 0; } }

    /// <summary>
    /// With marked text the range starts at 0 and spans the whole string, e.g. three marked
    /// characters give 0 and 3; without it, or without a window, the result is not-found.
    /// </summary>
    [UnmanagedCallersOnly]
    private static NSRange MarkierterBereich(nint selbst, nint cmd)
    { try { var m = A(selbst)?.Markierung; return m is not null && m.HatMarkierung
                ? new NSRange(0, (nuint)m.Text.Length) : new NSRange(NSRange.NichtGefunden); }
      catch (Exception e) { Fange(e); return new NSRange(NSRange.NichtGefunden); } }

    /// <summary>
    /// Built from the marked text's selection value, 0 when no window is registered.
    /// </summary>
    [UnmanagedCallersOnly]
    private static NSRange GewaehlterBereich(nint selbst, nint cmd)
    { try { return new NSRange((nuint)(A(selbst)?.Markierung.Auswahl ?? 0)); }
      catch (Exception e) { Fange(e); return default; } }

    /// <summary>
    /// The selection start is clamped to int.MaxValue before the cast, so a native location above
    /// that does not wrap to a negative int.
    /// </summary>
    [UnmanagedCallersOnly]
    private static void Markiere(nint selbst, nint cmd, nint text, NSRange auswahl, NSRange ersetzt)
    { try { if (A(selbst) is { } f) f.Markierung.Markiere(ObjC.LiesText(text, 16384), (int)Math.Min(auswahl.Anfang, int.MaxValue), MacFenster.Jetzt); }
      catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void Entmarkiere(nint selbst, nint cmd)
    { try { A(selbst)?.Markierung.Entmarkiere(MacFenster.Jetzt); } catch (Exception e) { Fange(e); } }

    /// <summary>
    /// An empty NSArray: no attributes are offered for marked text.
    /// </summary>
    [UnmanagedCallersOnly]
    private static nint KeineAttribute(nint selbst, nint cmd)
    { try { return ObjC.Id(AppKitKlassen.NSArray, ObjC.Sel("array")); } catch (Exception e) { Fange(e); return 0; } }

    /// <summary>
    /// Returns nil, so no stored text is handed to the input method.
    /// </summary>
    [UnmanagedCallersOnly]
    private static unsafe nint KeinText(nint selbst, nint cmd, NSRange bereich, NSRange* tatsaechlich)
    { try { return 0; } catch (Exception e) { Fange(e); return 0; } }

    /// <summary>
    /// Committed text goes through the marked-text state with MacFenster.Jetzt and no modifier
    /// keys.
    /// </summary>
    [UnmanagedCallersOnly]
    private static void Fuege(nint selbst, nint cmd, nint text, NSRange ersetzt)
    { try { if (A(selbst) is { } f) f.Markierung.Fuege(ObjC.LiesText(text, 16384), MacFenster.Jetzt, ModifierKeys.None); }
      catch (Exception e) { Fange(e); } }

    /// <summary>
    /// No character index is reported for any point.
    /// </summary>
    [UnmanagedCallersOnly]
    private static nuint KeinIndex(nint selbst, nint cmd, CGPoint punkt)
    { try { return NSRange.NichtGefunden; } catch (Exception e) { Fange(e); return NSRange.NichtGefunden; } }

    /// <summary>
    /// Every range is answered with the caret rectangle on screen; without a window the zero
    /// rectangle is returned.
    /// </summary>
    [UnmanagedCallersOnly]
    private static unsafe CGRect CaretRechteck(nint selbst, nint cmd, NSRange bereich, NSRange* tatsaechlich)
    { try { return A(selbst)?.CaretAufBildschirm() ?? default; } catch (Exception e) { Fange(e); return default; } }

    [UnmanagedCallersOnly]
    private static void Befehl(nint selbst, nint cmd, nint selektor) { try { A(selbst); } catch (Exception e) { Fange(e); } }

    // Die Meldungen des Fensterdelegaten, je direkt in das Fenster geleitet.

    [UnmanagedCallersOnly]
    private static byte SollSchliessen(nint selbst, nint cmd, nint fenster)
    {
        // Only an explicit false from the window vetoes closing; no registered window, or a
        // failure, lets it close.
        try { return D(selbst)?.SollSchliessen() == false ? (byte)0 : (byte)1; }
        catch (Exception e) { Fange(e); return 1; }
    }

    [UnmanagedCallersOnly]
    private static void Schliesst(nint selbst, nint cmd, nint benachrichtigung)
    { try { D(selbst)?.Geschlossen(); } catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void Groesse(nint selbst, nint cmd, nint b)
    { try { D(selbst)?.GroesseGeaendert(); } catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void Bewegt(nint selbst, nint cmd, nint b)
    { try { D(selbst)?.LageGeaendert(); } catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void Skalierung(nint selbst, nint cmd, nint b)
    { try { D(selbst)?.SkalierungGeaendert(); } catch (Exception e) { Fange(e); } }

    /// <summary>
    /// Gaining focus reports FensterGekommen, which MacHost uses to track the front window and
    /// refresh the menu bar.
    /// </summary>
    [UnmanagedCallersOnly]
    private static void Aktiviert(nint selbst, nint cmd, nint b)
    { try { D(selbst)?.Melde(FensterAenderungsArt.FensterGekommen); } catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void Deaktiviert(nint selbst, nint cmd, nint b)
    { try { D(selbst)?.Melde(FensterAenderungsArt.FensterWeg); } catch (Exception e) { Fange(e); } }

    /// <summary>
    /// Minimize and restore map to fixed WindowState values, while fullscreen changes go through
    /// VollbildGeaendert.
    /// </summary>
    [UnmanagedCallersOnly]
    private static void Minimiert(nint selbst, nint cmd, nint b)
    { try { D(selbst)?.ZustandGeaendert(WindowState.Minimized); } catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void Wiederhergestellt(nint selbst, nint cmd, nint b)
    { try { D(selbst)?.ZustandGeaendert(WindowState.Normal); } catch (Exception e) { Fange(e); } }

    [UnmanagedCallersOnly]
    private static void Vollbild(nint selbst, nint cmd, nint b)
    { try { D(selbst)?.VollbildGeaendert(); } catch (Exception e) { Fange(e); } }
}
