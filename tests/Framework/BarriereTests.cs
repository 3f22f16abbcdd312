/*
 * Checks the accessibility state and tree on a small fixed set of nodes. Hit testing should pick
 * the deepest and topmost child. StelleImEltern should give a node's index in its parent's child
 * list, or -1. Barrierebaum should build a state and report events only once it has been
 * activated.
 */
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Media;
using Xunit;

namespace Wellavik.UI.Tests.Framework;

/// <summary>Stand und Baum der Barrierefreiheit.</summary>
public class BarriereTests
{
    /// <summary>1 mit den Kindern 2 (darin 4) und 3, das 2 teils überdeckt; 9 gibt es nicht.</summary>
    private static BarriereStand Stand() => new(
    [
        new BarriereKnoten { Id = 1, Kinder = [2, 9, 3], Rechteck = new Rect(0, 0, 100, 100) },
        new BarriereKnoten { Id = 2, ElternId = 1, Kinder = [4], Rechteck = new Rect(0, 0, 50, 50) },
        new BarriereKnoten { Id = 3, ElternId = 1, Rechteck = new Rect(25, 25, 50, 50) },
        new BarriereKnoten { Id = 4, ElternId = 2, Rechteck = new Rect(10, 10, 10, 10) },
        new BarriereKnoten { Id = 5, ElternId = 1 },
    ]);

    /// <summary>
    /// (30,30) lies in both 2 and 3, and 3 comes later in the children of 1, so it wins. (12,19.9)
    /// lies inside 4, which spans 10 to 20. (20,12) is just past the right edge of 4, so 2 is
    /// expected. (-1,5) lies outside every rectangle, and the root is still expected.
    /// </summary>
    [Theory]
    [InlineData(30, 30, 3)]
    [InlineData(12, 19.9, 4)]
    [InlineData(20, 12, 2)]
    [InlineData(-1, 5, 1)]
    public void KnotenBeiNimmtDasObersteTiefsteKind(double x, double y, int id)
        => Assert.Equal(id, Stand().KnotenBei(new Point(x, y)).Id);

    [Fact]
    public void StelleImEltern()
    {
        var stand = Stand();
        // 3 is at index 2 of [2, 9, 3], so the missing id 9 still takes a slot. 1 has no parent. 5
        // names 1 as its parent but is not in the child list of 1; both give -1.
        Assert.Equal([2, -1, -1], new[] { 3, 1, 5 }.Select(id => stand.StelleImEltern(stand.Knoten(id)!)));
    }

    [Fact]
    public void BaumMeldetErstNachDerAktivierung()
    {
        var gebaut = 0;
        List<string> gemeldet = [];
        // The action callback is never used here. The build callback counts how often a new state
        // is built.
        var baum = new Barrierebaum(() => { gebaut++; return Stand(); }, (_, _, _, _, _) => true);
        baum.Ereignisse += (stand, ereignisse) =>
        {
            foreach (var e in ereignisse) gemeldet.Add($"{e.Art} {e.Id} {stand.Wurzel.Id}");
        };
        baum.Melde(new BarriereEreignis(BarriereEreignisArt.FokusGesetzt, 3));
        // Before Aktiviere, Melde neither builds a state nor delivers anything.
        Assert.Equal((0, null), (gebaut, baum.Stand));
        baum.Aktiviere();
        baum.Aktiviere();
        baum.Melde(new BarriereEreignis(BarriereEreignisArt.FokusGesetzt, 3), new BarriereEreignis(BarriereEreignisArt.Verworfen, 4));
        Assert.Equal(2, gebaut);
        // Two builds are expected in all. WurzelGesetzt for root 1 comes before the reported
        // events, and every event arrives with a state whose root is 1.
        Assert.Equal(["WurzelGesetzt 1 1", "FokusGesetzt 3 1", "Verworfen 4 1"], gemeldet);
    }
}
