// Stand-in for macOS: mouse, wheel and key events and their way to the view (NSEvent, sendEvent:, the
// first responder, the tracking area), the input method (interpretKeyEvents:, NSTextInputContext),
// NSCursor, and the input commands of the Bedienung.
namespace MacErsatz;

/// <summary>Ein NSCursor: wie der Zeiger aussieht.</summary>
public sealed class Zeigerobjekt : Objekt
{
    public string Name = "";
}

public static class Eingabe
{
    // Die Umschalter (NSEventModifierFlags) mit dem gerätenahen Bit ihrer linken Taste.
    private const nint Umschalt = 1 << 17 | 0x2, Ctrl = 1 << 18 | 0x1, Wahl = 1 << 19 | 0x20, Befehl = 1 << 20 | 0x8;
    private static readonly nint NichtGefunden = nint.MaxValue;

    /// <summary>Die Zeichen der Tasten nach ihrem Code (kVK_*, US-Belegung), ohne und mit Umschalt.</summary>
    private const string Klein = "asdfhgzxcv§bqweryt123465=97-80]ou[ip\rlj'k;\\,/nm.\t `",
                         Gross = "ASDFHGZXCV±BQWERYT!@#$^%+(&_*)}OU{IP\rLJ\"K:|<?NM>\t ~";
    private static readonly int[] FTasten = [122, 120, 99, 118, 96, 97, 98, 100, 101, 109, 103, 111];

    /// <summary>Die Nachricht an den Empfänger je Ereignisart.</summary>
    private static readonly Dictionary<nint, string> Nachrichten = new()
    {
        [1] = "mouseDown:", [2] = "mouseUp:", [3] = "rightMouseDown:", [4] = "rightMouseUp:", [5] = "mouseMoved:",
        [6] = "mouseDragged:", [7] = "rightMouseDragged:", [8] = "mouseEntered:", [9] = "mouseExited:",
        [10] = "keyDown:", [11] = "keyUp:", [12] = "flagsChanged:", [17] = "cursorUpdate:", [22] = "scrollWheel:",
        [25] = "otherMouseDown:", [26] = "otherMouseUp:", [27] = "otherMouseDragged:",
    };

    /// <summary>Was interpretKeyEvents: für Tasten ohne Text befiehlt.</summary>
    private static readonly Dictionary<char, string> Befehle = new()
    {
        ['\r'] = "insertNewline:", ['\t'] = "insertTab:", ['\x7f'] = "deleteBackward:", ['\x1b'] = "cancelOperation:",
        ['\uF700'] = "moveUp:", ['\uF701'] = "moveDown:", ['\uF702'] = "moveLeft:", ['\uF703'] = "moveRight:",
    };

    /// <summary>Das Fenster unter dem Zeiger und die Lage des Zeigers in dessen Fensterkoordinaten.</summary>
    private static FensterZustand? _ueber;
    private static Punkt _lage;
    private static nint _knoepfe, _umschalter, _aktuell, _zeiger, _kontext;
    /// <summary>Was das Eingabeverfahren gerade zusammensetzt.</summary>
    private static string _markiert = "";

