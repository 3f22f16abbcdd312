// Stand-in for macOS: NSResponder, NSView, CALayer and NSTrackingArea.
namespace MacErsatz;

/// <summary>Eine NSView: Rahmen in der Oberansicht, Unteransichten, Schicht, Verfolgungsbereiche.</summary>
public class AnsichtZustand : Objekt
{
    public Rechteck Rahmen;
    /// <summary>Die Oberansicht; bei der Inhaltsansicht 0, dort gilt <see cref="Fenster"/>.</summary>
    public nint Ober, Fenster, Schicht;
    public bool Versteckt;
    public readonly List<nint> Unter = [];
    public readonly List<nint> Verfolgung = [];
    public readonly List<string> Ziehtypen = [];

    protected internal override void Freigeben()
    {
        foreach (var u in Unter)
        {
            Laufzeit.Von<AnsichtZustand>(u).Ober = 0;
            Laufzeit.Lass(u);
        }
        foreach (var v in Verfolgung) Laufzeit.Lass(v);
        Laufzeit.Lass(Schicht);
    }
}

/// <summary>Ein CALayer: zeigt das zuletzt gesetzte CGImage.</summary>
public sealed class SchichtZustand : Objekt
{
    public nint Inhalt;
    public bool Schneidet;

    protected internal override void Freigeben() => Laufzeit.Lass(Inhalt);
}

/// <summary>Ein NSTrackingArea; der Besitzer wird nicht gehalten.</summary>
public sealed class Verfolgungsbereich : Objekt
{
    public nint Optionen, Besitzer;
}

public static class Ansicht
{
    internal static void Baue()
    {
        Laufzeit.Klasse("NSResponder", "NSObject");

        var k = Laufzeit.Klasse<AnsichtZustand>("NSView", "NSResponder");
        k.Gib("initWithFrame:", (s, a) => { Von(s).Rahmen = a.Rechteck; return s; });
        k.Tu("setFrame:", (s, a) => Von(s).Rahmen = a.Rechteck);
        k.Gib("bounds", (s, a) => new Rechteck(0, 0, Von(s).Rahmen.Breite, Von(s).Rahmen.Hoehe));
        k.Tu("setWantsLayer:", (s, a) =>
        {
            if ((byte)a.A != 0 && Von(s).Schicht == 0) Von(s).Schicht = Laufzeit.Neu("CALayer");
        });
        k.Gib("layer", (s, a) => Von(s).Schicht);
        // Der Behälter verbirgt eine fremde Ansicht, ohne dass sie selbst eine Nachricht bekommt.
        k.Tu("setHidden:", (s, a) =>
        {
            Von(s).Versteckt = (byte)a.A != 0;
            if (Von(s).Versteckt) Von(s).Unter.ForEach(Medien.ZeigeLage);
        });
        k.Tu("addSubview:", (s, a) =>
        {
            Laufzeit.Behalte(a.A);
            Loese(a.A);
            Von(s).Unter.Add(a.A);
            Von(a.A).Ober = s;
        });
        k.Tu("removeFromSuperview", (s, a) => Loese(s));
        k.Tu("addTrackingArea:", (s, a) => { Laufzeit.Behalte(a.A); Von(s).Verfolgung.Add(a.A); });
        k.Tu("registerForDraggedTypes:", (s, a) =>
        {
            Von(s).Ziehtypen.Clear();
            foreach (var t in Laufzeit.Eintraege(a.A)) Von(s).Ziehtypen.Add(Laufzeit.LiesText(t) ?? "");
        });
        k.Gib("isFlipped", (s, a) => false);
        k.Tu("viewDidChangeEffectiveAppearance", (s, a) => { });
        // Nur aus Fensterkoordinaten (fromView: nil), wie der Host es verlangt.
        k.Gib("convertPoint:fromView:", (s, a) =>
        {
            var r = ImFenster(s);
            return new Punkt(a.F0 - r.X, Laufzeit.SendeJa(s, "isFlipped") ? r.Y + r.Hoehe - a.F1 : a.F1 - r.Y);
        });

        var l = Laufzeit.Klasse<SchichtZustand>("CALayer", "NSObject");
        l.Tu("setContents:", (s, a) => AppKit.Halte(ref Laufzeit.Von<SchichtZustand>(s).Inhalt, a.A));
        l.Tu("setContentsScale:", (s, a) => { });
        l.Tu("setMasksToBounds:", (s, a) => Laufzeit.Von<SchichtZustand>(s).Schneidet = (byte)a.A != 0);

        var t = Laufzeit.Klasse<Verfolgungsbereich>("NSTrackingArea", "NSObject");
        t.Gib("initWithRect:options:owner:userInfo:", (s, a) =>
        {
            var v = Laufzeit.Von<Verfolgungsbereich>(s);
            (v.Optionen, v.Besitzer) = (a.A, a.B);
            return s;
        });
    }

    public static AnsichtZustand Von(nint ansicht) => Laufzeit.Von<AnsichtZustand>(ansicht);

    /// <summary>Das Fenster einer Ansicht: das der obersten Ansicht, oder 0.</summary>
    public static nint Fenster(nint ansicht)
    {
        while (Von(ansicht).Ober != 0) ansicht = Von(ansicht).Ober;
        return Von(ansicht).Fenster;
    }

    /// <summary>Der Rahmen einer Ansicht in Fensterkoordinaten (Ursprung unten links).</summary>
    public static Rechteck ImFenster(nint ansicht)
    {
        var z = Von(ansicht);
        if (z.Ober == 0) return z.Rahmen;
        var o = ImFenster(z.Ober);
        var y = Laufzeit.SendeJa(z.Ober, "isFlipped") ? o.Y + o.Hoehe - z.Rahmen.Y - z.Rahmen.Hoehe : o.Y + z.Rahmen.Y;
        return new Rechteck(o.X + z.Rahmen.X, y, z.Rahmen.Breite, z.Rahmen.Hoehe);
    }

    /// <summary>Nimmt eine Ansicht aus ihrer Oberansicht; die Oberansicht gibt sie frei.</summary>
    private static void Loese(nint ansicht)
    {
        var ober = Von(ansicht).Ober;
        if (ober == 0) return;
        Von(ober).Unter.Remove(ansicht);
        Von(ansicht).Ober = 0;
        Laufzeit.Lass(ansicht);
    }

    /// <summary>Schickt einer Ansicht und allen darunter viewDidChangeEffectiveAppearance.</summary>
    public static void Erscheinung(nint ansicht)
    {
        Laufzeit.Sende(ansicht, "viewDidChangeEffectiveAppearance");
        foreach (var u in Von(ansicht).Unter.ToArray()) Erscheinung(u);
    }
}
