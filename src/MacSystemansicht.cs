using System.Runtime.Versioning;
using Wellavik.UI.Dienste;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.MacOS;

/** Gemeinsame Huelle um eine fremde `NSView` (`WKWebView`, `AVPlayerView`).
 *
 *  Die innere Ansicht behaelt immer ihre ganze Groesse, um den sichtbaren Ausschnitt verschoben,
 *  und die Huelle schneidet nur auf den sichtbaren Ausschnitt zu. */
[SupportedOSPlatform("macos")]
internal abstract class MacSystemansicht : ISystemansicht
{
    private static readonly nint SelAlloc = ObjC.Sel("alloc");
    private static readonly nint SelInitFrame = ObjC.Sel("initWithFrame:");
    private static readonly nint SelSetFrame = ObjC.Sel("setFrame:");
    private static readonly nint SelAddSubview = ObjC.Sel("addSubview:");
    private static readonly nint SelRemove = ObjC.Sel("removeFromSuperview");
    private static readonly nint SelHidden = ObjC.Sel("setHidden:");
    private static readonly nint SelWantsLayer = ObjC.Sel("setWantsLayer:");
    private static readonly nint SelLayer = ObjC.Sel("layer");
    private static readonly nint SelMasks = ObjC.Sel("setMasksToBounds:");

    private readonly nint _behaelter;
    private bool _entsorgt;

    protected MacSystemansicht(MacFenster fenster, nint ansicht)
    {
        Ansicht = ansicht;

        // The container starts with an empty frame. SetzeLage sets its size.
        _behaelter = ObjC.IdRechteck(ObjC.Id(ObjC.Klasse("NSView"), SelAlloc), SelInitFrame, default);
        ObjC.VBool(_behaelter, SelWantsLayer, 1);
        // Der Ansichts-Layer schneidet allein nicht zu; dabei soll die Huelle den Ausschnitt bilden.
        ObjC.VBool(ObjC.Id(_behaelter, SelLayer), SelMasks, 1);
        // Hidden until SetzeLage is first called with zeigen set.
        ObjC.VBool(_behaelter, SelHidden, 1);
        ObjC.V(_behaelter, SelAddSubview, ansicht);
        ObjC.V(fenster.AnsichtZeiger, SelAddSubview, _behaelter);
    }

    protected nint Ansicht { get; }

    public void SetzeLage(Rect lage, Rect sichtbar, bool zeigen)
    {
        // After Dispose, layout calls are ignored.
        if (_entsorgt) return;
        ObjC.VBool(_behaelter, SelHidden, zeigen ? (byte)0 : (byte)1);
        if (!zeigen) return;

        // The container covers only the visible part, and the inner view is offset within it.
        // Example: with lage.X = 100 and sichtbar.X = 120, the inner view sits at -20, so 20
        // points are cut off on the left. The container is not flipped: y counts from its bottom edge.
        ObjC.IdRechteck(_behaelter, SelSetFrame, new CGRect(new CGPoint(sichtbar.X, sichtbar.Y), new CGSize(sichtbar.Width, sichtbar.Height)));
        ObjC.IdRechteck(Ansicht, SelSetFrame, new CGRect(new CGPoint(lage.X - sichtbar.X, sichtbar.Y + sichtbar.Height - lage.Y - lage.Height), new CGSize(lage.Width, lage.Height)));
    }

    protected virtual void Freigeben() { }

    public void Dispose()
    {
        if (_entsorgt) return;
        _entsorgt = true;
        // Subclass cleanup runs first, while both views still exist.
        Freigeben();
        ObjC.V(_behaelter, SelRemove);
        ObjC.Frei(Ansicht);
        ObjC.Frei(_behaelter);
        GC.SuppressFinalize(this);
    }
}
