// Stands in for Glide (Bumptech.Glide): requests are accepted; images are cosmetic, so an image view gets nothing and a target gets a blank placeholder bitmap.
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Load.Engine.BitmapRecycle;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;
using Java.Security;

namespace Bumptech.Glide
{
    public partial class Glide : Java.Lang.Object
    {
        public static RequestManager With(Context context) => new RequestManager();
    }

    public partial class RequestManager : Java.Lang.Object
    {
        internal RequestManager() { }

        public RequestBuilder AsBitmap() => new RequestBuilder();

        public RequestBuilder Load(string model) => new RequestBuilder().Load(model);
    }

    public partial class RequestBuilder : Java.Lang.Object
    {
        internal RequestBuilder() { }

        public string Model { get; private set; }

        public RequestBuilder Load(string model)
        {
            Model = model;
            return this;
        }

        /// <summary>
        /// The options and cache strategy are dropped here, whereas Glide merges them into the
        /// request.
        /// </summary>
        public RequestBuilder Apply(RequestOptions options) => this;

        public RequestBuilder SetDiskCacheStrategy(DiskCacheStrategy strategy) => this;

        public void Into(ImageView view) { }

        /// <summary>The target hears, on the UI thread, that a blank bitmap is ready.</summary>
        public ITarget Into(ITarget target)
        {
            Looper.MainLooper.Post(() => target.OnResourceReady(Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888), null));
            return target;
        }
    }
}

namespace Bumptech.Glide.Request
{
    public partial class RequestOptions : Java.Lang.Object
    {
        /// <summary>
        /// These options are ignored here, whereas Glide shows the placeholder while loading and
        /// the error drawable on failure, and applies the transformation.
        /// </summary>
        public RequestOptions Error(int resourceId) => this;

        public RequestOptions Placeholder(int resourceId) => this;

        public RequestOptions Transform(ITransformation transformation) => this;
    }
}

namespace Bumptech.Glide.Request.Target
{
    public partial interface ITarget
    {
        void OnResourceReady(Java.Lang.Object resource, Bumptech.Glide.Request.Transition.ITransition transition);
    }

    /// <summary>A target the app completes in OnResourceReady.</summary>
    public abstract partial class CustomTarget : Java.Lang.Object, ITarget
    {
        public abstract void OnResourceReady(Java.Lang.Object resource, Bumptech.Glide.Request.Transition.ITransition transition);

        public abstract void OnLoadCleared(Android.Graphics.Drawables.Drawable placeholder);

        public virtual void OnLoadFailed(Android.Graphics.Drawables.Drawable errorDrawable) { }
    }
}

namespace Bumptech.Glide.Request.Transition
{
    public partial interface ITransition { }
}

namespace Bumptech.Glide.Load
{
    public partial interface ITransformation { }

    public partial class MultiTransformation : Java.Lang.Object, ITransformation
    {
        public MultiTransformation(params ITransformation[] transformations) { }
    }
}

namespace Bumptech.Glide.Load.Engine
{
    public sealed partial class DiskCacheStrategy : Java.Lang.Object
    {
        public static DiskCacheStrategy None { get; } = new DiskCacheStrategy();
    }
}

namespace Bumptech.Glide.Load.Engine.BitmapRecycle
{
    public partial interface IBitmapPool { }
}

namespace Bumptech.Glide.Load.Resource.Bitmap
{
    public abstract partial class BitmapTransformation : Java.Lang.Object, ITransformation
    {
        protected abstract Android.Graphics.Bitmap Transform(IBitmapPool pool, Android.Graphics.Bitmap toTransform, int outWidth, int outHeight);

        public abstract void UpdateDiskCacheKey(MessageDigest messageDigest);
    }

    public partial class CenterCrop : BitmapTransformation
    {
        /// <summary>
        /// Returns the bitmap unchanged here, whereas Glide's CenterCrop scales and crops it to
        /// fill outWidth by outHeight.
        /// </summary>
        protected override Android.Graphics.Bitmap Transform(IBitmapPool pool, Android.Graphics.Bitmap toTransform, int outWidth, int outHeight) => toTransform;

        public override void UpdateDiskCacheKey(MessageDigest messageDigest) => messageDigest.Update(System.Text.Encoding.UTF8.GetBytes("CenterCrop"));
    }
}
