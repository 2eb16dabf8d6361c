// Stands in for android.view.animation (animations are cosmetic: accepted and ignored).
namespace Android.Views.Animations
{
    public partial class Animation : Java.Lang.Object { }
}
