// Stand-in for macOS: NSMenu, NSMenuItem, NSStatusBar, NSStatusItem.
namespace MacErsatz;

public static class Menue
{
    internal static void Baue()
    {
    }
}
