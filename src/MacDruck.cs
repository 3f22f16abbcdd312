/*
 * Prints a print job by rendering its pages to an in-memory PDF and running that PDF through the
 * system print dialog via PDFKit. MacDruckplan turns the page setup into paper size, orientation,
 * scaling and rotation values without touching Cocoa. MacDruck loads PDFKit once, wraps the PDF
 * bytes in a document, applies those values to a private copy of the shared print info, and runs
 * the print operation. The result reports whether the operation succeeded.
 */
using System.Runtime.InteropServices;
using System.Threading;
using Wellavik.UI.Dienste;
using Wellavik.UI.Hosts.Drucken;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>Die Einrichtung, wie sie der Druckdialog von PDFKit braucht.</summary>
internal readonly record struct MacDruckeinstellung(
    (double Breite, double Hoehe) Papier,
    int Ausrichtung,
    int Skalierung,
    int Drehen);

/// <summary>Plant, welche Werte der Druckvorgang bekommt — ohne Cocoa.</summary>
internal static class MacDruckplan
{
    /// <summary>
    /// Landscape swaps the page dimensions, so a 595 × 842 point page becomes 842 × 595 paper with
    /// landscape orientation; scaling is always none and auto-rotation is off.
    /// </summary>
    public static MacDruckeinstellung Plane(Seiteneinrichtung e)
    {
        Size seite = e.SeiteInPunkten;
        return new MacDruckeinstellung(
            e.Quer ? (seite.Height, seite.Width) : (seite.Width, seite.Height),
            e.Quer ? (int)NSPrintOrientation.Landscape : (int)NSPrintOrientation.Portrait,
            (int)PDFPrintScalingMode.None,
            0);
    }
}

/// <summary>
/// Druckt über PDFKit: die Druckseiten werden als PDF geschrieben und über den Druckdialog des Systems ausgegeben.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("macos")]
internal static partial class MacDruck
{
    /// <summary>
    /// Set to 1 by the first caller of LadePdfKit, so later calls skip loading.
    /// </summary>
    private static int _pdfKit;

    [LibraryImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
    private static unsafe partial nint IdDaten(nint obj, nint sel, byte* bytes, nuint laenge);

    [LibraryImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
    private static partial nint IdDruck(nint obj, nint sel, nint info, nint skalierung, byte drehen);

    public static unsafe bool Drucke(Druckauftrag auftrag, CancellationToken abbruch)
    {
        LadePdfKit();
        byte[] dokument;
        using (MemoryStream puffer = new())
        {
            // The whole PDF is written to memory before any Objective-C work begins, so a
            // cancelled write throws before a pool or native objects exist.
            PdfDruck.Schreibe(auftrag, puffer, abbruch);
            dokument = puffer.ToArray();
        }

        MacDruckeinstellung plan = MacDruckplan.Plane(auftrag.Einrichtung);
        nint pool = ObjC.PoolAuf();
        try
        {
            nint daten;
            // The array is pinned only while NSData copies its bytes.
            fixed (byte* bytes = dokument)
            {
                daten = IdDaten(ObjC.Klasse("NSData"), ObjC.Sel("dataWithBytes:length:"), bytes, (nuint)dokument.Length);
            }
            // initWithData: returns nil for data PDFKit cannot parse, which is turned into an
            // exception.
            nint pdf = ObjC.Id(ObjC.Id(ObjC.Klasse("PDFDocument"), ObjC.Sel("alloc")), ObjC.Sel("initWithData:"), daten);
            if (pdf == 0)
            {
                throw new InvalidOperationException("PDFKit konnte die Druckseiten nicht lesen.");
            }
            // `copy` liefert eine eigene Einrichtung; sonst schriebe der Dialog in die gemeinsame.
            nint info = ObjC.Id(ObjC.Id(ObjC.Klasse("NSPrintInfo"), ObjC.Sel("sharedPrintInfo")), ObjC.Sel("copy"));
            try
            {
                ObjC.VGroesse(info, ObjC.Sel("setPaperSize:"), new CGSize(plan.Papier.Breite, plan.Papier.Hoehe));
                ObjC.V(info, ObjC.Sel("setOrientation:"), plan.Ausrichtung);
                // All four margins are zeroed.
                ReadOnlySpan<string> raender = ["setTopMargin:", "setBottomMargin:", "setLeftMargin:", "setRightMargin:"];
                foreach (string sel in raender)
                {
                    ObjC.VDouble(info, ObjC.Sel(sel), 0);
                }

                nint vorgang = IdDruck(pdf, ObjC.Sel("printOperationForPrintInfo:scalingMode:autoRotate:"), info, plan.Skalierung, (byte)plan.Drehen);
                if (vorgang == 0)
                {
                    throw new InvalidOperationException("PDFKit lieferte keinen Druckvorgang.");
                }
                ObjC.V(vorgang, ObjC.Sel("setJobTitle:"), ObjC.Text(auftrag.Titel));
                // A nonzero result from runOperation counts as printed.
                return ObjC.B(vorgang, ObjC.Sel("runOperation")) != 0;
            }
            finally
            {
                // The copied print info and the alloc-created document are released on every path,
                // including both exceptions above.
                ObjC.Frei(info);
                ObjC.Frei(pdf);
            }
        }
        finally
        {
            ObjC.PoolZu(pool);
        }
    }

    private static void LadePdfKit()
    {
        if (Interlocked.Exchange(ref _pdfKit, 1) != 0)
        {
            return;
        }
        ObjC.LadeAppKit();
        // Load failures are ignored.
        if (!NativeLibrary.TryLoad("/System/Library/Frameworks/PDFKit.framework/PDFKit", out _))
        {
            // In alten Umgebungen steckt die Klasse noch in Quartz.
            NativeLibrary.TryLoad("/System/Library/Frameworks/Quartz.framework/Quartz", out _);
        }
    }
}
