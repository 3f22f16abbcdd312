using System.Runtime.ExceptionServices;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>
/// Ausnahmen aus Rückrufen des Systems: dort dürfen sie nicht in den nativen Aufrufer laufen. Sie
/// werden gemerkt und später von der Schleife des Hosts auf dem verwalteten Stapel geworfen.
/// </summary>
public static class Ausnahmefalle
{
    private static readonly List<Exception> Ausstehend = [];

    /// <summary>Merkt eine Ausnahme; von jedem Thread aus.</summary>
    public static void Merke(Exception e)
    {
        lock (Ausstehend) Ausstehend.Add(e);
    }

    /// <summary>
    /// Wirft die gemerkten Ausnahmen und vergisst sie: eine mit ihrem ursprünglichen Stapel, mehrere
    /// zusammen als <see cref="AggregateException"/>.
    /// </summary>
    public static void WirfAusstehende()
    {
        Exception[] ausnahmen;
        lock (Ausstehend)
        {
            if (Ausstehend.Count == 0) return;
            ausnahmen = [.. Ausstehend];
            Ausstehend.Clear();
        }
        if (ausnahmen.Length == 1) ExceptionDispatchInfo.Throw(ausnahmen[0]);
        throw new AggregateException(ausnahmen);
    }

    /// <summary>
    /// Löst ein Ereignis aus: jeder Empfänger für sich, die Ausnahme eines Empfängers wird gemerkt und
    /// hält die übrigen nicht auf.
    /// </summary>
    public static void Rufe<T>(Action<T>? ereignis, T wert)
    {
        if (ereignis is null) return;
        foreach (var empfaenger in ereignis.GetInvocationList())
        {
            try { ((Action<T>)empfaenger)(wert); }
            catch (Exception e) { Merke(e); }
        }
    }
}
