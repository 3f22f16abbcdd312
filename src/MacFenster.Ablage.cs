using Wellavik.UI.Eingabe;

namespace Wellavik.UI.Hosts.MacOS;

public sealed partial class MacFenster
{
    /// <summary>Die Methoden der Ansicht als Ziehziel (NSDraggingDestination) und Ziehquelle (NSDraggingSource).</summary>
    internal static unsafe ObjCMethode[] ZiehMethoden() =>
    [
        new("draggingEntered:", "Q@:@", (nint)(delegate* unmanaged<nint, nint, nint, nuint>)&Betreten),
        new("draggingUpdated:", "Q@:@", (nint)(delegate* unmanaged<nint, nint, nint, nuint>)&Aktualisiert),
        new("draggingExited:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Verlassen),
        new("prepareForDragOperation:", "B@:@", (nint)(delegate* unmanaged<nint, nint, nint, byte>)&Vorbereiten),
        new("performDragOperation:", "B@:@", (nint)(delegate* unmanaged<nint, nint, nint, byte>)&Ablegen),
        // Required by NSDraggingSource; the dragging context is an NSInteger.
        new("draggingSession:sourceOperationMaskForDraggingContext:", "Q@:@q",
            (nint)(delegate* unmanaged<nint, nint, nint, nint, nuint>)&QuellMaske),
        new("draggingSession:endedAtPoint:operation:", "v@:@{CGPoint=dd}Q",
            (nint)(delegate* unmanaged<nint, nint, nint, CGPoint, nuint, void>)&SitzungEnde),
    ];

    /// <summary>
    /// Das Ablegen melden, mit den Daten; gelungen ist es, wenn das Ablageziel eine der Wirkungen
    /// annimmt, die die Quelle erlaubt.
    /// </summary>
    internal bool LegeAb(nint info)
    {
        var wirkung = MacZiehen.Wirkungen(ObjC.U(info, SelZiehMaske)) & (_ablageziel?.AblageWirkung ?? DragDropEffects.None);
        Gib(EingabeEreignis.Ablage(EingabeArt.Abgelegt, ZiehLage(info), LiesZiehdaten(info), wirkung, Umschalter(), Jetzt));
        return wirkung != DragDropEffects.None;
    }
}
