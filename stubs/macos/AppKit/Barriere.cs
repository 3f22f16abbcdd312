// Stand-in for macOS: accessibility. NSAccessibilityElement, the accessibility setters of NSWindow, the
// notifications as screen lines, the role descriptions, and the screen reader of the Bedienung, which walks
// the element tree from the front window's content view.
using System.Text;
using System.Text.RegularExpressions;

namespace MacErsatz;

/// <summary>
/// Imitates macOS accessibility for the Bedienung: it adds NSAccessibilityElement and two
/// accessibility setters of NSWindow, turns posted notifications and role descriptions into text,
/// and provides the commands vorlesen, vorlesen-druecke and vorlesen-wert. The screen reader starts
/// at the front window's content view and walks accessibilityChildren depth first, asking each
/// element only for selectors it responds to.
/// </summary>
public static unsafe class Barriere
{
    internal static void Baue()
    {
        // Die Oberklasse der Elemente des Projekts: alloc, init und die Zählung kommen von NSObject.
        Laufzeit.Klasse("NSAccessibilityElement", "NSObject");
        var f = Laufzeit.Finde("NSWindow")!;
        f.Tu("setAccessibilitySubrole:", (s, a) => Fenster.Zeile(Fenster.Von(s), "Unterrolle " + Laufzeit.LiesText(a.A)));
        f.Tu("setAccessibilityModal:", (s, a) => Fenster.Zeile(Fenster.Von(s), (byte)a.A != 0 ? "modal" : "nicht modal"));
    }

    /// <summary>NSAccessibilityPostNotification[WithUserInfo]: Name, Element und der angesagte Text mit Priorität.</summary>
    internal static void Poste(nint element, nint name, nint info)
    {
        // Unlike AppKit, which hands the notification to assistive applications, this stub only
        // writes it as a screen line; with user info it reads just the announcement and priority
        // keys.
        var z = $"Barriere-Mitteilung {Laufzeit.LiesText(name)} an {Beschreibe(element)}";
        if (info != 0)
        {
            var text = Laufzeit.Sende(info, "objectForKey:", Laufzeit.Text("AXAnnouncementKey"));
            var prio = Laufzeit.Sende(info, "objectForKey:", Laufzeit.Text("AXPriorityKey"));
            z += $": \"{Laufzeit.LiesText(text)}\" Prioritaet {AppKit.Z(Laufzeit.Von<Zahlwert>(prio).Wert)}";
        }
        Laufzeit.Zeige(z);
    }

    private static readonly Dictionary<string, string> Beschreibungen = new()
    {
        ["AXStaticText"] = "text", ["AXToggle"] = "toggle button", ["AXTabButton"] = "tab",
        ["AXSearchField"] = "search text field", ["AXApplicationStatus"] = "status", ["AXApplicationAlert"] = "alert",
    };

