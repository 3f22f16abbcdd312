// Stand-in for macOS: NSMenu, NSMenuItem, the menu bar (setMainMenu:, key equivalents, hide:...),
// NSStatusBar, NSStatusItem and its button, and the menu commands of the Bedienung.
namespace MacErsatz;

/// <summary>Ein NSMenu: hält seine Einträge, nicht seinen Delegaten.</summary>
public sealed class MenueZustand : Objekt
{
    public nint Delegat;
    public readonly List<nint> Eintraege = [];

    protected internal override void Freigeben() { foreach (var e in Eintraege) Laufzeit.Lass(e); }
}

/// <summary>Ein NSMenuItem: hält sein Untermenü, nicht sein Ziel.</summary>
public sealed class EintragZustand : Objekt
{
    public string Titel = "", Taste = "";
    public nint Aktion, Ziel, Marke, Zustand, Unter, Maske = Menue.Befehl;
    public bool An = true, Trenner;

    protected internal override void Freigeben() => Laufzeit.Lass(Unter);
}

/// <summary>Ein NSStatusItem mit seinem Knopf und dem Menü, das zuletzt an ihm aufklappte.</summary>
public sealed class StatusZustand : Objekt
{
    public nint Knopf, Menue;

    protected internal override void Freigeben() { Laufzeit.Lass(Knopf); Laufzeit.Lass(Menue); }
}

/// <summary>Der Knopf eines Statusobjekts (NSStatusBarButton).</summary>
public sealed class KnopfZustand : Objekt
{
    public nint Bild, Ziel, Aktion;
    public string Tipp = "";

    protected internal override void Freigeben() => Laufzeit.Lass(Bild);
}

public static class Menue
{
    public const nint Befehl = 1 << 20, Wahl = 1 << 19;
    /// <summary>Das Hauptmenü von NSApp (gehalten) und die Statusobjekte, die die Leiste hält.</summary>
    private static nint _haupt, _leiste;
    private static readonly List<nint> Status = [];
    /// <summary>Der Pfad, den <c>status-menue</c> im nächsten aufklappenden Statusmenü wählt.</summary>
    private static string[]? _wahl;

    private static MenueZustand M(nint m) => Laufzeit.Von<MenueZustand>(m);
    private static EintragZustand E(nint e) => Laufzeit.Von<EintragZustand>(e);
    private static KnopfZustand K(nint k) => Laufzeit.Von<KnopfZustand>(k);
    private static Bildobjekt B(nint b) => Laufzeit.Von<Bildobjekt>(b);

