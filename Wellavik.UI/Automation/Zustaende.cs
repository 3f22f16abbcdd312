namespace Wellavik.UI.Automation;

/// <summary>Die Ausrichtung eines Teilers.</summary>
public enum AutomationOrientation
{
    None,
    Horizontal,
    Vertical,
}

/// <summary>Der Zustand eines Umschalters.</summary>
public enum ToggleState
{
    Off,
    On,
    Indeterminate,
}

/// <summary>Der Klappzustand eines Knotens; ein Blatt lässt sich nicht klappen.</summary>
public enum ExpandCollapseState
{
    Collapsed,
    Expanded,
    LeafNode,
}

/// <summary>Wie dringend eine Mitteilung vorgelesen wird.</summary>
public enum AutomationLiveSetting
{
    Off,
    Polite,
    Assertive,
}
