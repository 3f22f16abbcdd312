namespace Wellavik.UI.Hosts.Barriere;

/// <summary>
/// Der Barrierebaum eines Fensters, wie das Programm ihn dem Host gibt. Er baut seinen Stand erst, wenn
/// die erste Hilfstechnik fragt (<see cref="Aktiviere"/>); bis dahin meldet er nichts.
/// </summary>
/// <param name="baue">Baut den aktuellen Stand.</param>
/// <param name="fuehreAus">Führt eine Aktion aus (Kennung, Aktion, zahl, zahl2, text); wahr, wenn sie ausgeführt wurde.</param>
public sealed class Barrierebaum(
    Func<BarriereStand> baue,
    Func<int, BarriereAktion, double, double, string?, bool> fuehreAus)
{
    /// <summary>Der aktuelle Stand; null, bis der Baum aktiviert ist.</summary>
    public BarriereStand? Stand { get; private set; }

    /// <summary>
    /// Neuer Stand und was sich geändert hat; auf dem Faden des Fensters. Der Empfänger darf die
    /// Ereignisse nicht über den Aufruf hinaus behalten.
    /// </summary>
    public event Action<BarriereStand, ReadOnlySpan<BarriereEreignis>>? Ereignisse;

    /// <summary>Baut den Stand beim ersten Aufruf und meldet die Wurzel; danach nichts.</summary>
    public void Aktiviere()
    {
        if (Stand is not null) return;
        Stand = baue();
        Ereignisse?.Invoke(Stand, [new BarriereEreignis(BarriereEreignisArt.WurzelGesetzt, Stand.Wurzel.Id)]);
    }

    /// <summary>Führt eine Aktion der Hilfstechnik am Knoten <paramref name="id"/> aus.</summary>
    public bool FuehreAus(int id, BarriereAktion aktion, double zahl, double zahl2, string? text) =>
        fuehreAus(id, aktion, zahl, zahl2, text);

    /// <summary>
    /// Meldet Änderungen: baut den Stand neu und gibt ihn mit den Ereignissen weiter. Vor der Aktivierung
    /// geschieht nichts.
    /// </summary>
    public void Melde(params ReadOnlySpan<BarriereEreignis> ereignisse)
    {
        if (Stand is null) return;
        Stand = baue();
        Ereignisse?.Invoke(Stand, ereignisse);
    }
}