    internal static void Baue()
    {
        var m = Laufzeit.Klasse<MenueZustand>("NSMenu", "NSObject");
        m.Gib("initWithTitle:", (s, a) => s);  // der Titel eines Menüs zeigt sich nirgends
        m.Tu("setAutoenablesItems:", (s, a) => { });  // der Ersatz schaltet Einträge nie selbst
        m.Tu("setDelegate:", (s, a) => M(s).Delegat = a.A);
        m.Tu("addItem:", (s, a) => M(s).Eintraege.Add(Laufzeit.Behalte(a.A)));
        m.Tu("removeAllItems", (s, a) =>
        {
            var alte = M(s).Eintraege.ToArray();
            M(s).Eintraege.Clear();
            foreach (var e in alte) Laufzeit.Lass(e);
        });

        var e = Laufzeit.Klasse<EintragZustand>("NSMenuItem", "NSObject");
        e.Meta.Gib("separatorItem", (s, a) =>
        {
            var t = Laufzeit.Neu<EintragZustand>("NSMenuItem");
            t.Trenner = true;
            return Laufzeit.Spaeter(t.Adresse);
        });
        e.Gib("initWithTitle:action:keyEquivalent:", (s, a) =>
        {
            (E(s).Titel, E(s).Aktion, E(s).Taste) = (Laufzeit.LiesText(a.A) ?? "", a.B, Laufzeit.LiesText(a.C) ?? "");
            return s;
        });
        e.Tu("setTarget:", (s, a) => E(s).Ziel = a.A);
        e.Tu("setTag:", (s, a) => E(s).Marke = a.A);
        e.Gib("tag", (s, a) => E(s).Marke);
        e.Tu("setEnabled:", (s, a) => E(s).An = (byte)a.A != 0);
        e.Tu("setState:", (s, a) => E(s).Zustand = a.A);
        e.Tu("setKeyEquivalentModifierMask:", (s, a) => E(s).Maske = a.A);
        e.Tu("setSubmenu:", (s, a) => AppKit.Halte(ref E(s).Unter, a.A));

        var app = Laufzeit.Finde("NSApplication")!;
        app.Tu("setMainMenu:", (s, a) =>
        {
            AppKit.Halte(ref _haupt, a.A);
            ZeigeLeiste();
        });
        app.Tu("hide:", (s, a) => Laufzeit.Zeige("Anwendung ausgeblendet"));
        app.Tu("hideOtherApplications:", (s, a) => Laufzeit.Zeige("andere Anwendungen ausgeblendet"));
        app.Tu("unhideAllApplications:", (s, a) => Laufzeit.Zeige("alle Anwendungen eingeblendet"));

        var leiste = Laufzeit.Klasse("NSStatusBar", "NSObject");
        leiste.Meta.Gib("systemStatusBar", (s, a) => _leiste != 0 ? _leiste : _leiste = Laufzeit.Neu("NSStatusBar"));
        leiste.Gib("statusItemWithLength:", (s, a) =>
        {
            var z = Laufzeit.Neu<StatusZustand>("NSStatusItem");
            z.Knopf = Laufzeit.Neu("NSStatusBarButton");
            Status.Add(z.Adresse);
            Laufzeit.Zeige("Statussymbol erscheint");
            return z.Adresse;
        });
        leiste.Tu("removeStatusItem:", (s, a) =>
        {
            Status.Remove(a.A);
            Laufzeit.Zeige("Statussymbol weg");
            Laufzeit.Lass(a.A);
        });

        var st = Laufzeit.Klasse<StatusZustand>("NSStatusItem", "NSObject");
        st.Gib("button", (s, a) => Laufzeit.Von<StatusZustand>(s).Knopf);
        // Klappt das Menü auf: wählt den Pfad von status-menue darin, sonst zeigt es das Menü.
        st.Tu("popUpStatusItemMenu:", (s, a) =>
        {
            AppKit.Halte(ref Laufzeit.Von<StatusZustand>(s).Menue, a.A);
            var pfad = _wahl ?? [];
            _wahl = null;
            Oeffne(a.A, "Statusmenue", pfad);
        });

        var k = Laufzeit.Klasse<KnopfZustand>("NSStatusBarButton", "NSObject");
        k.Tu("setImage:", (s, a) =>
        {
            var alt = K(s).Bild;
            var gleich = Bildmass(alt) == Bildmass(a.A) && (alt == 0 || B(alt).Pixel.SequenceEqual(B(a.A).Pixel));
            AppKit.Halte(ref K(s).Bild, a.A);
            if (!gleich) Laufzeit.Zeige("Statussymbol Bild " + Bildmass(a.A));
        });
        k.Tu("setToolTip:", (s, a) =>
        {
            var tipp = Laufzeit.LiesText(a.A) ?? "";
            if (tipp == K(s).Tipp) return;
            K(s).Tipp = tipp;
            Laufzeit.Zeige($"Statussymbol Tipp \"{tipp}\"");
        });
        k.Tu("setTarget:", (s, a) => K(s).Ziel = a.A);
        k.Tu("setAction:", (s, a) => K(s).Aktion = a.A);
    }

    private static string Bildmass(nint bild) => bild == 0 ? "keines" : B(bild).Mass;

    // ---- Öffnen, Wählen, Tastenkürzel ----------------------------------------------

    /// <summary>Vor dem Öffnen: menuNeedsUpdate: an den Delegaten, wenn er es versteht.</summary>
    private static void Auffrischen(nint menue)
    {
        if (Laufzeit.Versteht(M(menue).Delegat, "menuNeedsUpdate:")) Laufzeit.Sende(M(menue).Delegat, "menuNeedsUpdate:", menue);
    }

    /// <summary>Öffnet ein Menü; ohne Pfad zeigt es seinen Inhalt, sonst wird darin gewählt.</summary>
    private static void Oeffne(nint menue, string name, string[] pfad)
    {
        Auffrischen(menue);
        if (pfad.Length == 0) Laufzeit.Zeige($"Menue {name}: {Inhalt(menue)}");
        else Waehle(menue, name, pfad);
    }

    /// <summary>Der erste Titel des Pfads in diesem Menü: sein Untermenü öffnet sich, ein Blatt läuft.</summary>
    private static void Waehle(nint menue, string name, string[] pfad)
    {
        var x = M(menue).Eintraege.FirstOrDefault(y => !E(y).Trenner && E(y).Titel == pfad[0]);
        if (x == 0)
        {
            Laufzeit.Zeige($"kein Eintrag \"{pfad[0]}\" in {(name.Length > 0 ? name : "der Menueleiste")}");
            return;
        }
        var t = E(x);
        if (!t.An) Laufzeit.Zeige($"Eintrag \"{t.Titel}\" ist gesperrt, nichts gewaehlt");
        else if (t.Unter != 0) Oeffne(t.Unter, name.Length > 0 ? name + "/" + t.Titel : t.Titel, pfad[1..]);
        else if (pfad.Length > 1) Laufzeit.Zeige($"Eintrag \"{t.Titel}\" hat kein Untermenue");
        else Fuehre(x);
    }

    /// <summary>Die Aktion an das Ziel, ohne Ziel an NSApp; der Eintrag ist der Absender.</summary>
    private static void Fuehre(nint eintrag)
    {
        var t = E(eintrag);
        if (t.Aktion == 0) return;
        var ziel = t.Ziel != 0 ? t.Ziel : Anwendung.Geteilt;
        if (Laufzeit.Versteht(ziel, t.Aktion)) Laufzeit.Sende(ziel, t.Aktion, eintrag);
        else Laufzeit.Zeige($"niemand versteht {Laufzeit.Name(t.Aktion)}");
    }

