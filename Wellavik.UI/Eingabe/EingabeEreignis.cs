using System.Globalization;
using Wellavik.UI.Media;

namespace Wellavik.UI.Eingabe;

/// <summary>
/// Eine Eingabe, wie ein Host sie dem Programm meldet. Welche Angaben gefüllt sind, hängt von der
/// <see cref="Art"/> ab; die Fabriken unten füllen je ihre. Zeiten sind Millisekunden von
/// <see cref="Environment.TickCount64"/>.
/// </summary>
public sealed class EingabeEreignis
{
    private EingabeEreignis() { }

    public EingabeArt Art { get; private init; }

    /// <summary>Die Kennung des Zeigers (Zeiger und Rad).</summary>
    public uint ZeigerId { get; private init; }

    public ZeigerArt ZeigerArt { get; private init; }

    /// <summary>Die Lage in Inhaltskoordinaten, oben links (Zeiger, Rad, Ziehen).</summary>
    public Point Lage { get; private init; }

    /// <summary>Die nach dem Ereignis gedrückten Zeigertasten.</summary>
    public ZeigerTasten Gedrueckt { get; private init; }

    /// <summary>Die Zeigertaste, die sich geändert hat; <see cref="ZeigerTasten.None"/> beim Bewegen.</summary>
    public ZeigerTasten ZeigerTaste { get; private init; }

    /// <summary>Der Druck, 0 bis 1.</summary>
    public float Druck { get; private init; }

    /// <summary>Die Drehung des Rads in Rasten, waagrecht und senkrecht.</summary>
    public double DeltaX { get; private init; }

    public double DeltaY { get; private init; }

    /// <summary>Die Taste der Tastatur (TasteAb, TasteAuf).</summary>
    public Key Tastaturtaste { get; private init; }

    /// <summary>Ob die gehaltene Taste sich wiederholt.</summary>
    public bool Wiederholung { get; private init; }

    /// <summary>Der eingegebene Text, oder bei einer Komposition der ganze markierte Text.</summary>
    public string Text { get; private init; } = "";

    /// <summary>Die Einfügemarke im markierten Text einer Komposition.</summary>
    public int Auswahl { get; private init; }

    /// <summary>Die gezogenen Daten; beim Darüberziehen nur beim Betreten, sonst <c>null</c>.</summary>
    public DataObject? Daten { get; private init; }

    /// <summary>Beim Darüberziehen die Wirkungen, die die Quelle erlaubt; beim Ablegen die gewählte.</summary>
    public DragDropEffects Wirkungen { get; private init; }

    public ModifierKeys Modifikatoren { get; private init; }

    public long Zeit { get; private init; }

    public static EingabeEreignis Zeiger(EingabeArt art, uint zeigerId, ZeigerArt zeigerArt, Point lage,
                                         ZeigerTasten gedrueckt, ZeigerTasten taste, ModifierKeys mods,
                                         long zeit, float druck)
        => new()
        {
            Art = art, ZeigerId = zeigerId, ZeigerArt = zeigerArt, Lage = lage, Gedrueckt = gedrueckt,
            ZeigerTaste = taste, Modifikatoren = mods, Zeit = zeit, Druck = druck,
        };

    public static EingabeEreignis Rad(uint zeigerId, Point lage, double dx, double dy, ModifierKeys mods, long zeit)
        => new()
        {
            Art = EingabeArt.Rad, ZeigerId = zeigerId, Lage = lage, DeltaX = dx, DeltaY = dy,
            Modifikatoren = mods, Zeit = zeit,
        };

    public static EingabeEreignis Taste(bool gedrueckt, Key taste, ModifierKeys mods, bool wiederholung, long zeit)
        => new()
        {
            Art = gedrueckt ? EingabeArt.TasteAb : EingabeArt.TasteAuf, Tastaturtaste = taste,
            Modifikatoren = mods, Wiederholung = wiederholung, Zeit = zeit,
        };

    public static EingabeEreignis Texteingabe(string text, ModifierKeys mods, long zeit)
        => new() { Art = EingabeArt.Text, Text = text, Modifikatoren = mods, Zeit = zeit };

    /// <summary>Der markierte Text einer Komposition; leer, wenn sie endet.</summary>
    public static EingabeEreignis Komposition(string text, int auswahl, long zeit)
        => new() { Art = EingabeArt.Komposition, Text = text, Auswahl = auswahl, Zeit = zeit };

    public static EingabeEreignis Ablage(EingabeArt art, Point lage, DataObject? daten, DragDropEffects erlaubt,
                                         ModifierKeys mods, long zeit)
        => new() { Art = art, Lage = lage, Daten = daten, Wirkungen = erlaubt, Modifikatoren = mods, Zeit = zeit };

    /// <summary>
    /// Eine Zeile ohne Zeit, etwa <c>Abwaerts Maus (10, 20) Links gedrückt Links</c>,
    /// <c>Rad (3, 4) dx=0 dy=-1</c>, <c>TasteAb A Shift</c> oder <c>Text "ä"</c>.
    /// </summary>
    public override string ToString()
    {
        var lage = string.Create(CultureInfo.InvariantCulture, $"({Lage.X}, {Lage.Y})");
        var mods = Modifikatoren == ModifierKeys.None ? "" : $" {Modifikatoren}";
        return Art switch
        {
            EingabeArt.Rad => string.Create(CultureInfo.InvariantCulture, $"Rad {lage} dx={DeltaX} dy={DeltaY}{mods}"),
            EingabeArt.TasteAb or EingabeArt.TasteAuf
                => $"{Art} {Tastaturtaste}{mods}{(Wiederholung ? " Wiederholung" : "")}",
            EingabeArt.Text => $"Text \"{Text}\"{mods}",
            EingabeArt.Komposition => $"Komposition \"{Text}\" {Auswahl}",
            EingabeArt.Darueber or EingabeArt.AblageVerlassen or EingabeArt.Abgelegt
                => $"{Art} {lage} {Wirkungen}{mods}{(Daten is null ? "" : $" [{Daten}]")}",
            _ => $"{Art} {ZeigerArt} {lage} {ZeigerTaste} gedrückt {Gedrueckt}{mods}",
        };
    }
}
