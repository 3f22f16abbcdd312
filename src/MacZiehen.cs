using Wellavik.UI.Eingabe;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Die Ziehablage-Typen und die Umrechnung zwischen <c>NSDragOperation</c> und
/// <see cref="DragDropEffects"/>.
/// </summary>
internal static class MacZiehen
{
    public const nuint Keine = 0;
    public const nuint Kopieren = 1;
    public const nuint Verweisen = 2;
    public const nuint Allgemein = 4;
    public const nuint Bewegen = 16;

    /// <summary>Die Typen, die die Ansicht annimmt: genau die, die sie beim Ablegen liest.</summary>
    public static IEnumerable<string> Angemeldet { get; } =
        ["public.file-url", "public.url", "public.utf8-plain-text", "public.html"];

    /// <summary>Die Wirkungen einer Maske; Allgemein zählt als Kopieren.</summary>
    public static DragDropEffects Wirkungen(nuint maske) =>
        ((maske & (Kopieren | Allgemein)) != 0 ? DragDropEffects.Copy : DragDropEffects.None)
        | ((maske & Bewegen) != 0 ? DragDropEffects.Move : DragDropEffects.None)
        | ((maske & Verweisen) != 0 ? DragDropEffects.Link : DragDropEffects.None);

    /// <summary>Die Maske, die die Quelle erlaubt.</summary>
    public static nuint Maske(DragDropEffects wirkung) =>
        ((wirkung & DragDropEffects.Copy) != 0 ? Kopieren : Keine)
        | ((wirkung & DragDropEffects.Move) != 0 ? Bewegen : Keine)
        | ((wirkung & DragDropEffects.Link) != 0 ? Verweisen : Keine);

    /// <summary>Eine einzige Operation für das Ziel: Kopieren vor Bewegen vor Verweisen.</summary>
    public static nuint Operation(DragDropEffects wirkung) =>
        (wirkung & DragDropEffects.Copy) != 0 ? Kopieren
        : (wirkung & DragDropEffects.Move) != 0 ? Bewegen
        : (wirkung & DragDropEffects.Link) != 0 ? Verweisen
        : Keine;
}
