namespace Wellavik.UI;

/// <summary>Ereignisse, die die ganze Anwendung betreffen.</summary>
public static class Anwendung
{
    /// <summary>Das System hat Adressen mit dem Programm geöffnet: Pfade bei Dateien, sonst die ganze Adresse.</summary>
    public static event Action<IReadOnlyList<string>>? AdressenGeoeffnet;

    /// <summary>
    /// Vom Host gerufen, wenn das System Adressen öffnet. Leere Einträge (auch null) fallen weg;
    /// bleibt keiner übrig, wird nichts gemeldet.
    /// </summary>
    public static void MeldeAdressen(IReadOnlyList<string> adressen)
    {
        List<string> gueltig = [.. adressen.Where(a => !string.IsNullOrEmpty(a))];
        if (gueltig.Count > 0)
        {
            AdressenGeoeffnet?.Invoke(gueltig);
        }
    }
}
