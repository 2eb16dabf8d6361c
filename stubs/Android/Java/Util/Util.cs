// Stands in for java.util (Date, which Android's %t formats show; Locale).
namespace Java.Util
{
    /// <summary>A point in time as shown on the clock.</summary>
    public sealed partial class Date : Java.Lang.JavaValue<global::System.DateTime>
    {
        public Date(global::System.DateTime value) : base(value) { }
    }

    public sealed partial class Locale : Java.Lang.Object
    {
        private Locale(global::System.Globalization.CultureInfo culture) { Culture = culture; }

        internal global::System.Globalization.CultureInfo Culture { get; }

        public static Locale Default => new Locale(global::System.Globalization.CultureInfo.CurrentCulture);
    }
}
