// Stands in for androidx.swiperefreshlayout: a tap on it stands for the pull-down gesture, which shows the spinner and raises Refresh.
using System;
using Android.Content;
using Android.Util;

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public partial class SwipeRefreshLayout : Android.Views.ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Refreshing { get; set; }

        public event EventHandler Refresh;

        public void SetColorSchemeColors(params int[] colors) { }

        /// <summary>The pull-down gesture: when enabled and not already refreshing, the spinner shows and Refresh is raised.</summary>
        public override bool PerformClick()
        {
            if (!Enabled || Refreshing)
                return false;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
