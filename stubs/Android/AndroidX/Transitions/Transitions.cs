// Stands in for androidx.transition (fragment enter and exit transitions are cosmetic).
namespace AndroidX.Transitions
{
    public partial class Transition : Java.Lang.Object { }

    public partial class Slide : Transition
    {
        public Slide(int slideEdge) { }

        public Slide(Android.Views.GravityFlags slideEdge) { }
    }
}
