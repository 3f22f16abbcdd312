using System.Runtime.Versioning;
using Wellavik.UI.Controls;
using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Das Taskleistensymbol als <c>NSStatusItem</c> in der Menüleiste: Bild, Tipp, Klick und Menü.
/// Ein Symbol zur Zeit; das Statusobjekt entsteht erst beim ersten Zeigen.
/// </summary>
[SupportedOSPlatform("macos")]
internal sealed class MacTaskleiste : ITaskleistendienst, IMacMenuequelle, IDisposable
{
    private static readonly nint SelSystemleiste = ObjC.Sel("systemStatusBar");
    private static readonly nint SelNeu = ObjC.Sel("statusItemWithLength:");
    private static readonly nint SelEntferne = ObjC.Sel("removeStatusItem:");
    private static readonly nint SelHalten = ObjC.Sel("retain");
    private static readonly nint SelKnopf = ObjC.Sel("button");
    private static readonly nint SelBild = ObjC.Sel("setImage:");
    private static readonly nint SelTipp = ObjC.Sel("setToolTip:");
    private static readonly nint SelZiel = ObjC.Sel("setTarget:");
    private static readonly nint SelAktion = ObjC.Sel("setAction:");
    private static readonly nint SelAufklappen = ObjC.Sel("popUpStatusItemMenu:");
    private static readonly nint SelLeere = ObjC.Sel("removeAllItems");
    private static readonly nint SelUmschalter = ObjC.Sel("modifierFlags");

    private TrayIcon? _symbol;
    private nint _ziel, _eintrag, _menue;
    private IReadOnlyList<NativerMenueeintrag> _plan = [];

    public void Zeige(TrayIcon symbol)
    {
        _symbol = symbol;
        var pool = ObjC.PoolAuf();
        try
        {
            if (_eintrag == 0)
            {
                _ziel = MacMenue.NeuesZiel(this);
                _eintrag = ObjC.Id(ObjC.Id(ObjC.Id(ObjC.Klasse("NSStatusBar"), SelSystemleiste), SelNeu,
                    MacTaskleistenplan.VariableLaenge), SelHalten);
                _menue = MacMenue.NeuesMenue("", _ziel);
            }
            var knopf = ObjC.Id(_eintrag, SelKnopf);
            nint bild = 0;
            if (symbol.Bild is { } b)
            {
                var (breite, hoehe) = MacTaskleistenplan.Bildmass(b.PixelWidth, b.PixelHeight);
                bild = MacZeiger.Bild(b, breite, hoehe);
            }
            ObjC.V(knopf, SelBild, bild);
            ObjC.Frei(bild);
            ObjC.V(knopf, SelTipp, ObjC.Text(symbol.Tipp));
            ObjC.V(knopf, SelZiel, _ziel);
            ObjC.V(knopf, SelAktion, MacMenue.SelKlick);
            Auffrischen(_menue);
        }
        finally { ObjC.PoolZu(pool); }
    }

    public void Waehle(int id) => NativesMenue.Finde(_plan, id)?.Waehle();

    /// <summary>Das Menü vor dem Öffnen aus dem aktuellen Modell neu füllen.</summary>
    public void Auffrischen(nint menue)
    {
        _plan = NativesMenue.Aus(_symbol?.Menue);
        ObjC.V(menue, SelLeere);
        MacMenue.Fuelle(menue, _plan, _ziel);
    }

    /// <summary>
    /// Menü und Klick: das Menü hängt nicht mit <c>setMenu:</c> am Statusobjekt, denn dann käme
    /// kein Klick mehr an. Jeder Klick kommt hierher; mit Menü und ohne Wahltaste klappt er das Menü
    /// auf, sonst (Wahltaste oder kein Menü) meldet er den Klick des Symbols.
    /// </summary>
    public void Klick()
    {
        if (_symbol?.Menue is not null && (ObjC.U(AppKitKlassen.NSEvent, SelUmschalter) & MacTaskleistenplan.Wahltaste) == 0)
            ObjC.V(_eintrag, SelAufklappen, _menue);
        else
            _symbol?.MeldeKlick();
    }

    public void Beende() { }

    public void Dispose()
    {
        if (_eintrag != 0) ObjC.V(ObjC.Id(ObjC.Klasse("NSStatusBar"), SelSystemleiste), SelEntferne, _eintrag);
        ObjC.Frei(_eintrag);
        ObjC.Frei(_menue);
        MacMenue.Loese(_ziel);
        _eintrag = _menue = _ziel = 0;
        _symbol = null;
    }
}
