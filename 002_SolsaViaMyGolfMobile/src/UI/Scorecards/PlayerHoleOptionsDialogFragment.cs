/*
 * A dialog that offers two score options for one player on one hole and reports the choice through
 * the handler set with SetHandler. Picked up sends score 0 with pickup true, and not attempted
 * sends -2 with pickup false. Both carry the stage id and hole number given to the constructor.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// Options for one player's score on a hole: picked up (score 0) or not attempted (score -2).
    /// The page turns either into a score for the hole.
    /// </summary>
    public class PlayerHoleOptionsDialogFragment : BaseDialogFragment
    {
        private readonly int _scoreEntryStageId;
        private readonly int _holeNo;
        private readonly string _playerName;
        private readonly bool _pickup;
        /// <summary>
        /// This is set after construction through SetHandler. While it is null, taps do nothing.
        /// </summary>
        private Action<ScoreEntryPageAdapter.ScoreUpdatedEventArgs> _handler;

        public PlayerHoleOptionsDialogFragment(int scoreEntryStageId, int holeNo, string playerName, bool pickup)
        {
            _scoreEntryStageId = scoreEntryStageId;
            _holeNo = holeNo;
            _playerName = playerName;
            _pickup = pickup;
        }

        /// <summary>
        /// Returns this so the call can be chained before showing the dialog.
        /// </summary>
        public PlayerHoleOptionsDialogFragment SetHandler(Action<ScoreEntryPageAdapter.ScoreUpdatedEventArgs> handler)
        {
            _handler = handler;
            return this;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = View.Inflate(Context, Resource.Layout.dialog_fragment_player_hole_options, null);

            var pickupButton = view.FindViewById<Button>(Resource.Id.pickupButton);
            // A hole already picked up offers only the other option.
            pickupButton.Enabled = !_pickup;
            pickupButton.Click += (s, e) => OnOptionClicked(0, true);
            view.FindViewById<Button>(Resource.Id.notAttemptedButton).Click += (s, e) => OnOptionClicked(-2, false);

            // The title combines the player's name and the hole number.
            return new AndroidX.AppCompat.App.AlertDialog.Builder(Context)
                .SetTitle(GetString(Resource.String.hole_options_title, _playerName, _holeNo))
                .SetView(view)
                .Create();
        }

        private void OnOptionClicked(short score, bool pickup)
        {
            // The event args carry the stage, hole, score and pickup flag exactly as chosen, for
            // the handler to apply.
            _handler?.Invoke(new ScoreEntryPageAdapter.ScoreUpdatedEventArgs(_scoreEntryStageId, _holeNo, score, pickup));
        }
    }
}
