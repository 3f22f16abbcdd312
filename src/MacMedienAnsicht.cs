/*
 * Embeds an AVKit `AVPlayerView` and its `AVPlayer` behind `IMedienAnsicht`, driving both through
 * Objective-C messages. `Erzeuge` loads the frameworks, builds the view and attaches a player that
 * has no item yet. `Oeffne` swaps in a new player item. Events are raised only in `Oeffne` and
 * `Pruefe`, so `Pruefe` has to be called repeatedly: it polls the item status to raise `Geoeffnet`
 * or `Fehler`, and compares position with duration to raise `Ende` or restart a loop. `CMTime`
 * values go through CoreMedia functions and a message-send entry point picked per processor
 * architecture.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.MacOS;

/** Bettet den Mediaplayer von Apple ein: `AVPlayerView`. Er zeichnet Ton und Bild selbst; eigene
 *  Bedienelemente zeigt er nicht. */
[SupportedOSPlatform("macos")]
internal sealed partial class MacMedienAnsicht : MacSystemansicht, IMedienAnsicht
{
    private const string CoreMedia = "/System/Library/Frameworks/CoreMedia.framework/CoreMedia";
    private const string Objc = "/usr/lib/libobjc.A.dylib";

    private static readonly nint SelAlloc = ObjC.Sel("alloc");
    private static readonly nint SelInitFrame = ObjC.Sel("initWithFrame:");
    private static readonly nint SelUrlWithString = ObjC.Sel("URLWithString:");
    private static readonly nint SelSetPlayer = ObjC.Sel("setPlayer:");
    private static readonly nint SelControls = ObjC.Sel("setControlsStyle:");
    private static readonly nint SelPause = ObjC.Sel("pause");
    private static readonly nint SelCurrentTime = ObjC.Sel("currentTime");
    private static readonly nint SelSeek = ObjC.Sel("seekToTime:");
    private static readonly nint SelItem = ObjC.Sel("currentItem");
    private static readonly nint SelDuration = ObjC.Sel("duration");
    private static readonly nint SelStatus = ObjC.Sel("status");
    private static readonly nint SelError = ObjC.Sel("error");
    private static readonly nint SelBeschreibung = ObjC.Sel("localizedDescription");
    private static readonly nint SelSetVolume = ObjC.Sel("setVolume:");
    private static readonly nint SelSetMuted = ObjC.Sel("setMuted:");
    private static readonly nint SelSetRate = ObjC.Sel("setRate:");
    private static readonly nint SelRate = ObjC.Sel("rate");
    private static readonly nint SelGravity = ObjC.Sel("setVideoGravity:");
    private static readonly nint SelReplace = ObjC.Sel("replaceCurrentItemWithPlayerItem:");

    /// <summary>
    /// Shared by all instances: the framework load is attempted at most once per process.
    /// </summary>
    private static bool _geladen;

    private readonly nint _spieler;
    /// <summary>
    /// Rate that `Spiele` applies. The default of 1 is normal speed.
    /// </summary>
    private float _tempo = 1f;
    /// <summary>
    /// True once `Geoeffnet` has been raised for the current item.
    /// </summary>
    private bool _geoeffnet;
    /// <summary>
    /// True while `Pruefe` still watches the current item. A failure clears it, so the failure is
    /// reported only once.
    /// </summary>
    private bool _offen;
    /// <summary>
    /// True after `Ende` has fired, until `Oeffne` or `Spiele` clears it, so the end is reported
    /// once.
    /// </summary>
    private bool _ende;
    private bool _schleife;

    private MacMedienAnsicht(MacFenster fenster, nint ansicht, nint spieler) : base(fenster, ansicht)
    {
        _spieler = spieler;
    }

