/*
 * Translates Cocoa key codes, modifier flags, mouse button numbers and scroll deltas into the
 * framework's input types as pure functions of their arguments. Taste uses the typed character for
 * letters and falls back to the AusCode position table for everything else. UmschaltGedrueckt
 * decides through Seite whether a modifier key is down by combining the class bits with the left
 * and right device bits, and Gedrueckt builds a button set by running each mask bit through Knopf.
 */
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Plattform;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Übersetzung von Cocoa-Angaben in Kuonens Eingabemodell.
/// </summary>
internal static class MacEingabe
{
    /// <summary>
    /// Mausgeräte-Kennung. Cocoa liefert keine.
    /// </summary>
    public const uint MausId = 1;

    // Geräteunabhängige Markierungsbits (NSEventModifierFlags).
    public const ulong Feststell = 1UL << 16;   // NSEventModifierFlagCapsLock
    public const ulong Umschalt = 1UL << 17;    // NSEventModifierFlagShift
    public const ulong Ctrl = 1UL << 18;        // NSEventModifierFlagControl
    public const ulong Wahl = 1UL << 19;        // NSEventModifierFlagOption
    public const ulong Befehl = 1UL << 20;      // NSEventModifierFlagCommand

    /// <summary>
    /// Buchstaben folgen dem Text ohne Umschalt (also der Tastaturbelegung), alle übrigen Tasten
    /// dem Positionscode.
    /// </summary>
    public static Key Taste(ushort code, char ohneUmschalt)
    {
        // Relies on Key.A to Key.Z being consecutive, so 'q' gives Key.A + 16, which is Key.Q; the
        // letter follows the layout, not the physical position.
        if (ohneUmschalt is >= 'a' and <= 'z') return Key.A + (byte)(ohneUmschalt - 'a');
        // Uppercase letters give the same key as lowercase, so 'Q' and 'q' both yield Key.Q.
        if (ohneUmschalt is >= 'A' and <= 'Z') return Key.A + (byte)(ohneUmschalt - 'A');
        // Digits, punctuation and all non-character keys go by position, so their result does not
        // depend on the keyboard layout.
        return AusCode(code);
    }

    /// <summary>Positionscode (kVK_*) nach Wellavik-Taste.</summary>
    public static Key AusCode(ushort code) => code switch
    {
        0 => Key.A, 1 => Key.S, 2 => Key.D, 3 => Key.F, 4 => Key.H, 5 => Key.G, 6 => Key.Z, 7 => Key.X,
        8 => Key.C, 9 => Key.V, 10 => Key.OemBackslash, 11 => Key.B, 12 => Key.Q, 13 => Key.W, 14 => Key.E, 15 => Key.R,
        16 => Key.Y, 17 => Key.T, 18 => Key.D1, 19 => Key.D2, 20 => Key.D3, 21 => Key.D4, 22 => Key.D6, 23 => Key.D5,
        24 => Key.OemPlus, 25 => Key.D9, 26 => Key.D7, 27 => Key.OemMinus, 28 => Key.D8, 29 => Key.D0, 30 => Key.OemCloseBrackets,
        31 => Key.O, 32 => Key.U, 33 => Key.OemOpenBrackets, 34 => Key.I, 35 => Key.P, 36 => Key.Enter, 37 => Key.L, 38 => Key.J,
        39 => Key.OemQuotes, 40 => Key.K, 41 => Key.OemSemicolon, 42 => Key.OemPipe, 43 => Key.OemComma, 44 => Key.OemQuestion,
        45 => Key.N, 46 => Key.M, 47 => Key.OemPeriod, 48 => Key.Tab, 49 => Key.Space, 50 => Key.OemTilde, 51 => Key.Back,
        53 => Key.Escape, 54 => Key.RWin, 55 => Key.LWin, 56 => Key.LeftShift, 57 => Key.CapsLock, 58 => Key.LeftAlt,
        59 => Key.LeftCtrl, 60 => Key.RightShift, 61 => Key.RightAlt, 62 => Key.RightCtrl,
        64 => Key.F17, 65 => Key.Decimal, 67 => Key.Multiply, 69 => Key.Add, 71 => Key.NumLock,
        75 => Key.Divide, 76 => Key.Enter, 78 => Key.Subtract, 79 => Key.F18, 80 => Key.F19, 81 => Key.OemPlus,
        82 => Key.NumPad0, 83 => Key.NumPad1, 84 => Key.NumPad2, 85 => Key.NumPad3, 86 => Key.NumPad4, 87 => Key.NumPad5,
        88 => Key.NumPad6, 89 => Key.NumPad7, 90 => Key.F20, 91 => Key.NumPad8, 92 => Key.NumPad9,
        96 => Key.F5, 97 => Key.F6, 98 => Key.F7, 99 => Key.F3, 100 => Key.F8, 101 => Key.F9, 103 => Key.F11,
        105 => Key.F13, 106 => Key.F16, 107 => Key.F14, 109 => Key.F10, 110 => Key.Apps, 111 => Key.F12, 113 => Key.F15,
        114 => Key.Insert, 115 => Key.Home, 116 => Key.PageUp, 117 => Key.Delete, 118 => Key.F4, 119 => Key.End,
        120 => Key.F2, 121 => Key.PageDown, 122 => Key.F1, 123 => Key.Left, 124 => Key.Right, 125 => Key.Down, 126 => Key.Up,
        _ => Key.None,
    };

