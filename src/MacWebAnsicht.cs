using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.MacOS;

/** Bettet eine `WKWebView` von WebKit ein. Sie laedt eine Adresse und meldet ueber ihren
 *  Navigationsdelegaten, ob das gelang. */
[SupportedOSPlatform("macos")]
internal sealed class MacWebAnsicht : MacSystemansicht, IWebAnsicht
{
    private static readonly nint SelAlloc = ObjC.Sel("alloc");
    private static readonly nint SelInit = ObjC.Sel("init");
    private static readonly nint SelInitMit = ObjC.Sel("initWithFrame:configuration:");
    private static readonly nint SelDelegat = ObjC.Sel("setNavigationDelegate:");
    private static readonly nint SelLade = ObjC.Sel("loadRequest:");
    private static readonly nint SelLadeDatei = ObjC.Sel("loadFileURL:allowingReadAccessToURL:");
    private static readonly nint SelDateiAdresse = ObjC.Sel("fileURLWithPath:");
    private static readonly nint SelAnfrage = ObjC.Sel("requestWithURL:");
    private static readonly nint SelUrlWithString = ObjC.Sel("URLWithString:");
    private static readonly nint SelHalt = ObjC.Sel("stopLoading");
    private static readonly nint SelBeschreibung = ObjC.Sel("localizedDescription");

    /// <summary>Delegat zu Ansicht; die Rueckrufe kennen nur den Delegaten.</summary>
    private static readonly Dictionary<nint, MacWebAnsicht> Ansichten = [];

    private static nint _klasse;

    private readonly nint _delegat;

    private MacWebAnsicht(MacFenster fenster, nint ansicht, nint delegat) : base(fenster, ansicht)
    {
        _delegat = delegat;
        Ansichten[delegat] = this;
    }

    public static MacWebAnsicht? Erzeuge(MacFenster fenster)
    {
        if (!NativeLibrary.TryLoad("/System/Library/Frameworks/WebKit.framework/WebKit", out _)) return null;
        var klasse = ObjC.Klasse("WKWebView");
        if (klasse == 0) return null;
        if (_klasse == 0)
            _klasse = ObjCKlasse.Baue("WellavikWebDelegat", "NSObject", Methoden(), "WKNavigationDelegate");

        // The view starts with an empty frame; SetzeLage sizes it. It copies the configuration,
        // so this reference is released at once.
        var einrichtung = ObjC.Id(ObjC.Id(ObjC.Klasse("WKWebViewConfiguration"), SelAlloc), SelInit);
        var ansicht = ObjC.IdRechteckId(ObjC.Id(klasse, SelAlloc), SelInitMit, default, einrichtung);
        ObjC.Frei(einrichtung);
        // The navigation delegate is a weak reference, so this object holds it.
        var delegat = ObjC.Id(ObjC.Id(_klasse, SelAlloc), SelInit);
        ObjC.V(ansicht, SelDelegat, delegat);
        return new MacWebAnsicht(fenster, ansicht, delegat);
    }

    /// <summary>Die Seite ist geladen.</summary>
    public event Action? Geladen;

    /// <summary>Das Laden ist gescheitert, mit dem Grund.</summary>
    public event Action<string>? Fehler;

    public void Lade(Uri adresse)
    {
        ArgumentNullException.ThrowIfNull(adresse);
        var url = ObjC.Id(ObjC.Klasse("NSURL"), SelUrlWithString, ObjC.Text(adresse.AbsoluteUri));
        // The page runs in a sandboxed process that may read a local file only with access granted
        // here, to the file's folder; loadRequest: grants none.
        if (adresse.IsFile)
            ObjC.Id(Ansicht, SelLadeDatei, url, ObjC.Id(ObjC.Klasse("NSURL"), SelDateiAdresse, ObjC.Text(Path.GetDirectoryName(adresse.LocalPath)!)));
        else
            ObjC.Id(Ansicht, SelLade, ObjC.Id(ObjC.Klasse("NSURLRequest"), SelAnfrage, url));
    }

    protected override void Freigeben()
    {
        ObjC.V(Ansicht, SelDelegat, 0);
        ObjC.V(Ansicht, SelHalt);
        Ansichten.Remove(_delegat);
        ObjC.Frei(_delegat);
    }

    private static unsafe ObjCMethode[] Methoden()
    {
        var gescheitert = (nint)(delegate* unmanaged<nint, nint, nint, nint, nint, void>)&Gescheitert;
        return
        [
            new("webView:didFinishNavigation:", "v@:@@", (nint)(delegate* unmanaged<nint, nint, nint, nint, void>)&Fertig),
            new("webView:didFailNavigation:withError:", "v@:@@@", gescheitert),
            new("webView:didFailProvisionalNavigation:withError:", "v@:@@@", gescheitert),
        ];
    }

    [UnmanagedCallersOnly]
    private static void Fertig(nint selbst, nint cmd, nint ansicht, nint navigation)
    {
        try { if (Ansichten.TryGetValue(selbst, out var w)) w.Geladen?.Invoke(); }
        catch (Exception e) { MacKlassen.Fange(e); }
    }

    [UnmanagedCallersOnly]
    private static void Gescheitert(nint selbst, nint cmd, nint ansicht, nint navigation, nint fehler)
    {
        try { if (Ansichten.TryGetValue(selbst, out var w)) w.Fehler?.Invoke(ObjC.LiesText(ObjC.Id(fehler, SelBeschreibung))); }
        catch (Exception e) { MacKlassen.Fange(e); }
    }
}