    public static MacMedienAnsicht? Erzeuge(MacFenster fenster)
    {
        if (!_geladen)
        {
            // The flag is set before loading, so a `DllNotFoundException` returns null only on the
            // first call. Later calls go straight to the class lookup, whose zero result also
            // yields null.
            _geladen = true;
            try
            {
                NativeLibrary.Load("/System/Library/Frameworks/AVFoundation.framework/AVFoundation");
                NativeLibrary.Load("/System/Library/Frameworks/AVKit.framework/AVKit");
                NativeLibrary.Load(CoreMedia);
            }
            catch (DllNotFoundException)
            {
                return null;
            }
        }

        var klasse = ObjC.Klasse("AVPlayerView");
        if (klasse == 0) return null;
        var ansicht = ObjC.IdRechteck(ObjC.Id(klasse, SelAlloc), SelInitFrame, default);
        ObjC.Id(ansicht, SelControls, 0);

        // The player starts without an item; `Oeffne` supplies one.
        var spieler = ObjC.Id(ObjC.Id(ObjC.Klasse("AVPlayer"), SelAlloc), ObjC.Sel("init"));
        ObjC.V(ansicht, SelSetPlayer, spieler);
        return new MacMedienAnsicht(fenster, ansicht, spieler);
    }

    /// <summary>
    /// Any nonzero rate counts as playing, negative rates included.
    /// </summary>
    public bool Spielt => Rate(_spieler, SelRate) != 0f;

    public TimeSpan Position
    {
        // A non-finite time, such as the invalid time before anything is loaded, reads as zero.
        get => Sekunden(Zeit(_spieler, SelCurrentTime)) is { } s ? TimeSpan.FromSeconds(s) : TimeSpan.Zero;
        set => Springe(value.TotalSeconds);
    }

    public TimeSpan? Dauer
    {
        get
        {
            var posten = ObjC.Id(_spieler, SelItem);
            // Null when there is no item or when the duration is not finite, as with an indefinite
            // duration, which `CMTimeGetSeconds` turns into NaN.
            return posten != 0 && Sekunden(Zeit(posten, SelDuration)) is { } s ? TimeSpan.FromSeconds(s) : null;
        }
    }

    /// <summary>
    /// Out-of-range values are clamped: 1.5 becomes 1 and -0.2 becomes 0.
    /// </summary>
    public double Lautstaerke { set => SetzeFloat(_spieler, SelSetVolume, (float)Math.Clamp(value, 0, 1)); }
    public bool Stumm { set => ObjC.VBool(_spieler, SelSetMuted, value ? (byte)1 : (byte)0); }

    public double Tempo
    {
        set
        {
            _tempo = (float)value;
            // On `AVPlayer` a nonzero rate starts playback, so while paused the value is only
            // stored and waits for `Spiele`.
            if (Spielt) SetzeFloat(_spieler, SelSetRate, _tempo);
        }
    }

    public bool Schleife { set => _schleife = value; }

    public Medienfuellung Fuellung
    {
        set
        {
            var name = value switch
            {
                Medienfuellung.Fuellen => "AVLayerVideoGravityResizeAspectFill",
                Medienfuellung.Zielen => "AVLayerVideoGravityResize",
                _ => "AVLayerVideoGravityResizeAspect"
            };
            // The gravity name is read as an exported AVFoundation symbol. If the symbol is not
            // found, the setting is left unchanged.
            var konstante = ObjC.Konstante("/System/Library/Frameworks/AVFoundation.framework/AVFoundation", name);
            if (konstante != 0) ObjC.V(Ansicht, SelGravity, konstante);
        }
    }

    public event Action? Geoeffnet;
    public event Action? Ende;
    public event Action<string>? Fehler;

    public void Oeffne(Uri quelle)
    {
        ArgumentNullException.ThrowIfNull(quelle);
        var adresse = ObjC.Id(ObjC.Klasse("NSURL"), SelUrlWithString, ObjC.Text(quelle.AbsoluteUri));
        // These flags are reset before the address check, and a failed open also drops the item, so
        // it leaves no state from the previous medium.
        _geoeffnet = false;
        _offen = true;
        _ende = false;
        if (adresse == 0)
        {
            // Dropping the current item means `Pruefe` finds no item and reports nothing from the
            // previous medium.
            ObjC.V(_spieler, SelReplace, 0);
            Fehler?.Invoke("Ungültige Adresse.");
            return;
        }
        var posten = ObjC.Id(ObjC.Klasse("AVPlayerItem"), ObjC.Sel("playerItemWithURL:"), adresse);
        ObjC.V(_spieler, SelReplace, posten);
    }

