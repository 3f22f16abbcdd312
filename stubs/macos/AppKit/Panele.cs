// Stand-in for macOS: NSOpenPanel, NSSavePanel, UTType, printing, NSColorSampler.
namespace MacErsatz;

public static class Panele
{
    internal static void Baue()
    {
    }
}
