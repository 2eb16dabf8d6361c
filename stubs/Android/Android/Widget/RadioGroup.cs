// Stands in for android.widget's RadioGroup and RadioButton: one checked button per group; checking one unchecks the others and raises CheckedChange.
using System;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>A tap checks a radio button; it does not uncheck it.</summary>
        public override void Toggle()
        {
            if (!Checked)
                base.Toggle();
        }
    }

    public partial class RadioGroup : LinearLayout
    {
        private bool _changing;

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The id of the checked button, or -1.</summary>
        public int CheckedRadioButtonId { get; private set; } = -1;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            if (child is RadioButton button)
            {
                if (button.Id == -1)
                    button.Id = GenerateViewId();
                if (button.Checked)
                    Check(button.Id);
                button.CheckedChange += (s, e) =>
                {
                    if (e.IsChecked && !_changing)
                        Check(button.Id);
                };
            }
        }

        public void Check(int id)
        {
            // Asking for the id already checked, -1 included, does nothing here. Android returns
            // early only for a real id, so ClearCheck on a group with nothing checked still raises
            // CheckedChange there.
            if (id == CheckedRadioButtonId)
                return;
            _changing = true;
            try
            {
                foreach (var button in Descendants().OfType<RadioButton>())
                    button.Checked = button.Id == id;
            }
            finally
            {
                _changing = false;
            }
            CheckedRadioButtonId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, id));
        }

        public void ClearCheck() => Check(-1);

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(RadioGroup group, int checkedId)
            {
                Group = group;
                CheckedId = checkedId;
            }

            public RadioGroup Group { get; }

            public int CheckedId { get; }
        }
    }
}
