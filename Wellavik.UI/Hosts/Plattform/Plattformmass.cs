namespace Wellavik.UI.Hosts.Plattform;

/// <summary>Maße, die ein Host vom System bekommt, auf brauchbare Werte gebracht.</summary>
public static class Plattformmass
{
    /// <summary>
    /// Einheiten je Raste des Mausrads: eine Raste rollt gewöhnlich drei Textzeilen, bei etwa 13
    /// Einheiten Zeilenhöhe rund 40 Einheiten. So rollt eine Wischbewegung auf dem Trackpad den
    /// Inhalt etwa so weit, wie der Finger sich bewegt hat.
    /// </summary>
    private const double EinheitenJeRaste = 40;

    /// <summary>
    /// Eine Skalierung (Pixel je Einheit), die als Teiler taugt: nicht endliche Werte und solche bis 0
    /// werden 1, andere bleiben zwischen 0,25 und 8.
    /// </summary>
    public static double Begrenze(double skalierung)
        => double.IsFinite(skalierung) && skalierung > 0 ? Math.Clamp(skalierung, 0.25, 8) : 1;

    /// <summary>Ein genaues Rolldelta in Einheiten als Rasten, mit Vorzeichen; nicht endliche Werte werden 0.</summary>
    public static double RastenAusEinheiten(double einheiten)
        => double.IsFinite(einheiten) ? einheiten / EinheitenJeRaste : 0;
}
