// Stands in for Macaron.Utilities (DateTime to java.util.Date for Android's %t formats), written from the app's calls.
using System;

namespace Macaron.Utilities
{
    public static partial class DateTimeExtensions
    {
        /// <summary>The date and time as shown on the clock (a string resource formats it with %1$t...).</summary>
        public static Java.Util.Date ToJavaDate(this DateTime dateTime) => new Java.Util.Date(dateTime);
    }
}
