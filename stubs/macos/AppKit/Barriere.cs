// Stand-in for macOS: accessibility.
namespace MacErsatz;

public static class Barriere
{
    internal static void Baue()
    {
    }
}
