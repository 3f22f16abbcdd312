/*
 * Builds the method tables for two Objective-C classes, the view and the window delegate, as
 * ObjCMethode entries that each pair a selector name, its Objective-C type encoding and the
 * address of a static unmanaged callback. In the encodings, v is void, B a BOOL, @ an object, :
 * the selector, Q an unsigned integer and {…} a struct passed by value. Each encoding must match
 * the parameters and return type of its function pointer, or the native call reads the wrong
 * registers. Where one callback serves several selectors, its pointer is taken once and reused.
 */
namespace Wellavik.UI.Hosts.MacOS;

internal static partial class MacKlassen
{
    /// <summary>
    /// Die Methoden der Ansicht: Maus, Tasten, Erscheinung, Bildtakt und NSTextInputClient, der alle
    /// seine elf Methoden verlangt.
    /// </summary>
    private static unsafe ObjCMethode[] AnsichtMethoden()
    {
        // One pointer serves both isFlipped and acceptsFirstResponder: both take only self and
        // _cmd and return a BOOL, matching the delegate type (nint, nint) returning byte and the
        // encoding "B@:".
        var ja = (nint)(delegate* unmanaged<nint, nint, byte>)&Ja;
        // All twelve mouse selectors share this pointer: down, up and dragged for the left, right
        // and other buttons, plus moved, entered and exited. Each is "v@:@", so the callback gets
        // self, _cmd and the NSEvent, and any distinction between them has to come from the event
        // or the selector argument.
        var maus = (nint)(delegate* unmanaged<nint, nint, nint, void>)&Maus;
        // The NSTextInputClient entries pass NSRange and CGPoint by value and return NSRange or
        // CGRect, so their delegate types carry those structs directly. For example, markedRange
        // is "{_NSRange=QQ}@:", which matches delegate*<nint, nint, NSRange>.
        return
        [
            // Flipped: view coordinates run top-down, as LageIm and MacSystemansicht expect.
            new("isFlipped", "B@:", ja),
            new("acceptsFirstResponder", "B@:", ja),
            new("acceptsFirstMouse:", "B@:@", (nint)(delegate* unmanaged<nint, nint, nint, byte>)&JaMit),
            new("mouseDown:", "v@:@", maus),
            new("mouseUp:", "v@:@", maus),
            new("mouseDragged:", "v@:@", maus),
            new("rightMouseDown:", "v@:@", maus),
            new("rightMouseUp:", "v@:@", maus),
            new("rightMouseDragged:", "v@:@", maus),
            new("otherMouseDown:", "v@:@", maus),
            new("otherMouseUp:", "v@:@", maus),
            new("otherMouseDragged:", "v@:@", maus),
            new("mouseMoved:", "v@:@", maus),
            new("mouseEntered:", "v@:@", maus),
            new("mouseExited:", "v@:@", maus),
            new("cursorUpdate:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&ZeigerAktualisieren),
            new("scrollWheel:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Rad),
            new("keyDown:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&TasteAb),
            new("keyUp:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&TasteAuf),
            new("flagsChanged:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Umschalt),
            new("viewDidChangeEffectiveAppearance", "v@:", (nint)(delegate* unmanaged<nint, nint, void>)&Erscheinung),
            // Target of both the display link and the timer.
            new("wellavikTakt:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Takt),
            new("hasMarkedText", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&HatMarkierung),
            new("markedRange", "{_NSRange=QQ}@:", (nint)(delegate* unmanaged<nint, nint, NSRange>)&MarkierterBereich),
            new("selectedRange", "{_NSRange=QQ}@:", (nint)(delegate* unmanaged<nint, nint, NSRange>)&GewaehlterBereich),
            new("setMarkedText:selectedRange:replacementRange:", "v@:@{_NSRange=QQ}{_NSRange=QQ}",
                (nint)(delegate* unmanaged<nint, nint, nint, NSRange, NSRange, void>)&Markiere),
            new("unmarkText", "v@:", (nint)(delegate* unmanaged<nint, nint, void>)&Entmarkiere),
            new("validAttributesForMarkedText", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&KeineAttribute),
            new("attributedSubstringForProposedRange:actualRange:", "@@:{_NSRange=QQ}^{_NSRange=QQ}",
                (nint)(delegate* unmanaged<nint, nint, NSRange, NSRange*, nint>)&KeinText),
            new("insertText:replacementRange:", "v@:@{_NSRange=QQ}", (nint)(delegate* unmanaged<nint, nint, nint, NSRange, void>)&Fuege),
            new("characterIndexForPoint:", "Q@:{CGPoint=dd}", (nint)(delegate* unmanaged<nint, nint, CGPoint, nuint>)&KeinIndex),
            new("firstRectForCharacterRange:actualRange:", "{CGRect={CGPoint=dd}{CGSize=dd}}@:{_NSRange=QQ}^{_NSRange=QQ}",
                (nint)(delegate* unmanaged<nint, nint, NSRange, NSRange*, CGRect>)&CaretRechteck),
            // A no-op, so NSResponder does not beep for unhandled commands.
            new("doCommandBySelector:", "v@::", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Befehl),
        ];
    }

    /// <summary>Die Methoden des Fensterdelegaten (NSWindowDelegate).</summary>
    private static unsafe ObjCMethode[] DelegatMethoden()
    {
        // windowDidEnterFullScreen: and windowDidExitFullScreen: share this one pointer.
        var vollbild = (nint)(delegate* unmanaged<nint, nint, nint, void>)&Vollbild;
        // Every delegate method takes the NSNotification, or for windowShouldClose: the window, as
        // its one object argument. windowShouldClose: is the only entry that returns a BOOL; its
        // encoding is "B@:@", and the rest are "v@:@".
        return
        [
            new("windowShouldClose:", "B@:@", (nint)(delegate* unmanaged<nint, nint, nint, byte>)&SollSchliessen),
            new("windowWillClose:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Schliesst),
            new("windowDidResize:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Groesse),
            new("windowDidMove:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Bewegt),
            new("windowDidChangeBackingProperties:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Skalierung),
            new("windowDidBecomeKey:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Aktiviert),
            new("windowDidResignKey:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Deaktiviert),
            new("windowDidMiniaturize:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Minimiert),
            new("windowDidDeminiaturize:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Wiederhergestellt),
            // Both recompute the state from the style mask.
            new("windowDidEnterFullScreen:", "v@:@", vollbild),
            new("windowDidExitFullScreen:", "v@:@", vollbild),
        ];
    }
}
