// Steht für Android: Android.Views.InputMethods — ein Eingabemethodendienst, der sich wie eine IME mit der fokussierten
// Ansicht verbindet und eine Bildschirmtastatur zeigt oder verbirgt, die ihren Platz aus den Einzügen des Fensters nimmt.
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

    /// <summary>Stellvertreter: die Verbindung, die die IME von der Ansicht bekam, und die ihr gegebene Editorinfo.</summary>
    public IInputConnection? Verbindung { get; private set; }
    public EditorInfo? Editor { get; private set; }
    /// <summary>Stellvertreter: ob die Bildschirmtastatur zu sehen ist.</summary>
    public bool Sichtbar { get; private set; }

    public void RestartInput(View view)
    {
        _sicht = view;
        Editor = new EditorInfo();
        Verbindung = view.OnCreateInputConnection(Editor);
    }

    public bool ShowSoftInput(View view, ShowFlags flags)
    {
        if (_sicht != view) Sichtbar = false;   // die Tastatur gehört dem Fenster, für das sie gezeigt wurde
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
