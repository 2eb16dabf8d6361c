namespace SolsaVia.MyGolf.Mobile.Utils
{
    /// <summary>
    /// Glyphs of the Material Icons font, drawn through MaterialIconsTypefaceSpan.
    /// </summary>
    public static class MaterialIconsFont
    {
        public const char Done = '\ue876';
        public const char Remove = '\ue15b';
        public const char CenterFocusStrong = '\ue3b4';
        public const char CenterFocusWeak = '\ue3b5';
        public const char DownOD = '\ue5db';
    }
}
