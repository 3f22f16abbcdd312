using Wellavik.UI.Controls;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;

internal static class Eingabeteil
{
    public static void Richte(IHostWindow fenster)
    {
    }
}
