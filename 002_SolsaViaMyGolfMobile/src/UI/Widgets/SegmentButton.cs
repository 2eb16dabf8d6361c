using Android.Content;
using Android.Widget;

namespace SolsaVia.MyGolf.Mobile.UI.Widgets
{
    /// <summary>
    /// One segment of a segmented control: a radio button in a RadioGroup, so checking one
    /// segment unchecks the others.
    /// </summary>
    public class SegmentButton : RadioButton
    {
        public SegmentButton(Context context) : base(context)
        {
        }
    }
}