    /// <summary>
    /// NSAccessibilityRoleDescription: die Unterrolle, sonst die Rolle, in Wörtern ohne „AX“
    /// („AXCheckBox“ → „check box“), bis auf die paar abweichenden der Tabelle.
    /// </summary>
    internal static nint Beschreibung(nint rolle, nint unterrolle)
    {
        // Unlike AppKit, which takes descriptions from its localized tables, this stub builds
        // English words from the name itself, a subrole winning over the role, except for the six
        // roles in the table.
        var r = Laufzeit.LiesText(unterrolle) ?? Laufzeit.LiesText(rolle) ?? "";
        return Laufzeit.Text(Beschreibungen.GetValueOrDefault(r)
            ?? Regex.Replace(r.StartsWith("AX") ? r[2..] : r, "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant());
    }

    // ---- der Bildschirmleser -----------------------------------------------------

    private static nint Frage(nint e, string sel) => Laufzeit.Versteht(e, sel) ? Laufzeit.Sende(e, sel) : 0;
    private static bool Ist(nint e, string sel) => Laufzeit.Versteht(e, sel) && Laufzeit.SendeJa(e, sel);
    private static string? Text(nint e, string sel) => Laufzeit.LiesText(Frage(e, sel));

    private static IReadOnlyList<nint> Liste(nint e, string sel)
        => Frage(e, sel) is var f and not 0 ? Laufzeit.Eintraege(f) : [];

    private static Bereich Spanne(nint e, string sel)
    {
        if (!Laufzeit.Versteht(e, sel)) return default;
        var s = Laufzeit.Sel(sel);
        return ((delegate* unmanaged<nint, nint, Bereich>)Laufzeit.Imp(e, s))(e, s);
    }

    /// <summary>Ein Element als Rolle und Name; die Inhaltsansicht als „Ansicht“.</summary>
    private static string Beschreibe(nint e)
    {
        if (Laufzeit.Von(e) is AnsichtZustand) return "Ansicht";
        if (!Laufzeit.Versteht(e, "accessibilityRole")) return Laufzeit.Klassenname(e);
        var name = Text(e, "accessibilityLabel");
        return Text(e, "accessibilityRole") + (name is null ? "" : $" \"{name}\"");
    }

    private static string Wert(nint w) => Laufzeit.Von(w) switch
    {
        Zahlwert z => AppKit.Z(z.Wert),
        Zeichenkette t => $"\"{t.Wert}\"",
        _ => "-",
    };

    private static string Namen(IReadOnlyList<nint> elemente)
        => string.Join(" ", elemente.Select(e => $"\"{Text(e, "accessibilityLabel")}\""));

    /// <summary>Eine Zeile je Element, eingerückt nach der Tiefe, dann seine Kinder.</summary>
    private static void Lies(nint e, FensterZustand f, int tiefe)
    {
        var z = new StringBuilder(new string(' ', 2 * tiefe)).Append(Text(e, "accessibilityRole"));
        if (Text(e, "accessibilitySubrole") is { } unter) z.Append('/').Append(unter);
        z.Append($" ({Text(e, "accessibilityRoleDescription")}) \"{Text(e, "accessibilityLabel")}\"");
        if (Frage(e, "accessibilityValue") is var w and not 0) z.Append(" Wert ").Append(Wert(w));
        var (von, bis) = (Frage(e, "accessibilityMinValue"), Frage(e, "accessibilityMaxValue"));
        if (von != 0 && bis != 0 && Wert(von) != Wert(bis)) z.Append($" von {Wert(von)} bis {Wert(bis)}");
        if (!Ist(e, "isAccessibilityEnabled")) z.Append(" gesperrt");
        if (Ist(e, "isAccessibilityFocused")) z.Append(" fokussiert");
        if (Ist(e, "isAccessibilitySelected")) z.Append(" gewaehlt");
        if (Ist(e, "isAccessibilityExpanded")) z.Append(" aufgeklappt");
        if (Laufzeit.Versteht(e, "accessibilityFrame"))
        {
            var s = Laufzeit.Sel("accessibilityFrame");
            var r = ((delegate* unmanaged<nint, nint, Rechteck>)Laufzeit.Imp(e, s))(e, s);
            z.Append(" bei " + Fenster.Text(f, r with { X = r.X - f.Rahmen.X, Y = r.Y - f.Rahmen.Y }));
        }
        if (Frage(e, "accessibilityRowCount") is > 0 and var zeilen)
            z.Append($" Zeilen({zeilen}) {Namen(Liste(e, "accessibilityRows"))}");
        if (Liste(e, "accessibilityColumnHeaderUIElements") is { Count: > 0 } koepfe)
            z.Append($" Spaltenkoepfe({Frage(e, "accessibilityColumnCount")}) {Namen(koepfe)}");
        foreach (var (art, sel) in new[] { ("Zeile", "accessibilityRowIndexRange"), ("Spalte", "accessibilityColumnIndexRange") })
        {
            var b = Spanne(e, sel);
            if (b.Laenge > 0) z.Append($" {art} {b.Anfang}{(b.Laenge > 1 ? $"-{b.Anfang + b.Laenge - 1}" : "")}");
        }
        Laufzeit.Zeige(z.ToString());
        foreach (var k in Liste(e, "accessibilityChildren")) Lies(k, f, tiefe + 1);
    }

    /// <summary>Das erste Element unter <paramref name="e"/>, dessen Name <paramref name="name"/> ist, oder 0.</summary>
    private static nint Finde(nint e, string name)
    {
        foreach (var k in Liste(e, "accessibilityChildren"))
        {
            if (Text(k, "accessibilityLabel") == name) return k;
            if (Finde(k, name) is var t and not 0) return t;
        }
        return 0;
    }

    /// <summary>Das vorderste Fenster mit Inhaltsansicht, oder eine Zeile, dass es keines gibt.</summary>
    private static FensterZustand? Vorne()
    {
        if (Fenster.Vorderstes is { Inhalt: not 0 } f) return f;
        Laufzeit.Zeige("Vorlesen: kein Fenster");
        return null;
    }

    private static void MitElement(string name, Action<nint> tu)
    {
        if (Vorne() is not { } f) return;
        if (Finde(f.Inhalt, name) is var e and not 0) tu(e);
        else Laufzeit.Zeige($"Vorlesen: kein Element \"{name}\"");
    }

    [Befehl("vorlesen")]
    private static void Vorlesen(string[] w)
    {
        if (Vorne() is not { } f) return;
        var v = f.Inhalt;
        if (!Ist(v, "isAccessibilityElement"))
        {
            Laufzeit.Zeige($"Vorlesen: Fenster {f.Nummer} hat kein Element");
            return;
        }
        var kinder = Liste(v, "accessibilityChildren");
        Laufzeit.Zeige($"Vorlesen: Fenster {f.Nummer} {Text(v, "accessibilityRole")}, {kinder.Count} Kinder");
        foreach (var k in kinder) Lies(k, f, 1);
    }

    [Befehl("vorlesen-druecke")]
    private static void Druecke(string[] w) => MitElement(Bedienung.Rest, e =>
    {
        Laufzeit.Zeige("Vorlesen: druecke " + Beschreibe(e));
        if (!Ist(e, "accessibilityPerformPress")) Laufzeit.Zeige("Vorlesen: nicht gedrueckt");
    });

    /// <summary><c>vorlesen-wert NAME WERT</c>: eine Zahl, wenn der Wert jetzt eine ist, sonst ein Text.</summary>
    [Befehl("vorlesen-wert")]
    private static void SetzeWert(string[] w) => MitElement(w[0], e =>
    {
        var text = Bedienung.Rest[w[0].Length..].Trim();
        if (!Laufzeit.Versteht(e, "setAccessibilityValue:"))
        {
            Laufzeit.Zeige($"Vorlesen: {Beschreibe(e)} nimmt keinen Wert");
            return;
        }
        nint neu = Laufzeit.Text(text);
        if (Laufzeit.Von(Frage(e, "accessibilityValue")) is Zahlwert)
        {
            var z = Laufzeit.Neu<Zahlwert>("NSNumber");
            z.Wert = AppKit.Zahl(text);
            neu = Laufzeit.Spaeter(z.Adresse);
        }
        Laufzeit.Zeige($"Vorlesen: setze {Beschreibe(e)} auf {Wert(neu)}");
        Laufzeit.Sende(e, "setAccessibilityValue:", neu);
    });
}
