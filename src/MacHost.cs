/*
 * Runs a desktop program on macOS through AppKit: it prepares the shared application once, creates
 * windows, and drives its own event loop that keeps going while at least one window is open.
 * Windows report back through FensterZu and their focus-change event, which tracks the front
 * window so the menu bar shows its main menu and the system appearance is rechecked. Between
 * native events the loop drains the Dispatcher and rethrows exceptions that native callbacks
 * stored in Ausnahmefalle, and work queued from other threads wakes the loop through the main
 * dispatch queue. Public entry points check for the main thread and call Bereite before touching
 * AppKit.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Wellavik.UI.Controls;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Wellavik.UI.Threading;
using Wellavik.UI.Themes;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Der Host für macOS: Fenster und Ereignisschleife über AppKit.
/// </summary>
[SupportedOSPlatform("macos")]
public sealed class MacHost : IWellavikHost, IFensterHost
{
    /// <summary>
    /// Selectors are resolved once, when the class is first used, and reused by every call below.
    /// </summary>
    private static class S
    {
        public static readonly nint SelGeteilt = ObjC.Sel("sharedApplication");
        public static readonly nint SelRichtlinie = ObjC.Sel("setActivationPolicy:");
        public static readonly nint SelFertig = ObjC.Sel("finishLaunching");
        public static readonly nint SelNaechstes = ObjC.Sel("nextEventMatchingMask:untilDate:inMode:dequeue:");
        public static readonly nint SelSende = ObjC.Sel("sendEvent:");
        public static readonly nint SelAktualisiere = ObjC.Sel("updateWindows");
        public static readonly nint SelFern = ObjC.Sel("distantFuture");
        public static readonly nint SelEinreihen = ObjC.Sel("postEvent:atStart:");
        public static readonly nint SelAnwendungsEreignis = ObjC.Sel(
            "otherEventWithType:location:modifierFlags:timestamp:windowNumber:context:subtype:data1:data2:");

        // Das Erscheinungsbild und die vom Benutzer gewählten Zugänglichkeitswünsche.
        public static readonly nint SelErscheinung = ObjC.Sel("effectiveAppearance");
        public static readonly nint SelName = ObjC.Sel("name");
        public static readonly nint SelAkzent = ObjC.Sel("controlAccentColor");
        public static readonly nint SelInRaum = ObjC.Sel("colorUsingColorSpace:");
        public static readonly nint SelSrgb = ObjC.Sel("sRGBColorSpace");
        public static readonly nint SelRot = ObjC.Sel("redComponent");
        public static readonly nint SelGruen = ObjC.Sel("greenComponent");
        public static readonly nint SelBlau = ObjC.Sel("blueComponent");
        public static readonly nint SelArbeitsplatz = ObjC.Sel("sharedWorkspace");
        public static readonly nint SelKontrast = ObjC.Sel("accessibilityDisplayShouldIncreaseContrast");
        public static readonly nint SelAntwortet = ObjC.Sel("respondsToSelector:");
        public static readonly nint SelRuhig = ObjC.Sel("accessibilityDisplayShouldReduceMotion");
    }

    /// <summary>
    /// Open windows; the loop in Starte runs only while this list is non-empty.
    /// </summary>
    private readonly List<MacFenster> _fenster = [];
    /// <summary>
    /// Shared NSApplication, zero until Bereite runs; static so the unmanaged callback and
    /// StosseSchleifeAn can reach it without an instance.
    /// </summary>
    private static nint _anwendung;
    /// <summary>
    /// Set only while Starte runs, so Geweckt does nothing before or after the loop.
    /// </summary>
    private static Dispatcher? _dispatcher;

    /// <inheritdoc/>
    public event Action<SystemDarstellung>? SystemDarstellungGeaendert;

    /// <inheritdoc/>
    public IHostWindow ErzeugeFenster(FensterOptionen optionen)
    {
        MacRegeln.PruefeHauptthread();
        Bereite();
        MacFenster fenster = new(this, optionen);
        _fenster.Add(fenster);
        // The handler keeps _vorne current, which the menu bar and HauptmenueGeaendert rely on.
        fenster.Geaendert += aenderung =>
        {
            // Only gaining focus counts; losing it leaves _vorne as it is until another window
            // comes forward or this one closes.
            if (aenderung.Art != FensterAenderungsArt.FensterGekommen)
                return;
            // Das Fenster kommt nach vorne: die Menüleiste zeigt seine Befehle.
            PruefeSystemDarstellung();
            _vorne = fenster;
            _menueleiste?.Zeige(fenster.Hauptmenue);
        };
        return fenster;
    }

    /// <summary>Ein Fenster hat seine Hauptmenüliste verändert; frischt nötigenfalls die Menüleiste auf.</summary>
    internal void HauptmenueGeaendert(MacFenster fenster)
    {
        if (_vorne == fenster)
            _menueleiste?.Zeige(fenster.Hauptmenue);
    }

    /// <summary>Bittet jedes noch offene Fenster zu schließen.</summary>
    private void SchliesseAlle()
    {
        // Iterates over a copy so the list may change while windows close without breaking the
        // enumeration.
        foreach (MacFenster fenster in _fenster.ToArray())
            fenster.FrageSchliessen();
    }

    /// <summary>Ein Fenster ist zu; sind alle zu, hört die Schleife auf.</summary>
    internal void FensterZu(MacFenster fenster)
    {
        // A closing front window must not leave its menu in the bar, so the bar falls back to the
        // window-less menu.
        if (_vorne == fenster)
        {
            _vorne = null;
            _menueleiste?.Zeige(null);
        }
        _fenster.Remove(fenster);
        // The loop may be blocked waiting for an event; posting an empty one wakes it so it sees
        // the empty list and ends.
        if (_fenster.Count == 0)
            StosseSchleifeAn();
    }

    private MacMenueleiste? _menueleiste;
    private MacFenster? _vorne;

    private static void Bereite()
    {
        // Repeat calls return at once: a non-zero application pointer means setup already ran.
        if (_anwendung != 0)
            return;
        ObjC.LadeAppKit();
        _anwendung = ObjC.Id(AppKitKlassen.NSApplication, S.SelGeteilt);
        // REGULAR: ein Fenster, Symbol im Dock, und Kuonens eigene Menüleiste statt der des Terminals.
        ObjC.Id(_anwendung, S.SelRichtlinie, 0);
        MacAdressen.Melde(_anwendung);
        // finishLaunching comes last, after the activation policy is set and the application
        // pointer has been handed to MacAdressen.Melde.
        ObjC.V(_anwendung, S.SelFertig);
    }

    /// <summary>
    /// Liest das Aussehen des Systems und merkt es sich als bekannten Zustand.
    /// </summary>
    public SystemDarstellung LeseSystemDarstellung()
    {
        MacRegeln.PruefeHauptthread();
        Bereite();

        // The pool collects the temporary objects the queries below return, and the finally drains
        // it even when a call throws.
        nint topf = ObjC.PoolAuf();
        try
        {
            // effectiveAppearance ist nur auf dem Hauptthread gültig — den wir hier ohnehin haben.
            nint erscheinung = ObjC.Id(_anwendung, S.SelErscheinung);
            string name = ObjC.LiesText(ObjC.Id(erscheinung, S.SelName), 256);

            // The accent color is converted to sRGB before its components are read; when
            // conversion yields nil, NaN is passed in place of components.
            nint akzent = ObjC.Id(ObjC.Id(ObjC.Klasse("NSColor"), S.SelAkzent), S.SelInRaum,
                ObjC.Id(ObjC.Klasse("NSColorSpace"), S.SelSrgb));
            Color farbe = akzent == 0
                ? MacDarstellung.Akzent(double.NaN, 0, 0)
                : MacDarstellung.Akzent(
                    ObjC.D(akzent, S.SelRot), ObjC.D(akzent, S.SelGruen), ObjC.D(akzent, S.SelBlau));

            nint arbeitsplatz = ObjC.Id(ObjC.Klasse("NSWorkspace"), S.SelArbeitsplatz);
            // Each preference is asked only after respondsToSelector confirms the workspace knows
            // it, so a missing selector reads as false instead of an unknown message being sent.
            bool kontrast = ObjC.B(arbeitsplatz, S.SelAntwortet, S.SelKontrast) != 0
                && ObjC.B(arbeitsplatz, S.SelKontrast) != 0;
            bool bewegungGemindert = ObjC.B(arbeitsplatz, S.SelAntwortet, S.SelRuhig) != 0
                && ObjC.B(arbeitsplatz, S.SelRuhig) != 0;

            // The result is cached in _darstellung, which PruefeSystemDarstellung treats as the
            // previous state.
            return _darstellung = new SystemDarstellung(farbe, MacDarstellung.IstDunkel(name),
                kontrast, MacDarstellung.Systemschrift, null, bewegungGemindert);
        }
        finally { ObjC.PoolZu(topf); }
    }

    private SystemDarstellung _darstellung;

    /// <summary>Vergleicht mit dem bekannten Zustand und meldet eine Änderung. Aufruf nur auf dem Hauptthread.</summary>
    internal void PruefeSystemDarstellung()
    {
        // The old value must be captured first, because LeseSystemDarstellung overwrites
        // _darstellung; the event fires only when the two differ.
        SystemDarstellung vorher = _darstellung;
        SystemDarstellung jetzt = LeseSystemDarstellung();
        if (jetzt != vorher)
            Ausnahmefalle.Rufe(SystemDarstellungGeaendert, jetzt);
    }

    /// <summary>
    /// Startet das Programm und kehrt erst heim, wenn das letzte Fenster zu ist.
    /// </summary>
    public void Starte(Action anwendungsStart)
    {
        ArgumentNullException.ThrowIfNull(anwendungsStart);
        MacRegeln.PruefeHauptthread();
        Bereite();

        // A dispatcher is created only when none is current, and only that one is disposed at the
        // end; an existing one stays with its owner.
        Dispatcher? eigenerDispatcher = Dispatcher.Aktuell is null ? Dispatcher.Erzeuge() : null;
        _dispatcher = Dispatcher.Aktuell;
        // The wake service below schedules Geweckt on this main queue whenever another thread
        // queues work.
        nint hauptschlange = ObjC.Hauptschlange();

        // Die Hauptschlange weckt die Schleife, wenn fremde Fäden Aufträge einreihen.
        using Weckdienst wecker = new(_dispatcher, () => { unsafe { ObjC.WeckeAuf(&Geweckt, 0, hauptschlange); } });
        MacTaskleiste taskleiste = new();
        TrayIcon.Dienst = taskleiste;
        // Die Menüleiste mit dem Anwendungsmenü, benannt nach der ausführbaren Datei.
        _menueleiste = new MacMenueleiste(_anwendung, System.IO.Path.GetFileNameWithoutExtension(
            Environment.ProcessPath) ?? "Wellavik", SchliesseAlle);
        // Shows the bar before any window exists; the application menu is named after the
        // executable, falling back to "Wellavik" when the process path is unknown, and receives
        // SchliesseAlle as a callback.
        _menueleiste.Zeige(null);
        try
        {
            // Reading the appearance before the start callback gives the first focus change a
            // baseline to compare against.
            nint aeussererTopf = ObjC.PoolAuf();
            try
            {
                _darstellung = LeseSystemDarstellung();
                anwendungsStart();
            }
            finally { ObjC.PoolZu(aeussererTopf); }
            // Exceptions stored by native callbacks during startup surface here and leave through
            // the cleanup below.
            Ausnahmefalle.WirfAusstehende();

            nint modus = ObjC.Konstante(ObjC.Foundation, "NSDefaultRunLoopMode");
            // If the start callback opened no window, the loop never runs and Starte returns at
            // once.
            while (_fenster.Count > 0)
            {
                // A pool per iteration frees what was autoreleased while handling one event, so
                // memory does not grow over a long run.
                nint topf = ObjC.PoolAuf();
                try
                {
                    // Every event type, waiting until distantFuture and dequeuing, so this blocks
                    // until input or a wake event from StosseSchleifeAn arrives.
                    nint ereignis = ObjC.IdEreignis(_anwendung, S.SelNaechstes, nuint.MaxValue,
                        ObjC.Id(AppKitKlassen.NSDate, S.SelFern), modus, 1);
                    if (ereignis != 0)
                    {
                        ObjC.V(_anwendung, S.SelSende, ereignis);
                        ObjC.V(_anwendung, S.SelAktualisiere);
                    }
                    // The first check surfaces failures from native callbacks before queued work
                    // runs; the second catches ones stored while that work ran.
                    Ausnahmefalle.WirfAusstehende();
                    _dispatcher!.Abarbeiten();
                    Ausnahmefalle.WirfAusstehende();
                }
                finally { ObjC.PoolZu(topf); }
            }
        }
        finally
        {
            // Nach dem letzten Programmfenster aufräumen.
            if (TrayIcon.Dienst == taskleiste)
                TrayIcon.Dienst = null;
            // The tray slot above is cleared only if it still holds this taskbar, so a service
            // installed meanwhile is kept.
            taskleiste.Dispose();
            _menueleiste!.Dispose();
            _menueleiste = null;
            // Dropping these makes Geweckt and HauptmenueGeaendert do nothing once the loop has
            // ended.
            _vorne = null;
            _dispatcher = null;
            eigenerDispatcher?.Dispose();
        }
    }

    /// <summary>
    /// Called from native code on the main queue; no exception may escape, so it is stored and the
    /// loop is poked to rethrow it inside Starte.
    /// </summary>
    [UnmanagedCallersOnly]
    private static void Geweckt(nint kontext)
    {
        try { _dispatcher?.Abarbeiten(); }
        catch (Exception e)
        {
            Ausnahmefalle.Merke(e);
            StosseSchleifeAn();
        }
    }

    /// <summary>Legt ein wirkungsloses Anwendungsereignis ein, damit ein wartendes Dequeue sofort zurückkehrt.</summary>
    internal static void StosseSchleifeAn()
    {
        // Before Bereite there is no application and no loop to wake.
        if (_anwendung == 0)
            return;
        nint topf = ObjC.PoolAuf();
        try
        {
            // NSEventTypeApplicationDefined: ein eigenes Ereignis, das nur die Schleife anstößt.
            nint ereignis = ObjC.IdAnwendungsEreignis(AppKitKlassen.NSEvent, S.SelAnwendungsEreignis,
                15, default, 0, 0, 0, 0, 0, 0, 0);
            // A false atStart queues the event behind any already waiting, so pending input is
            // handled first.
            if (ereignis != 0)
                ObjC.VIdBool(_anwendung, S.SelEinreihen, ereignis, 0);
        }
        finally { ObjC.PoolZu(topf); }
    }
}
