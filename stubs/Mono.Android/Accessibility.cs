// Steht für Android: Android.Views.Accessibility — Knoteninfos, die behalten, was an ihnen gesetzt wird, Ereignisse und
// ein Barrierefreiheitsdienst, den ein Treiber ein- und ausschaltet.
using Android.OS;
using Java.Lang;

namespace Android.Views.Accessibility;

public class AccessibilityNodeProvider : Java.Lang.Object
{
    public virtual AccessibilityNodeInfo? CreateAccessibilityNodeInfo(int virtualViewId) => null;
    public virtual bool PerformAction(int virtualViewId, Action action, Bundle? arguments) => false;
    public virtual AccessibilityNodeInfo? FindFocus(NodeFocus focus) => null;
}

public class AccessibilityNodeInfo : Java.Lang.Object
{
    readonly List<int> _kinder = [];
    (int Links, int Oben, int Rechts, int Unten) _grenzen;
    RangeInfo? _bereich;
    CollectionInfo? _sammlung;
    CollectionItemInfo? _element;

    /// <summary>
    /// The view is not recorded, so Quelle stays View.NoId; Android makes the given view the node's
    /// source.
    /// </summary>
    public static AccessibilityNodeInfo Obtain(View source) => new();
    /// <summary>
    /// Only the virtual id is kept and the root view is dropped; Android records root and id
    /// together as the node's source.
    /// </summary>
    public static AccessibilityNodeInfo Obtain(View root, int virtualDescendantId) => new() { Quelle = virtualDescendantId };

    /// <summary>Stellvertreter: die virtuelle Kennung, für die der Knoten geholt wurde; <see cref="View.NoId"/> für die Ansicht selbst.</summary>
    public int Quelle { get; private init; } = View.NoId;
    /// <summary>Stellvertreter: die an SetParent gegebene virtuelle Kennung.</summary>
    public int Eltern { get; private set; } = View.NoId;

    public string? PaneTitle { get; set; }
    public string? PackageName { get; set; }
    public string? ClassName { get; set; }
    public ICharSequence? TextFormatted { get; set; }
    public ICharSequence? ContentDescriptionFormatted { get; set; }
    public string? HintText { get; set; }
    public Bundle? Extras { get; } = new();
    public bool Checkable { get; set; }
    public bool Checked { get; set; }
    public bool Enabled { get; set; }
    public bool Focusable { get; set; }
    public bool Focused { get; set; }
    public bool Selected { get; set; }
    public bool Editable { get; set; }
    public bool Password { get; set; }
    public bool Scrollable { get; set; }
    public bool VisibleToUser { get; set; }
    public bool AccessibilityFocused { get; set; }
    public AccessibilityLiveRegion LiveRegion { get; set; }
    public IList<AccessibilityAction> ActionList { get; } = new List<AccessibilityAction>();
    public int ChildCount => _kinder.Count;
    public int TextSelectionStart { get; private set; } = -1;
    public int TextSelectionEnd { get; private set; } = -1;

