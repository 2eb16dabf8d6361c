// Stands in for Material's bottom sheet behaviour (com.google.android.material.bottomsheet): a hidden sheet is gone from the screen, an expanded one shows.
using System.Runtime.CompilerServices;
using Android.Views;

namespace Google.Android.Material.BottomSheet
{
    public partial class BottomSheetBehavior : Java.Lang.Object
    {
        public const int StateExpanded = 3;
        public const int StateCollapsed = 4;
        public const int StateHidden = 5;

        private static readonly ConditionalWeakTable<View, BottomSheetBehavior> Behaviors = new ConditionalWeakTable<View, BottomSheetBehavior>();
        private readonly View _sheet;
        private int _state = StateCollapsed;

        private BottomSheetBehavior(View sheet) { _sheet = sheet; }

        public static BottomSheetBehavior From(View view) => Behaviors.GetValue(view, v => new BottomSheetBehavior(v));

        public bool Hideable { get; set; }

        public int State
        {
            get => _state;
            set
            {
                // Hideable is not checked here, whereas Material refuses to hide a sheet that is
                // not hideable.
                _state = value;
                _sheet.Visibility = value == StateHidden ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }
}
