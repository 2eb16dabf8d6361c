using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Widget;

namespace SolsaVia.MyGolf.Mobile.Utils
{
    /// <summary>
    /// Reads values of the current theme.
    /// </summary>
    public static class StyleUtil
    {
        /// <summary>
        /// The colour a theme attribute (such as textColorPrimary) holds in the context's theme.
        /// </summary>
        public static Color GetStyleAttributeColor(this Context context, int attributeId)
        {
            using (var attributes = context.ObtainStyledAttributes(new[] { attributeId }))
            {
                return attributes.GetColor(0, Color.Transparent);
            }
        }

        /// <summary>
        /// The size in pixels a theme dimension attribute (such as listPreferredItemPaddingStart)
        /// holds in the context's theme.
        /// </summary>
        public static int GetStyleAttributeDimensionPixelSize(this Context context, int attributeId)
        {
            using (var attributes = context.ObtainStyledAttributes(new[] { attributeId }))
            {
                return attributes.GetDimensionPixelSize(0, 0);
            }
        }

        /// <summary>
        /// Shows the text after an icon of the Material Icons font.
        /// </summary>
        public static void SetTextMaterialFontIcon(Context context, TextView textView, string text, char icon)
        {
            var spannable = new SpannableString(string.IsNullOrEmpty(text) || text == icon.ToString() ? icon.ToString() : $"{icon} {text}");
            spannable.SetSpan(new MaterialIconsTypefaceSpan(context), 0, 1, SpanTypes.ExclusiveExclusive);
            textView.SetText(spannable, TextView.BufferType.Spannable);
        }
    }
}
