namespace Wellavik.UI.Graphics;

/// <summary>
/// Platzhalter: Der macOS-Host importiert diesen Namensraum (MacAdressen.cs), braucht aber keinen Typ daraus.
/// Ein Namensraum ohne Typ ist in einer anderen Assembly nicht sichtbar.
/// </summary>
internal static class Grafik;
