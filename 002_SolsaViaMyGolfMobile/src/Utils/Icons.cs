namespace SolsaVia.MyGolf.Mobile.Utils
{
    /// <summary>
    /// Icon glyphs that the string resources carry inline; the text is styled around them with
    /// MaterialIconsTypefaceSpan.
    /// </summary>
    public static class Icons
    {
        public const char TrophyOutlined = '\uea23';
        public const char TimerSandEmpty = '\ue425';
        public const char CrosshairsGps = '\ue1b3';
    }
}
