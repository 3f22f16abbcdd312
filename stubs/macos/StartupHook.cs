// Stand-in for macOS: the startup hook (DOTNET_STARTUP_HOOKS) that starts the stand-in before Main.

/// <summary>Übergibt libmacos.so die Funktionen der Laufzeit und baut die Klassen, ehe Main läuft.</summary>
internal static partial class StartupHook
{
    public static void Initialize()
    {
        MacErsatz.Laufzeit.Starte();
        BaueAppKit();
    }

    /// <summary>Baut die AppKit-Klassen; umgesetzt in AppKit/.</summary>
    static partial void BaueAppKit();
}
