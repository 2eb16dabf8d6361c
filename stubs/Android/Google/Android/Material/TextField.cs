// Stands in for Material's text fields (com.google.android.material.textfield): a layout that keeps its error text, and its edit text.
using Android.Content;
using Android.Util;

namespace Google.Android.Material.TextField
{
    public partial class TextInputLayout : global::Android.Widget.LinearLayout
    {
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Error { get; set; }

        public string Hint { get; set; }
    }

    public partial class TextInputEditText : AndroidX.AppCompat.Widget.AppCompatEditText
    {
        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
