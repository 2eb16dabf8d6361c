// Stands in for java.util (Date, which Android's %t formats show; Locale).
namespace Java.Util
{
    /// <summary>A point in time as shown on the clock.</summary>
    public sealed partial class Date : Java.Lang.JavaValue<global::System.DateTime>
    {
        public Date(global::System.DateTime value) : base(value) { Value = value; }

        internal global::System.DateTime Value { get; }

        /// <summary>As java.util.Date prints itself ("Sat Dec 12 09:00:00 GMT 2026"), in this phone's time zone.</summary>
        public override string ToString()
        {
            var offset = global::System.TimeZoneInfo.Local.GetUtcOffset(Value);
            var zone = offset == global::System.TimeSpan.Zero ? "GMT" : $"GMT{(offset < global::System.TimeSpan.Zero ? "-" : "+")}{offset:hh\\:mm}";
            return Value.ToString("ddd MMM dd HH:mm:ss", global::System.Globalization.CultureInfo.InvariantCulture) + $" {zone} {Value.Year}";
        }
    }

    public sealed partial class Locale : Java.Lang.Object
    {
        private Locale(global::System.Globalization.CultureInfo culture) { Culture = culture; }

        internal global::System.Globalization.CultureInfo Culture { get; }

        public static Locale Default => new Locale(global::System.Globalization.CultureInfo.CurrentCulture);
    }
}
