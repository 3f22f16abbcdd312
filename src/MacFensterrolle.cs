using System;
using Wellavik.UI.Automation;
using Wellavik.UI.Hosts.Barriere;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Hält Unterrolle und Modalität eines Fensters mit seiner Wurzel gleich.
/// </summary>
internal sealed class MacFensterrolle
{
    public static readonly string[] Selektoren = ["setAccessibilitySubrole:", "setAccessibilityModal:"];

    /// <summary>
    /// Starts false, so the first call with a non-dialog root sets nothing and the window keeps its
    /// existing subrole.
    /// </summary>
    private bool _dialog;

    /// <summary>Setzt Unterrolle und Modalität nur, wenn sich der Dialogzustand der Wurzel geändert hat.</summary>
    public void Gleiche(BarriereKnoten wurzel, Action<string> unterrolle, Action<bool> modal)
    {
        bool dialog = MacBarriereUebersetzung.Modal(wurzel);
        // Unchanged dialog state skips both callbacks.
        if (dialog == _dialog)
        {
            return;
        }
        // The new state is stored before the callbacks run; if one throws, the change is not
        // retried on the next call.
        _dialog = dialog;
        unterrolle(dialog ? "AXDialog" : "AXStandardWindow");
        modal(dialog);
    }

    /// <summary>Vergisst den zuletzt gesetzten Zustand.</summary>
    public void Vergiss() => _dialog = false;
}