    /// <summary>
    /// The root view is dropped and a repeated id is counted again; Android records root and id and
    /// skips a child id that was already added.
    /// </summary>
    public void AddChild(View root, int virtualDescendantId) => _kinder.Add(virtualDescendantId);
    public void AddAction(AccessibilityAction? action) { if (action is not null) ActionList.Add(action); }
    public void SetCollectionInfo(CollectionInfo? collectionInfo) => _sammlung = collectionInfo;
    public CollectionInfo? GetCollectionInfo() => _sammlung;
    public void SetCollectionItemInfo(CollectionItemInfo? collectionItemInfo) => _element = collectionItemInfo;
    public CollectionItemInfo? GetCollectionItemInfo() => _element;
    public void SetRangeInfo(RangeInfo? rangeInfo) => _bereich = rangeInfo;
    public RangeInfo? GetRangeInfo() => _bereich;
    public void SetTextSelection(int start, int end) => (TextSelectionStart, TextSelectionEnd) = (start, end);
    public void SetParent(View root, int virtualDescendantId) => Eltern = virtualDescendantId;
    /// <summary>
    /// A null rectangle stores zero bounds here; Android dereferences the argument and throws.
    /// </summary>
    public void SetBoundsInScreen(Android.Graphics.Rect? bounds) => _grenzen = bounds is null ? default : (bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
    public void GetBoundsInScreen(Android.Graphics.Rect outBounds) => (outBounds.Left, outBounds.Top, outBounds.Right, outBounds.Bottom) = _grenzen;

    public class AccessibilityAction : Java.Lang.Object
    {
        /// <summary>
        /// The label is discarded; Android keeps it and returns it from getLabel.
        /// </summary>
        public AccessibilityAction(int actionId, string? label) => Id = actionId;
        public static AccessibilityAction? ActionSetProgress { get; } = new(0x0102003d, null);
        public int Id { get; }
    }

    public class CollectionInfo(int rowCount, int columnCount) : Java.Lang.Object
    {
        /// <summary>
        /// Hierarchical and selection mode are dropped; Android keeps both on the info.
        /// </summary>
        public static CollectionInfo? Obtain(int rowCount, int columnCount, bool hierarchical, SelectionMode selectionMode) => new(rowCount, columnCount);
        public int RowCount => rowCount;
        public int ColumnCount => columnCount;
    }

    public class CollectionItemInfo(int rowIndex) : Java.Lang.Object
    {
        /// <summary>
        /// Only the row index survives; spans, column index, heading and selected are dropped,
        /// unlike Android.
        /// </summary>
        public static CollectionItemInfo? Obtain(int rowIndex, int rowSpan, int columnIndex, int columnSpan, bool heading, bool selected) => new(rowIndex);
        public int RowIndex => rowIndex;
    }

    public class RangeInfo(float min, float max, float current) : Java.Lang.Object
    {
        public static RangeInfo? Obtain(RangeType type, float min, float max, float current) => new(min, max, current);
        public float Min => min;
        public float Max => max;
        public float Current => current;
    }
}

public class AccessibilityEvent : Java.Lang.Object
{
    AccessibilityEvent(EventTypes art) => EventType = art;

    public static AccessibilityEvent Obtain(EventTypes eventType) => new(eventType);

    public EventTypes EventType { get; }
    public string? PackageName { get; set; }
    public string? ClassName { get; set; }
    public ContentChangeTypes ContentChangeTypes { get; set; }
    public IList<ICharSequence>? Text { get; } = new List<ICharSequence>();
    /// <summary>Stellvertreter: die an SetSource gegebene virtuelle Kennung.</summary>
    public int Quelle { get; private set; } = View.NoId;

    /// <summary>
    /// Only the virtual id is kept; Android records the root view with it as the event source.
    /// </summary>
    public void SetSource(View root, int virtualDescendantId) => Quelle = virtualDescendantId;
}

/// <summary>Aus, bis ein Treiber ihn einschaltet.</summary>
public class AccessibilityManager : Java.Lang.Object
{
    readonly List<IAccessibilityStateChangeListener> _horcher = [];

    public bool IsEnabled { get; private set; }
    public bool IsTouchExplorationEnabled { get; private set; }

    public bool AddAccessibilityStateChangeListener(IAccessibilityStateChangeListener listener)
    {
        if (_horcher.Contains(listener)) return false;
        _horcher.Add(listener);
        return true;
    }

    public bool RemoveAccessibilityStateChangeListener(IAccessibilityStateChangeListener listener) => _horcher.Remove(listener);

    /// <summary>Stellvertreter: schaltet Barrierefreiheit und Erkunden per Berührung; ein Wechsel der ersten geht an die Horcher.</summary>
    public void Schalte(bool an, bool erkunden = false)
    {
        bool gewechselt = an != IsEnabled;
        (IsEnabled, IsTouchExplorationEnabled) = (an, an && erkunden);
        if (gewechselt) foreach (var h in _horcher.ToArray()) h.OnAccessibilityStateChanged(an);
    }

    public interface IAccessibilityStateChangeListener
    {
        void OnAccessibilityStateChanged(bool enabled);
    }
}

public enum Action { Click = 0x10 }

[Flags]
public enum EventTypes { ViewClicked = 0x1, ViewHoverEnter = 0x80, Announcement = 0x4000 }

[Flags]
public enum ContentChangeTypes { }

public enum SelectionMode { }

public enum RangeType { Float = 1 }

public enum NodeFocus { Accessibility = 2 }
