/*
 * Checks the host's pure rules without macOS: selector encodings, flipped screen geometry, key
 * suppression during composition, text shortening, main-thread checks, window state, appearance
 * and accent colour, key and modifier mapping, mouse buttons and wheel, and status-image sizes.
 */
using Wellavik.UI.Controls;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.MacOS;
using Wellavik.UI.Media;
using Xunit;

namespace Wellavik.UI.Tests.Regeln;

/// <summary>Die Regeln des Hosts, die ohne macOS laufen.</summary>
public class MacRegelTests
{
    /// <summary>
    /// Each case pairs a selector with a type encoding and whether the two are expected to match;
    /// the last three cases end in a truncated struct, a bare pointer sign or an unknown sign.
    /// </summary>
    [Theory]
    [InlineData("setX:", "v24@0:8@16", false)]
    [InlineData("x", "v@:@", false)]
    [InlineData("a:b:", "v@:@{_NSRange=QQ}", true)]
    [InlineData("a:", "v@:^{_NSRange=QQ}", true)]
    [InlineData("a:", "v@:@?16", true)]
    [InlineData("a:", "v@:{_NSRange=QQ", false)]
    [InlineData("a:", "v@:^", false)]
    [InlineData("a:", "v@:!", false)]
    public void KodierungPasstZumSelektor(string selektor, string kodierung, bool passt)
        => Assert.Equal(passt, Kodierung.Passt(selektor, kodierung));

    [Fact]
    public void GeometrieKehrtDieAchseUm()
    {
        // Expects x 110 = 100 + 10, y 380 = 500 − 100 − 20 and a zero-width caret widened to 1.
        Assert.Equal((110d, 380d, 1d, 20d), MacGeometrie.CaretAufBildschirm(10, double.NaN, 500, new Rect(100, 100, 0, 20)));
        // The y axis is flipped: 1000 − 500 − 300 = 200.
        Assert.Equal(new Point(20, 200), MacGeometrie.LageAusRahmen(20, 500, 300, 1000));
        // Expects y 828 when the second argument is 328, which is 28 over 300, and y 800 = 1000 −
        // 200 when it is 100.
        Assert.Equal((20d, 828d), MacGeometrie.RahmenObenLinks(new Point(20, 200), 328, 300, 1000));
        Assert.Equal((20d, 800d), MacGeometrie.RahmenObenLinks(new Point(20, 200), 100, 300, 1000));
    }

    [Fact]
    public void TastenWerdenWaehrendDerKompositionUnterdrueckt()
    {
        // The four cases cover every combination of the first two arguments; a key is reported
        // only when exactly one of them is true.
        Assert.False(MacRegeln.TasteMelden(true, true, false));
        Assert.True(MacRegeln.TasteMelden(true, false, true));
        Assert.False(MacRegeln.TasteMelden(false, false, true));
        Assert.True(MacRegeln.TasteMelden(false, true, false));
    }

    [Fact]
    public void TexteWerdenOhneHalbesZeichenGekuerzt()
    {
        // A limit of 2 UTF-16 units would split the emoji's surrogate pair, so only "a" remains.
        Assert.Equal("a", MacRegeln.KuerzeText("a\U0001F600", 2));
        Assert.Equal("", MacRegeln.KuerzeText("abc", -1));
        Assert.Equal("", MacRegeln.KuerzeText(null!, 3));
        // Returns a UTF-16 length whose UTF-8 form fits the byte limit: "aé€" takes 1 + 2 + 3
        // bytes, and 4 bytes fit only "aé", giving 2.
        Assert.Equal(3, MacRegeln.KuerzeUtf8("a\U0001F600", 5));
        Assert.Equal(2, MacRegeln.KuerzeUtf8("aé€", 4));
        Assert.Equal(3, MacRegeln.KuerzeUtf8("abc", 9));
    }

    [Fact]
    public void HauptthreadPruefungWirft()
    {
        // The check is a shared static delegate, so the test restores the old one in finally.
        var vorher = MacRegeln.IstHauptthread;
        try
        {
            MacRegeln.IstHauptthread = () => false;
            Assert.Throws<InvalidOperationException>(MacRegeln.PruefeHauptthread);
        }
        finally { MacRegeln.IstHauptthread = vorher; }
    }

