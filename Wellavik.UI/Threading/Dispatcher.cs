using System.Collections.Concurrent;

namespace Wellavik.UI.Threading;

/// <summary>
/// Die Auftragsschlange eines Threads. Jeder Thread darf Aufträge einreihen; ausgeführt werden sie
/// auf dem Thread des Dispatchers, wenn seine Schleife <see cref="Abarbeiten"/> ruft. Solange er
/// besteht, ist er auch der <see cref="SynchronizationContext"/> seines Threads, so dass
/// Fortsetzungen nach <c>await</c> dorthin zurückkehren.
/// </summary>
public sealed class Dispatcher : IDisposable
{
    [ThreadStatic]
    private static Dispatcher? _aktuell;

    private readonly ConcurrentQueue<Action> _auftraege = new();
    private readonly int _thread = Environment.CurrentManagedThreadId;
    private readonly SynchronizationContext? _vorher = SynchronizationContext.Current;
    private readonly Kontext _kontext;

    private Dispatcher() => _kontext = new Kontext(this);

    /// <summary>Der Dispatcher des aktuellen Threads, oder <c>null</c>.</summary>
    public static Dispatcher? Aktuell => _aktuell;

    /// <summary>
    /// Nach dem Einreihen eines Auftrags von einem fremden Thread, auf diesem Thread gemeldet — damit
    /// eine wartende Schleife geweckt werden kann (<see cref="Weckdienst"/>).
    /// </summary>
    internal event Action? Eingereiht;

    /// <summary>Legt einen Dispatcher für den aktuellen Thread an und macht ihn zu dessen aktuellem.</summary>
    public static Dispatcher Erzeuge()
    {
        var dispatcher = new Dispatcher();
        _aktuell = dispatcher;
        SynchronizationContext.SetSynchronizationContext(dispatcher._kontext);
        return dispatcher;
    }

    /// <summary>Einen Auftrag einreihen; von jedem Thread aus.</summary>
    public void Einreihen(Action auftrag)
    {
        ArgumentNullException.ThrowIfNull(auftrag);
        _auftraege.Enqueue(auftrag);
        if (Environment.CurrentManagedThreadId != _thread) Eingereiht?.Invoke();
    }

    /// <summary>
    /// Die Aufträge ausführen, bis die Schlange leer ist, auch die dabei neu eingereihten. Wirft ein
    /// Auftrag, bleiben die übrigen für den nächsten Aufruf liegen.
    /// </summary>
    public void Abarbeiten()
    {
        while (_auftraege.TryDequeue(out var auftrag)) auftrag();
    }

    /// <summary>Gibt den Thread frei: er hat danach keinen Dispatcher und seinen früheren Kontext.</summary>
    public void Dispose()
    {
        if (_aktuell == this) _aktuell = null;
        if (SynchronizationContext.Current == _kontext) SynchronizationContext.SetSynchronizationContext(_vorher);
    }

    /// <summary>Reiht die Fortsetzungen von <c>await</c> in den Dispatcher ein.</summary>
    private sealed class Kontext(Dispatcher dispatcher) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => dispatcher.Einreihen(() => d(state));
    }
}
