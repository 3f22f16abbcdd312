using Wellavik.UI.Hosts.MacOS;
using Xunit;

// Die Läufe auf dem Stand-in für macOS teilen sich den Prozess; alle Tests laufen nacheinander.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wellavik.UI.Tests.Jobs;

public static class Ersatz
{
    /// <summary>
    /// Startet den echten <see cref="MacHost"/> mit <paramref name="start"/> und der Bedienung; gibt
    /// zurück, was der Stand-in und das Programm ausgegeben haben, sobald das letzte Fenster zu ist.
    /// </summary>
    public static string Lauf(string bedienung, Action<MacHost> start)
    {
        // Der Testthread gilt als Hauptthread (MacRegeln.IstHauptthread ist für Tests austauschbar).
        MacRegeln.IstHauptthread = () => true;
        Environment.SetEnvironmentVariable("MACOS_BEDIENUNG", null);
        var (ein, aus) = (Console.In, Console.Out);
        var text = new StringWriter();
        Console.SetIn(new StringReader(bedienung));
        Console.SetOut(text);
        try
        {
            var host = new MacHost();
            host.Starte(() => start(host));
        }
        finally
        {
            Console.SetIn(ein);
            Console.SetOut(aus);
        }
        return text.ToString();
    }
}