    [Fact]
    public void ZustandFolgtStilUndZoom()
    {
        // The full-screen style bit takes precedence over the zoomed flag.
        Assert.Equal(WindowState.Fullscreen, MacZustand.Aus(MacZustand.StilVollbild | 15, true));
        Assert.Equal(WindowState.Maximized, MacZustand.Aus(15, true));
        Assert.Equal(WindowState.Normal, MacZustand.Aus(15, false));
        // Reports a toggle when the target state and the second argument disagree about full
        // screen.
        Assert.True(MacZustand.Umschalten(WindowState.Fullscreen, false));
        Assert.True(MacZustand.Umschalten(WindowState.Normal, true));
        Assert.False(MacZustand.Umschalten(WindowState.Maximized, false));
    }

    [Fact]
    public void DarstellungLiestNameUndAkzent()
    {
        Assert.True(MacDarstellung.IstDunkel("NSAppearanceNameDarkAqua"));
        Assert.False(MacDarstellung.IstDunkel("NSAppearanceNameAqua"));
        Assert.False(MacDarstellung.IstDunkel(null));
        // Components are clamped to 0..1 and scaled; 0.5 × 255 = 127.5 becomes 128. A NaN
        // component gives the fallback blue.
        Assert.Equal(Color.FromRgb(255, 128, 0), MacDarstellung.Akzent(1.2, 0.5, -1));
        Assert.Equal(Color.FromRgb(0x00, 0x7A, 0xFF), MacDarstellung.Akzent(1, double.NaN, 0));
    }

    [Fact]
    public void TastenFolgenBelegungUndPositionscode()
    {
        // A letter character decides the key regardless of position code; '!' falls back to
        // position code 18, the 1 key.
        Assert.Equal(Key.Z, MacEingabe.Taste(16, 'z'));
        Assert.Equal(Key.Q, MacEingabe.Taste(0, 'Q'));
        Assert.Equal(Key.D1, MacEingabe.Taste(18, '!'));
        Assert.Equal(Key.None, MacEingabe.AusCode(52));
    }

    [Fact]
    public void UmschalterUndSeiten()
    {
        // Caps Lock is not reported as a modifier.
        Assert.Equal(ModifierKeys.Shift | ModifierKeys.Command, MacEingabe.Modifikatoren(MacEingabe.Umschalt | MacEingabe.Befehl | MacEingabe.Feststell));
        Assert.Equal(ModifierKeys.Control | ModifierKeys.Alt, MacEingabe.Modifikatoren(MacEingabe.Ctrl | MacEingabe.Wahl));
        // 60, 55 and 57 are the macOS key codes for right Shift, Command and Caps Lock; code 0 is
        // no modifier key, so the result is null.
        Assert.True(MacEingabe.UmschaltGedrueckt(60, MacEingabe.Umschalt));
        Assert.False(MacEingabe.UmschaltGedrueckt(60, MacEingabe.Umschalt | 0x0002));
        Assert.False(MacEingabe.UmschaltGedrueckt(55, 0x0008));
        Assert.True(MacEingabe.UmschaltGedrueckt(57, MacEingabe.Feststell));
        Assert.Null(MacEingabe.UmschaltGedrueckt(0, MacEingabe.Umschalt));
    }

    [Fact]
    public void KnoepfeUndRad()
    {
        // Bits 0, 2 and 4 map to left, middle and XButton2; bit 9 maps to nothing.
        Assert.Equal(ZeigerTasten.Links | ZeigerTasten.Mitte | ZeigerTasten.XButton2, MacEingabe.Gedrueckt(0b10101 | (1UL << 9)));
        // The horizontal delta changes sign and non-finite deltas become 0.
        Assert.Equal((-2d, 3d), MacEingabe.Rad(2, 3, false));
        Assert.Equal((0d, 0d), MacEingabe.Rad(double.PositiveInfinity, double.NaN, false));
        // With the precise flag the values are scaled, but the signs stay flipped as before.
        var (x, y) = MacEingabe.Rad(-40, 40, true);
        Assert.True(x > 0 && y > 0 && double.IsFinite(x));
    }

    [Fact]
    public void StatusbildBehaeltSeitenverhaeltnis()
    {
        // Height is 18; width follows the aspect ratio but is capped at 36, kept at least 1, and a
        // zero width gives a square.
        Assert.Equal((36d, 18d), MacTaskleistenplan.Bildmass(128, 32));
        Assert.Equal((1d, 18d), MacTaskleistenplan.Bildmass(1, 100));
        Assert.Equal((18d, 18d), MacTaskleistenplan.Bildmass(0, 10));
    }
}
