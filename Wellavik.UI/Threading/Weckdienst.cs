namespace Wellavik.UI.Threading;

/// <summary>
/// Weckt die Schleife eines Dispatchers, wenn ein fremder Thread einen Auftrag einreiht:
/// <c>wecken</c> läuft dann auf diesem fremden Thread und muss selbst dafür sorgen, dass der
/// Thread des Dispatchers bald <see cref="Dispatcher.Abarbeiten"/> ruft.
/// </summary>
public sealed class Weckdienst : IDisposable
{
    private readonly Dispatcher? _dispatcher;
    private readonly Action _wecken;

    public Weckdienst(Dispatcher? dispatcher, Action wecken)
    {
        _dispatcher = dispatcher;
        _wecken = wecken;
        _dispatcher?.Eingereiht += _wecken;
    }

    public void Dispose() => _dispatcher?.Eingereiht -= _wecken;
}
