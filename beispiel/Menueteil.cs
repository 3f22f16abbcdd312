using Wellavik.UI.Controls;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Hosts.Plattform;

internal static class Menueteil
{
    public static void Richte(MacHost host, IHostWindow fenster, Menu menue)
    {
    }
}