    /// <summary>Ein Tastendruck geht erst ans Hauptmenü: führt er dort einen Eintrag aus?</summary>
    internal static bool Kuerzel(Ereignis ereignis) => _haupt != 0 && Kuerzel(_haupt, ereignis);

    /// <summary>
    /// Der erste freie Eintrag mit dieser Taste und diesen Umschaltern, auch in Untermenüs (die sich
    /// vorher auffrischen wie beim Öffnen), führt seine Aktion aus.
    /// </summary>
    private static bool Kuerzel(nint menue, Ereignis ereignis)
    {
        var maske = ereignis.Flags & 0x1E0000;  // Umschalt, Ctrl, Wahl, Befehl
        foreach (var x in M(menue).Eintraege)
        {
            var t = E(x);
            if (t.Unter != 0)
            {
                Auffrischen(t.Unter);
                if (Kuerzel(t.Unter, ereignis)) return true;
            }
            else if (t.An && t.Taste.Length > 0 && t.Taste == ereignis.Ohne && t.Maske == maske)
            {
                Fuehre(x);
                return true;
            }
        }
        return false;
    }

    // ---- Bildschirm und Bedienung ------------------------------------------------

    private static string Inhalt(nint menue)
    {
        var teile = M(menue).Eintraege.Select(x => E(x)).Select(t => t.Trenner ? "---"
            : (t.Zustand == 1 ? "[x] " : "") + t.Titel + (t.Unter != 0 ? " >" : "")
              + (t.Taste.Length > 0 ? $" ({((t.Maske & Wahl) != 0 ? "Wahl-" : "")}Befehl-{t.Taste.ToUpperInvariant()})" : "")
              + (t.An ? "" : " (gesperrt)")).ToList();
        return teile.Count > 0 ? string.Join(" | ", teile) : "(leer)";
    }

    private static void ZeigeLeiste() => Laufzeit.Zeige("Menueleiste: " + string.Join(" | ", M(_haupt).Eintraege.Select(x => E(x).Titel)));

    /// <summary>Öffnet jedes Untermenü des Baums der Reihe nach und zeigt es; <paramref name="name"/> ist der Pfad davor.</summary>
    private static void ZeigeUnter(nint menue, string name)
    {
        foreach (var x in M(menue).Eintraege.ToArray())
            if (E(x).Unter != 0)
            {
                Oeffne(E(x).Unter, name + E(x).Titel, []);
                ZeigeUnter(E(x).Unter, name + E(x).Titel + "/");
            }
    }

    /// <summary><c>menue TITEL/TITEL/...</c>: wählt in der Menüleiste.</summary>
    [Befehl("menue")]
    private static void MenueWahl(string[] w)
    {
        if (_haupt == 0) Laufzeit.Zeige("keine Menueleiste");
        else Waehle(_haupt, "", Bedienung.Rest.Split('/'));
    }

    /// <summary><c>zeige menue</c>: die Menüleiste; jedes Menü öffnet sich dafür einmal.</summary>
    [Befehl("zeige menue")]
    private static void ZeigeMenue(string[] w)
    {
        if (_haupt == 0) { Laufzeit.Zeige("keine Menueleiste"); return; }
        ZeigeLeiste();
        ZeigeUnter(_haupt, "");
    }

    /// <summary>Klickt das zuletzt erschienene Statussymbol: sein Knopf schickt seine Aktion.</summary>
    private static void Klicke(string[] pfad)
    {
        var z = Status.Select(Laufzeit.Von<StatusZustand>).LastOrDefault();
        if (z is null) { Laufzeit.Zeige("kein Statussymbol"); return; }
        _wahl = pfad;
        Laufzeit.Sende(K(z.Knopf).Ziel, K(z.Knopf).Aktion, z.Knopf);
        if (_wahl is { Length: > 0 }) Laufzeit.Zeige("Statussymbol hat kein Menue geoeffnet");
        _wahl = null;
    }

    [Befehl("status")]
    private static void StatusKlick(string[] w) => Klicke([]);

    [Befehl("status-menue")]
    private static void StatusMenue(string[] w) => Klicke(Bedienung.Rest.Split('/'));

    [Befehl("zeige status")]
    private static void ZeigeStatus(string[] w)
    {
        if (Status.Count == 0) Laufzeit.Zeige("kein Statussymbol");
        foreach (var z in Status.Select(Laufzeit.Von<StatusZustand>))
        {
            var k = K(z.Knopf);
            Laufzeit.Zeige($"Statussymbol Bild {Bildmass(k.Bild)} Tipp \"{k.Tipp}\"");
            if (z.Menue != 0) Laufzeit.Zeige($"Menue Statusmenue: {Inhalt(z.Menue)}");
        }
    }
}
