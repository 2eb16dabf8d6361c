using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Bumptech.Glide.Request.Target;
using Bumptech.Glide.Request.Transition;

namespace SolsaVia.MyGolf.Mobile.UI.GoogleAds
{
    /// <summary>
    /// Hands the loaded banner bitmap to the caller; a failed load hands on null, so a caller
    /// waiting for the banner is not left waiting.
    /// </summary>
    public class BannerAdTarget : CustomTarget
    {
        private readonly Action<Bitmap> _onBitmap;

        public BannerAdTarget(Action<Bitmap> onBitmap)
        {
            _onBitmap = onBitmap;
        }

        public override void OnResourceReady(Java.Lang.Object resource, ITransition transition)
        {
            _onBitmap(resource as Bitmap);
        }

        public override void OnLoadFailed(Drawable errorDrawable)
        {
            _onBitmap(null);
        }

        public override void OnLoadCleared(Drawable placeholder)
        {
        }
    }
}
