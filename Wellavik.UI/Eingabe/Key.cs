namespace Wellavik.UI.Eingabe;

/// <summary>
/// Eine Taste der Tastatur. Die Buchstaben A bis Z stehen lückenlos in alphabetischer Folge, so dass
/// <c>Key.A + n</c> der n-te Buchstabe ist.
/// </summary>
public enum Key
{
    None,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16, F17, F18, F19, F20,
    NumPad0, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
    Decimal, Multiply, Add, Subtract, Divide, NumLock,
    Enter, Tab, Space, Back, Escape, Insert, Delete, Home, End, PageUp, PageDown, Left, Right, Up, Down,
    LeftShift, RightShift, LeftCtrl, RightCtrl, LeftAlt, RightAlt, LWin, RWin, CapsLock, Apps,
    OemBackslash, OemPlus, OemMinus, OemOpenBrackets, OemCloseBrackets, OemQuotes, OemSemicolon, OemPipe,
    OemComma, OemPeriod, OemQuestion, OemTilde,
}
