using Wellavik.UI.Controls;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>Die reine Zustandslogik des Wirts — ohne AppKit, also unter Windows prüfbar.</summary>
internal static class MacZustand
{
    /// <summary>NSWindowStyleMaskFullScreen, sagt AppKit von außen.</summary>
    public const nuint StilVollbild = 1u << 14;

    /// <summary>NSWindowCollectionBehaviorFullScreenPrimary: das Fenster kennt den Vollbildmodus.</summary>
    public const nint SammlungVollbildPrimaer = 1 << 7;

    /// <summary>Der Zustand aus dem Stilmaskenwort und der Zoomfrage.</summary>
    public static WindowState Aus(nuint stil, bool gezoomt)
    {
        // Fullscreen wins over zoom: a fullscreen window can also report zoomed, so the mask bit
        // is checked first.
        if ((stil & StilVollbild) != 0)
            return WindowState.Fullscreen;
        // Minimized is not derivable from the mask and zoom flag; it reaches the window through
        // the delegate callbacks instead.
        return gezoomt ? WindowState.Maximized : WindowState.Normal;
    }

    /// <summary>Ob zwischen einem gewünschten und dem tatsächlichen Vollbildzustand umzuschalten ist.</summary>
    public static bool Umschalten(WindowState ziel, bool vollbild) => (ziel == WindowState.Fullscreen) != vollbild;
}
