using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace SolsaVia.MyGolf.Mobile.UI
{
    /// <summary>
    /// A section header row whose inflated root view is the header's TextView.
    /// </summary>
    public class HeaderViewHolder : RecyclerView.ViewHolder
    {
        public HeaderViewHolder(View itemView) : base(itemView)
        {
            HeaderText = (TextView) itemView;
        }

        public TextView HeaderText { get; }
    }
}