    internal static void Baue()
    {
        var app = Laufzeit.Finde("NSApplication")!;
        app.Tu("sendEvent:", (s, a) => Stelle(a.A));
        app.Gib("currentEvent", (s, a) => _aktuell);

        var e = Laufzeit.Finde("NSEvent")!;
        e.Meta.Gib("pressedMouseButtons", (s, a) => _knoepfe);
        e.Meta.Gib("modifierFlags", (s, a) => _umschalter);
        e.Gib("buttonNumber", (s, a) => Von(s).Knopf);
        e.Gib("scrollingDeltaX", (s, a) => Von(s).Dx);
        e.Gib("scrollingDeltaY", (s, a) => Von(s).Dy);
        e.Gib("hasPreciseScrollingDeltas", (s, a) => Von(s).Fein);
        e.Gib("keyCode", (s, a) => Von(s).Code);
        e.Gib("characters", (s, a) => Laufzeit.Text(Von(s).Zeichen));
        e.Gib("charactersIgnoringModifiers", (s, a) => Laufzeit.Text(Von(s).Ohne));
        e.Gib("isARepeat", (s, a) => Von(s).Wiederholung);

        var f = Laufzeit.Finde("NSWindow")!;
        f.Tu("sendEvent:", (s, a) => Verteile(Fenster.Von(s), a.A));
        f.Gib("mouseLocationOutsideOfEventStream", (s, a) => _lage);

        Laufzeit.Klasse("NSTextInputContext", "NSObject").Tu("discardMarkedText", (s, a) =>
        {
            _markiert = "";
            Laufzeit.Zeige("Eingabemethode verworfen");
        });
        var r = Laufzeit.Finde("NSResponder")!;
        // Nur ein Client des Eingabeverfahrens hat einen Eingabekontext; alle teilen sich den einen.
        r.Gib("inputContext", (s, a) => !Laufzeit.Versteht(s, "setMarkedText:selectedRange:replacementRange:") ? 0
            : _kontext != 0 ? _kontext : _kontext = Laufzeit.Neu("NSTextInputContext"));
        r.Tu("interpretKeyEvents:", (s, a) =>
        {
            foreach (var x in Laufzeit.Eintraege(a.A)) Deute(s, Von(x).Zeichen);
        });

        var c = Laufzeit.Klasse<Zeigerobjekt>("NSCursor", "NSObject");
        foreach (var name in ("arrowCursor IBeamCursor pointingHandCursor crosshairCursor operationNotAllowedCursor " +
                 "openHandCursor resizeUpDownCursor resizeLeftRightCursor").Split(' '))
        {
            nint geteilt = 0;
            c.Meta.Gib(name, (s, a) =>
            {
                if (geteilt == 0) Laufzeit.Von<Zeigerobjekt>(geteilt = Laufzeit.Neu("NSCursor")).Name = name;
                return geteilt;
            });
        }
        c.Gib("initWithImage:hotSpot:", (s, a) =>
        {
            var b = Laufzeit.Von<Bildobjekt>(a.A);
            Laufzeit.Von<Zeigerobjekt>(s).Name = b.Pixel.All(p => p >> 24 == 0) ? "verborgen"
                : $"Bild {b.Mass} Hotspot {AppKit.Z(a.F0, a.F1)}";
            return s;
        });
        c.Tu("set", (s, a) => SetzeZeiger(s));
    }

    private static Ereignis Von(nint ereignis) => Laufzeit.Von<Ereignis>(ereignis);

    // ---- Zustellung ---------------------------------------------------------------

    /// <summary>
    /// sendEvent: von NSApp: merkt das Ereignis als das laufende und die gedrückten Knöpfe; ein
    /// Tastendruck mit Befehl geht erst ans Hauptmenü, sonst geht alles an sein Fenster. Andere Arten
    /// verpuffen, so das Anwendungsereignis (15), mit dem der Host seine Schleife anstößt.
    /// </summary>
    private static void Stelle(nint ereignis)
    {
        var z = Von(ereignis);
        if (!Nachrichten.ContainsKey(z.Typ)) return;
        AppKit.Halte(ref _aktuell, ereignis);
        if (z.Typ is 1 or 3 or 25) _knoepfe |= (nint)1 << (int)z.Knopf;
        if (z.Typ is 2 or 4 or 26) _knoepfe &= ~((nint)1 << (int)z.Knopf);
        if (z.Typ == 10 && (z.Flags & Menue.Befehl) != 0 && Menue.Kuerzel(z)) return;
        if (Fenster.Alle.FirstOrDefault(f => f.Nummer == z.Fensternummer) is { } fenster)
            Laufzeit.Sende(fenster.Adresse, "sendEvent:", ereignis);
    }

