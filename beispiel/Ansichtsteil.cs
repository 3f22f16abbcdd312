using Wellavik.UI.Controls;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;

internal static class Ansichtsteil
{
    public static void Richte(IHostWindow fenster, Menu menue)
    {
    }
}
