// Steht für Android: Android.App — eine Aktivität, ihr Lebenszyklus und die Instrumentation, die sie treibt.
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App;

public enum Result { Canceled = 0, Ok = -1 }

public class Activity : Context
{
    enum Stufe { Neu, Erzeugt, Gestartet, Fortgesetzt, Zerstoert }

    Stufe _stufe;
    View? _inhalt;
    readonly List<(Intent Absicht, int Code)> _gestartet = [];

    public Activity() => Window = new Android.Views.Window(this);

    public Android.Views.Window? Window { get; }
    public bool IsFinishing { get; private set; }
    public bool IsDestroyed => _stufe == Stufe.Zerstoert;

    protected virtual void OnCreate(Bundle? savedInstanceState) { }
    public virtual void OnConfigurationChanged(Configuration newConfig) { }
    protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent? data) { }
    protected virtual void OnStart() { }
    protected virtual void OnResume() { }
    protected virtual void OnPause() { }
    protected virtual void OnStop() { }
    protected virtual void OnDestroy() { }
    protected virtual void OnSaveInstanceState(Bundle outState) { }
    public virtual void OnTrimMemory(TrimMemory level) { }
    public virtual void OnLowMemory() { }

    /// <summary>Hängt die Ansicht ans Fenster; die Einzüge des Systems folgen über den Looper.</summary>
    public void SetContentView(View? view)
    {
        _inhalt?.Loese();
        _inhalt = view;
        if (view is null) return;
        var m = Resources!.DisplayMetrics!;
        view.Haenge(m.WidthPixels, m.HeightPixels);
        Window!.SendeEinzuege();
        if (_stufe == Stufe.Fortgesetzt) (view as SurfaceView)?.ZeigeSurface();
    }

    internal View? Inhalt => _inhalt;

    public Android.Window.IOnBackInvokedDispatcher OnBackInvokedDispatcher =>
        throw new PlatformNotSupportedException("OnBackInvokedDispatcher needs API 33.");

    /// <summary>Hält die Aktivität über den Looper an, stoppt und zerstört sie.</summary>
    public void Finish()
    {
        if (IsFinishing || IsDestroyed) return;
        IsFinishing = true;
        Looper.MainLooper!.Stelle(() =>
        {
            Verlasse();
            if (!IsDestroyed) PerformDestroy();
        });
    }

    /// <summary>Schickt die Aufgabe in den Hintergrund: die Aktivität hält über den Looper an und stoppt.</summary>
    public bool MoveTaskToBack(bool nonRoot)
    {
        Looper.MainLooper!.Stelle(Verlasse);
        return true;
    }

    void Verlasse()
    {
        if (_stufe == Stufe.Fortgesetzt) PerformPause();
        if (_stufe == Stufe.Gestartet) PerformStop();
    }

    public DragAndDropPermissions? RequestDragAndDropPermissions(DragEvent? e) => null;

    /// <summary>Festgehalten, bis Instrumentation.Beantworte antwortet.</summary>
    public void StartActivityForResult(Intent intent, int requestCode) => _gestartet.Add((intent, requestCode));

    /// <summary>Stellvertreter: die für ein Ergebnis gestarteten, noch unbeantworteten Aktivitäten, die älteste zuerst.</summary>
    public IReadOnlyList<(Intent Absicht, int Code)> Gestartet => _gestartet;

    internal void PerformCreate(Bundle? b) { _stufe = Stufe.Erzeugt; OnCreate(b); }
    internal void PerformStart() { OnStart(); _stufe = Stufe.Gestartet; }

    internal void PerformResume()
    {
        OnResume();
        _stufe = Stufe.Fortgesetzt;
        (_inhalt as SurfaceView)?.ZeigeSurface();
    }

    internal void PerformPause() { OnPause(); _stufe = Stufe.Gestartet; }

    internal void PerformStop()
    {
        OnStop();
        _stufe = Stufe.Erzeugt;
        (_inhalt as SurfaceView)?.VerbirgSurface();
    }

    internal void PerformDestroy()
    {
        OnDestroy();
        _stufe = Stufe.Zerstoert;
        _inhalt?.Loese();
    }

    internal void PerformSaveInstanceState(Bundle b) => OnSaveInstanceState(b);

    internal void Beantworte(Result ergebnis, Intent? daten)
    {
        var (_, code) = _gestartet[0];
        _gestartet.RemoveAt(0);
        OnActivityResult(code, ergebnis, daten);
    }
}

/// <summary>Treibt Aktivitäten, wie Android es tut.</summary>
public class Instrumentation : Java.Lang.Object
{
    public void CallActivityOnCreate(Activity activity, Bundle? icicle) => activity.PerformCreate(icicle);
    public void CallActivityOnStart(Activity activity) => activity.PerformStart();
    public void CallActivityOnResume(Activity activity) => activity.PerformResume();
    public void CallActivityOnPause(Activity activity) => activity.PerformPause();
    public void CallActivityOnStop(Activity activity) => activity.PerformStop();
    public void CallActivityOnDestroy(Activity activity) => activity.PerformDestroy();
    public void CallActivityOnSaveInstanceState(Activity activity, Bundle outState) => activity.PerformSaveInstanceState(outState);

    /// <summary>Lässt den Hauptlooper auf diesem Thread laufen, bis er leer ist; dazwischen läuft ein Bild.</summary>
    public void WaitForIdleSync() => Looper.MainLooper!.Pumpe();

    /// <summary>Stellvertreter: beantwortet die älteste Aktivität, die <paramref name="activity"/> für ein Ergebnis startete.</summary>
    public void Beantworte(Activity activity, Result ergebnis, Intent? daten) => activity.Beantworte(ergebnis, daten);
}
