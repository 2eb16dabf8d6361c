/*
 * A Glide transformation that draws the image into a rounded square centred in the output size.
 */
namespace SolsaVia.MyGolf.Mobile.UI
{
    using Android.Graphics;
    using Bumptech.Glide.Load.Engine.BitmapRecycle;
    using Bumptech.Glide.Load.Resource.Bitmap;
    using Java.Security;
    using System;

    public class ProfilePictureTransformation : BitmapTransformation
    {
        readonly byte[] _id = System.Text.Encoding.UTF8.GetBytes("ProfilePictureTransformation");

        protected override Bitmap Transform(IBitmapPool pool, Bitmap toTransform, int outWidth, int outHeight)
        {
            // The square takes the shorter side and its corner radius is a tenth of it: for 200 by
            // 100, size is 100, radius 10, and the square spans x 50 to 150, y 0 to 100.
            var size = Math.Min(outWidth, outHeight);
            var radius = size * 0.1f;
            var bitmap = Bitmap.CreateBitmap(outWidth, outHeight, Bitmap.Config.Argb8888);

            using (var canvas = new Canvas(bitmap))
                using (var paint = new Paint { AntiAlias = true })
                {
                    paint.SetShader(new BitmapShader(toTransform, Shader.TileMode.Clamp, Shader.TileMode.Clamp));

                    var left = (outWidth - size) / 2f;
                    var top = (outHeight - size) / 2f;
                    var r = new RectF(left, top, left + size, top + size);

                    canvas.DrawRoundRect(r, radius, radius, paint);
                }

            return bitmap;
        }

        /// <summary>
        /// The fixed id bytes make the cache key the same for every instance, which carries no
        /// parameters.
        /// </summary>
        public override void UpdateDiskCacheKey(MessageDigest messageDigest)
        {
            messageDigest.Update(_id);
        }
    }
}
