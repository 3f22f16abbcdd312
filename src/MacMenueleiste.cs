/*
 * Builds the application's main menu bar from a managed `Menu`. `Zeige` flattens the menu into a
 * plan, builds a new main menu with the application menu first and one top-level item per group,
 * installs it, and then releases the previous one. Each group submenu has the shared target as its
 * delegate and is recorded with its plan index. Asked to refresh, `Auffrischen` refills that
 * submenu from a newly built plan. `Waehle` finds the chosen entry by id in the current plan.
 */
using System.Runtime.Versioning;
using Wellavik.UI.Controls;
using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.MacOS;

/** Eine Menueleiste mit nativen `NSMenu`-Objekten. */
[SupportedOSPlatform("macos")]
internal sealed class MacMenueleiste : IMacMenuequelle, IDisposable
{
    private static readonly nint SelHaupt = ObjC.Sel("setMainMenu:");
    private static readonly nint SelLeere = ObjC.Sel("removeAllItems");
    private static readonly nint SelUnter = ObjC.Sel("setSubmenu:");
    private static readonly nint SelFuege = ObjC.Sel("addItem:");
    private static readonly nint SelMaske = ObjC.Sel("setKeyEquivalentModifierMask:");
    private static readonly nint SelAn = ObjC.Sel("setEnabled:");

    private readonly nint _anwendung;
    private readonly string _name;
    private readonly Action _beende;
    private nint _ziel;
    private nint _haupt;
    private Menu? _menue;
    /// <summary>
    /// Maps a group submenu pointer to its index in `_plan`. It is cleared on each `Zeige`, so
    /// submenus of an earlier bar are no longer refreshed.
    /// </summary>
    private readonly Dictionary<nint, int> _menues = [];

    private IReadOnlyList<NativerMenueeintrag> _plan = [];

    public MacMenueleiste(nint anwendung, string name, Action beende)
    {
        _anwendung = anwendung;
        _name = name;
        _beende = beende;
        _ziel = MacMenue.NeuesZiel(this);
    }

    public Menu? Menue => _menue;

    public void Zeige(Menu? menue)
    {
        _menue = menue;
        _menues.Clear();
        _plan = NativesMenue.Aus(menue);

        // The new bar is complete before it replaces the old one, which stays installed until
        // `setMainMenu:` runs.
        var haupt = MacMenue.NeuesMenue("", 0);
        if (haupt == 0) return;

        // Der erste Eintrag einer Menueleiste zeigt immer die Anwendung an - gleich mit welchem
        // Namen. Darum gehoert dort das Anwendungsmenue hin.
        Anwendungsmenue(haupt);

        // Der Eintrag selbst ohne Ziel und ohne Aktion; das Menue des Eintrags bekommt das Ziel
        // als Delegaten.
        foreach (var gruppe in MacTaskleistenplan.Leistenmenues(_plan))
        {
            var eintrag = _plan[gruppe];
            var titel = MacTaskleistenplan.Titel(eintrag);
            var punkt = MacMenue.NeuerEintrag(titel, 0, 0);
            var zweig = MacMenue.NeuesMenue(titel, _ziel);
            // A group whose item or submenu could not be created is left out of the bar.
            if (punkt != 0 && zweig != 0)
            {
                MacMenue.Fuelle(zweig, eintrag.Unter, _ziel);
                ObjC.VBool(punkt, SelAn, eintrag.IsEnabled ? (byte)1 : (byte)0);
                ObjC.V(punkt, SelUnter, zweig);
                ObjC.V(haupt, SelFuege, punkt);
                _menues[zweig] = gruppe;
            }
            ObjC.Frei(zweig);
            ObjC.Frei(punkt);
        }

        ObjC.V(_anwendung, SelHaupt, haupt);
        // The previous main menu is released only after the new one is installed.
        ObjC.Frei(_haupt);
        _haupt = haupt;
    }

    private void Anwendungsmenue(nint haupt)
    {
        var punkt = MacMenue.NeuerEintrag(_name, 0, 0);
        var menue = MacMenue.NeuesMenue(_name, 0);
        // If either object is missing, whatever was created is released and the bar gets no
        // application menu.
        if (punkt == 0 || menue == 0) { ObjC.Frei(punkt); ObjC.Frei(menue); return; }

        foreach (var eintrag in MacTaskleistenplan.Anwendungsmenue(_name))
        {
            // An empty selector marks a separator.
            if (eintrag.Selektor.Length == 0) { MacMenue.Trenner(menue); continue; }

            var unterpunkt = MacMenue.NeuerEintrag(eintrag.Titel, ObjC.Sel(eintrag.Selektor),
                eintrag.Selektor == "wellavikBeenden:" ? _ziel : 0, eintrag.Taste);
            if (unterpunkt == 0) continue;
            // The modifier mask is set only when nonzero; otherwise AppKit's default of Command
            // applies.
            if (eintrag.Umschalter != 0) ObjC.V(unterpunkt, SelMaske, (nint)eintrag.Umschalter);
            ObjC.V(menue, SelFuege, unterpunkt);
            ObjC.Frei(unterpunkt);
        }

        ObjC.V(punkt, SelUnter, menue);
        ObjC.V(haupt, SelFuege, punkt);
        ObjC.Frei(menue);
        ObjC.Frei(punkt);
    }

    // ------------------------------------------------------------------ Wirkung

    public void Waehle(int id)
    {
        // An id that is not in the current plan does nothing.
        NativesMenue.Finde(_plan, id)?.Waehle();
    }

    public void Auffrischen(nint menue)
    {
        if (!_menues.TryGetValue(menue, out var gruppe)) return;

        // A group is found only for menus registered by `Zeige`, which stores the `Menu` first.
        // The plan is rebuilt so the submenu shows the current state.
        _plan = NativesMenue.Aus(_menue!);
        ObjC.V(menue, SelLeere);
        // Gibt es die Gruppe nicht mehr, bleibt das Menue leer.
        if (gruppe < _plan.Count) MacMenue.Fuelle(menue, _plan[gruppe].Unter, _ziel);
    }

    /// <summary>
    /// Clicks carry no meaning for the menu bar.
    /// </summary>
    public void Klick() { }

    public void Beende() => _beende();

    public void Dispose()
    {
        _menues.Clear();
        ObjC.Frei(_haupt);
        _haupt = 0;
        MacMenue.Loese(_ziel);
        _ziel = 0;
    }
}
