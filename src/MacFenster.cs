/*
 * Defines the core state and life cycle of one native macOS window behind the host interfaces. The
 * constructor creates the NSWindow, a view and a delegate from the classes MacKlassen provides,
 * and registers them so native callbacks find this instance. It also sets up the retained layer,
 * drag types, tracking area, scale and the composition pipeline. AppKit notifications come back
 * through GroesseGeaendert, SkalierungGeaendert, ZustandGeaendert and Geschlossen, and each one
 * reports changes through Melde. Geschlossen runs once: it stops the frame clock, frees bitmap
 * resources and the cursor, unregisters the native objects, tells the host, reports the closing,
 * and finally hands the native objects to ObjC.Spaeter. Public members are tied to the creating
 * thread through PruefeThread.
 */
using System.ComponentModel;
using System.Runtime.Versioning;
using Wellavik.UI.Controls;
using Wellavik.UI.Dienste;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Ein Fenster unter macOS: ein NSWindow mit einer NSView als Inhalt, deren Schicht das
/// gezeichnete Bild zeigt. Alle Aufrufe müssen von dem Thread kommen, der das Fenster
/// erzeugt hat.
/// </summary>
[SupportedOSPlatform("macos")]
public sealed partial class MacFenster : IHostWindow, IDisposable, IZwischenablageFormate, IZwischenablage,
    IHostSystemansichten, IHostTexteingabe, IHostBarriere, IHostCursor, IDateiauswahl, IDruckdienst,
    IMenueleiste, IPipette, IHostLage, IHostAblage, IHostZiehen
{
    /// <summary>
    /// Always the window's backing scale as clamped by Plattformmass.Begrenze, and also applied to
    /// the layer.
    /// </summary>
    public double Skalierung { get; private set; }
    public Size Groesse { get; private set; }
    /// <summary>
    /// Before the window is shown this reports the wished state, afterwards the last state that was
    /// reported.
    /// </summary>
    public WindowState Zustand => _sichtbar ? _zustand : _gewuenscht;

    /// <summary>Der Thread, dem dieses Fenster gehört.</summary>
    private readonly int _thread = Environment.CurrentManagedThreadId;

    /// <summary>Ob das IME eingeschaltet ist — von <c>SetzeTexteingabe</c> gehalten.</summary>
    private bool _imeErlaubt = true;

    private readonly MacHost _host;
    /// <summary>
    /// Native handles created in the constructor and handed to ObjC.Spaeter in Geschlossen; _layer
    /// is retained separately from the view.
    /// </summary>
    private readonly nint _fenster, _ansicht, _delegat, _layer;
    /// <summary>
    /// All three stay 0 until first needed and are set back to 0 after being freed in Geschlossen.
    /// </summary>
    private nint _bildtakt, _kontext, _farbraum;
    private bool _istLink;
    private bool _angefordert, _geschlossen, _gesperrt, _sichtbar;
    /// <summary>
    /// The size of _kontext in pixels, compared in Kontext to decide whether the context can be
    /// reused.
    /// </summary>
    private int _kontextB, _kontextH;
    /// <summary>
    /// The last state reported through Melde; GroesseGeaendert compares against it.
    /// </summary>
    private WindowState _zustand;

    /// <summary>Der im Programm gewünschte Zustand — er hält bis zum Anzeigen des Fensters.</summary>
    private WindowState _gewuenscht;
    private TexteingabeZustand _texteingabe;

    /// <summary>
    /// Two 64-bit masks that together hold one bit for each key code from 0 to 127, marking presses
    /// that were held back.
    /// </summary>
    private ulong _unterdruecktA, _unterdruecktB;

    private MacDateiauswahl? _auswahl;
    /// <summary>
    /// Null until the first position is reported.
    /// </summary>
    private Point? _gemeldeteLage;
    private EingabeVerwaltung? _ablageziel;
    /// <summary>
    /// Non-null while an outgoing drag runs; it holds the data for drops into this process, the
    /// allowed effects and the pending task.
    /// </summary>
    private (DataObject daten, DragDropEffects wirkung, TaskCompletionSource<DragDropEffects> quelle)? _hinaus;

    bool IDruckdienst.KannDrucken => !_geschlossen;

    Task<bool> IDruckdienst.DruckeAsync(Druckauftrag auftrag, CancellationToken abbruch)
    {
        ArgumentNullException.ThrowIfNull(auftrag);
        // A token that is already cancelled ends before the thread check, as a cancelled task.
        if (abbruch.IsCancellationRequested) return Task.FromCanceled<bool>(abbruch);
        PruefeThread();
        if (_geschlossen) return Task.FromResult(false);
        try
        {
            // Printing runs synchronously on the caller's thread, and its result is wrapped in a
            // completed task.
            return Task.FromResult(MacDruck.Drucke(auftrag, abbruch));
        }
        catch (OperationCanceledException)
        {
            // The returned task carries a new cancelled token, not the caller's.
            return Task.FromCanceled<bool>(new CancellationToken(canceled: true));
        }
        catch (Exception fehler)
        {
            // Other failures become a faulted task instead of being thrown to the caller.
            return Task.FromException<bool>(fehler);
        }
    }

    /// <summary>
    /// Der gewünschte Zeiger — gehalten, nicht nur gesetzt: er wird sofort gesetzt, wenn
    /// die Maus über der Ansicht steht, und sonst beim nächsten Betreten.
    /// </summary>
    public void SetzeCursor(Wellavik.UI.Eingabe.Cursor cursor)
    {
        ArgumentNullException.ThrowIfNull(cursor);
        PruefeThread();
        if (_geschlossen) return;
        // The cursor is built for the current scale; a result of 0 means there is nothing to set.
        var zeiger = _zeiger.Setze(cursor, Skalierung);
        // Outside the view the cursor is only kept, and ZeigerAktualisieren applies it on the next
        // entry.
        if (_mausDrin && zeiger != 0) ObjC.V(zeiger, SelZeigerSetzen);
    }

    /// <summary>Den behaltenen Zeiger setzen, sobald der Mauszeiger über der Ansicht steht.</summary>
    internal void ZeigerAktualisieren()
    {
        // Called when the pointer is over the view, so later SetzeCursor calls apply at once.
        _mausDrin = true;
        if (_zeiger.Aktuell != 0) ObjC.V(_zeiger.Aktuell, SelZeigerSetzen);
    }

    /// <summary>Ob der Mauszeiger im Moment über der Ansicht steht.</summary>
    private bool _mausDrin;

    /// <summary>Der gewünschte Zeiger dieses Fensters.</summary>
    private readonly MacZeiger _zeiger = new();

    internal Dictionary<int, nint> BarriereElemente { get; } = [];

    /// <summary>Die Rolle der obersten Schale.</summary>
    internal MacFensterrolle Fensterrolle { get; } = new();

    internal MacFenster(MacHost host, FensterOptionen optionen)
    {
        ArgumentNullException.ThrowIfNull(optionen);
        _host = host;
        var (ansichtsart, delegatart) = MacKlassen.Klassen();
        // The requested size is clamped before it is used for the frame and stored in Groesse.
        Groesse = optionen.BegrenzteGroesse;
        var rahmen = new CGRect(new CGPoint(0d, 0d), new CGSize(Groesse.Width, Groesse.Height));

        // Stil: Titel, Schließen, Verkleinern, Größe ändern; gepuffert.
        _fenster = ObjC.IdFenster(
            ObjC.Id(ObjC.Klasse("NSWindow"), SelAlloc),
            SelInitFenster, rahmen, 15, 2, 0);
        // A failed allocation ends construction, and nothing else is created.
        if (_fenster == 0) throw new InvalidOperationException("NSWindow ließ sich nicht anlegen.");

        // Beim Schließen bleibt das NSWindow-Objekt bestehen: seine Freigabe regelt dieses Objekt selbst.
        ObjC.VBool(_fenster, SelLosgelassen, 0);

        _ansicht = ObjC.IdRechteck(
            ObjC.Id(ansichtsart, SelAlloc), SelInitFrame, rahmen);
        _delegat = ObjC.Id(ObjC.Id(delegatart, SelAlloc), SelInit);
        // The registration pairs the view and delegate with this instance. It must come before
        // anything that can call back through MacKlassen.FensterVon.
        MacKlassen.Melde(_ansicht, _delegat, this);

        ObjC.VBool(_ansicht, SelWantsLayer, 1);
        // The layer is retained because ZeigeBereiche sets its contents directly; Geschlossen
        // hands it to ObjC.Spaeter.
        _layer = ObjC.Id(ObjC.Id(_ansicht, SelLayer), SelHalten);
        MeldeZiehtypenAn();

        ObjC.V(_fenster, SelSetzeInhalt, _ansicht);
        ObjC.V(_fenster, SelSetzeDelegat, _delegat);
        // Vollbild-fähig.
        ObjC.V(_fenster, SelSammlung, MacZustand.SammlungVollbildPrimaer);
        // Without this, AppKit would not send mouse-moved events to the window.
        ObjC.VBool(_fenster, SelMausBewegung, 1);
        // Betreten/Verlassen, Bewegung, Zeigeraktualisierung, immer aktiv, sichtbare Fläche.
        var verfolgung = ObjC.IdVerfolgung(
            ObjC.Id(ObjC.Klasse("NSTrackingArea"), SelAlloc), SelVerfolgung, default,
            647, _ansicht, 0);
        ObjC.V(_ansicht, SelVerfolgen, verfolgung);
        // After addTrackingArea: the view holds the area, so the local reference is released.
        ObjC.Frei(verfolgung);
        // The new window starts centred on the screen.
        ObjC.V(_fenster, SelMitte);

        // The layer gets the window's scale so that the bitmap's pixels map onto backing pixels.
        Skalierung = Plattformmass.Begrenze(ObjC.D(_fenster, SelSkalierung));
        ObjC.VDouble(_layer, SelLayerSkalierung, Skalierung);

        // Composition events pass through Gib, so a locked or closed window drops them like any
        // other input.
        Markierung = new MarkierterText(new Kompositionsfolge(ereignis => Gib(ereignis)));
        // A null title becomes an empty string; the call passes the thread check because the
        // constructor runs on the owning thread.
        SetzeTitel(optionen.Titel ?? "");
    }

    /// <summary>
    /// Milliseconds from TickCount64, used as the timestamp of every event and frame.
    /// </summary>
    internal static long Jetzt => Environment.TickCount64;

    /// <summary>Der Barriere-Baum dieses Fensters, solange das Programm einen bereitstellt.</summary>
    internal Barrierebaum? Barriere { get; private set; }

    internal nint AnsichtZeiger => _ansicht;

    /// <summary>
    /// Die Rolle (Unterrolle, Modalität) der obersten Schale auf das NSWindow übertragen,
    /// soweit es die jeweilige Eigenschaft kennt.
    /// </summary>
    internal void SetzeFensterrolle(BarriereKnoten wurzel)
    {
        if (_geschlossen) return;
        // Each property is only sent when the NSWindow answers to its selector.
        Fensterrolle.Gleiche(wurzel,
                             unterrolle => { if (ObjC.B(_fenster, SelAntwortet, SelUnterrolle) != 0) ObjC.V(_fenster, SelUnterrolle, ObjC.Text(unterrolle)); },
                             modal => { if (ObjC.B(_fenster, SelAntwortet, SelModal) != 0) ObjC.VBool(_fenster, SelModal, (byte)(modal ? 1 : 0)); });
    }

    /// <summary>
    /// Die Barriere-Brücke dieses Fensters an einen neuen Baum heften — <c>null</c>,
    /// wenn das Programm keinen Baum mehr bereitstellt.
    /// </summary>
    public void SetzeBarriere(Barrierebaum? baum)
    {
        // The old tree is unsubscribed before the new one is subscribed, so a repeated call does
        // not leave two handlers.
        if (Barriere is { } alt) alt.Ereignisse -= MeldeBarriere;
        Barriere = baum;
        if (baum is not null) baum.Ereignisse += MeldeBarriere;
        else
        {
            // Without a tree, the role and the platform's accessibility state for this window are
            // dropped.
            Fensterrolle.Vergiss();
            MacBarriere.Vergiss(this);
        }
    }

    private void MeldeBarriere(BarriereStand stand, ReadOnlySpan<BarriereEreignis> ereignisse)
        => MacBarriere.Melde(this, stand, ereignisse);

    /// <summary>Die Inhaltsfläche des Fensters in Bildschirmkoordinaten (Ursprung unten links).</summary>
    internal (double links, double unten, double hoehe) InhaltAufBildschirm()
    {
        // contentRectForFrameRect: turns the full frame into the content area; the height comes
        // from Groesse.
        var innen = ObjC.Rechteck(_fenster, SelInhaltRahmen, ObjC.Rechteck(_fenster, SelFrame));
        return (innen.Ursprung.X, innen.Ursprung.Y, Groesse.Height);
    }

    /// <summary>Die Markierung der Texteingabe dieses Fensters.</summary>
    internal MarkierterText Markierung { get; }

    internal Menu? Hauptmenue { get; private set; }

    bool IMenueleiste.HatSystemleiste => true;

    void IMenueleiste.SetzeMenue(Menu? menue)
    {
        Hauptmenue = menue;
        // The host is told about the change so it can update the system menu bar.
        _host.HauptmenueGeaendert(this);
    }

    internal void FrageSchliessen()
    {
        // performClose: asks through AppKit's normal close path; a closed window is not asked
        // again.
        if (!_geschlossen) ObjC.V(_fenster, SelSchliessenFragen, 0);
    }

    bool IPipette.KannWaehlen => !_geschlossen && MacPipette.Prozess.KannWaehlen;

    Task<Color?> IPipette.WaehleAsync(CancellationToken abbruch)
        => MacPipette.Prozess.WaehleAsync(abbruch);

    internal bool SollSchliessen()
    {
        var args = new CancelEventArgs();
        try
        {
            SchliessenAngefragt?.Invoke(args);
        }
        catch
        {
            args.Cancel = false;
            throw;
        }
        // Closing goes ahead unless a handler set Cancel.
        return !args.Cancel;
    }

    internal void Geschlossen()
    {
        if (_geschlossen) return;
        // The flag is set first, so re-entrant calls from handlers or Dispose return at once.
        _geschlossen = true;
        if (_bildtakt != 0)
        {
            // The clock is invalidated before its retain is released, so it stops calling Takt.
            ObjC.V(_bildtakt, SelUngueltig);
            ObjC.Frei(_bildtakt);
            _bildtakt = 0;
        }
        if (_kontext != 0) ObjC.KontextFrei(_kontext);
        if (_farbraum != 0) ObjC.FarbraumFrei(_farbraum);
        _zeiger.Dispose();
        _kontext = _farbraum = 0;
        // Removing the delegate stops further delegate callbacks for this window.
        ObjC.V(_fenster, SelSetzeDelegat, 0);
        MacKlassen.Vergiss(_ansicht, _delegat);
        MacBarriere.Vergiss(this);
        // The host drops this window before the closing is reported.
        _host.FensterZu(this);
        try
        {
            Melde(FensterAenderungsArt.Geschlossen);
        }
        finally
        {
            // These run in finally, so the native objects are handed to ObjC.Spaeter even when a
            // Geaendert handler throws.
            ObjC.Spaeter(_layer);
            ObjC.Spaeter(_ansicht);
            ObjC.Spaeter(_delegat);
            ObjC.Spaeter(_fenster);
        }
    }

    internal void GroesseGeaendert()
    {
        var grenzen = ObjC.Rechteck(_ansicht, SelBounds);
        // Each dimension is at least 1; empty bounds give a 1 × 1 size.
        var groesse = new Size(Math.Max(1d, grenzen.Groesse.Breite), Math.Max(1d, grenzen.Groesse.Hoehe));
        var zustand = MacZustand.Aus(ObjC.U(_fenster, SelStil), ObjC.B(_fenster, SelGezoomt) != 0);
        // A zoom or full-screen change is also detected on resize, but not while the last reported
        // state is Minimized.
        if (zustand != _zustand && _zustand != WindowState.Minimized) ZustandGeaendert(zustand);
        // A size that is the same as before reports nothing and requests no frame.
        if (groesse == Groesse) return;
        Groesse = groesse;
        Melde(FensterAenderungsArt.GroesseGeaendert);
        // A new frame is requested because the bitmap context must match the new size.
        FordereBildAn();
    }

    internal void SkalierungGeaendert()
    {
        var skalierung = Plattformmass.Begrenze(ObjC.D(_fenster, SelSkalierung));
        if (skalierung == Skalierung) return;
        Skalierung = skalierung;
        // The layer scale follows, and a frame is requested at the new resolution.
        ObjC.VDouble(_layer, SelLayerSkalierung, skalierung);
        Melde(FensterAenderungsArt.SkalierungGeaendert);
        FordereBildAn();
    }

    internal void ZustandGeaendert(WindowState neu)
    {
        // A state that did not change is not reported again.
        if (neu == _zustand) return;
        _zustand = neu;
        // Normal maps to Wiederhergestellt.
        Melde(neu switch
        {
            WindowState.Minimized => FensterAenderungsArt.Minimiert,
            WindowState.Maximized => FensterAenderungsArt.Maximiert,
            WindowState.Fullscreen => FensterAenderungsArt.Vollbild,
            _ => FensterAenderungsArt.Wiederhergestellt,
        });
    }

    internal void VollbildGeaendert()
        => ZustandGeaendert(MacZustand.Aus(ObjC.U(_fenster, SelStil), ObjC.B(_fenster, SelGezoomt) != 0));

    internal void Melde(FensterAenderungsArt art)
        => Geaendert?.Invoke(new FensterAenderung(art, Groesse, Skalierung));

    public void Dispose()
    {
        PruefeThread();
        if (_geschlossen) return;
        // Closing the native window can already lead to Geschlossen; the check below runs it here
        // only if that has not happened yet.
        ObjC.V(_fenster, SelSchliesse);
        if (!_geschlossen) Geschlossen();
    }

    private void PruefeThread()
    {
        // Compares managed thread ids, so any call from another thread throws.
        if (Environment.CurrentManagedThreadId != _thread)
            throw new InvalidOperationException("Ein Fenster gehört dem Thread, der es erzeugt hat.");
    }
}
