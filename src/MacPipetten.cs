/*
 * Picks a screen colour through `NSColorSampler` and returns it as a `Color`. `WaehleAsync` allows
 * one pick at a time on the main thread. It shows the sampler with a block that converts the
 * chosen `NSColor` to sRGB and completes the task, while cancellation completes the task as
 * cancelled. `MacPipettenplan` turns the 0..1 components into bytes.
 */
using System.Runtime.Versioning;
using Wellavik.UI.Dienste;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.MacOS;

/** Rechnet die Anteile einer `NSColor` (0..1) in Bytes um; nicht endliche Werte werden zu 0. */
internal static class MacPipettenplan
{
    public static Color Farbe(double rot, double gruen, double blau)
        => Color.FromRgb(Anteil(rot), Anteil(gruen), Anteil(blau));

    /// <summary>
    /// Worked example: 0.5 × 255 = 127.5, which `Math.Round` rounds to even, giving 128. A value of
    /// 1.2 is clamped to 255.
    /// </summary>
    private static byte Anteil(double wert) => double.IsFinite(wert) ? (byte)Math.Round(Math.Clamp(wert, 0, 1) * 255) : (byte)0;
}

/** Die Bildschirmpipette nach `NSColorSampler` (macOS 10.15). Dieselbe fuer jedes Fenster. */
[SupportedOSPlatform("macos")]
internal sealed class MacPipette : IPipette
{
    private static readonly nint SelAlloc = ObjC.Sel("alloc");
    private static readonly nint SelInit = ObjC.Sel("init");
    private static readonly nint SelZeige = ObjC.Sel("showSamplerWithSelectionHandler:");
    private static readonly nint SelRaum = ObjC.Sel("sRGBColorSpace");
    private static readonly nint SelInRaum = ObjC.Sel("colorUsingColorSpace:");
    private static readonly nint SelRot = ObjC.Sel("redComponent");
    private static readonly nint SelGruen = ObjC.Sel("greenComponent");
    private static readonly nint SelBlau = ObjC.Sel("blueComponent");

    public static MacPipette Prozess { get; } = new();

    /// <summary>
    /// The pick in progress; non-null means a sampler is showing.
    /// </summary>
    private TaskCompletionSource<Color?>? _offen;

    public bool KannWaehlen => ObjC.Klasse("NSColorSampler") != 0;

    public Task<Color?> WaehleAsync(CancellationToken abbruch = default)
    {
        if (abbruch.IsCancellationRequested) return Task.FromCanceled<Color?>(abbruch);
        // A second call while a pick is open gets null at once instead of a second sampler.
        if (_offen != null) return Task.FromResult<Color?>(null);
        MacRegeln.PruefeHauptthread();

        var klasse = ObjC.Klasse("NSColorSampler");
        if (klasse == 0)
            return Task.FromException<Color?>(new PlatformNotSupportedException("NSColorSampler gibt es erst ab macOS 10.15."));

        // Continuations run asynchronously, so awaiting code does not run inside the native block
        // or the cancellation callback.
        var offen = new TaskCompletionSource<Color?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _offen = offen;
        var sampler = ObjC.Id(ObjC.Id(klasse, SelAlloc), SelInit);
        var antwort = MacBlock.Erzeuge(farbe =>
        {
            var pool = ObjC.PoolAuf();
            try
            {
                // `_offen` is cleared only if it still belongs to this pick. This matters when a
                // cancelled pick's block arrives after a newer pick has started.
                if (ReferenceEquals(_offen, offen)) _offen = null;
                // If the task was already cancelled, the late colour is ignored. A nil colour from
                // the sampler yields null.
                offen.TrySetResult(farbe == 0 ? null : Srgb(farbe));
            }
            finally
            {
                // The sampler is released only when its block runs.
                ObjC.Frei(sampler);
                ObjC.PoolZu(pool);
            }
        }, null);
        if (abbruch.CanBeCanceled)
        {
            // Die Anmeldung wird nach dem Ergebnis losgelassen.
            var anmeldung = abbruch.Register(() =>
            {
                if (ReferenceEquals(_offen, offen)) _offen = null;
                offen.TrySetCanceled(abbruch);
            }, true);
            _ = offen.Task.ContinueWith(_ => anmeldung.Dispose(), TaskScheduler.Default);
        }
        ObjC.V(sampler, SelZeige, antwort);
        return offen.Task;
    }

    private static Color? Srgb(nint farbe)
    {
        var raum = ObjC.Id(ObjC.Klasse("NSColorSpace"), SelRaum);
        var umgerechnet = ObjC.Id(farbe, SelInRaum, raum);
        // The components are read only after conversion to sRGB; if the conversion fails, the
        // result is null.
        return umgerechnet == 0 ? null : MacPipettenplan.Farbe(ObjC.D(umgerechnet, SelRot), ObjC.D(umgerechnet, SelGruen), ObjC.D(umgerechnet, SelBlau));
    }
}
