/*
 * Creates an AndroidHost in OnCreate, hands it any saved lifecycle state, shows its surface and
 * starts the app through the host, which in turn calls the subclass's Starte. Android callbacks
 * for lifecycle, configuration, memory and the back gesture are forwarded to the host, and errors
 * are passed to host.Merke instead of escaping into Android. OnDestroy sends the last phase,
 * detaches the host, unregisters the back callback and shuts the host down, in that order.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Wellavik.UI.Controls;

namespace Wellavik.UI.Hosts.Android;

/// <summary>Die Aktivität einer Wellavik-Anwendung auf Android.</summary>
public abstract class WellavikActivity : global::Android.App.Activity {
    /// <summary>
    /// Null before OnCreate and after OnDestroy; each callback copies it to a local and checks for
    /// null, so calls outside that span do nothing.
    /// </summary>
    AndroidHost? _host;
    /// <summary>
    /// Set only on Android 13 and later, so that OnDestroy can unregister the very same object.
    /// </summary>
    ZurueckRuf? _zurueck;

    /// <summary>Anwendungsstart: hier das Wurzelfenster erzeugen und anzeigen.</summary>
    protected abstract void Starte(AndroidHost host);

    /// <summary>
    /// Also throws after OnDestroy, because _host is cleared there.
    /// </summary>
    protected AndroidHost Host => _host ?? throw new InvalidOperationException("Der Host entsteht in OnCreate.");

    protected override void OnCreate(Bundle? zustand) {
        base.OnCreate(zustand);
        // The window settings are applied before the content view is set.
        Randlos();
        _host = new AndroidHost(this);
        // Ein gespeicherter Stand geht vor dem Start der Anwendung an den Lebenszyklus zurück.
        var spur = zustand?.GetByteArray(AndroidLeben.ZustandSchluessel);
        // On a fresh start the bundle is null, so nothing is restored.
        if (spur is not null) _host.Lebenszyklus.StelleWiederHer(spur);
        SetContentView(_host.Flaeche);
        if (OperatingSystem.IsAndroidVersionAtLeast(33)) {   // Vorhersage-Zurück-Geste
            _zurueck = new ZurueckRuf(_host);
            // Priority 0 is the default priority for back callbacks.
            OnBackInvokedDispatcher.RegisterOnBackInvokedCallback(0, _zurueck);
        }
        // The host sets up the dispatcher and system appearance first, then calls the subclass's
        // Starte with itself.
        _host.Starte(() => Starte(_host));
    }

    public override void OnConfigurationChanged(global::Android.Content.Res.Configuration neu) {
        base.OnConfigurationChanged(neu);
        var host = _host;
        try { host?.PruefeSystemDarstellung(); } catch (Exception e) { host?.Merke(e); }
    }

    void Randlos() {
        var fenster = Window;
        if (fenster is null) return;
        // Only for API 30 to 34; from 35 on, edge-to-edge is already the system's behaviour.
        if (OperatingSystem.IsAndroidVersionAtLeast(30) && !OperatingSystem.IsAndroidVersionAtLeast(35))
            fenster.SetDecorFitsSystemWindows(false);
        // Die Tastatur meldet sich als Größenänderung des Fensters.
        fenster.SetSoftInputMode(SoftInput.AdjustResize);
        // Leisten durchsichtig machen, damit die Flächenleinwand bis an die Kanten reicht (SDK 35 erzwingt das ohnehin).
        if (!OperatingSystem.IsAndroidVersionAtLeast(35)) {
            fenster.SetStatusBarColor(global::Android.Graphics.Color.Transparent);
            fenster.SetNavigationBarColor(global::Android.Graphics.Color.Transparent);
        }
        if (OperatingSystem.IsAndroidVersionAtLeast(28)) {
            var attribute = fenster.Attributes;
            if (attribute is not null) {
                // API 30 and later draw into every cutout; API 28 and 29 only into those on the
                // short edges.
                attribute.LayoutInDisplayCutoutMode = OperatingSystem.IsAndroidVersionAtLeast(30)
                    ? LayoutInDisplayCutoutMode.Always : LayoutInDisplayCutoutMode.ShortEdges;
                // Assigning the attributes back is what applies the changed cutout mode to the
                // window.
                fenster.Attributes = attribute;
            }
        }
    }

    /// <summary>Die Leisten in der dunklen oder hellen Farbgebung zeichnen lassen.</summary>
    internal void SetzeLeisten(bool dunkel) {
        var fenster = Window;
        if (fenster is null) return;
        // API 30 and later use the insets controller, limited to the HelleLeisten mask; older
        // versions set the flags on the decor view.
        if (OperatingSystem.IsAndroidVersionAtLeast(30))
            fenster.InsetsController?.SetSystemBarsAppearance(AndroidLeben.Leistenaussehen(dunkel), AndroidLeben.HelleLeisten);
        else if (fenster.DecorView is { } dekor)
            dekor.SystemUiFlags = (SystemUiFlags)AndroidLeben.AlteSichtbarkeit(dunkel);
    }

    protected override void OnActivityResult(int code, Result ergebnis, Intent? daten) {
        // If Nimm returns true, the base class never sees the result.
        if (AndroidDateiauswahl.Nimm(code, ergebnis, daten)) return;   // ein Aufruf aus der Auswahlbrücke
        base.OnActivityResult(code, ergebnis, daten);
    }

    protected override void OnStart() {
        base.OnStart();
        Melde(Aktivitaetsrueckruf.Start);
    }

    protected override void OnResume() {
        base.OnResume();
        Melde(Aktivitaetsrueckruf.Resume);
    }

    protected override void OnPause() {
        // Pause and Stop are reported before the base call, while Start and Resume are reported
        // after it.
        Melde(Aktivitaetsrueckruf.Pause);
        base.OnPause();
    }

    protected override void OnStop() {
        Melde(Aktivitaetsrueckruf.Stop);
        base.OnStop();
    }

    protected override void OnSaveInstanceState(Bundle ausgang) {
        base.OnSaveInstanceState(ausgang);
        var host = _host;
        try {
            var spur = host?.Lebenszyklus.Sichere();
            // The state is written only if BundleTauglich accepts it; otherwise nothing is stored
            // under the key.
            if (spur is not null && AndroidLeben.BundleTauglich(spur)) ausgang.PutByteArray(AndroidLeben.ZustandSchluessel, spur);
        } catch (Exception e) { host?.Merke(e); }
    }

    public override void OnTrimMemory(TrimMemory stufe) {
        base.OnTrimMemory(stufe);
        var host = _host;
        // If Druck returns null for a level, no memory pressure is reported.
        try { if (host is not null && AndroidLeben.Druck((int)stufe) is { } druck) host.MeldeSpeicher(druck); }
        catch (Exception e) { host?.Merke(e); }
    }

    public override void OnLowMemory() {
        base.OnLowMemory();
        var host = _host;
        // A low-memory call is always reported as Knapp.
        try { host?.MeldeSpeicher(Speicherdruck.Knapp); } catch (Exception e) { host?.Merke(e); }
    }

    void Melde(Aktivitaetsrueckruf ruf) {
        var host = _host;
        var schritt = AndroidLeben.Schritt(ruf);
        try {
            // The keyboard is reset before the phase is reported, and only when the step asks for
            // it.
            if (host is not null && schritt.TastaturZuruecksetzen) host.Flaeche.TastaturZuruecksetzen();
            host?.Lebenszyklus.Melde(schritt.Phase);
        } catch (Exception e) { host?.Merke(e); }
    }

    protected override void OnDestroy() {
        // Nach der letzten Meldung wird der Host gelöst, damit spätere Meldungen ihn nicht mehr erreichen.
        var host = _host;
        // Melde still reads _host here, so the destroy phase reaches the host before it is
        // cleared.
        Melde(Aktivitaetsrueckruf.Destroy);
        _host = null;
        try { if (_zurueck is not null && OperatingSystem.IsAndroidVersionAtLeast(33))
                OnBackInvokedDispatcher.UnregisterOnBackInvokedCallback(_zurueck); }
        catch (Exception e) { Ausnahmefalle.Merke(e); }
        _zurueck = null;
        // The host shuts down after the back callback is gone.
        try { host?.Beende(); } catch (Exception e) { Ausnahmefalle.Merke(e); }
        base.OnDestroy();
    }

    /// <summary>Vorhersage-Zurück-Geste als Java-Objekt, damit sie sich wieder abmelden lässt.</summary>
    sealed class ZurueckRuf : Java.Lang.Object, global::Android.Window.IOnBackInvokedCallback {
        AndroidHost? _host;
        public ZurueckRuf(AndroidHost host) => _host = host;
        public void OnBackInvoked() {
            // Errors from the back gesture are handed to the host like all others.
            try { _host!.Zurueck(); } catch (Exception e) { _host!.Merke(e); }
        }
    }
}
