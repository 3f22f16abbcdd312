// Stand-in for macOS: AVPlayer, AVPlayerView, WKWebView.
namespace MacErsatz;

public static class Medien
{
    internal static void Baue()
    {
    }
}