    /// <summary>
    /// sendEvent: des Fensters: Tasten an den ersten Responder, Betreten, Verlassen und Zeiger an die
    /// Besitzer der Verfolgungsbereiche, alles andere an die Inhaltsansicht (die Ansicht unter dem Zeiger).
    /// </summary>
    private static void Verteile(FensterZustand f, nint ereignis)
    {
        var z = Von(ereignis);
        var sel = Nachrichten[z.Typ];
        switch (z.Typ)
        {
            case 10 or 11 or 12:
                Laufzeit.Sende(Erster(f), sel, ereignis);
                break;
            case 8 or 9 or 17:
                foreach (var t in Ansicht.Von(f.Inhalt).Verfolgung.Select(Laufzeit.Von<Verfolgungsbereich>).ToArray())
                    if ((t.Optionen & (z.Typ == 17 ? 4 : 1)) != 0) Laufzeit.Sende(t.Besitzer, sel, ereignis);
                // Draußen zeigt wieder der Pfeil des Systems.
                if (z.Typ == 9) SetzeZeiger(Laufzeit.Sende(Laufzeit.Finde("NSCursor")!.Adresse, "arrowCursor"));
                break;
            case 5 when !f.MausBewegung:
                break;
            // Ein Klick in ein anderes Fenster holt es nach vorn; ihn selbst bekommt die Ansicht nur mit acceptsFirstMouse:.
            case 1 or 3 or 25 when Fenster.Vorderstes != f:
                Fenster.NachVorne(f);
                if (Laufzeit.SendeJa(f.Inhalt, "acceptsFirstMouse:", ereignis)) Laufzeit.Sende(f.Inhalt, sel, ereignis);
                break;
            default:
                Laufzeit.Sende(f.Inhalt, sel, ereignis);
                break;
        }
    }

    /// <summary>Der erste Responder: die Inhaltsansicht, wenn sie ihn sein will, sonst das Fenster.</summary>
    private static nint Erster(FensterZustand f)
        => f.Inhalt != 0 && Laufzeit.SendeJa(f.Inhalt, "acceptsFirstResponder") ? f.Inhalt : f.Adresse;

    // ---- Eingabeverfahren -----------------------------------------------------------

    /// <summary>
    /// interpretKeyEvents: für ein Zeichen: Tasten ohne Text werden Befehle; Text wird eingefügt oder,
    /// während das Eingabeverfahren zusammensetzt, dort angehängt. Funktionstasten tun nichts.
    /// </summary>
    private static void Deute(nint ansicht, string text)
    {
        if (text.Length == 0) return;
        if (Befehle.TryGetValue(text[0], out var befehl)) Laufzeit.Sende(ansicht, "doCommandBySelector:", Laufzeit.Sel(befehl));
        else if (text[0] is < '\uF700' or > '\uF8FF')
        {
            if (_markiert.Length > 0) Markiere(ansicht, _markiert + text);
            else Fuege(ansicht, text);
        }
    }

    /// <summary>Der markierte Text wird <paramref name="text"/>; das Kandidatenfenster steht an der Einfügemarke.</summary>
    private static unsafe void Markiere(nint ansicht, string text)
    {
        _markiert = text;
        var s = Laufzeit.Sel("setMarkedText:selectedRange:replacementRange:");
        ((delegate* unmanaged<nint, nint, nint, Bereich, Bereich, void>)Laufzeit.Imp(ansicht, s))(
            ansicht, s, Laufzeit.Text(text), new Bereich(text.Length, 0), new Bereich(NichtGefunden, 0));
        var k = Laufzeit.Sel("firstRectForCharacterRange:actualRange:");
        var r = ((delegate* unmanaged<nint, nint, Bereich, Bereich*, Rechteck>)Laufzeit.Imp(ansicht, k))(
            ansicht, k, new Bereich(0, text.Length), null);
        Laufzeit.Zeige($"Eingabemethode \"{text}\" Kandidaten bei {AppKit.Z(r.X, Schirm.Hoehe - r.Y)}");
    }

