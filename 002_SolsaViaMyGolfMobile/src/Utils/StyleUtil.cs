using Android.Content;
using Android.Graphics;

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
    }
}
