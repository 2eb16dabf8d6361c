// Stands in for android.view's key events and gravity constants.
using System;

namespace Android.Views
{
    public enum Keycode
    {
        Back = 4
    }

    public enum KeyEventActions
    {
        Up = 1
    }

    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    [Flags]
    public enum GravityFlags
    {
        CenterVertical = 16,
        Center = 17,
        Start = 8388611,
        End = 8388613
    }
}
