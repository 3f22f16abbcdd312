using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.Barriere;

/// <summary>Ein unveränderlicher Schnappschuss des Barrierebaums.</summary>
public sealed class BarriereStand
{
    private readonly Dictionary<int, BarriereKnoten> _knoten;

    /// <summary>Ein Stand aus <paramref name="knoten"/>; der erste ist die Wurzel.</summary>
    /// <param name="fokusId">Der fokussierte Knoten; 0 = keiner.</param>
    public BarriereStand(IEnumerable<BarriereKnoten> knoten, int fokusId = 0)
    {
        var liste = knoten.ToArray();
        _knoten = liste.ToDictionary(k => k.Id);
        Wurzel = liste[0];
        FokusId = fokusId;
    }

    public BarriereKnoten Wurzel { get; }

    /// <summary>Die Kennung des fokussierten Knotens; 0 oder weniger = keiner.</summary>
    public int FokusId { get; }

    /// <summary>Der Knoten mit der Kennung, oder null, wenn der Stand ihn nicht kennt.</summary>
    public BarriereKnoten? Knoten(int id) => _knoten.GetValueOrDefault(id);

    /// <summary>
    /// Der tiefste Knoten unter dem Punkt (Inhaltskoordinaten, oben links): von der Wurzel abwärts das
    /// letzte, also oberste Kind, dessen Rechteck den Punkt enthält; ohne Treffer die Wurzel.
    /// </summary>
    public BarriereKnoten KnotenBei(Point punkt)
    {
        var k = Wurzel;
        while (Kind(k, punkt) is { } kind)
        {
            k = kind;
        }
        return k;
    }

    /// <summary>Die Stelle von <paramref name="k"/> unter den Kindern seines Elternknotens, oder -1.</summary>
    public int StelleImEltern(BarriereKnoten k) =>
        Knoten(k.ElternId) is { } eltern ? Array.IndexOf(eltern.Kinder, k.Id) : -1;

    private BarriereKnoten? Kind(BarriereKnoten k, Point p)
    {
        for (int i = k.Kinder.Length - 1; i >= 0; i--)
        {
            if (Knoten(k.Kinder[i]) is { Rechteck: var r } kind &&
                p.X >= r.X && p.X < r.X + r.Width && p.Y >= r.Y && p.Y < r.Y + r.Height)
            {
                return kind;
            }
        }
        return null;
    }
}
