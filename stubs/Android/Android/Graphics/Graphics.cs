// Stands in for android.graphics: Color values, and bitmaps and canvases that keep their size (drawing is cosmetic: accepted and ignored).
using System;

namespace Android.Graphics
{
    public partial struct Color
    {
        private readonly int _argb;

        public Color(int argb) { _argb = argb; }

        public int ToArgb() => _argb;

        public static implicit operator int(Color color) => color._argb;

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color Blue => new Color(unchecked((int)0xff0000ff));
        public static Color LightGray => new Color(unchecked((int)0xffd3d3d3));
        public static Color DimGray => new Color(unchecked((int)0xff696969));
        public static Color LightGreen => new Color(unchecked((int)0xff90ee90));
        public static Color DarkGreen => new Color(unchecked((int)0xff006400));
        public static Color LightYellow => new Color(unchecked((int)0xffffffe0));

        public override string ToString() => $"#{_argb:x8}";
    }

    public partial class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }

        /// <summary>
        /// Only the size is kept: the config is ignored and no pixels are allocated, where
        /// Android's bitmap holds real pixel memory.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        /// <summary>
        /// Only sets the flag; on Android a recycled bitmap's pixels are freed and drawing it
        /// throws.
        /// </summary>
        public void Recycle() => IsRecycled = true;

        public sealed partial class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
        }
    }

    public partial class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { }

        /// <summary>
        /// Always 1 here, where Android's Save returns the save count before the call, which grows
        /// with each nested save.
        /// </summary>
        public int Save() => 1;
        /// <summary>
        /// Does nothing, so an unmatched Restore passes here, where Android throws.
        /// </summary>
        public void Restore() { }
        /// <summary>
        /// Always true here; Android returns false when the resulting clip is empty.
        /// </summary>
        public bool ClipRect(int left, int top, int right, int bottom) => true;
        public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
        public void DrawText(string text, float x, float y, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
    }

    public partial class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; }

        public void SetStyle(Style style) { }
        public Typeface SetTypeface(Typeface typeface) => typeface;
        public Shader SetShader(Shader shader) => shader;
        public Xfermode SetXfermode(Xfermode xfermode) => xfermode;

        /// <summary>Text is not measured here: the bounds stay empty.</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds) { }

        public sealed partial class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();
            public static readonly Style Stroke = new Style();
        }
    }

    public partial class Shader : Java.Lang.Object
    {
        public sealed partial class TileMode : Java.Lang.Object
        {
            public static readonly TileMode Clamp = new TileMode();
        }
    }

    public partial class BitmapShader : Shader
    {
        public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY) { }
    }

    public partial class Xfermode : Java.Lang.Object { }

    public partial class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode) { }
    }

    public partial class PorterDuff : Java.Lang.Object
    {
        public sealed partial class Mode : Java.Lang.Object
        {
            public static readonly Mode SrcIn = new Mode();
        }
    }

    public partial class Rect : Java.Lang.Object
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public void SetEmpty() => Set(0, 0, 0, 0);

        public int Height() => Bottom - Top;
    }

    public partial class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public RectF(Rect rect) : this(rect.Left, rect.Top, rect.Right, rect.Bottom) { }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }
}

namespace Android.Graphics.Drawables
{
    public partial class Drawable : Java.Lang.Object { }
}
