// Stands in for OxyPlot's Android view (OxyPlot.Xamarin.Android; the app imports the namespace; plotting itself is the served OxyPlot.Core).
namespace OxyPlot.Xamarin.Android
{
    internal sealed class PlotView { }
}
