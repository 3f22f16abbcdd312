/*
 * Connects AppKit's accessibility protocol to managed handlers. AnsichtMethoden makes the view
 * itself an element whose children are the elements of the top nodes, and ElementMethoden gives
 * the element of each node its getters, actions and setters. Each entry pairs a selector with its
 * type encoding and an unmanaged function pointer. Melde runs for a new state: inside an
 * autorelease pool it sets the window role, collects the notifications of every event, posts them,
 * and only then clears the elements of nodes that are gone.
 */
using Wellavik.UI.Hosts.Barriere;

namespace Wellavik.UI.Hosts.MacOS;

internal static partial class MacBarriere
{
    /// <summary>
    /// Die Zugänglichkeitsmethoden der Ansicht: sie ist eine Gruppe, deren Kinder die Elemente der
    /// obersten Knoten sind.
    /// </summary>
    internal static unsafe ObjCMethode[] AnsichtMethoden() =>
    [
        new("isAccessibilityElement", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&Ja),
        // The legacy counterpart, consistent with isAccessibilityElement.
        new("accessibilityIsIgnored", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&Nein),
        new("accessibilityRole", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&AnsichtRolle),
        new("accessibilityChildren", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&AnsichtKinder),
        new("accessibilityHitTest:", "@@:{CGPoint=dd}", (nint)(delegate* unmanaged<nint, nint, CGPoint, nint>)&AnsichtTreffer),
        new("accessibilityFocusedUIElement", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&AnsichtFokus),
    ];