    /// <summary>
    /// Only shift, command, option and control are carried over; the caps lock bit has no
    /// ModifierKeys counterpart here. For example flags 0x120000 (shift and command) give Shift |
    /// Command.
    /// </summary>
    public static ModifierKeys Modifikatoren(ulong flags)
    {
        var m = ModifierKeys.None;
        if ((flags & Umschalt) != 0) m |= ModifierKeys.Shift;
        if ((flags & Befehl) != 0) m |= ModifierKeys.Command;
        if ((flags & Wahl) != 0) m |= ModifierKeys.Alt;
        if ((flags & Ctrl) != 0) m |= ModifierKeys.Control;
        return m;
    }

    /// <summary>
    /// Ob die Modifikatortaste des Positionscodes gedrückt ist; <c>null</c> für andere Tasten.
    /// Fehlen die gerätenahen Seitenbits, gilt jede Seite als gedrückt, solange das Klassenbit gesetzt ist.
    /// </summary>
    public static bool? UmschaltGedrueckt(ushort code, ulong flags) => code switch
    {
        56 => Seite(flags, Umschalt, NX_LEFTSHIFT, NX_RIGHTSHIFT, true),
        60 => Seite(flags, Umschalt, NX_LEFTSHIFT, NX_RIGHTSHIFT, false),
        55 => Seite(flags, Befehl, NX_LEFTCMD, NX_RIGHTCMD, true),
        54 => Seite(flags, Befehl, NX_LEFTCMD, NX_RIGHTCMD, false),
        58 => Seite(flags, Wahl, NX_LEFTALT, NX_RIGHTALT, true),
        61 => Seite(flags, Wahl, NX_LEFTALT, NX_RIGHTALT, false),
        59 => Seite(flags, Ctrl, NX_LEFTCTL, NX_RIGHTCTL, true),
        62 => Seite(flags, Ctrl, NX_LEFTCTL, NX_RIGHTCTL, false),
        57 => (flags & Feststell) != 0,
        _ => null,
    };

    /// <summary>Gerätenahe Seitenbits (Header IOKit/hidsystem/IOLLEvent.h).</summary>
    private const ulong NX_DEVICELALTKEYMASK = 0x0020, NX_DEVICELSHIFTKEYMASK = 0x0002,
                        NX_DEVICELCMDKEYMASK = 0x0008, NX_DEVICERALTKEYMASK = 0x0040,
                        NX_DEVICERSHIFTKEYMASK = 0x0004, NX_DEVICERCMDKEYMASK = 0x0010,
                        NX_DEVICELCTLKEYMASK = 0x0001, NX_DEVICERCTLKEYMASK = 0x2000;

    /// <summary>
    /// Side-specific names used by UmschaltGedrueckt, one pair per modifier class.
    /// </summary>
    private const ulong NX_LEFTSHIFT = NX_DEVICELSHIFTKEYMASK, NX_RIGHTSHIFT = NX_DEVICERSHIFTKEYMASK,
                        NX_LEFTCMD = NX_DEVICELCMDKEYMASK, NX_RIGHTCMD = NX_DEVICERCMDKEYMASK,
                        NX_LEFTALT = NX_DEVICELALTKEYMASK, NX_RIGHTALT = NX_DEVICERALTKEYMASK,
                        NX_LEFTCTL = NX_DEVICELCTLKEYMASK, NX_RIGHTCTL = NX_DEVICERCTLKEYMASK;

    private static bool Seite(ulong flags, ulong klasse, ulong linksBit, ulong rechtsBit, bool links)
    {
        // With the class bit clear the key counts as up, whatever the side bits say.
        if ((flags & klasse) == 0) return false;
        var seite = flags & (linksBit | rechtsBit);
        // If neither side bit is set, both sides count as pressed; otherwise only the side whose
        // bit is set does. With shift and the left side bit set (0x20002), code 56 reads true and
        // code 60 reads false.
        return seite == 0 || (seite & (links ? linksBit : rechtsBit)) != 0;
    }

    /// <summary>
    /// Cocoa-Tastennummer (buttonNumber) nach Wellavik-Zeigertaste.
    /// </summary>
    public static ZeigerTasten Knopf(long nummer) => nummer switch
    {
        0 => ZeigerTasten.Links,
        1 => ZeigerTasten.Rechts,
        2 => ZeigerTasten.Mitte,
        3 => ZeigerTasten.XButton1,
        4 => ZeigerTasten.XButton2,
        _ => ZeigerTasten.Keine,
    };

    /// <summary>
    /// Bitmaske der gedrückten Knöpfe (pressedMouseButtons) nach Zeigertasten.
    /// </summary>
    public static ZeigerTasten Gedrueckt(ulong maske)
    {
        // Scans the low 32 bits; bits 5 and above map to Keine in Knopf and add nothing, so a mask
        // of 0b101 gives Links | Mitte.
        var ergebnis = ZeigerTasten.Keine;
        for (var bit = 0; bit < 32; bit++)
            if ((maske & (1UL << bit)) != 0) ergebnis |= Knopf(bit);
        return ergebnis;
    }

    /// <summary>
    /// Scrolldeltas nach Rasten: präzise Deltas werden aus Einheiten umgerechnet, andere nur auf
    /// endliche Werte geprüft. Die waagrechte Richtung wird umgekehrt.
    /// </summary>
    public static (double X, double Y) Rad(double dx, double dy, bool praezise)
    {
        // Precise deltas are handed to RastenAusEinheiten for conversion, and the other deltas
        // keep their value, with NaN or infinity replaced by zero.
        var x = praezise ? Plattformmass.RastenAusEinheiten(dx) : Endlich(dx);
        var y = praezise ? Plattformmass.RastenAusEinheiten(dy) : Endlich(dy);
        // Only the horizontal value is negated, so non-precise deltas (3, -2) come back as (-3,
        // -2).
        return (-x, y);
    }

    private static double Endlich(double wert) => double.IsFinite(wert) ? wert : 0.0;
}
