// Stands in for Material's Snackbar (com.google.android.material.snackbar): a shown snackbar's text stays on the phone's screen until the next one.
using System;
using Android.StandIn;
using Android.Views;

namespace Google.Android.Material.Snackbar
{
    public partial class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        private readonly string _text;

        private Snackbar(string text) { _text = text; }

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);

        public static Snackbar Make(View view, int resId, int duration) => new Snackbar(view.Context.GetString(resId));

        public void Show() => Host.Snackbar = _text;

        public void Dismiss()
        {
            if (Host.Snackbar == _text)
                Host.Snackbar = null;
        }
    }
}
