// Stands in for androidx.appcompat.widget (Toolbar, AppCompatTextView, AppCompatButton, AppCompatEditText).
using System;
using Android.Content;
using Android.Util;

namespace AndroidX.AppCompat.Widget
{
    public partial class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
    }

    public partial class AppCompatTextView : Android.Widget.TextView
    {
        public AppCompatTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public partial class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class AppCompatEditText : Android.Widget.EditText
    {
        protected AppCompatEditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public AppCompatEditText(Context context) : base(context) { }

        public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public AppCompatEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }
}
