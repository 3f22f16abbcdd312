using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Reiner Plan für das macOS-Statusobjekt: Menüstruktur, Bildmaß und
/// Umschaltertasten.
/// </summary>
internal static class MacTaskleistenplan
{
    /// <summary>
    /// Höhe des Statusbilds in Punkten (eine Viertelzoll auf AppKits 72-dpi-Grundmaß).
    /// </summary>
    public const double Hoehe = 18;

    /// <summary>
    /// Obergrenze der Bildbreite.
    /// </summary>
    public const double MaxBreite = 36;

    /// <summary>Länge `NSVariableStatusItemLength` für das Statusobjekt.</summary>
    public const double VariableLaenge = -1;

    /// <summary>Umschalterbit der Wahltaste.</summary>
    public const nuint Wahltaste = 524288;        // NSEventModifierFlagOption

    /// <summary>
    /// Umschalterbit der Befehlstaste.
    /// </summary>
    public const nuint Befehlstaste = 1048576;   // NSEventModifierFlagCommand

    /// <summary>
    /// Bildmaß in Punkten: feste Höhe, Breite nach dem Seitenverhältnis, begrenzt auf <see cref="MaxBreite"/>.
    /// </summary>
    public static (double Breite, double Hoehe) Bildmass(int pixelBreite, int pixelHoehe)
    {
        // Non-positive pixel sizes give a square 18 by 18 image and avoid dividing by zero.
        if (pixelBreite <= 0 || pixelHoehe <= 0)
            return (Hoehe, Hoehe);

        // Example: 64×32 pixels gives 18·64/32 = 36 points; 128×32 gives 72, clamped to 36; 1×100
        // gives 0.18, raised to 1.
        return (Math.Clamp(Hoehe * pixelBreite / pixelHoehe, 1, MaxBreite), Hoehe);
    }

    /// <summary>
    /// Only a checkable entry that is checked reports 1 (on); everything else reports 0.
    /// </summary>
    public static nint Zustand(NativerMenueeintrag e) => e.IsCheckable && e.IsChecked ? 1 : 0;
    public static string Titel(NativerMenueeintrag e) => e.Anzeige;

    /// <summary>Blattknoten ohne Kinder brauchen nur dann einen Ziel-Selektor.</summary>
    public static bool HatAktion(NativerMenueeintrag e) => !e.IstTrenner && e.Unter.Count == 0;

    /// <summary>Feste macOS-Anwendungsstruktur.</summary>
    public readonly record struct Anwendungseintrag(
        string Titel, string Selektor, string Taste, nuint Umschalter);
    /// <summary>
    /// Hiding the others takes Option plus Command, so both keys must be held with h.
    /// </summary>
    public static Anwendungseintrag[] Anwendungsmenue(string name) =>
    [
        new($"{name} ausblenden", "hide:", "h", Befehlstaste),
        new("Andere ausblenden", "hideOtherApplications:", "h", Wahltaste | Befehlstaste),
        new("Alle einblenden", "unhideAllApplications:", "", 0),
        new("", "", "", 0),
        new($"{name} beenden", "wellavikBeenden:", "q", Befehlstaste)
    ];

    /// <summary>Indizes der obersten Einträge mit Untermenü; Trenner zählen nicht.</summary>
    public static List<int> Leistenmenues(IReadOnlyList<NativerMenueeintrag> plan) =>
        [.. Enumerable.Range(0, plan.Count)
            .Where(i => !plan[i].IstTrenner && plan[i].Unter.Count > 0)];
}
