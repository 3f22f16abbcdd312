using System.Runtime.Versioning;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Der <c>NSCursor</c> zu einem Wellavik-Zeiger: ein Klassenzeiger von AppKit oder ein eigener aus dem
/// Bild. Nur auf dem Hauptthread.
/// </summary>
[SupportedOSPlatform("macos")]
internal sealed class MacZeiger : IDisposable
{
    private static readonly nint SelAlloc = ObjC.Sel("alloc");
    private static readonly nint SelMitCGBild = ObjC.Sel("initWithCGImage:size:");
    private static readonly nint SelMitBild = ObjC.Sel("initWithImage:hotSpot:");

    private Cursor? _cursor;
    private double _skalierung;

    /// <summary>Der eigene, gehaltene Zeiger; 0 bei einem Klassenzeiger.</summary>
    private nint _eigener;

    /// <summary>Der zuletzt bestimmte Zeiger; 0, solange keiner gesetzt ist.</summary>
    public nint Aktuell { get; private set; }

    /// <summary>Den Zeiger bestimmen, der jetzt gesetzt werden soll.</summary>
    public nint Setze(Cursor cursor, double skalierung)
    {
        if (Equals(cursor, _cursor) && skalierung == _skalierung) return Aktuell;
        _cursor = cursor;
        _skalierung = skalierung;
        ObjC.Frei(_eigener);
        _eigener = 0;
        // A class cursor is shared and never released. An image, or no cursor at all (a
        // transparent one by one, since returning 0 would leave the old one showing), gives an
        // owned cursor.
        if (cursor.Bild is null && MacCursor.Selektor(cursor.Art) is { } selektor)
            return Aktuell = ObjC.Id(ObjC.Klasse("NSCursor"), ObjC.Sel(selektor));
        var (b, h, x, y) = MacCursor.Masse(cursor, skalierung);
        var bild = Bild(cursor.Bild, b, h);
        // The hotspot is top-left based, in points, as in Wellavik.
        _eigener = ObjC.Id(ObjC.Id(ObjC.Klasse("NSCursor"), SelAlloc), SelMitBild, bild, new CGPoint(x, y));
        ObjC.Frei(bild);
        return Aktuell = _eigener;
    }

    /// <summary>
    /// Ein eigenes <c>NSImage</c> aus den Pixeln, <paramref name="breite"/> mal <paramref name="hoehe"/>
    /// Punkte groß; ohne Bild ein durchsichtiges Pixel.
    /// </summary>
    internal static unsafe nint Bild(Bitmap? bild, double breite, double hoehe)
    {
        int b = bild?.PixelWidth ?? 1, h = bild?.PixelHeight ?? 1;
        var raum = ObjC.Srgb();
        var kontext = ObjC.BitmapKontext(null, (nuint)b, (nuint)h, 8, (nuint)b * 4, raum, ObjC.BgraVormultipliziert);
        // The pixels are 0xAARRGGBB premultiplied, rows from the top: exactly the context's layout.
        var ziel = new Span<uint>(ObjC.BitmapDaten(kontext), b * h);
        if (bild is null) ziel.Clear();
        else bild.Pixel.AsSpan(0, b * h).CopyTo(ziel);
        var cg = ObjC.BildAusKontext(kontext);
        var ns = ObjC.Id(ObjC.Id(ObjC.Klasse("NSImage"), SelAlloc), SelMitCGBild, cg, new CGSize(breite, hoehe));
        ObjC.BildFrei(cg);
        ObjC.KontextFrei(kontext);
        ObjC.FarbraumFrei(raum);
        return ns;
    }

    public void Dispose()
    {
        ObjC.Frei(_eigener);
        _eigener = Aktuell = 0;
        _cursor = null;
    }
}
