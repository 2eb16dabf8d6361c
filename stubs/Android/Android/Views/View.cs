// Stands in for android.view.View and ViewGroup: a view tree that keeps its state (id, visibility, enabled, selection, tag, children) and raises the app's handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public partial interface IViewParent { }

    public partial class View : Java.Lang.Object
    {
        private bool _focused;

        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public View(Context context) { Context = context; }

        public View(Context context, IAttributeSet attrs) : this(context) { }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public IViewParent Parent { get; internal set; }

        public virtual ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Selected { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        // Nothing is measured or laid out on this phone: positions and sizes stay 0.
        public int Width => 0;

        public int Height => 0;

        public int Left => 0;

        public int Top => 0;

        public int Right => 0;

        public int Bottom => 0;

        public float TranslationY { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public int PaddingStart => PaddingLeft;

        public int PaddingEnd => PaddingRight;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public bool NestedScrollingEnabled { get; set; } = true;

        private Android.Graphics.Drawables.Drawable _background;

        /// <summary>Backgrounds are cosmetic: a view always has a plain one unless the app sets one.</summary>
        public Android.Graphics.Drawables.Drawable Background
        {
            get => _background ??= new Android.Graphics.Drawables.Drawable();
            set => _background = value;
        }

        private readonly Dictionary<int, Java.Lang.Object> _keyedTags = new Dictionary<int, Java.Lang.Object>();

        public void SetTag(int key, Java.Lang.Object tag) => _keyedTags[key] = tag;

        public Java.Lang.Object GetTag(int key) => _keyedTags.GetValueOrDefault(key);

        /// <summary>The token of the window the view is in (the soft keyboard is asked by it).</summary>
        public Android.OS.IBinder WindowToken => WindowTokenOf.Instance;

        /// <summary>
        /// One token is shared by every view, and it is given even to views in no window, where
        /// Android gives null.
        /// </summary>
        private sealed class WindowTokenOf : Java.Lang.Object, Android.OS.IBinder
        {
            public static readonly WindowTokenOf Instance = new WindowTokenOf();
        }

        public virtual bool DispatchKeyEventPreIme(KeyEvent e) => false;

        /// <summary>True when this view and all its parents are visible.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || (Parent as View)?.IsShown != false);

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public virtual bool PerformClick()
        {
            if (Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public bool PerformLongClick()
        {
            if (LongClick == null)
                return false;
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        /// <summary>Moves the focus here from the view that held it in the same window.</summary>
        public bool RequestFocus()
        {
            // Android refuses focus to views that are not focusable or not visible and then
            // returns false, but this stub gives focus to any view and always returns true.
            var root = this;
            while (root.Parent is View parent)
                root = parent;
            foreach (var view in root.Descendants().Where(v => v._focused && v != this))
                view.SetFocused(false);
            SetFocused(true);
            return true;
        }

        public void ClearFocus() => SetFocused(false);

        /// <summary>The focused view at or below this one.</summary>
        internal View Focused => Descendants().FirstOrDefault(v => v._focused);

        private void SetFocused(bool focused)
        {
            if (_focused == focused)
                return;
            _focused = focused;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true, focused));
        }

        /// <summary>This view and every view below it, in tree order.</summary>
        internal virtual IEnumerable<View> Descendants()
        {
            yield return this;
        }

        /// <summary>
        /// Android returns null for an id of -1 (no id), but here any view left without an id
        /// matches it.
        /// </summary>
        public virtual View FindViewById(int id) => Id == id ? this : null;

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// The first id given is 2, because Increment returns the new value, while Android starts
        /// at 1 and wraps below 0x00FFFFFF, which this stub does not do.
        /// </summary>
        private static int _nextGeneratedId = 1;

        /// <summary>An id for views made in code (below the range of resource ids).</summary>
        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref _nextGeneratedId);

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        // Drawing and styling are cosmetic: accepted and ignored.
        public virtual void Invalidate() { }

        public virtual void SetBackgroundColor(Color color) { }

        public void SetBackgroundResource(int resid) { }

        protected virtual void OnDraw(Canvas canvas) { }

        protected virtual void OnFinishInflate() { }

        internal void FinishInflate() => OnFinishInflate();

        public partial class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }

            public bool Handled { get; set; }
        }

        public partial class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool handled, bool hasFocus)
            {
                Handled = handled;
                HasFocus = hasFocus;
            }

            public bool Handled { get; set; }

            public bool HasFocus { get; }
        }
    }

    public partial class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

        public bool ClipToPadding { get; set; } = true;

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int IndexOfChild(View child) => _children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);

        public void AddView(View child, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            _children.Insert(index < 0 ? _children.Count : index, child);
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (_children.Remove(view))
                view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children)
                child.Parent = null;
            _children.Clear();
        }

        internal override IEnumerable<View> Descendants() => base.Descendants().Concat(_children.ToArray().SelectMany(c => c.Descendants()));

        public override View FindViewById(int id) => Id == id ? this : _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public partial class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }

        /// <summary>
        /// The theme id is ignored, while Android uses it as the wrapper's theme.
        /// </summary>
        public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) { }
    }

    [Flags]
    public enum SoftInput
    {
        StateAlwaysVisible = 5,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48
    }

    /// <summary>An activity's or dialog's window: a decor view holding the content frame.</summary>
    public partial class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            var decor = new Android.Widget.FrameLayout(context);
            Content = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
            decor.AddView(Content);
            DecorView = decor;
        }

        public View DecorView { get; }

        internal ViewGroup Content { get; }

        /// <summary>
        /// The mode is neither stored nor applied, unlike in Android's window.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode) { }

        // Window colours and backgrounds are cosmetic.
        public void SetStatusBarColor(Color color) { }

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) { }
    }
}
