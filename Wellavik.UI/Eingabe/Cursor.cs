using Wellavik.UI.Media;

namespace Wellavik.UI.Eingabe;

/// <summary>
/// Ein Mauszeiger: eine der Formen des Systems oder ein eigenes Bild mit seinem Hotspot in Pixeln,
/// von oben links gezählt.
/// </summary>
public sealed class Cursor
{
    /// <summary>Ein Zeiger in einer Form des Systems.</summary>
    public Cursor(CursorArt art) => Art = art;

    /// <summary>Ein Zeiger aus einem eigenen Bild.</summary>
    public Cursor(Bitmap bild, int hotspotX, int hotspotY) => (Bild, HotspotX, HotspotY) = (bild, hotspotX, hotspotY);

    public CursorArt Art { get; }

    /// <summary>Das eigene Bild, oder <c>null</c> für eine Form des Systems.</summary>
    public Bitmap? Bild { get; }

    public int HotspotX { get; }

    public int HotspotY { get; }
}
