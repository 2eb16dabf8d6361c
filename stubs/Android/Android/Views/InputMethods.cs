// Stands in for android.view.inputmethod: the soft keyboard, which this phone does not draw (showing and hiding it is accepted).
using System;
using Android.Content;
using Android.OS;

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ImeFlags
    {
        NoExtractUi = 0x10000000
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        NotAlways = 2
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1
    }

    public partial class InputMethodManager : Java.Lang.Object
    {
        public static InputMethodManager FromContext(Context context) => new InputMethodManager();

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;

        public bool ShowSoftInput(View view, ShowFlags flags) => true;
    }
}

namespace Android.OS
{
    public partial interface IBinder { }
}