    private static unsafe void Fuege(nint ansicht, string text)
    {
        var s = Laufzeit.Sel("insertText:replacementRange:");
        ((delegate* unmanaged<nint, nint, nint, Bereich, void>)Laufzeit.Imp(ansicht, s))(
            ansicht, s, Laufzeit.Text(text), new Bereich(NichtGefunden, 0));
    }

    /// <summary>NSCursor set: eine Zeile, wenn sich der Zeiger ändert.</summary>
    private static void SetzeZeiger(nint zeiger)
    {
        if (zeiger == _zeiger) return;
        AppKit.Halte(ref _zeiger, zeiger);
        Laufzeit.Zeige("Zeiger " + Laufzeit.Von<Zeigerobjekt>(zeiger).Name);
    }

    // ---- Bedienung ----------------------------------------------------------------

    /// <summary>Reiht ein Ereignis für das Fenster ein, an der Lage des Zeigers, mit den gehaltenen Umschaltern.</summary>
    private static void Poste(FensterZustand f, nint art, Action<Ereignis>? fuelle = null)
    {
        var e = Laufzeit.Neu<Ereignis>("NSEvent");
        (e.Typ, e.Fensternummer, e.Lage, e.Flags) = (art, f.Nummer, _lage, _umschalter);
        fuelle?.Invoke(e);
        Anwendung.Stelle(e.Adresse);
        Laufzeit.Lass(e.Adresse);
    }

    /// <summary>Der Zeiger geht nach X,Y im Inhalt; kommt er über ein Fenster, betritt er es.</summary>
    private static void Hin(FensterZustand f, string[] w)
    {
        _lage = Fenster.AusBedienung(f, w);
        if (_ueber == f) return;
        if (_ueber != null) Poste(_ueber, 9);
        _ueber = f;
        Poste(f, 8);
        Poste(f, 17);
    }

    [Befehl("klick")]
    private static void Klick(string[] w)
    {
        Druecke(w);
        Lasse(w);
    }

    [Befehl("druecke")]
    private static void Druecke(string[] w) => Knopf(w, [1, 3, 25]);

    [Befehl("lasse")]
    private static void Lasse(string[] w) => Knopf(w, [2, 4, 26]);

    private static void Knopf(string[] w, nint[] arten) => Fenster.MitVorderstem(f =>
    {
        var k = w.Length < 3 ? 0 : w[2] == "rechts" ? 1 : w[2] == "mitte" ? 2 : throw new FormatException();
        Hin(f, w);
        Poste(f, arten[k], e => e.Knopf = k);
    });

    /// <summary><c>bewege X Y</c>: mit gedrücktem Knopf ein Ziehen.</summary>
    [Befehl("bewege")]
    private static void Bewege(string[] w) => Fenster.MitVorderstem(f =>
    {
        Hin(f, w);
        Poste(f, (_knoepfe & 1) != 0 ? 6 : (_knoepfe & 2) != 0 ? 7 : _knoepfe != 0 ? 27 : 5);
    });

    [Befehl("verlasse")]
    private static void Verlasse(string[] w)
    {
        if (_ueber != null) Poste(_ueber, 9);
        _ueber = null;
    }

    /// <summary><c>rad DX DY [fein]</c>: an der Lage des Zeigers.</summary>
    [Befehl("rad")]
    private static void Rad(string[] w) => Fenster.MitVorderstem(f =>
    {
        var (dx, dy) = (AppKit.Zahl(w[0]), AppKit.Zahl(w[1]));
        Poste(f, 22, e => (e.Dx, e.Dy, e.Fein) = (dx, dy, w.Length > 2 && w[2] == "fein"));
    });

    private static nint Maske(string[] w) => w.Aggregate((nint)0, (m, x) => m | x switch
    {
        "umschalt" => Umschalt, "ctrl" => Ctrl, "wahl" => Wahl, "befehl" => Befehl, _ => 0,
    });

