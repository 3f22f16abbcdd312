/*
 * Checks the dispatcher, the wake service and the exception trap across threads. Foreign threads
 * are run with Fremd and joined, so every assertion follows a finished step rather than a timing.
 */
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Threading;
using Xunit;

namespace Wellavik.UI.Tests.Framework;

/// <summary>Dispatcher, Weckdienst und Ausnahmefalle über Threads hinweg.</summary>
public class ThreadingTests
{
    [Fact]
    public void FortsetzungWecktUndKehrtZurueck()
    {
        // Kept so the end can check that disposing the dispatchers restores the thread's original
        // synchronization context.
        var vorher = SynchronizationContext.Current;
        var eigener = Environment.CurrentManagedThreadId;
        int geweckt = 0, wecker = 0, weiter = 0;
        var d = Dispatcher.Erzeuge();
        var quelle = new TaskCompletionSource();
        using (new Weckdienst(d, () => { wecker = Environment.CurrentManagedThreadId; geweckt++; }))
        {
            var lauf = Lauf();
            // The continuation of Lauf is posted to the dispatcher, not run on the foreign thread.
            // That wakes once, from the foreign thread, and nothing runs until Abarbeiten.
            Fremd(quelle.SetResult);
            Assert.Equal(1, geweckt);
            Assert.NotEqual(eigener, wecker);
            Assert.Equal(0, weiter);
            d.Abarbeiten();
            Assert.True(lauf.IsCompleted);
            Assert.Equal(eigener, weiter);
            // Queuing from the dispatcher's own thread is expected not to wake.
            d.Einreihen(() => { });
            Assert.Equal(1, geweckt);
        }
        // After the wake service is disposed, work queued from another thread no longer wakes.
        Fremd(() => d.Einreihen(() => { }));
        Assert.Equal(1, geweckt);

        var innen = Dispatcher.Erzeuge();
        // Disposing the outer dispatcher first leaves the inner one current. Only once both are
        // disposed is none current and the old context back.
        d.Dispose();
        Assert.Same(innen, Dispatcher.Aktuell);
        innen.Dispose();
        d.Dispose();
        Assert.Null(Dispatcher.Aktuell);
        Assert.Same(vorher, SynchronizationContext.Current);

        async Task Lauf()
        {
            await quelle.Task;
            weiter = Environment.CurrentManagedThreadId;
        }
    }

    [Fact]
    public void AbarbeitenLaesstNachEinemFehlerDenRestLiegen()
    {
        using var d = Dispatcher.Erzeuge();
        List<int> lauf = [];
        // The first item queues 3 while the queue runs, behind 2.
        d.Einreihen(() => { lauf.Add(1); d.Einreihen(() => lauf.Add(3)); });
        d.Einreihen(() => throw new InvalidOperationException());
        d.Einreihen(() => lauf.Add(2));
        // The exception stops the run after 1, leaving 2 and 3 queued. The next Abarbeiten runs
        // them in order.
        Assert.Throws<InvalidOperationException>(d.Abarbeiten);
        Assert.Equal([1], lauf);
        d.Abarbeiten();
        Assert.Equal([1, 2, 3], lauf);
    }

    [Fact]
    public void AusnahmefalleMerktUndWirftSpaeter()
    {
        var erste = new InvalidOperationException("a");
        List<int> erreicht = [];
        Action<int>? ereignis = null;
        ereignis += _ => throw erste;
        ereignis += erreicht.Add;
        // Each handler is called on its own: the first throws and is kept, and the second still
        // receives 7. A null event does nothing.
        Ausnahmefalle.Rufe(ereignis, 7);
        Ausnahmefalle.Rufe<int>(null, 8);
        Assert.Equal([7], erreicht);
        var geworfen = Assert.Throws<InvalidOperationException>(Ausnahmefalle.WirfAusstehende);
        Assert.Same(erste, geworfen);
        // The rethrown exception keeps the stack trace of its first throw inside this test.
        Assert.Contains(nameof(AusnahmefalleMerktUndWirftSpaeter), geworfen.StackTrace);
        // Nothing is pending any more, so this call does not throw.
        Ausnahmefalle.WirfAusstehende();

        Fremd(() => Ausnahmefalle.Merke(erste));
        var zweite = new TimeoutException();
        Ausnahmefalle.Merke(zweite);
        // Exceptions kept from another thread and from this one come back together, in order, as
        // one AggregateException.
        Assert.Equal([erste, zweite], Assert.Throws<AggregateException>(Ausnahmefalle.WirfAusstehende).InnerExceptions);
        Ausnahmefalle.WirfAusstehende();
    }

    /// <summary>Lässt <paramref name="arbeit"/> auf einem anderen Faden laufen und wartet auf sein Ende, nicht auf die Uhr.</summary>
    private static void Fremd(ThreadStart arbeit)
    {
        // Join waits for the thread to finish, so its effects are visible when Fremd returns.
        var faden = new Thread(arbeit);
        faden.Start();
        faden.Join();
    }
}
