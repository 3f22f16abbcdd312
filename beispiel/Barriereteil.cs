using Wellavik.UI.Controls;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;

internal static class Barriereteil
{
    public static void Richte(IHostWindow fenster)
    {
    }
}
