using System.Globalization;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>Was sich an einem Fenster geändert hat.</summary>
public enum FensterAenderungsArt
{
    /// <summary>Das Fenster ist nach vorne gekommen und hat den Fokus.</summary>
    FensterGekommen,
    /// <summary>Das Fenster hat den Fokus abgegeben.</summary>
    FensterWeg,
    Geschlossen,
    GroesseGeaendert,
    SkalierungGeaendert,
    LageGeaendert,
    Minimiert,
    Maximiert,
    Vollbild,
    Wiederhergestellt,
}

/// <summary>Eine Änderung an einem Fenster, mit seiner Größe und Skalierung danach.</summary>
public sealed record FensterAenderung(FensterAenderungsArt Art, Size Groesse, double Skalierung)
{
    /// <summary>Etwa <c>GroesseGeaendert 800x600 @2</c>.</summary>
    public override string ToString()
        => string.Create(CultureInfo.InvariantCulture, $"{Art} {Groesse.Width}x{Groesse.Height} @{Skalierung}");
}
