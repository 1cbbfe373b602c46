// Steht für Android: Android.Views — Ansichten am Fenster einer Aktivität, eine SurfaceView, deren Surface Speicher ist,
// in den native/android.c zeichnet, die Einzüge des Fensters, der Choreographer, Eingabe- und Ziehereignisse.
using System.IO.Compression;
using System.Runtime.InteropServices;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views.Accessibility;
using Android.Views.InputMethods;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context) => Context = context;

        public Context? Context { get; }
        public Resources? Resources => Context?.Resources;
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool IsFocused { get; private set; }
        public IBinder? WindowToken { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public IViewParent? Parent { get; private set; }
        public SystemUiFlags SystemUiFlags { get; set; }

        /// <summary>
        /// Focus here depends only on Focusable; Android also weighs the view's visibility, enabled
        /// state and touch mode.
        /// </summary>
        public bool RequestFocus() => IsFocused = Focusable;
        /// <summary>
        /// Always writes 0, 0 here; Android writes the view's actual position on the screen.
        /// </summary>
        public void GetLocationOnScreen(int[] location) => location[0] = location[1] = 0;

        public virtual WindowInsets OnApplyWindowInsets(WindowInsets insets) => insets;
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public virtual AccessibilityNodeProvider? AccessibilityNodeProvider => null;
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }
        protected virtual bool DispatchHoverEvent(MotionEvent e) => false;
        public virtual bool OnDragEvent(DragEvent e) => false;
        public virtual bool OnGenericMotionEvent(MotionEvent e) => false;
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent? e) => false;
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent? e) => false;
        public virtual bool OnCheckIsTextEditor() => false;
        public virtual IInputConnection? OnCreateInputConnection(EditorInfo outAttrs) => null;

        public virtual void OnInitializeAccessibilityNodeInfo(AccessibilityNodeInfo info)
        {
            info.ClassName = "android.view.View";
            info.PackageName = Context?.PackageName;
            info.Enabled = true;
            info.Focusable = Focusable;
            // Visible to the user here just means attached; Android also looks at the view's
            // visibility and whether it lies on screen.
            info.VisibleToUser = Parent is not null;
        }

        public virtual bool PerformAccessibilityAction(Accessibility.Action action, Bundle? arguments) => false;

        /// <summary>
        /// Throws on every call here, as if the API level were below 24; Android 24 and later start
        /// the drag and return whether it began.
        /// </summary>
        public bool StartDragAndDrop(ClipData? data, DragShadowBuilder? shadowBuilder, Java.Lang.Object? myLocalState, DragFlags flags) =>
            throw new PlatformNotSupportedException("StartDragAndDrop needs API 24.");

        public WindowInsets DispatchApplyWindowInsets(WindowInsets insets) => OnApplyWindowInsets(insets);
        /// <summary>
        /// Goes straight to OnTouchEvent here; Android first offers the event to a registered touch
        /// listener.
        /// </summary>
        public bool DispatchTouchEvent(MotionEvent e) => OnTouchEvent(e);
        public bool DispatchKeyEvent(KeyEvent e) => e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
        public bool DispatchDragEvent(DragEvent e) => OnDragEvent(e);

        /// <summary>Schwebeaktionen gehen zuerst an DispatchHoverEvent; was das liegen lässt, erreicht OnGenericMotionEvent.</summary>
        public bool DispatchGenericMotionEvent(MotionEvent e) =>
            e.ActionMasked is MotionEventActions.HoverMove or MotionEventActions.HoverEnter or MotionEventActions.HoverExit && DispatchHoverEvent(e)
            || OnGenericMotionEvent(e);

        internal void Haenge(int breite, int hoehe)
        {
            (Parent, WindowToken, Width, Height) = (new ViewRootImpl(), new Binder(), breite, hoehe);
            OnAttachedToWindow();
        }

        internal virtual void Loese()
        {
            if (Parent is null) return;
            OnDetachedFromWindow();
            (Parent, WindowToken) = (null, null);
        }

        public class DragShadowBuilder : Java.Lang.Object { }
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
        Surface? Surface { get; }
    }

    /// <summary>Ihre Surface in der Größe der Ansicht besteht, solange die Aktivität fortgesetzt und die Ansicht angehängt ist.</summary>
    public class SurfaceView : View
    {
        readonly Halter _halter = new();

        public SurfaceView(Context context) : base(context) { }

        public ISurfaceHolder? Holder => _halter;

        internal void ZeigeSurface() => Looper.MainLooper!.Stelle(() =>
        {
            if (_halter.Surface is not null || Parent is null) return;
            _halter.Surface = new Surface(Width, Height);
            foreach (var r in _halter.Rueckrufe.ToArray()) r.SurfaceCreated(_halter);
            foreach (var r in _halter.Rueckrufe.ToArray()) r.SurfaceChanged(_halter, Android.Graphics.Format.Rgba8888, Width, Height);
        });

        internal void VerbirgSurface()
        {
            if (_halter.Surface is null) return;
            foreach (var r in _halter.Rueckrufe.ToArray()) r.SurfaceDestroyed(_halter);
            _halter.Surface = null;
        }

        internal override void Loese()
        {
            VerbirgSurface();
            base.Loese();
        }

        sealed class Halter : Java.Lang.Object, ISurfaceHolder
        {
            internal List<ISurfaceHolderCallback> Rueckrufe { get; } = [];
            public Surface? Surface { get; internal set; }
            public void AddCallback(ISurfaceHolderCallback callback) => Rueckrufe.Add(callback);
        }
    }

    /// <summary>Speicher, angelegt wie die Flaeche in native/android.c; ANativeWindow_fromSurface nimmt ihr Handle.</summary>
    public sealed class Surface : Java.Lang.Object
    {
        internal Surface(int breite, int hoehe)
        {
            // Unlike Android, where Handle refers to the Java object, it points here at 40 zeroed
            // bytes of native memory holding the width at byte 0 and the height at byte 4; Gezeigt
            // and Bild read bytes 12, 24, 32 and 36 back.
            Handle = Marshal.AllocHGlobal(40);
            for (int i = 0; i < 40; i += 4) Marshal.WriteInt32(Handle, i, 0);
            Marshal.WriteInt32(Handle, 0, breite);
            Marshal.WriteInt32(Handle, 4, hoehe);
            Marshal.WriteInt32(Handle, 8, 1);
        }

        /// <summary>Stellvertreter: wie viele Bilder gezeigt wurden.</summary>
        public int Gezeigt => Marshal.ReadInt32(Handle, 12);

        /// <summary>Stellvertreter: das zuletzt gezeigte Bild, RGBA (Rot im niedrigsten Byte); vor dem ersten null.</summary>
        public (int Breite, int Hoehe, uint[] Pixel)? Bild
        {
            get
            {
                nint bits = Marshal.ReadIntPtr(Handle, 24);
                if (bits == 0) return null;
                int breite = Marshal.ReadInt32(Handle, 32), hoehe = Marshal.ReadInt32(Handle, 36);
                var pixel = new uint[breite * hoehe];
                Marshal.Copy(bits, (int[])(object)pixel, 0, pixel.Length);
                return (breite, hoehe, pixel);
            }
        }

        /// <summary>Stellvertreter: schreibt das zuletzt gezeigte Bild als PNG-Datei.</summary>
        public void SpeicherePng(string pfad)
        {
            var (breite, hoehe, pixel) = Bild ?? throw new InvalidOperationException("No frame was posted.");
            var roh = new byte[hoehe * (breite * 4 + 1)];
            for (int y = 0; y < hoehe; y++)
                MemoryMarshal.AsBytes(pixel.AsSpan(y * breite, breite)).CopyTo(roh.AsSpan(y * (breite * 4 + 1) + 1));
            var gepackt = new MemoryStream();
            using (var z = new ZLibStream(gepackt, CompressionLevel.Fastest, true)) z.Write(roh);
            using var datei = File.Create(pfad);
            datei.Write([0x89, .. "PNG\r\n\x1a\n"u8]);
            var kopf = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(kopf, breite);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(kopf.AsSpan(4), hoehe);
            (kopf[8], kopf[9]) = (8, 6);   // 8 Bit, RGBA
            Stueck(datei, "IHDR", kopf);
            Stueck(datei, "IDAT", gepackt.ToArray());
            Stueck(datei, "IEND", []);
        }

        static void Stueck(Stream s, string art, byte[] daten)
        {
            Span<byte> zahl = stackalloc byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(zahl, daten.Length);
            s.Write(zahl);
            byte[] teil = [.. System.Text.Encoding.ASCII.GetBytes(art), .. daten];
            s.Write(teil);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in teil)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(zahl, ~crc);
            s.Write(zahl);
        }
    }

    /// <summary>Das Fenster der Aktivität. Die Systemleisten nehmen oben 24 dp und unten 48 dp, die Bildschirmtastatur 260 dp.</summary>
    public class Window : Java.Lang.Object
    {
        readonly Activity _activity;

        internal Window(Activity activity) => (_activity, DecorView) = (activity, new View(activity));

        public View DecorView { get; }
        public WindowManagerLayoutParams? Attributes { get; set; } = new();
        /// <summary>
        /// Always null here; on Android 30 and later the window returns its insets controller.
        /// </summary>
        public IWindowInsetsController? InsetsController => null;

        /// <summary>
        /// This and the three setters below have no effect here; on Android they change how the
        /// window lays out under the system bars, how it resizes for the keyboard and the colour of
        /// those bars.
        /// </summary>
        public void SetDecorFitsSystemWindows(bool decorFitsSystemWindows) { }
        public void SetSoftInputMode(SoftInput mode) { }
        public void SetStatusBarColor(Android.Graphics.Color color) { }
        public void SetNavigationBarColor(Android.Graphics.Color color) { }

        internal bool Tastatur { get; set; }

        /// <summary>Gibt die Einzüge des Fensters über den Looper an seinen Inhalt.</summary>
        internal void SendeEinzuege() => Looper.MainLooper!.Stelle(() =>
        {
            float d = _activity.Resources!.DisplayMetrics!.Density;
            // Bar sizes are fixed here rather than read from the system: at a density of 2 the top
            // is 48 px and the bottom 96 px, or 520 px while Tastatur is set, and the stable
            // bottom inset stays 96.
            int oben = (int)(24 * d), unten = (int)(48 * d), ime = Tastatur ? (int)(260 * d) : 0;
            _activity.Inhalt?.DispatchApplyWindowInsets(new WindowInsets(new(0, oben, 0, Math.Max(unten, ime)), new(0, oben, 0, unten)));
        });
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    public enum LayoutInDisplayCutoutMode { ShortEdges = 1, Always = 3 }

    [Flags]
    public enum SoftInput { AdjustResize = 0x10 }

    [Flags]
    public enum SystemUiFlags { }

    public interface IWindowInsetsController
    {
        void SetSystemBarsAppearance(int appearance, int mask);
        void Hide(int types);
        void Show(int types);
    }

    public sealed class WindowInsets : Java.Lang.Object
    {
        readonly Android.Graphics.Insets _system, _stabil;

        internal WindowInsets(Android.Graphics.Insets system, Android.Graphics.Insets stabil) => (_system, _stabil) = (system, stabil);

        /// <summary>
        /// Always throws, as below API 30; on Android 30 and later it returns the insets of the
        /// given types.
        /// </summary>
        public Android.Graphics.Insets GetInsets(int typeMask) => throw new PlatformNotSupportedException("GetInsets needs API 30.");
        public DisplayCutout? DisplayCutout => null;
        public int SystemWindowInsetLeft => _system.Left;
        public int SystemWindowInsetTop => _system.Top;
        public int SystemWindowInsetRight => _system.Right;
        public int SystemWindowInsetBottom => _system.Bottom;
        public int StableInsetLeft => _stabil.Left;
        public int StableInsetTop => _stabil.Top;
        public int StableInsetRight => _stabil.Right;
        public int StableInsetBottom => _stabil.Bottom;

        public static class Type
        {
            public static int SystemBars() => 7;
            public static int Ime() => 8;
            public static int DisplayCutout() => 128;
        }
    }

    public sealed class DisplayCutout : Java.Lang.Object
    {
        public int SafeInsetLeft => 0;
        public int SafeInsetTop => 0;
        public int SafeInsetRight => 0;
        public int SafeInsetBottom => 0;
    }

    /// <summary>Bildrückrufe laufen einmal, im Bild des nächsten Durchlaufs des Loopers.</summary>
    public sealed class Choreographer : Java.Lang.Object
    {
        readonly List<IFrameCallback> _faellig = [];

        /// <summary>
        /// One shared instance here; Android gives each looper thread its own choreographer and
        /// throws when called on a thread without a looper.
        /// </summary>
        public static Choreographer? Instance { get; } = new();

        public void PostFrameCallback(IFrameCallback callback)
        {
            lock (_faellig) _faellig.Add(callback);
        }

        internal IFrameCallback[] Faellige()
        {
            lock (_faellig) { IFrameCallback[] jetzt = [.. _faellig]; _faellig.Clear(); return jetzt; }
        }

        public interface IFrameCallback
        {
            void DoFrame(long frameTimeNanos);
        }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, HoverMove = 7, Scroll = 8, HoverEnter = 9, HoverExit = 10, Mask = 0xFF }

    public enum MotionEventToolType { Finger = 1, Mouse = 3 }

    [Flags]
    public enum MotionEventButtonState { }

    [Flags]
    public enum MetaKeyStates { ShiftOn = 1, CtrlOn = 0x1000 }

    public enum Axis { X = 0, Y = 1, Pressure = 2, Vscroll = 9, Hscroll = 10 }

    [Flags]
    public enum Edge { }

    [Flags]
    public enum InputSourceType { }

    [Flags]
    public enum MotionEventFlags { }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly PointerProperties[] _zeiger;
        readonly PointerCoords[] _lagen;

        MotionEvent(MotionEventActions action, PointerProperties[] zeiger, PointerCoords[] lagen, MetaKeyStates meta, MotionEventButtonState knoepfe) =>
            (Action, _zeiger, _lagen, MetaState, ButtonState) = (action, zeiger, lagen, meta, knoepfe);

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState) =>
            new(action, [new() { Id = 0, ToolType = MotionEventToolType.Finger }], [new() { X = x, Y = y, Pressure = 1 }], metaState, 0);

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, int pointerCount,
            PointerProperties[] pointerProperties, PointerCoords[] pointerCoords, MetaKeyStates metaState, MotionEventButtonState buttonState,
            float xPrecision, float yPrecision, int deviceId, Edge edgeFlags, InputSourceType source, MotionEventFlags flags) =>
            new(action, pointerProperties[..pointerCount], pointerCoords[..pointerCount], metaState, buttonState);

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public int PointerCount => _lagen.Length;
        public MotionEventButtonState ButtonState { get; }
        public MetaKeyStates MetaState { get; }

        public int GetPointerId(int pointerIndex) => _zeiger[pointerIndex].Id;
        public MotionEventToolType GetToolType(int pointerIndex) => _zeiger[pointerIndex].ToolType;
        public float GetX(int pointerIndex) => _lagen[pointerIndex].X;
        public float GetY(int pointerIndex) => _lagen[pointerIndex].Y;
        public float GetX() => GetX(0);
        public float GetY() => GetY(0);
        public float GetPressure(int pointerIndex) => _lagen[pointerIndex].Pressure;
        public float GetAxisValue(Axis axis) => _lagen[0].GetAxisValue(axis);

        public sealed class PointerProperties : Java.Lang.Object
        {
            public int Id { get; set; }
            public MotionEventToolType ToolType { get; set; }
        }

        public sealed class PointerCoords : Java.Lang.Object
        {
            readonly Dictionary<Axis, float> _achsen = [];
            public float X { get; set; }
            public float Y { get; set; }
            public float Pressure { get; set; }
            public void SetAxisValue(Axis axis, float value) => _achsen[axis] = value;
            public float GetAxisValue(Axis axis) => axis switch
            {
                Axis.X => X, Axis.Y => Y, Axis.Pressure => Pressure, _ => _achsen.GetValueOrDefault(axis),
            };
        }
    }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public enum Keycode { Back = 4, A = 29 }

    public sealed class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) : this(0, 0, action, code, 0, 0) { }

        public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat, MetaKeyStates metaState) =>
            (Action, KeyCode, RepeatCount, MetaState) = (action, code, repeat, metaState);

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public int RepeatCount { get; }
        public MetaKeyStates MetaState { get; }

        /// <summary>Das Zeichen einer US-Belegung für Ziffern, Buchstaben, Leerzeichen und einige Zeichen; 0 für den Rest.</summary>
        public int GetUnicodeChar(MetaKeyStates metaState)
        {
            // Shift changes only letters here: with ShiftOn, code 29 gives 'A' but code 8 still
            // gives '1', where Android's US key map gives '!'.
            int code = (int)KeyCode;
            bool gross = (metaState & MetaKeyStates.ShiftOn) != 0;
            return code switch
            {
                >= 7 and <= 16 => '0' + code - 7,
                >= 29 and <= 54 => (gross ? 'A' : 'a') + code - 29,
                55 => ',', 56 => '.', 62 => ' ', 66 => '\n', 69 => '-', 70 => '=', 76 => '/',
                _ => 0,
            };
        }
    }

    public enum DragAction { Started = 1, Location = 2, Drop = 3, Entered = 5, Exited = 6 }

    [Flags]
    public enum DragFlags { GlobalUriRead = 1, Global = 0x100 }

    public sealed class DragEvent : Java.Lang.Object
    {
        float _x, _y;

        public static DragEvent Obtain(DragAction action, float x, float y, Java.Lang.Object? localState,
            ClipDescription? description, ClipData? data, bool result) => new()
            {
                Action = action, _x = x, _y = y, LocalState = localState, ClipDescription = description, ClipData = data, Result = result,
            };

        public DragAction Action { get; private init; }
        public float GetX() => _x;
        public float GetY() => _y;
        public ClipDescription? ClipDescription { get; private init; }
        public ClipData? ClipData { get; private init; }
        public Java.Lang.Object? LocalState { get; private init; }
        public bool Result { get; private init; }
    }

    public sealed class DragAndDropPermissions : Java.Lang.Object
    {
        public void Release() { }
    }

    public interface IViewParent
    {
        bool RequestSendAccessibilityEvent(View child, AccessibilityEvent e);
    }

    /// <summary>Die Wurzel einer angehängten Ansicht; sie hält die über sie gesendeten Barriereereignisse fest.</summary>
    public sealed class ViewRootImpl : Java.Lang.Object, IViewParent
    {
        /// <summary>Stellvertreter: die gesendeten Ereignisse, das älteste zuerst.</summary>
        public List<AccessibilityEvent> Gesendet { get; } = [];

        /// <summary>
        /// Only records the event and returns true; Android's view root passes it on to the
        /// accessibility manager.
        /// </summary>
        public bool RequestSendAccessibilityEvent(View child, AccessibilityEvent e)
        {
            Gesendet.Add(e);
            return true;
        }
    }

    public enum AccessibilityLiveRegion { }
}

namespace Android.Window
{
    public interface IOnBackInvokedCallback
    {
        void OnBackInvoked();
    }

    public interface IOnBackInvokedDispatcher
    {
        void RegisterOnBackInvokedCallback(int priority, IOnBackInvokedCallback callback);
        void UnregisterOnBackInvokedCallback(IOnBackInvokedCallback callback);
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { }
}
