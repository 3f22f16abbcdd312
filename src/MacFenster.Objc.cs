/*
 * Holds the Objective-C selector handles, framework paths, pasteboard type names and length limits
 * that the other parts of MacFenster use for their native calls. ObjC.Sel resolves each selector
 * once, in the static initializer, and every message send reuses the stored nint. Framework paths
 * and constant names go to ObjC.Konstante, which looks up exported constants at run time. Some
 * selector names, such as count, objectAtIndex:, stringForType:, alloc and init, are resolved
 * under two fields, one for each feature group. LiesEintrag reads a string from one pasteboard
 * item for the drag-in code.
 */
namespace Wellavik.UI.Hosts.MacOS;

public sealed partial class MacFenster
{
    // ---- Objective-C-Selektoren und Konstanten ---------------------------------

    private const string RahmenAppKit = "/System/Library/Frameworks/AppKit.framework/AppKit";
    /// <summary>
    /// Used to look up NSRunLoopCommonModes for the display link; RahmenAppKit serves the
    /// pasteboard type constants.
    /// </summary>
    private const string RahmenFoundation = "/System/Library/Frameworks/Foundation.framework/Foundation";
    /// <summary>
    /// These are the names of exported AppKit constants, not the type strings themselves; the
    /// values are read through ObjC.Konstante.
    /// </summary>
    private const string StringType = "NSPasteboardTypeString";
    private const string HtmlType = "NSPasteboardTypeHTML";
    private const string RtfType = "NSPasteboardTypeRTF";
    /// <summary>
    /// Formats accepted by LeseFormat and SchreibeFormate; Tafeltyp maps each one to a pasteboard
    /// constant name.
    /// </summary>
    private const string FormatHtml = "text/html";
    private const string FormatRtf = "text/rtf";
    /// <summary>
    /// Limit for plain clipboard text, applied by KuerzeUtf8 when writing and by LiesText when
    /// reading.
    /// </summary>
    private const int ZwischenablageLaenge = 4194304;
    /// <summary>
    /// Limit for HTML and RTF values; longer values are read only up to this length and skipped
    /// entirely when writing.
    /// </summary>
    private const int Abschnittslaenge = 16777216;
    /// <summary>
    /// Limit handed to MacRegeln.KuerzeText for window titles.
    /// </summary>
    private const int TitelLaenge = 4096;

    /// <summary>
    /// Sent to an NSCursor handle to make it the current cursor.
    /// </summary>
    private static readonly nint SelZeigerSetzen = ObjC.Sel("set");
    private static readonly nint SelAlloc = ObjC.Sel("alloc");
    private static readonly nint SelInitFrame = ObjC.Sel("initWithFrame:");
    /// <summary>
    /// Used with the style, backing and defer arguments that the constructor passes.
    /// </summary>
    private static readonly nint SelInitFenster = ObjC.Sel("initWithContentRect:styleMask:backing:defer:");
    private static readonly nint SelInit = ObjC.Sel("init");
    private static readonly nint SelSetzeInhalt = ObjC.Sel("setContentView:");
    private static readonly nint SelSetzeDelegat = ObjC.Sel("setDelegate:");
    private static readonly nint SelTitel = ObjC.Sel("setTitle:");
    private static readonly nint SelLayer = ObjC.Sel("layer");
    private static readonly nint SelWantsLayer = ObjC.Sel("setWantsLayer:");
    /// <summary>
    /// Receives a CGImage made from the bitmap context in each ZeigeBereiche call.
    /// </summary>
    private static readonly nint SelInhaltBild = ObjC.Sel("setContents:");
    private static readonly nint SelLayerSkalierung = ObjC.Sel("setContentsScale:");
    private static readonly nint SelSkalierung = ObjC.Sel("backingScaleFactor");
    private static readonly nint SelBounds = ObjC.Sel("bounds");
    private static readonly nint SelFrame = ObjC.Sel("frame");
    /// <summary>
    /// Shared by Zeige and Aktiviere, which both bring the window to the front as key window.
    /// </summary>
    private static readonly nint SelZeige = ObjC.Sel("makeKeyAndOrderFront:");
    private static readonly nint SelSchliesse = ObjC.Sel("close");
    /// <summary>
    /// Sent with NO so that closing does not release the window object, leaving its release to
    /// Geschlossen.
    /// </summary>
    private static readonly nint SelLosgelassen = ObjC.Sel("setReleasedWhenClosed:");
    private static readonly nint SelMausBewegung = ObjC.Sel("setAcceptsMouseMovedEvents:");
    private static readonly nint SelMitte = ObjC.Sel("center");
    private static readonly nint SelOrt = ObjC.Sel("locationInWindow");
    /// <summary>
    /// Sent with a nil view to convert window coordinates into the view's own coordinates.
    /// </summary>
    private static readonly nint SelUmrechnen = ObjC.Sel("convertPoint:fromView:");
    private static readonly nint SelKnopf = ObjC.Sel("buttonNumber");
    /// <summary>
    /// A class method of NSEvent that reports the currently held buttons.
    /// </summary>
    private static readonly nint SelGedrueckt = ObjC.Sel("pressedMouseButtons");
    private static readonly nint SelFlags = ObjC.Sel("modifierFlags");
    private static readonly nint SelTyp = ObjC.Sel("type");
    private static readonly nint SelDx = ObjC.Sel("scrollingDeltaX");
    private static readonly nint SelDy = ObjC.Sel("scrollingDeltaY");
    private static readonly nint SelPraezise = ObjC.Sel("hasPreciseScrollingDeltas");
    private static readonly nint SelCode = ObjC.Sel("keyCode");
    private static readonly nint SelOhne = ObjC.Sel("charactersIgnoringModifiers");
    private static readonly nint SelZeichen = ObjC.Sel("characters");
    private static readonly nint SelWiederholung = ObjC.Sel("isARepeat");
    /// <summary>
    /// Takes an NSArray holding one key event, built with arrayWithObject:.
    /// </summary>
    private static readonly nint SelInterpretiere = ObjC.Sel("interpretKeyEvents:");
    private static readonly nint SelFeldMit = ObjC.Sel("arrayWithObject:");

