using System.ComponentModel;
using Wellavik.UI.Controls;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>
/// Ein Fenster des Systems, in das das Programm ein Pixelbild zeichnet und aus dem es Eingaben
/// bekommt. Aufrufe nur auf dem Thread, der es angelegt hat; <see cref="IDisposable.Dispose"/> schließt es.
/// </summary>
public interface IHostWindow : IDisposable
{
    /// <summary>Pixel je geräteunabhängiger Einheit.</summary>
    double Skalierung { get; }

    /// <summary>Die Größe des Inhalts in geräteunabhängigen Einheiten.</summary>
    Size Groesse { get; }

    WindowState Zustand { get; }

    event Action<EingabeEreignis>? Eingabe;

    event Action<FensterAenderung>? Geaendert;

    /// <summary>Ein angefordertes Bild ist fällig; der Wert ist die Zeit in Millisekunden.</summary>
    event Action<long>? BildTakt;

    /// <summary>Der Benutzer will das Fenster schließen; <c>Cancel</c> hält es offen.</summary>
    event Action<CancelEventArgs>? SchliessenAngefragt;

    void Zeige();

    void SetzeTitel(string titel);

    void SetzeGroesse(Size groesse);

    void SetzeZustand(WindowState zustand);

    /// <summary>Ordnet das Fenster über einem anderen ein, oder löst es mit <c>null</c>.</summary>
    void SetzeBesitzer(IHostWindow? besitzer);

    /// <summary>Ein gesperrtes Fenster meldet keine Eingaben.</summary>
    void Sperre(bool gesperrt);

    void Aktiviere();

    /// <summary>Fordert ein Bild an: beim nächsten Takt kommt <see cref="BildTakt"/>.</summary>
    void FordereBildAn();

    /// <summary>Zeigt die Fläche; nur die geänderten Bereiche werden übertragen.</summary>
    void ZeigeBereiche(ReadOnlySpan<PixelRechteck> geaendert, PixelFlaeche flaeche);
}
