/*
 * A Picasso transformation that returns a copy of the image clipped to a rounded rectangle inset
 * by a margin.
 */
using Android.Graphics;
using Java.Interop;
using Java.Lang;
using Square.Picasso;

namespace SolsaVia.MyGolf.Mobile.UI
{
    public class RoundedTransformation : Java.Lang.Object, ITransformation
    {
        private readonly int _radius;
        private readonly int _margin;

        public RoundedTransformation(int radius, int margin)
        {
            _radius = radius;
            _margin = margin;
        }

        /// <summary>
        /// Picasso caches results under this key, so it includes both parameters; changing either
        /// one yields a distinct entry.
        /// </summary>
        public string Key => "rounded(radius=" + _radius + ", margin=" + _margin + ")";

        public Bitmap Transform(Bitmap source)
        {
            var output = Bitmap.CreateBitmap(
                source.Width,
                source.Height,
                Bitmap.Config.Argb8888);

            var canvas = new Canvas(output);

            var paint = new Paint();

            var rect = new Rect(_margin, _margin, source.Width - _margin, source.Height - _margin);
            var rectBounds = new RectF(rect);
            paint.AntiAlias = true;

            // Draw rounded rectangle
            canvas.DrawRoundRect(rectBounds, _radius, _radius, paint);

            // Source image. How it is drawn
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
            // SrcIn keeps source pixels only where the rounded shape was drawn, so the area
            // outside it stays transparent.
            canvas.DrawBitmap(source, rect, rect, paint);

            // Picasso expects the input to be recycled when a new bitmap is returned, so source
            // must not be used afterwards.
            source.Recycle();
            return output;
        }
    }
}
