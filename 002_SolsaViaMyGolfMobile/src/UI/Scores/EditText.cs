/*
 * An Android text field that drops its focus when Back is released, before the input method
 * handles the key, so dismissing the soft keyboard also ends editing; the constructors only pass
 * through to the base widget.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.Widget;

namespace SolsaVia.MyGolf.Mobile.UI.Scores
{
    public class EditText : AppCompatEditText
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected EditText(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override bool DispatchKeyEventPreIme(KeyEvent e)
        {
            // Checking for the Up action clears focus once per press, not on both Down and Up.
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Up)
            {
                ClearFocus();
            }
            // The event is still passed on, so the default Back handling runs as well.
            return base.DispatchKeyEventPreIme(e);
        }
    }
}
