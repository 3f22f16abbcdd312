// Stand-in for macOS: NSPasteboard, dragging in and out.
namespace MacErsatz;

public static class Ablage
{
    internal static void Baue()
    {
    }
}
