// Stand-in for macOS: the Bedienung, what the user and the system do. Lines come from the file in
// MACOS_BEDIENUNG, else from standard input; NSApplication's nextEventMatchingMask:... runs them.
using System.Reflection;

namespace MacErsatz;

/// <summary>
/// Macht eine statische Methode <c>(string[] woerter)</c> zu einem Befehl der Bedienung. Der Name hat
/// ein Wort oder zwei (<c>"zeige fenster"</c>); die Methode bekommt die Wörter danach.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class BefehlAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public static class Bedienung
{
    public const double Takt = 1.0 / 60;
    private static StreamReader? _datei;
    private static int _takte;
    private static Dictionary<string, Action<string[]>>? _befehle;

    /// <summary>Alle Befehle dieser Bibliothek, gefunden an ihrem <see cref="BefehlAttribute"/>.</summary>
    private static Dictionary<string, Action<string[]>> Befehle => _befehle ??= typeof(Bedienung).Assembly.GetTypes()
        .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        .SelectMany(m => m.GetCustomAttributes<BefehlAttribute>().Select(b => (b.Name, m)))
        .ToDictionary(x => x.Name, x => x.m.CreateDelegate<Action<string[]>>());

    /// <summary>Der Text der laufenden Zeile nach dem Befehlsnamen, unverändert (für Befehle mit freiem Text).</summary>
    public static string Rest { get; private set; } = "";

    /// <summary>
    /// nextEventMatchingMask:...: ein eingereihtes Ereignis; sonst erst die Arbeit der Hauptschlange,
    /// dann ein fälliger Takt oder die nächste Zeile. Gibt danach das nächste Ereignis oder nil
    /// zurück, damit der Host nach jedem Schritt selbst arbeiten kann.
    /// </summary>
    internal static nint Naechstes()
    {
        var e = Anwendung.Nimm();
        if (e != 0) return e;
        Laufzeit.ArbeiteAb();
        if ((e = Anwendung.Nimm()) != 0) return e;
        if (_takte > 0)
        {
            _takte--;
            Laufzeit.Warte(Takt);
            Laufzeit.ArbeiteAb();
            Laufzeit.Takt(Takt);
        }
        else if (NaechsteZeile() is { } zeile)
        {
            Laufzeit.ImPool(() => Fuehre(zeile));
            _takte = Math.Max(_takte, 1);
        }
        else Ende();
        return Anwendung.Nimm();
    }

    /// <summary>
    /// Ein modaler Dialog (runModal, runOperation): führt die nächsten Zeilen selbst aus, bis er
    /// beantwortet ist oder die Zeilen aus sind.
    /// </summary>
    public static void Modal(Func<bool> beantwortet)
    {
        while (!beantwortet() && NaechsteZeile() is { } zeile) Laufzeit.ImPool(() => Fuehre(zeile));
    }

    /// <summary>
    /// Die nächste Zeile ohne Kommentar (<c>#</c> am Anfang oder nach Leerraum), oder null. Ohne
    /// MACOS_BEDIENUNG gilt das jeweilige Console.In (Tests setzen es mit Console.SetIn).
    /// </summary>
    private static string? NaechsteZeile()
    {
        _datei ??= Environment.GetEnvironmentVariable("MACOS_BEDIENUNG") is { Length: > 0 } pfad ? new StreamReader(pfad) : null;
        while ((_datei ?? Console.In).ReadLine() is { } zeile)
        {
            var k = zeile.TrimStart().StartsWith('#') ? 0 : zeile.IndexOf(" #");
            zeile = (k >= 0 ? zeile[..k] : zeile).Trim();
            if (zeile.Length > 0) return zeile;
        }
        return null;
    }

    private static void Fuehre(string zeile)
    {
        var w = zeile.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
        var n = w.Length > 1 && Befehle.ContainsKey(w[0] + " " + w[1]) ? 2 : 1;
        if (!Befehle.TryGetValue(string.Join(' ', w[..n]), out var befehl))
        {
            Laufzeit.Zeige("unbekannter Befehl: " + zeile);
            return;
        }
        Rest = zeile;
        for (var i = 0; i < n; i++) Rest = Rest[w[i].Length..].TrimStart();
        try { befehl(w[n..]); }
        catch (Exception x) when (x is FormatException or IndexOutOfRangeException or OverflowException)
        {
            Laufzeit.Zeige("Befehl nicht verstanden: " + zeile);
        }
    }

    /// <summary>
    /// Die Zeilen sind aus: jedes offene Fenster wird geschlossen wie mit seinem Schließknopf. Bleibt
    /// eines offen, endet der Prozess mit 1. Eine spätere Schleife liest die Bedienung von vorn.
    /// </summary>
    private static void Ende()
    {
        _datei?.Dispose();
        _datei = null;
        if (Fenster.Alle.Count == 0) Laufzeit.Stirb("Die Bedienung ist zu Ende, doch die Schleife wartet weiter", 1);
        Laufzeit.ImPool(() => { foreach (var f in Fenster.Alle.ToArray()) Fenster.FrageSchliessen(f); });
        if (Fenster.Alle.FirstOrDefault() is { } f)
            Laufzeit.Stirb($"Fenster {f.Nummer} \"{f.Titel}\" laesst sich nicht schliessen", 1);
    }

    /// <summary><c>warte N</c>: N Takte (mindestens einer).</summary>
    [Befehl("warte")]
    private static void Warte(string[] w) => _takte = w.Length > 0 ? int.Parse(w[0]) : 1;

    /// <summary><c>bildschirm DATEI.png</c>: was die Schicht des vordersten Fensters zeigt.</summary>
    [Befehl("bildschirm")]
    private static void Bildschirm(string[] w)
    {
        var v = Fenster.Vorderstes?.Inhalt ?? 0;
        var schicht = v == 0 ? 0 : Ansicht.Von(v).Schicht;
        var inhalt = schicht == 0 ? 0 : Laufzeit.Von<SchichtZustand>(schicht).Inhalt;
        if (inhalt == 0)
        {
            Laufzeit.Zeige("Bildschirm: kein Fenster zeigt etwas");
            return;
        }
        var bild = Laufzeit.Von<Bild>(inhalt);
        bild.SchreibePng(w[0]);
        Laufzeit.Zeige($"Bildschirm {w[0]} {bild.Breite}x{bild.Hoehe}");
    }
}
