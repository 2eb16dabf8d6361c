// Stands in for androidx.core (ContextCompat reading colours, DrawableCompat; drawables are cosmetic).
using Android.Content;
using Android.Graphics.Drawables;

namespace AndroidX.Core.Content
{
    public static partial class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id, context.Theme);
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public static partial class DrawableCompat
    {
        public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable drawable) => drawable;

        public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint) { }
    }
}
