// Stands in for Glide's bitmap transformation API (Bumptech.Glide.Load...): images are cosmetic, so nothing is loaded here.
using Android.Graphics;
using Bumptech.Glide.Load.Engine.BitmapRecycle;
using Java.Security;

namespace Bumptech.Glide.Load.Engine.BitmapRecycle
{
    public partial interface IBitmapPool { }
}

namespace Bumptech.Glide.Load.Resource.Bitmap
{
    public abstract partial class BitmapTransformation : Java.Lang.Object
    {
        protected abstract Android.Graphics.Bitmap Transform(IBitmapPool pool, Android.Graphics.Bitmap toTransform, int outWidth, int outHeight);

        public abstract void UpdateDiskCacheKey(MessageDigest messageDigest);
    }
}
