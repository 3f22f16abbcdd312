// Stand-in for macOS: first responder, mouse/key events, NSTextInputContext, NSCursor, NSImage.
namespace MacErsatz;

public static class Eingabe
{
    internal static void Baue()
    {
    }
}
