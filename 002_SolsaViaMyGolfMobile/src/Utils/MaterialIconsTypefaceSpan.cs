using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;

namespace SolsaVia.MyGolf.Mobile.Utils
{
    /// <summary>
    /// Draws the covered characters with the Material Icons font, so a glyph code such as '\ue924'
    /// shows as its icon.
    /// </summary>
    public class MaterialIconsTypefaceSpan : MetricAffectingSpan
    {
        private readonly Typeface _typeface;

        public MaterialIconsTypefaceSpan(Context context) : this(context, false)
        {
        }

        /// <param name="outlined">Uses the outlined variant of the icons.</param>
        public MaterialIconsTypefaceSpan(Context context, bool outlined)
        {
            _typeface = Typeface.CreateFromAsset(context.Assets, outlined ? "fonts/MaterialIconsOutlined-Regular.otf" : "fonts/MaterialIcons-Regular.ttf");
        }

        public override void UpdateDrawState(TextPaint paint)
        {
            paint.SetTypeface(_typeface);
        }

        public override void UpdateMeasureState(TextPaint paint)
        {
            paint.SetTypeface(_typeface);
        }
    }
}