    public void Spiele()
    {
        // Clearing `_ende` lets `Pruefe` detect the end again after a replay.
        _ende = false;
        SetzeFloat(_spieler, SelSetRate, _tempo);
    }

    public void Pausiere() => ObjC.V(_spieler, SelPause);

    public void Stoppe()
    {
        ObjC.V(_spieler, SelPause);
        Springe(0);
    }

    public void Pruefe()
    {
        if (!_offen) return;
        var posten = ObjC.Id(_spieler, SelItem);
        if (posten == 0) return;

        // `AVPlayerItem` status: 0 is unknown, 1 is ready to play, 2 is failed.
        var status = ObjC.L(posten, SelStatus);
        if (status == 2)
        {
            _offen = false;
            var fehler = ObjC.Id(posten, SelError);
            Fehler?.Invoke(fehler == 0 ? "Das Medium liess sich nicht öffnen." : ObjC.LiesText(ObjC.Id(fehler, SelBeschreibung)));
            return;
        }
        if (status == 1 && !_geoeffnet)
        {
            _geoeffnet = true;
            Geoeffnet?.Invoke();
        }

        if (!_geoeffnet || _ende || Dauer is not { } laenge || laenge <= TimeSpan.Zero) return;
        // 50 ms tolerance: with a duration of 10 s, a position of 9.96 s counts as the end, while
        // 9.9 s does not.
        if (Position < laenge - TimeSpan.FromMilliseconds(50)) return;

        if (_schleife)
        {
            // In loop mode `_ende` stays false. `Spiele` restores the rate from `_tempo` after the
            // seek back to the start.
            Springe(0);
            Spiele();
        }
        else
        {
            _ende = true;
            Ende?.Invoke();
        }
    }

    protected override void Freigeben()
    {
        // Runs from the base `Dispose` before the view and container are released. The player is
        // paused and detached from the view first.
        ObjC.V(_spieler, SelPause);
        ObjC.V(Ansicht, SelSetPlayer, 0);
        ObjC.Frei(_spieler);
    }

    private void Springe(double sekunden)
        => SpringeZu(_spieler, SelSeek, CMTimeMakeWithSeconds(Math.Max(0, sekunden), 600));

    private static double? Sekunden(CMTime t)
    {
        var s = CMTimeGetSeconds(t);
        return double.IsFinite(s) ? s : null;
    }

    /** `objc_msgSend_stret` gibt es auf arm64 nicht. */
    private static unsafe CMTime Zeit(nint obj, nint sel)
    {
        // `CMTime` is a 24-byte struct. On x86_64 it comes back through a hidden result pointer
        // via `objc_msgSend_stret`. On arm64 plain `objc_msgSend` returns it directly.
        if (RuntimeInformation.ProcessArchitecture == Architecture.Arm64) return ZeitArm(obj, sel);
        CMTime t;
        ZeitX64(&t, obj, sel);
        return t;
    }

    [LibraryImport(Objc, EntryPoint = "objc_msgSend")]
    private static partial CMTime ZeitArm(nint obj, nint sel);

    [LibraryImport(Objc, EntryPoint = "objc_msgSend_stret")]
    private static unsafe partial void ZeitX64(CMTime* ergebnis, nint obj, nint sel);

    [LibraryImport(Objc, EntryPoint = "objc_msgSend")]
    private static partial void SpringeZu(nint obj, nint sel, CMTime zeit);

    [LibraryImport(Objc, EntryPoint = "objc_msgSend")]
    private static partial void SetzeFloat(nint obj, nint sel, float wert);

    [LibraryImport(Objc, EntryPoint = "objc_msgSend")]
    private static partial float Rate(nint obj, nint sel);

    [LibraryImport(CoreMedia)]
    private static partial double CMTimeGetSeconds(CMTime zeit);

    [LibraryImport(CoreMedia)]
    private static partial CMTime CMTimeMakeWithSeconds(double sekunden, int zeitskala);
}
