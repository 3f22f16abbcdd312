using Wellavik.UI.Themes;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>Ein Host für ein Wellavik-Programm: seine Ereignisschleife und das Aussehen des Systems.</summary>
public interface IWellavikHost
{
    /// <summary>Das Aussehen des Systems hat sich geändert.</summary>
    event Action<SystemDarstellung>? SystemDarstellungGeaendert;

    /// <summary>Das aktuelle Aussehen des Systems.</summary>
    SystemDarstellung LeseSystemDarstellung();

    /// <summary>
    /// Ruft <paramref name="anwendungsStart"/> und kehrt erst heim, wenn das letzte Fenster zu ist.
    /// </summary>
    void Starte(Action anwendungsStart);
}

/// <summary>Ein Host, der Fenster anlegt.</summary>
public interface IFensterHost
{
    /// <summary>Legt ein neues, noch verborgenes Fenster an.</summary>
    IHostWindow ErzeugeFenster(FensterOptionen optionen);
}
