// Stands in for Picasso's transformation interface (Square.Picasso): images are cosmetic, so nothing is loaded here.
namespace Square.Picasso
{
    public partial interface ITransformation
    {
        string Key { get; }

        Android.Graphics.Bitmap Transform(Android.Graphics.Bitmap source);
    }
}
