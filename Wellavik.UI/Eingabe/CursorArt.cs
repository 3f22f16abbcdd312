namespace Wellavik.UI.Eingabe;

/// <summary>Die Form eines Mauszeigers.</summary>
public enum CursorArt
{
    Pfeil,
    Text,
    Hand,
    Kreuz,
    Verboten,
    Greifen,
    GroesseNordSued,
    GroesseWestOst,
    /// <summary>Der Zeiger wird verborgen.</summary>
    Keiner,
}