    /// <summary>
    /// <c>taste NAME [umschalt] [ctrl] [wahl] [befehl] [wiederholt]</c>: drücken und loslassen, zu den
    /// gehaltenen Umschaltern; <c>wiederholt</c>: einmal mehr gedrückt, als Wiederholung.
    /// </summary>
    [Befehl("taste")]
    private static void Taste(string[] w)
    {
        var (code, zeichen) = Name(w[0]) ?? throw new FormatException();
        var flags = _umschalter | Maske(w[1..]);
        if ((flags & 1 << 17) != 0 && code < Gross.Length) zeichen = Gross[code];
        Fenster.MitVorderstem(f => Taste(f, code, zeichen, flags, w.Contains("wiederholt")));
    }

    private static (int, char)? Name(string n) => n switch
    {
        "enter" => (36, '\r'), "tab" => (48, '\t'), "leer" => (49, ' '), "zurueck" => (51, '\x7f'), "esc" => (53, '\x1b'),
        "links" => (123, '\uF702'), "rechts" => (124, '\uF703'), "unten" => (125, '\uF701'), "oben" => (126, '\uF700'),
        ['f', .. var z] when int.TryParse(z, out var i) && i is >= 1 and <= 12 => (FTasten[i - 1], (char)(0xF703 + i)),
        [var c] when Klein.IndexOf(c) is >= 0 and var k => (k, c),
        _ => null,
    };

    private static void Taste(FensterZustand f, int code, char zeichen, nint flags, bool wiederholt)
    {
        var text = zeichen.ToString();
        for (var i = 0; i <= (wiederholt ? 1 : 0); i++)
            Poste(f, 10, e => (e.Code, e.Zeichen, e.Ohne, e.Flags, e.Wiederholung) = (code, text, text, flags, i > 0));
        Poste(f, 11, e => (e.Code, e.Zeichen, e.Ohne, e.Flags) = (code, text, text, flags));
    }

    /// <summary><c>tippe TEXT</c>: jedes Zeichen mit seiner Taste, Großbuchstaben und Zeichen oben mit Umschalt.</summary>
    [Befehl("tippe")]
    private static void Tippe(string[] w) => Fenster.MitVorderstem(f =>
    {
        foreach (var c in Bedienung.Rest)
        {
            int code = Klein.IndexOf(c), gross = code < 0 ? Gross.IndexOf(c) : -1;
            if (code < 0 && gross < 0) Laufzeit.Zeige($"keine Taste fuer '{c}'");
            else Taste(f, Math.Max(code, gross), c, _umschalter | (gross >= 0 ? Umschalt : 0), false);
        }
    });

    /// <summary><c>umschalter [umschalt] [ctrl] [wahl] [befehl]</c>: genau diese sind jetzt gedrückt.</summary>
    [Befehl("umschalter")]
    private static void Umschalter(string[] w) => Fenster.MitVorderstem(f =>
    {
        var neu = Maske(w);
        foreach (var (bit, code) in new[] { (Umschalt, 56), (Ctrl, 59), (Wahl, 58), (Befehl, 55) })
            if ((neu & bit) != (_umschalter & bit))
            {
                _umschalter = _umschalter & ~bit | neu & bit;
                Poste(f, 12, e => e.Code = code);
            }
    });

    /// <summary><c>ime TEXT</c>: das Eingabeverfahren setzt TEXT zusammen (markierter Text).</summary>
    [Befehl("ime")]
    private static void Ime(string[] w) => Fenster.MitVorderstem(f =>
    {
        var v = Erster(f);
        if (Laufzeit.Sende(v, "inputContext") != 0) Markiere(v, Bedienung.Rest);
    });

    /// <summary><c>ime-fertig</c>: das Eingabeverfahren übergibt den zusammengesetzten Text.</summary>
    [Befehl("ime-fertig")]
    private static void ImeFertig(string[] w) => Fenster.MitVorderstem(f =>
    {
        var text = _markiert;
        _markiert = "";
        if (text.Length > 0) Fuege(Erster(f), text);
    });
}
