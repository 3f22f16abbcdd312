/*
 * Shows the native macOS open, save and folder dialogs and turns the chosen file URLs into
 * path-based files and folders. Each public method builds a plan from its checked options and
 * passes it to Laufe. Laufe creates the panel, configures it through Stelle, and resolves a task
 * from a completion block that reads the result through Pfade. With a frame window the panel runs
 * as a non-blocking sheet; with none it runs modally. It must be called on the main thread, and
 * the panel stays retained until the block has run.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Native macOS-Dateidialoge. Sie laufen als Sheet am Rahmenfenster oder, ohne Fenster, modal an der Anwendung.
/// </summary>
[SupportedOSPlatform("macos")]
internal sealed partial class MacDateiauswahl(nint fenster) : IDateiauswahl
{
    /// <summary>
    /// Selectors are looked up once per process and reused for every dialog.
    /// </summary>
    private static readonly nint SelOpenPanel = ObjC.Sel("openPanel");
    private static readonly nint SelSavePanel = ObjC.Sel("savePanel");
    private static readonly nint SelRetain = ObjC.Sel("retain");
    private static readonly nint SelRelease = ObjC.Sel("release");
    private static readonly nint SelDateien = ObjC.Sel("setCanChooseFiles:");
    private static readonly nint SelOrdner = ObjC.Sel("setCanChooseDirectories:");
    private static readonly nint SelMehrfach = ObjC.Sel("setAllowsMultipleSelection:");
    private static readonly nint SelNeuerOrdner = ObjC.Sel("setCanCreateDirectories:");
    private static readonly nint SelTitel = ObjC.Sel("setTitle:");
    private static readonly nint SelNachricht = ObjC.Sel("setMessage:");
    private static readonly nint SelName = ObjC.Sel("setNameFieldStringValue:");
    private static readonly nint SelOrdnerAdresse = ObjC.Sel("setDirectoryURL:");
    private static readonly nint SelDateiAdresse = ObjC.Sel("fileURLWithPath:");
    private static readonly nint SelTypen = ObjC.Sel("setAllowedContentTypes:");
    private static readonly nint SelKennung = ObjC.Sel("typeWithIdentifier:");
    private static readonly nint SelEndung = ObjC.Sel("typeWithFilenameExtension:");
    private static readonly nint SelFeld = ObjC.Sel("arrayWithObjects:count:");
    private static readonly nint SelSheet = ObjC.Sel("beginSheetModalForWindow:completionHandler:");
    private static readonly nint SelModal = ObjC.Sel("runModal");
    private static readonly nint SelAbbrechen = ObjC.Sel("cancel:");

    /// <summary>
    /// Response code that means the user confirmed; any other response yields an empty result.
    /// </summary>
    private const nint Ok = 1;

    private static nint _utType;

    /// <summary>
    /// Upper bound on how many URLs are read from a multi-selection; for example, 12,000 selected
    /// items give only the first 10,000 paths.
    /// </summary>
    private const int MaxDateien = 10_000;

    private static readonly nint SelUrl = ObjC.Sel("URL");
    private static readonly nint SelUrls = ObjC.Sel("URLs");
    private static readonly nint SelPfad = ObjC.Sel("path");
    private static readonly nint SelAnzahl = ObjC.Sel("count");
    private static readonly nint SelAn = ObjC.Sel("objectAtIndex:");

    [LibraryImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
    private static unsafe partial nint IdFeld(nint obj, nint sel, nint* objekte, nuint anzahl);

    public bool KannOeffnen => true;
    public bool KannSpeichern => true;
    public bool KannOrdnerWaehlen => true;

    public async Task<IReadOnlyList<Datei>> OeffneAsync(DateiOeffnenOptionen optionen, CancellationToken abbruch = default)
    {
        // The continuation resumes on the captured context, so the paths are wrapped on the
        // caller's thread.
        var pfade = await Laufe(MacDateiplan.Oeffnen(optionen.Geprueft()), abbruch).ConfigureAwait(true);
        return [.. pfade.Select(p => new Pfaddatei(p))];
    }

    public async Task<Datei?> SpeichereAsync(DateiSpeichernOptionen optionen, CancellationToken abbruch = default)
    {
        var pfade = await Laufe(MacDateiplan.Speichern(optionen.Geprueft()), abbruch).ConfigureAwait(true);
        // A save dialog gives at most one path, so an empty list, from a dismissed dialog, becomes
        // null.
        return pfade.Count > 0 ? new Pfaddatei(pfade[0]) : null;
    }

    public async Task<IReadOnlyList<Ordner>> WaehleOrdnerAsync(OrdnerOptionen optionen, CancellationToken abbruch = default)
    {
        var pfade = await Laufe(MacDateiplan.Ordner(optionen.Geprueft()), abbruch).ConfigureAwait(true);
        return [.. pfade.Select(p => new Pfadordner(p))];
    }

    /// <summary>
    /// Legt den Dialog an und leitet sein Ergebnis weiter. Das Sheet hält den Aufrufer nicht an: der
    /// Beendigungsblock kommt auf dem Hauptthread zurück und erfüllt das Bekenntnis.
    /// </summary>
    private Task<List<string>> Laufe(MacDateiplan plan, CancellationToken abbruch)
    {
        // An already cancelled token returns a cancelled task before any native object is created.
        if (abbruch.IsCancellationRequested)
        {
            return Task.FromCanceled<List<string>>(abbruch);
        }
        MacRegeln.PruefeHauptthread();
        ObjC.LadeAppKit();
        // Asynchronous continuations keep awaiting code from running inline inside the completion
        // block, before the panel release and pool drain in its finally have run.
        var ergebnis = new TaskCompletionSource<List<string>>(TaskCreationOptions.RunContinuationsAsynchronously);
        var pool = ObjC.PoolAuf();
        nint panel;
        try
        {
            // The plan picks both the class and its factory selector: NSSavePanel for saving,
            // NSOpenPanel for opening files or folders.
            panel = ObjC.Id(ObjC.Klasse(plan.IstSpeichern ? "NSSavePanel" : "NSOpenPanel"), plan.IstSpeichern ? SelSavePanel : SelOpenPanel);
            // Das Bekenntnis gilt bis zum Beendigungsblock; das Panel muss also überleben.
            ObjC.Id(panel, SelRetain);
            Stelle(panel, plan);
            // Cancellation is checked again here because the token may fire while the panel is
            // open; it then wins over whatever the panel reported.
            var block = MacBlock.Erzeuge(antwort =>
            {
                var aussen = ObjC.PoolAuf();
                try
                {
                    if (abbruch.IsCancellationRequested)
                    {
                        ergebnis.TrySetCanceled(abbruch);
                    }
                    else
                    {
                        // Save panels are read through their single URL and open panels through
                        // their URL array.
                        ergebnis.TrySetResult(antwort == Ok ? Pfade(panel, plan.IstSpeichern) : []);
                    }
                }
                finally
                {
                    // Balances the retain taken after creation, and does so even if reading the
                    // paths throws.
                    ObjC.V(panel, SelRelease);
                    ObjC.PoolZu(aussen);
                }
            });

            // Abbruch beendet das Panel selbst; der Beendigungsblock meldet dann den Abbruch.
            if (abbruch.CanBeCanceled)
            {
                // Passing true runs the callback on the synchronization context captured here, so
                // the cancel: message reaches the panel from that context.
                var anmeldung = abbruch.Register(() => ObjC.V(panel, SelAbbrechen, 0), true);
                // The registration is disposed once the task settles, whichever way it ends.
                _ = ergebnis.Task.ContinueWith(_ => anmeldung.Dispose(), TaskScheduler.Default);
            }

            // A sheet returns at once and the block runs later; runModal blocks, and its response
            // is handed straight to the block, so the task is already complete on return.
            if (fenster != 0)
            {
                ObjC.V(panel, SelSheet, fenster, block);
            }
            else
            {
                MacBlock.RufeAuf(block, ObjC.L(panel, SelModal));
            }
        }
        finally
        {
            // Only this method's autorelease pool is drained here; the panel outlives it through
            // its retain.
            ObjC.PoolZu(pool);
        }
        return ergebnis.Task;
    }

    private static void Stelle(nint panel, MacDateiplan plan)
    {
        if (!plan.IstSpeichern)
        {
            // These choices exist only on open panels, so save panels skip them.
            ObjC.VBool(panel, SelDateien, (byte)(plan.Dateien ? 1 : 0));
            ObjC.VBool(panel, SelOrdner, (byte)(plan.OrdnerWaehlbar ? 1 : 0));
            ObjC.VBool(panel, SelMehrfach, (byte)(plan.Mehrfach ? 1 : 0));
        }
        // Creating new folders is allowed whenever the user picks a folder or a save location.
        if (plan.OrdnerWaehlbar || plan.IstSpeichern)
        {
            ObjC.VBool(panel, SelNeuerOrdner, 1);
        }
        // A non-empty title is set as both the panel title and its message; an empty one keeps the
        // system defaults.
        if (plan.Titel.Length > 0)
        {
            ObjC.V(panel, SelTitel, ObjC.Text(plan.Titel));
            ObjC.V(panel, SelNachricht, ObjC.Text(plan.Titel));
        }
        if (plan.Name is { } name)
        {
            ObjC.V(panel, SelName, ObjC.Text(name));
        }
        if (plan.Startpfad is { } pfad)
        {
            // The start path is turned into a file URL before being set as the initial directory.
            var adresse = ObjC.Id(ObjC.Klasse("NSURL"), SelDateiAdresse, ObjC.Text(pfad));
            ObjC.V(panel, SelOrdnerAdresse, adresse);
        }
        // Allowed content types are set only when at least one type identifier or extension
        // exists; otherwise every file type stays selectable.
        if (plan.Typkennungen.Count + plan.Endungen.Count > 0)
        {
            ObjC.V(panel, SelTypen, Typen(plan));
        }
    }

    private static unsafe List<string> Pfade(nint panel, bool einzeln)
    {
        List<string> ergebnis = [];
        if (einzeln)
        {
            var adresse = ObjC.Id(panel, SelUrl);
            if (adresse != 0)
            {
                // Missing or empty paths are skipped instead of being added as empty strings.
                var pfad = ObjC.LiesText(ObjC.Id(adresse, SelPfad), 65536);
                if (pfad is { Length: > 0 })
                {
                    ergebnis.Add(pfad);
                }
            }
            return ergebnis;
        }
        var liste = ObjC.Id(panel, SelUrls);
        // A nil array counts as zero items.
        var anzahl = liste == 0 ? 0UL : Math.Min(ObjC.U(liste, SelAnzahl), MaxDateien);
        for (var i = 0UL; i < anzahl; i++)
        {
            var pfad = ObjC.LiesText(ObjC.Id(ObjC.Id(liste, SelAn, (nint)i), SelPfad), 65536);
            if (pfad is { Length: > 0 })
            {
                ergebnis.Add(pfad);
            }
        }
        return ergebnis;
    }
}
