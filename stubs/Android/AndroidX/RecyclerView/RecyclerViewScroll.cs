// Stands in for androidx.recyclerview.widget.RecyclerView's scrolling: every row is laid out already, so a scroll moves nothing and tells the scroll listeners (the lists' paging).
namespace AndroidX.RecyclerView.Widget
{
    public partial class RecyclerView
    {
        public void ScrollBy(int x, int y)
        {
            foreach (var listener in _scrollListeners.ToArray())
                listener.OnScrolled(this, x, y);
        }
    }
}
