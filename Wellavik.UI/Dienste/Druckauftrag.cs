using Wellavik.UI.Media;
using Wellavik.UI.Raster;

namespace Wellavik.UI.Dienste;

/// <summary>Das Papier: Größe hochkant in Punkten (1/72 Zoll, A4 = 595 × 842) und ob quer gedruckt wird.</summary>
public sealed record Seiteneinrichtung(Size SeiteInPunkten, bool Quer = false);

/// <summary>Ein Druck: Titel, Papier und die fertig gezeichneten Seiten, die jeweils das ganze Blatt füllen.</summary>
public sealed class Druckauftrag(string titel, Seiteneinrichtung einrichtung, IReadOnlyList<PixelFlaeche> seiten)
{
    public string Titel { get; } = titel;

    public Seiteneinrichtung Einrichtung { get; } = einrichtung;

    public IReadOnlyList<PixelFlaeche> Seiten { get; } = seiten;
}

/// <summary>Druckt über den Druckdialog des Systems.</summary>
public interface IDruckdienst
{
    bool KannDrucken { get; }

    /// <summary>Wahr, wenn gedruckt wurde; falsch, wenn der Benutzer abbrach oder das Fenster zu ist.</summary>
    Task<bool> DruckeAsync(Druckauftrag auftrag, CancellationToken abbruch = default);
}