    /// <summary>Die Methoden der Elemente, je Knoten eines.</summary>
    private static unsafe ObjCMethode[] ElementMethoden()
    {
        // One function pointer serves two selectors, because accessibilitySelectedChildren and
        // accessibilitySelectedRows both answer with Gewaehlte.
        var gewaehlte = (nint)(delegate* unmanaged<nint, nint, nint>)&Gewaehlte;
        // Each type string is an Objective-C encoding of the return type, self and _cmd, followed
        // by the arguments. B@: returns a BOOL as byte, and q@: returns an NSInteger, which is why
        // those handlers return nint. {_NSRange=QQ} is a struct of two unsigned 64-bit fields
        // passed by value.
        return
        [
            new("isAccessibilityElement", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&Ja),
            new("accessibilityIsIgnored", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&Nein),
            new("accessibilityRole", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Rolle),
            new("accessibilitySubrole", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Unterrolle),
            new("accessibilityRoleDescription", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Rollenbeschreibung),
            // Only the label, not also the title, so VoiceOver reads the name once.
            new("accessibilityLabel", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Name),
            new("accessibilityHelp", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Hilfe),
            new("accessibilityValue", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Wert),
            new("accessibilityOrientation", "q@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Ausrichtung),
            new("accessibilityMinValue", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Minimum),
            new("accessibilityMaxValue", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Maximum),
            new("accessibilityFrame", "{CGRect={CGPoint=dd}{CGSize=dd}}@:", (nint)(delegate* unmanaged<nint, nint, CGRect>)&Rahmen),
            new("accessibilityParent", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Eltern),
            new("accessibilityChildren", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Kinder),
            new("accessibilityRows", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Zeilen),
            new("accessibilityRowCount", "q@:", (nint)(delegate* unmanaged<nint, nint, nint>)&ZeilenAnzahl),
            new("accessibilityColumnCount", "q@:", (nint)(delegate* unmanaged<nint, nint, nint>)&SpaltenAnzahl),
            new("accessibilityColumnHeaderUIElements", "@@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Spaltenkoepfe),
            new("accessibilityRowIndexRange", "{_NSRange=QQ}@:", (nint)(delegate* unmanaged<nint, nint, NSRange>)&Zeilenbereich),
            new("accessibilityColumnIndexRange", "{_NSRange=QQ}@:", (nint)(delegate* unmanaged<nint, nint, NSRange>)&Spaltenbereich),
            // AXSelectedRows for lists, trees and tables, AXSelectedChildren elsewhere.
            new("accessibilitySelectedChildren", "@@:", gewaehlte),
            new("accessibilitySelectedRows", "@@:", gewaehlte),
            new("isAccessibilityEnabled", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&Aktiv),
            new("isAccessibilityFocused", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&Fokussiert),
            new("isAccessibilitySelected", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&Gewaehlt),
            new("isAccessibilityExpanded", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&Aufgeklappt),
            new("accessibilityDisclosureLevel", "q@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Ebene),
            new("accessibilityIndex", "q@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Index),
            new("accessibilityNumberOfCharacters", "q@:", (nint)(delegate* unmanaged<nint, nint, nint>)&Zeichenzahl),
            new("accessibilitySelectedTextRange", "{_NSRange=QQ}@:", (nint)(delegate* unmanaged<nint, nint, NSRange>)&Textauswahl),
            new("accessibilityStringForRange:", "@@:{_NSRange=QQ}", (nint)(delegate* unmanaged<nint, nint, NSRange, nint>)&TextIn),
            new("accessibilityPerformPress", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&Druecke),
            new("accessibilityPerformIncrement", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&Erhoehe),
            new("accessibilityPerformDecrement", "B@:", (nint)(delegate* unmanaged<nint, nint, byte>)&Verringere),
            new("setAccessibilityValue:", "v@:@", (nint)(delegate* unmanaged<nint, nint, nint, void>)&SetzeWert),
            new("setAccessibilityFocused:", "v@:B", (nint)(delegate* unmanaged<nint, nint, byte, void>)&SetzeFokus),
            new("setAccessibilitySelected:", "v@:B", (nint)(delegate* unmanaged<nint, nint, byte, void>)&SetzeGewaehlt),
            new("setAccessibilityExpanded:", "v@:B", (nint)(delegate* unmanaged<nint, nint, byte, void>)&SetzeAufgeklappt),
            new("setAccessibilitySelectedTextRange:", "v@:{_NSRange=QQ}", (nint)(delegate* unmanaged<nint, nint, NSRange, void>)&SetzeTextauswahl),
        ];
    }

    /// <summary>
    /// Die Ereignisse eines neuen Stands an AppKit melden: Fensterrolle angleichen, je Ereignis die
    /// Mitteilungen posten, dann die Elemente weggefallener Knoten räumen.
    /// </summary>
    internal static unsafe void Melde(MacFenster fenster, BarriereStand stand, ReadOnlySpan<BarriereEreignis> ereignisse)
    {
        // The pool collects the temporary strings, numbers and dictionaries created below. The
        // finally drains it even if posting throws.
        var pool = ObjC.PoolAuf();
        try
        {
            // The window role is set from the root before any notification is posted.
            fenster.SetzeFensterrolle(stand.Wurzel);
            // Entries of target id, notification name, optional announcement text and priority,
            // collected for all events before the first one is posted.
            var liste = new List<(int Id, string Name, string? Text, int Hoeflichkeit)>();
            foreach (var e in ereignisse)
                MacBarriereUebersetzung.Mitteilungen(stand, e, liste);
            // These two-slot buffers are reused for every announcement. Stack memory from
            // stackalloc lasts until the method returns, so allocating them inside the loop would
            // grow the stack with each entry.
            var werte = stackalloc nint[2];
            var schluessel = stackalloc nint[2];
            // For id 0 or the root id the target is the view. For a node without an element, such
            // as a row that was never queried, GetValueOrDefault yields 0.
            foreach (var (id, name, text, hoeflichkeit) in liste)
            {
                // The view stands for the root and for id 0; other nodes are notified only through
                // an element that already exists, none is created just for this.
                var ziel = id == 0 || id == stand.Wurzel.Id ? fenster.AnsichtZeiger : fenster.BarriereElemente.GetValueOrDefault(id);
                // Without text the entry is a plain notification, and it is dropped when its node
                // has no element.
                if (text is null)
                {
                    if (ziel != 0) Mitteilung(ziel, ObjC.Text(name));
                    continue;
                }
                // An announcement: the text with its priority (50 medium, 90 high).
                werte[0] = ObjC.Text(text);
                werte[1] = IdGanz(ObjC.Klasse("NSNumber"), S.Ganz, hoeflichkeit);
                // Values and keys line up by index, text with AXAnnouncementKey and priority with
                // AXPriorityKey, and the count 2 covers both slots.
                schluessel[0] = ObjC.Text("AXAnnouncementKey");
                schluessel[1] = ObjC.Text("AXPriorityKey");
                // Unlike a plain notification, an announcement whose node has no element is posted
                // on the shared NSApplication object rather than dropped.
                MitteilungMit(ziel != 0 ? ziel : ObjC.Id(AppKitKlassen.NSApplication, ObjC.Sel("sharedApplication")),
                    ObjC.Text(name), IdWoerter(ObjC.Klasse("NSDictionary"), S.Woerter, werte, schluessel, 2));
            }
            // After posting, so elements named in AXUIElementDestroyed are still alive meanwhile.
            Raeume(fenster, stand);
        }
        finally { ObjC.PoolZu(pool); }
    }
}