    private static readonly nint SelGroesseSetzen = ObjC.Sel("setContentSize:");
    private static readonly nint SelMinimiere = ObjC.Sel("miniaturize:");
    private static readonly nint SelEntminimiere = ObjC.Sel("deminiaturize:");
    private static readonly nint SelZoom = ObjC.Sel("zoom:");
    private static readonly nint SelGezoomt = ObjC.Sel("isZoomed");
    /// <summary>
    /// Toggles, so SetzeZustand only sends it when the current and wished full-screen state differ.
    /// </summary>
    private static readonly nint SelVollbild = ObjC.Sel("toggleFullScreen:");
    /// <summary>
    /// The style mask is read to detect full screen, both for toggling and in MacZustand.Aus.
    /// </summary>
    private static readonly nint SelStil = ObjC.Sel("styleMask");
    private static readonly nint SelSammlung = ObjC.Sel("setCollectionBehavior:");
    private static readonly nint SelMinimiert = ObjC.Sel("isMiniaturized");

    private static readonly nint SelKind = ObjC.Sel("addChildWindow:ordered:");
    private static readonly nint SelKindWeg = ObjC.Sel("removeChildWindow:");
    /// <summary>
    /// Returns nil when the window has no parent, which SetzeBesitzer checks before removing
    /// itself.
    /// </summary>
    private static readonly nint SelEltern = ObjC.Sel("parentWindow");

    /// <summary>
    /// Guards optional selectors: the display link and the two role properties are only used when
    /// the receiver answers to them.
    /// </summary>
    private static readonly nint SelAntwortet = ObjC.Sel("respondsToSelector:");
    private static readonly nint SelLink = ObjC.Sel("displayLinkWithTarget:selector:");
    /// <summary>
    /// Custom selector that the view class must implement; both the display link and the fallback
    /// timer call it on each tick.
    /// </summary>
    private static readonly nint SelTakt = ObjC.Sel("wellavikTakt:");
    private static readonly nint SelLaufschleife = ObjC.Sel("mainRunLoop");
    private static readonly nint SelInSchleife = ObjC.Sel("addToRunLoop:forMode:");
    /// <summary>
    /// Both names come from MacFensterrolle.Selektoren by position, and each is checked with
    /// respondsToSelector: before it is sent.
    /// </summary>
    private static readonly nint SelUnterrolle = ObjC.Sel(MacFensterrolle.Selektoren[0]);
    private static readonly nint SelModal = ObjC.Sel(MacFensterrolle.Selektoren[1]);
    /// <summary>
    /// Pauses and resumes the display link; it is never sent to the timer.
    /// </summary>
    private static readonly nint SelPause = ObjC.Sel("setPaused:");
    /// <summary>
    /// Stops the link or timer in Geschlossen before its retain is released.
    /// </summary>
    private static readonly nint SelUngueltig = ObjC.Sel("invalidate");
    /// <summary>
    /// Creates a timer that is already scheduled on the current run loop; MacFenster passes 1/60 s
    /// and repeats.
    /// </summary>
    private static readonly nint SelZeitgeber = ObjC.Sel("scheduledTimerWithTimeInterval:target:selector:userInfo:repeats:");
    private static readonly nint SelVerfolgung = ObjC.Sel("initWithRect:options:owner:userInfo:");
    private static readonly nint SelVerfolgen = ObjC.Sel("addTrackingArea:");

