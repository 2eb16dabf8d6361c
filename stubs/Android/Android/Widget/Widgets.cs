// Stands in for android.widget's basic views (TextView, EditText, Button, compound buttons, ImageView, ProgressBar, layouts) and Toast.
using System;
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class TextView : View
    {
        private string _text = "";

        protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public TextView(Context context) : base(context) { }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>Setting the text raises TextChanged and AfterTextChanged, as typing does.</summary>
        public string Text
        {
            get => _text;
            set
            {
                var before = _text;
                _text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, before.Length, _text.Length));
                // Editable is always null here, unlike Android, which passes the view's editable
                // text.
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(null));
            }
        }

        public void SetText(int resid) => Text = Context.GetString(resid);

        /// <summary>Styled text keeps its characters; the styling is cosmetic.</summary>
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();

        public enum BufferType
        {
            Spannable = 1
        }

        public GravityFlags Gravity { get; set; }

        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }

        public InputTypes InputType { get; set; }

        public void SetRawInputType(InputTypes type) => InputType = type;

        /// <summary>
        /// Ignored here, while Android limits the view to a single line.
        /// </summary>
        public void SetSingleLine(bool singleLine) { }

        // Fonts and text appearances are cosmetic.
        public Typeface Typeface { get; set; }

        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;

        public void SetTextAppearance(int resId) { }

        public void SetTextAppearance(Context context, int resId) { }

        public void SetTextColor(Android.Content.Res.ColorStateList colors) { }

        public string Hint { get; set; }

        /// <summary>
        /// This reads back exactly what was set. In Android the setter takes scaled pixels (sp) and
        /// the getter returns raw pixels.
        /// </summary>
        public float TextSize { get; set; } = 14 * 2.625f;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>The keyboard's action key (Done, Go...) pressed in this field.</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
        {
            // This only raises EditorAction, with no key event. In Android, when no listener
            // handles the action, Next also moves focus forward and Done closes the keyboard.
            var args = new EditorActionEventArgs(false, actionCode, null);
            EditorAction?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Ignored: the color is not kept, while Android applies it to the text.
        /// </summary>
        public void SetTextColor(Color color) { }

        public partial class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }

            public Android.Views.InputMethods.ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }
    }

    public partial class EditText : TextView
    {
        protected EditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public EditText(Context context) : base(context) { }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context) { }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context) : base(context) { }

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A tap toggles the button, then runs its click handler.</summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

            public bool IsChecked { get; }
        }
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class Switch : CompoundButton
    {
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        // Images are cosmetic: accepted and ignored.
        public void SetImageBitmap(Bitmap bm) { }

        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) { }
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Stored as given, unlike Android, which clamps the progress to the bar's range.
        /// </summary>
        public int Progress { get; set; }

        public void SetProgress(int progress, bool animate) => Progress = progress;
    }

    public partial class FrameLayout : ViewGroup
    {
        protected FrameLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FrameLayout(Context context) : base(context) { }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public enum Orientation
    {
        Vertical = 1
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Orientation Orientation { get; set; }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public enum LayoutRules
    {
        CenterVertical = 15,
        AlignParentStart = 20,
        AlignParentEnd = 21
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            /// <summary>Placement rules only place the view: accepted and ignored.</summary>
            public void AddRule(LayoutRules verb) { }
        }
    }

    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>A shown toast's text stays on the phone's screen until the next one.</summary>
    public partial class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text) { _text = text; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));

        public void Show() => Host.Toast = _text;
    }
}

namespace Android.Text
{
    public partial class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(System.Collections.Generic.IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public System.Collections.Generic.IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public partial class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }

        public IEditable Editable { get; }
    }

    public partial interface IEditable { }
}


namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Search = 3,
        Next = 5,
        Done = 6
    }
}
