// Stand-in for macOS: AppKit. Builds the AppKit classes at start and holds what they share.
using System.Globalization;

internal static partial class StartupHook
{
    static partial void BaueAppKit() { MacErsatz.AppKit.Baue(); }
}

namespace MacErsatz
{
    /// <summary>Die AppKit-Klassen des Ersatzes; jede Datei baut ihre Klassen selbst.</summary>
    public static class AppKit
    {
        internal static void Baue()
        {
            Ansicht.Baue();
            Fenster.Baue();
            Anwendung.Baue();
            Schirm.Baue();
            Bildobjekt.Baue();
            // Die Teile der späteren Aufgaben ergänzen die Klassen oben, jede aus ihrer Datei.
            Eingabe.Baue();
            Menue.Baue();
            Ablage.Baue();
            Panele.Baue();
            Medien.Baue();
            Barriere.Baue();
        }

        /// <summary>Eine Zahl für die Zeilen des Bildschirms: ohne unnötige Nachkommastellen.</summary>
        public static string Z(double wert) => wert.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>Zwei Zahlen: eine Lage „X,Y“, mit <c>'x'</c> eine Größe „BxH“.</summary>
        public static string Z(double a, double b, char zwischen = ',') => Z(a) + zwischen + Z(b);

        /// <summary>
        /// Schickt dem Delegaten eine Mitteilung, wenn er sie versteht, etwa windowDidResize: mit einer
        /// NSWindowDidResizeNotification.
        /// </summary>
        public static void Melde(nint delegat, string sel, nint absender)
        {
            if (Laufzeit.Versteht(delegat, sel))
                Laufzeit.Sende(delegat, sel, Laufzeit.Mitteilung($"NS{char.ToUpperInvariant(sel[0])}{sel[1..^1]}Notification", absender));
        }

        /// <summary>Das Feld hält fortan <paramref name="neu"/> (retain) statt des alten Objekts (release).</summary>
        public static void Halte(ref nint feld, nint neu)
        {
            Laufzeit.Behalte(neu);
            Laufzeit.Lass(feld);
            feld = neu;
        }

        /// <summary>Eine Zahl aus der Bedienung.</summary>
        public static double Zahl(string text) => double.Parse(text, CultureInfo.InvariantCulture);
    }
}