    private static readonly nint SelTafel = ObjC.Sel("generalPasteboard");
    private static readonly nint SelTafelText = ObjC.Sel("stringForType:");
    private static readonly nint SelTafelLeeren = ObjC.Sel("clearContents");
    private static readonly nint SelTafelSetzen = ObjC.Sel("setString:forType:");
    private static readonly nint SelAktiviere = ObjC.Sel("activateIgnoringOtherApps:");
    private static readonly nint SelGeteilt = ObjC.Sel("sharedApplication");
    /// <summary>
    /// Each retain here is balanced either by ObjC.Frei in Geschlossen or by handing the object to
    /// ObjC.Spaeter.
    /// </summary>
    private static readonly nint SelHalten = ObjC.Sel("retain");
    private static readonly nint SelEingabekontext = ObjC.Sel("inputContext");
    private static readonly nint SelMarkierungVerwerfen = ObjC.Sel("discardMarkedText");
    /// <summary>
    /// Converts the full frame to the content area, excluding the title bar.
    /// </summary>
    private static readonly nint SelInhaltRahmen = ObjC.Sel("contentRectForFrameRect:");

    /// <summary>
    /// Asks the window to close through AppKit's normal close path instead of closing it outright.
    /// </summary>
    private static readonly nint SelSchliessenFragen = ObjC.Sel("performClose:");
    private static readonly nint SelBildschirme = ObjC.Sel("screens");
    private static readonly nint SelAnzahlLage = ObjC.Sel("count");
    private static readonly nint SelAnStelle = ObjC.Sel("objectAtIndex:");
    /// <summary>
    /// Places the window by its top-left corner; SetzeLage computes that point in AppKit
    /// coordinates.
    /// </summary>
    private static readonly nint SelObenLinksSetzen = ObjC.Sel("setFrameTopLeftPoint:");

    // Ziehen und Ablegen.
    private static readonly nint SelZiehAblage = ObjC.Sel("draggingPasteboard");
    private static readonly nint SelZiehLage = ObjC.Sel("draggingLocation");
    /// <summary>
    /// Yields the operations the drag source offers, which MacZiehen.Wirkungen turns into
    /// DragDropEffects.
    /// </summary>
    private static readonly nint SelZiehMaske = ObjC.Sel("draggingSourceOperationMask");
    private static readonly nint SelZiehQuelle = ObjC.Sel("draggingSource");
    private static readonly nint SelEintraege = ObjC.Sel("pasteboardItems");
    private static readonly nint SelAnzahl = ObjC.Sel("count");
    private static readonly nint SelAn = ObjC.Sel("objectAtIndex:");
    private static readonly nint SelTextFuer = ObjC.Sel("stringForType:");
    private static readonly nint SelSetzeText = ObjC.Sel("setString:forType:");
    /// <summary>
    /// Builds an NSDraggingItem around an NSPasteboardItem that provides the dragged string.
    /// </summary>
    private static readonly nint SelMitSchreiber = ObjC.Sel("initWithPasteboardWriter:");
    /// <summary>
    /// Sets each item's frame, with nil contents.
    /// </summary>
    private static readonly nint SelRahmen = ObjC.Sel("setDraggingFrame:contents:");
    private static readonly nint SelHinzu = ObjC.Sel("addObject:");
    private static readonly nint SelLeer = ObjC.Sel("array");
    /// <summary>
    /// Starts the outgoing drag; the view serves as both the origin and the NSDraggingSource.
    /// </summary>
    private static readonly nint SelSitzung = ObjC.Sel("beginDraggingSessionWithItems:event:source:");
    private static readonly nint SelEreignis = ObjC.Sel("currentEvent");
    /// <summary>
    /// The constructor registers the types from MacZiehen.Angemeldet through this selector.
    /// </summary>
    private static readonly nint SelRegistriere = ObjC.Sel("registerForDraggedTypes:");
    private static readonly nint SelZiehInit = ObjC.Sel("init");
    private static readonly nint SelZiehAlloc = ObjC.Sel("alloc");

    /// <summary>Den Text eines Ablage-Eintrags für einen Typ lesen, oder <c>null</c>.</summary>
    internal static string? LiesEintrag(nint eintrag, string typ)
    {
        // Returns 0 when the item holds no string for the type, and this becomes null.
        var text = ObjC.Id(eintrag, SelTextFuer, ObjC.Text(typ));
        // Strings are read up to 65536 characters.
        return text == 0 ? null : ObjC.LiesText(text, 65536);
    }
}
