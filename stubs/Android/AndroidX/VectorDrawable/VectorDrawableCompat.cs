// Stands in for androidx.vectordrawable (VectorDrawableCompat; drawables are cosmetic).
namespace AndroidX.VectorDrawable.Graphics.Drawable
{
    public partial class VectorDrawableCompat : Android.Graphics.Drawables.Drawable
    {
        public static VectorDrawableCompat Create(Android.Content.Res.Resources res, int resId, Android.Content.Res.Resources.Theme theme) => new VectorDrawableCompat();
    }
}
