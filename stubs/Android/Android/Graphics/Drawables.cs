// Stands in for android.graphics.drawable and Typeface: drawables keep their bounds and tint; drawing and fonts are cosmetic.
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    public partial class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect();

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public void SetBounds(int left, int top, int right, int bottom) => Bounds.Set(left, top, right, bottom);

        public void SetTint(int tintColor) { }

        public virtual void Draw(Canvas canvas) { }
    }

    public partial class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; set; }
    }

    public partial class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }

        public Bitmap Bitmap { get; }
    }

    public partial class GradientDrawable : Drawable
    {
        public void SetColor(int argb) { }
    }
}

namespace Android.Graphics
{
    public static partial class BitmapFactory
    {
        /// <summary>Images are cosmetic: any data gives a blank 1x1 bitmap (none for no data).</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => length > 0 ? Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888) : null;
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1
    }

    public partial class Typeface : Java.Lang.Object
    {
        public static Typeface Default { get; } = new Typeface();

        public static Typeface DefaultBold { get; } = new Typeface();

        /// <summary>The app ships no font files here; any asset gives a plain typeface.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface();
    }
}
