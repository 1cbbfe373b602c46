// Stands in for Android: Android.Views.InputMethods — an input method manager that connects to the focused view as an
// IME would, and shows or hides a soft keyboard that takes its room from the window's insets.
using Android.App;
using Android.OS;
using Java.Lang;

namespace Android.Views.InputMethods;

public interface IInputConnection
{
    bool SetComposingText(ICharSequence? text, int newCursorPosition);
    bool CommitText(ICharSequence? text, int newCursorPosition);
    bool PerformEditorAction(ImeAction actionCode);
    bool FinishComposingText();
    bool DeleteSurroundingText(int beforeLength, int afterLength);
}

public class BaseInputConnection : Java.Lang.Object, IInputConnection
{
    public BaseInputConnection(View targetView, bool fullEditor) { }

    public virtual bool SetComposingText(ICharSequence? text, int newCursorPosition) => true;
    public virtual bool CommitText(ICharSequence? text, int newCursorPosition) => true;
    public virtual bool PerformEditorAction(ImeAction actionCode) => true;
    public virtual bool FinishComposingText() => true;
    public virtual bool DeleteSurroundingText(int beforeLength, int afterLength) => true;
}

public class EditorInfo : Java.Lang.Object
{
    public Android.Text.InputTypes InputType { get; set; }
    public ImeFlags ImeOptions { get; set; }
}

public class InputMethodManager : Java.Lang.Object
{
    View? _sicht;

    /// <summary>Stand-in: the connection the IME got from the view, and the editor info it was given.</summary>
    public IInputConnection? Verbindung { get; private set; }
    public EditorInfo? Editor { get; private set; }
    /// <summary>Stand-in: whether the soft keyboard shows.</summary>
    public bool Sichtbar { get; private set; }

    public void RestartInput(View view)
    {
        _sicht = view;
        Editor = new EditorInfo();
        Verbindung = view.OnCreateInputConnection(Editor);
    }

    public bool ShowSoftInput(View view, ShowFlags flags)
    {
        if (_sicht != view) Sichtbar = false;   // the keyboard belongs to the window it was shown for
        _sicht = view;
        Schalte(true);
        return true;
    }

    public bool HideSoftInputFromWindow(IBinder? windowToken, HideSoftInputFlags flags)
    {
        if (_sicht?.WindowToken != windowToken) return false;
        Schalte(false);
        return true;
    }

    void Schalte(bool sichtbar)
    {
        if (Sichtbar == sichtbar || _sicht?.Context is not Activity { Window: { } fenster }) return;
        Sichtbar = fenster.Tastatur = sichtbar;
        fenster.SendeEinzuege();
    }
}

[Flags]
public enum ImeFlags { }

public enum ImeAction { }

[Flags]
public enum ShowFlags { Implicit = 1 }

[Flags]
public enum HideSoftInputFlags { None = 0 }
