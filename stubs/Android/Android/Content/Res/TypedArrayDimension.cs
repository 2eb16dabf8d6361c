// Stands in for Android.Content.Res.TypedArray: dimensions, which the phone stand-in does not lay out.
namespace Android.Content.Res
{
    public partial class TypedArray
    {
        public int GetDimensionPixelSize(int index, int defValue) => defValue;
    }
}
