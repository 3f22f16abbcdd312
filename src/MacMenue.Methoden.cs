namespace Wellavik.UI.Hosts.MacOS;

internal static partial class MacMenue
{
    /// <summary>Die Methoden der Menüziele: Wahl, Klick des Statusknopfs, Beenden und NSMenuDelegate.</summary>
    private static unsafe ObjCMethode[] ZielMethoden() =>
    [
        new("wellavikWahl:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Wahl),
        new("wellavikKlick:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Klick),
        new("wellavikBeenden:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Beenden),
        new("menuNeedsUpdate:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&Auffrischen),
    ];
}
