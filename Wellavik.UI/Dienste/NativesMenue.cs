using Wellavik.UI.Controls;

namespace Wellavik.UI.Dienste;

/// <summary>
/// Macht aus einem <see cref="Menu"/> den Plan für ein Menü des Systems. Jeder Eintrag trägt die Id seines
/// <see cref="MenuItem"/>; sie bleibt über Neuaufbauten gleich, so findet eine Wahl auch im neuen Plan ihren Eintrag.
/// </summary>
public static class NativesMenue
{
    /// <summary>Die obersten Einträge; ohne Menü eine leere Liste.</summary>
    public static IReadOnlyList<NativerMenueeintrag> Aus(Menu? menue) => menue is null ? [] : Aus(menue.Items);

    private static List<NativerMenueeintrag> Aus(List<MenuItem> eintraege) =>
        [.. eintraege.Select(e => new NativerMenueeintrag(e, e.IstTrenner ? [] : Aus(e.Items)))];

    /// <summary>Sucht den Eintrag mit der Id, auch in Untermenüs; null, wenn es keinen gibt.</summary>
    public static NativerMenueeintrag? Finde(IReadOnlyList<NativerMenueeintrag> plan, int id)
    {
        foreach (var eintrag in plan)
        {
            if (eintrag.Id == id)
            {
                return eintrag;
            }
            if (Finde(eintrag.Unter, id) is { } unter)
            {
                return unter;
            }
        }
        return null;
    }
}

/// <summary>Ein Eintrag im Plan: der Stand seines <see cref="MenuItem"/> beim Aufbau.</summary>
public sealed class NativerMenueeintrag
{
    private readonly MenuItem _quelle;

    internal NativerMenueeintrag(MenuItem quelle, IReadOnlyList<NativerMenueeintrag> unter)
    {
        _quelle = quelle;
        Id = quelle.Id;
        Anzeige = quelle.Header ?? "";
        IsEnabled = quelle.IsEnabled;
        IsCheckable = quelle.IsCheckable;
        IsChecked = quelle.IsChecked;
        IstTrenner = quelle.IstTrenner;
        Unter = unter;
    }

    public int Id { get; }

    public string Anzeige { get; }

    public bool IsEnabled { get; }

    public bool IsCheckable { get; }

    public bool IsChecked { get; }

    public bool IstTrenner { get; }

    public IReadOnlyList<NativerMenueeintrag> Unter { get; }

    /// <summary>
    /// Führt den Eintrag aus: ein ankreuzbarer Eintrag wechselt seinen Haken, dann läuft der Befehl.
    /// Ein Eintrag, der inzwischen gesperrt ist, tut nichts.
    /// </summary>
    public void Waehle()
    {
        if (!_quelle.IsEnabled || _quelle.IstTrenner)
        {
            return;
        }
        if (_quelle.IsCheckable)
        {
            _quelle.IsChecked = !_quelle.IsChecked;
        }
        _quelle.Command?.Invoke();
    }
}
