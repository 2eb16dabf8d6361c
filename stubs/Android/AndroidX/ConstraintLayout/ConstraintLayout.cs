// Stands in for androidx.constraintlayout (ConstraintLayout; Group, whose visibility its referenced views take).
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace AndroidX.ConstraintLayout.Widget
{
    /// <summary>Constraints only place views; the stand-in keeps the tree.</summary>
    public partial class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Groups apply their visibility once the layout's views are there.</summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            foreach (var group in Descendants().OfType<Group>())
                group.Apply();
        }
    }

    /// <summary>A helper view: the views it references (app:constraint_referenced_ids) take its visibility.</summary>
    public partial class Group : View
    {
        private readonly string[] _referenced;

        public Group(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _referenced = ((attrs as XmlAttributeSet)?.GetValue("constraint_referenced_ids") ?? "")
                .Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
        }

        public override ViewStates Visibility
        {
            get => base.Visibility;
            set
            {
                base.Visibility = value;
                Apply();
            }
        }

        internal void Apply()
        {
            if (!(Parent is ViewGroup parent) || _referenced == null)
                return;
            foreach (var name in _referenced)
                if (parent.FindViewById(Host.ResourceTable.IdOf("id", name)) is View view)
                    view.Visibility = Visibility;
        }
    }
}
