/*
 * Edits the statistics of one hole on a scorecard. A child WorkerFragment, found by tag or else
 * created, holds the Scorecard and ScoreHoleStat read from the activity's intent, and the view
 * reads and writes that shared state. The view binds hole details from player 0's entry and lists
 * the hole in a ScoreEntryPageAdapter in stats mode; adapter edits are copied into the worker's
 * ScoreHoleStat, and club picks go through a SecondaryActivity and come back in OnActivityResult.
 * Save runs the worker's SaveHoleStatAsync, which reports start, error, completion and result back
 * on the UI thread; a returned stat finishes the activity with it as the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Core.Entities.Stats;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using SolsaVia.MyGolf.Mobile.UI.Scorecards;
using SolsaVia.Events;
using SolsaVia.Services;
using SolsaVia.Utils;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;
using Tasks = System.Threading.Tasks;
using Android.Runtime;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ConstraintLayout.Helper.Widget;
using ConstraintLayout = AndroidX.ConstraintLayout.Widget.ConstraintLayout;

namespace SolsaVia.MyGolf.Mobile.UI.Stats
{
   public class EditHoleStatFragment : BaseFragment
    {
        private const string ProgressBarVisibilityKey = "solsavia.progressBarVisibility";
        private const string SaveStatAlertDialog = "solsavia.saveStatAlertDialog";
        private const string WorkerTag = "WorkerFragment";
        /// <summary>
        /// Request codes passed to StartActivityForResult; OnActivityResult uses them to decide
        /// whether the picked club belongs to the fairway or the green shot.
        /// </summary>
        private const int FairwaySelectClubRequest = 1;
        private const int GreenSelectClubRequest = 2;

        private Group _headerGroup;
        private Android.Widget.ProgressBar _progressBar;
        private WorkerFragment _workerFragment;
        private LinearLayout _bottomSheetLayout;
        private BottomSheetBehavior _bottomSheetBehavior;
        private TextView _holeNameText;
        private TextView _playTimeText;
        private TextView _holeNumberText;
        private TextView _parText;
        private TextView _markerText;
        private TextView _distanceText;
        private TextView _strokeIndexText;
        private RecyclerView _recyclerView;
        private Snackbar _errorSnackbar;
        private ViewGroup _mainLayout;

        #region Events

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled pick, or a result without the club extra, leaves the stat untouched.
            if (resultCode != (int) Result.Ok || !data.HasExtra("solsavia.stats.clubTypeResult")) { return; }
            var golfClubType =
                JsonConvert.DeserializeObject<GolfClubType>(data.GetStringExtra("solsavia.stats.clubTypeResult"));
            // Called here as well as in OnStart because this callback can arrive before OnStart
            // has run; the adapter is created on demand and an existing one is reused.
            var adapter = CreateAdapterIfNeeded();
            // The edited stat is mirrored into the matching stat inside the scorecard, because the
            // adapter redraws from the scorecard and not from the worker's copy.
            var scoreHoleStat =
                ScorecardUtils.GetScoreHoleStatByHoleIndex(_workerFragment.Scorecard,
                    _workerFragment.ScoreHoleStat.HoleIndex);
            // Any request code other than the two club requests is ignored.
            switch (requestCode)
            {
                case FairwaySelectClubRequest:
                    _workerFragment.ScoreHoleStat.FairwayGolferEquipmentUID = golfClubType.Id;
                    _workerFragment.ScoreHoleStat.FairwayClub = golfClubType.Name;
                    scoreHoleStat.FairwayGolferEquipmentUID = _workerFragment.ScoreHoleStat.FairwayGolferEquipmentUID;
                    scoreHoleStat.FairwayClub = _workerFragment.ScoreHoleStat.FairwayClub;
                    // Rebinds the adapter so the newly chosen club name is shown for this hole.
                    adapter.SetData(_workerFragment.Scorecard, _workerFragment.ScoreHoleStat.HoleIndex);
                    break;
                case GreenSelectClubRequest:
                    _workerFragment.ScoreHoleStat.GreenGolferEquipmentUID = golfClubType.Id;
                    _workerFragment.ScoreHoleStat.GreenClub = golfClubType.Name;
                    scoreHoleStat.GreenGolferEquipmentUID = _workerFragment.ScoreHoleStat.GreenGolferEquipmentUID;
                    scoreHoleStat.GreenClub = _workerFragment.ScoreHoleStat.GreenClub;
                    adapter.SetData(_workerFragment.Scorecard, _workerFragment.ScoreHoleStat.HoleIndex);
                    break;
            }
        }

        #endregion

        #region Live cycle

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // An existing worker with this tag keeps its Scorecard and ScoreHoleStat, so they are
            // not deserialized again.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            // If the Fragment is non-null, then it is currently being
            // retained across a configuration change.
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction()
                    .Add(_workerFragment, WorkerTag)
                    .Commit();
            }

            // Makes Android call OnCreateOptionsMenu and OnPrepareOptionsMenu, which supply the
            // Save item.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_edit_hole_stat, container, false);
            _progressBar = view.FindViewById<Android.Widget.ProgressBar>(Resource.Id.fragment_edit_hole_stat_progress);

            Activity.SetTitle(Resource.String.stats_edit_hole);

            _bottomSheetLayout = view.FindViewById<LinearLayout>(Resource.Id.fragment_scorecard_bottom_sheet);
            // The bottom sheet starts hidden and is made hideable, so it does not cover the stat
            // list until something shows it.
            _bottomSheetBehavior = BottomSheetBehavior.From(_bottomSheetLayout);
            _bottomSheetBehavior.Hideable = true;
            _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;
            
            //33627 - hide toggle audio and print score buttons
            view.FindViewById<ImageButton>(Resource.Id.fragment_stat_toggle_voice_button).Visibility = ViewStates.Invisible;
            view.FindViewById<ImageButton>(Resource.Id.fragment_stat_print_button).Visibility = ViewStates.Invisible;


            _headerGroup = view.FindViewById<Group>(Resource.Id.fragment_edit_hole_stat_header_group);
            _progressBar = view.FindViewById<Android.Widget.ProgressBar>(Resource.Id.fragment_edit_hole_stat_progress);

            // Restores the progress bar's visibility from saved state; the bar's current
            // visibility is the fallback when the key is absent.
            if (savedInstanceState != null)
            {
                var progressBarVisibility = (ViewStates) savedInstanceState.GetInt(
                    ProgressBarVisibilityKey, (int) _progressBar.Visibility);
                SetProgressBarVisibilityInternal(progressBarVisibility == ViewStates.Visible);
            }

            var constraintLayout =
                view.FindViewById<ConstraintLayout>(Resource.Id.fragment_edit_hole_stat_hole_details_layout);

            // The radio group in the shared hole-details layout is hidden, as it has no use on
            // this screen.
            constraintLayout.FindViewById<RadioGroup>(Resource.Id.fragment_scorecard_radio_group).Visibility =
                ViewStates.Gone;

            _holeNameText = constraintLayout.FindViewById<TextView>(Resource.Id.fragment_scorecard_hole_description);
            _playTimeText = constraintLayout.FindViewById<TextView>(Resource.Id.fragment_scorecard_play_time);
            _holeNumberText = constraintLayout.FindViewById<TextView>(Resource.Id.fragment_scorecard_hole_number);
            _parText = constraintLayout.FindViewById<TextView>(Resource.Id.fragment_scorecard_par);
            _markerText = constraintLayout.FindViewById<TextView>(Resource.Id.fragment_scorecard_marker);
            _distanceText = constraintLayout.FindViewById<TextView>(Resource.Id.fragment_scorecard_distance);
            _strokeIndexText = constraintLayout.FindViewById<TextView>(Resource.Id.fragment_scorecard_stroke_index);

            _mainLayout = view.FindViewById<ViewGroup>(Resource.Id.fragment_edit_hole_stat_main_layout);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.fragment_edit_hole_stat_recycler);
            // Layout manager and divider are set here, but the adapter is attached later by
            // CreateAdapterIfNeeded, once the worker's data is available.
            _recyclerView.AddItemDecoration(new BookingEntryDividerItemDecoration(Context));
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Binding in OnStart means the header is refreshed whenever the fragment becomes
            // visible again.
            CreateAdapterIfNeeded();
            BindHoleDetails();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_save, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_save)
            {
                HideIme();
                // The save runs as a fire-and-forget async lambda; progress and outcome come back
                // through the worker's callbacks, not through this method.
                Activity.RunOnUiThread(async () => { await _workerFragment.SaveHoleStatAsync(); });
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            var item = menu.FindItem(Resource.Id.menu_save);
            // While a save is running, the Save item shows a progress spinner in place of its
            // title; otherwise it is enabled and titled Save.
            if (_workerFragment.IsUpdateTaskRunning)
            {
                item.SetActionView(Resource.Layout.menu_progress_bar);
            }
            else
            {
                item.SetEnabled(!_workerFragment.IsUpdateTaskRunning);
                item.SetTitle(Resource.String.save);
            }
            base.OnPrepareOptionsMenu(menu);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Fills the header from the first player's entry for the stat's hole. The hole is matched
        /// by HoleIndex; if no entry matches, it falls back to position HoleIndex - 1 in the Holes
        /// list, so HoleIndex 5 with no match reads Holes[4], and HoleIndex 0 reads Holes[0].
        /// </summary>
        private void BindHoleDetails()
        {
            var targetHoleIndex = _workerFragment.ScoreHoleStat.HoleIndex;
            var scoreRec = _workerFragment.Scorecard.GetEntryByPlayerNumber(0);
            // SingleOrDefault throws if two entries share the same HoleIndex.
            var holeScoreRec = scoreRec.Holes.SingleOrDefault(h => h.HoleIndex == targetHoleIndex);
            if (holeScoreRec == null)
            {
                holeScoreRec = scoreRec.Holes[targetHoleIndex > 0 ? targetHoleIndex - 1 : 0];
            }

            _holeNameText.Text = holeScoreRec != null ? holeScoreRec.HoleName : string.Empty;
            // Play time is cleared rather than set to an empty string when no minutes are
            // recorded.
            _playTimeText.Text = holeScoreRec != null && holeScoreRec.PlayTimeMinutes.HasValue
                ? GetString(Resource.String.play_time, holeScoreRec.PlayTimeMinutes.GetValueOrDefault())
                : null;
            _holeNumberText.Text = holeScoreRec != null ? holeScoreRec.Alias?.ToOrdinal() : string.Empty;
            // Par and stroke index are passed as null format arguments when absent, so the
            // formatted string receives a null in place of a number.
            _parText.Text = holeScoreRec != null
                ? GetString(Resource.String.par,
                    holeScoreRec.Par.HasValue ? (Java.Lang.Object) holeScoreRec.Par.GetValueOrDefault() : null)
                : string.Empty;

            _markerText.Text = _workerFragment.Scorecard.Club.Course.Marker.MarkerName;

            // The format string is chosen by the hole's unit: yards when DistanceUnit is Yards,
            // metres for any other unit.
            _distanceText.Text = holeScoreRec != null
                ? GetString(
                    holeScoreRec.DistanceUnit == Core.Entities.LengthUnit.Yards
                        ? Resource.String.distance_yards
                        : Resource.String.distance_metres,
                    holeScoreRec.DistanceToPin)
                : string.Empty;
            _strokeIndexText.Text = holeScoreRec != null
                ? GetString(Resource.String.stroke_index,
                    holeScoreRec.StrokeIndex.HasValue ? (Java.Lang.Object) holeScoreRec.StrokeIndex.GetValueOrDefault() : null)
                : string.Empty;
        }

        /// <summary>
        /// Hides the soft keyboard and clears focus so that a value still being typed is committed
        /// before saving; it does nothing when no view has focus.
        /// </summary>
        private void HideIme()
        {
            if (Activity.CurrentFocus == null) { return; }
            using (var imm = InputMethodManager.FromContext(Context))
            {
                imm.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
            }

            Activity.CurrentFocus.ClearFocus();
        }

        /// <summary>
        /// Returns the adapter already attached to the list, or builds one from the worker's data,
        /// wires its events and attaches it. Reusing the existing adapter keeps every handler
        /// subscribed only once.
        /// </summary>
        private Scorecards.ScoreEntryPageAdapter CreateAdapterIfNeeded()
        {
            var adapter = _recyclerView?.GetAdapter() as Scorecards.ScoreEntryPageAdapter;
            if (adapter != null) { return adapter; }

            adapter = new Scorecards.ScoreEntryPageAdapter(_workerFragment.Scorecard,
                _workerFragment.ScoreHoleStat.HoleIndex);
            adapter.ScoreHoleStatUpdated += OnScoreHoleStatUpdated;
            // The fairway and green selections open the same club picker and differ only in the
            // request code, which routes the result in OnActivityResult.
            adapter.FairwayGolfClubSelected += (s, e) => OpenSelectGolfClubTypeDialog(FairwaySelectClubRequest);
            adapter.GreenGolfClubSelected += (s, e) => OpenSelectGolfClubTypeDialog(GreenSelectClubRequest);
            adapter.SetViewMode(Scorecards.ScoreEntryPageAdapter.ViewMode.Stats);
            // Putt changes are checked against the hole score so that a warning can be shown.
            adapter.ShowWarningPuttEvent += (s, e) => OnShowWarningPutt(e.Putt, e.HoleScore);
            _recyclerView.SetAdapter(adapter);
            
            return adapter;
        }

        /// <summary>
        /// Copies each edit from the adapter into the worker's ScoreHoleStat, which is what
        /// SaveHoleStatAsync sends.
        /// </summary>
        private void OnScoreHoleStatUpdated(object sender, ScoreHoleStatEventArgs e)
        {
            // With no stat yet for this hole, a new one is built for this scorecard and hole,
            // added to the scorecard's stats list, and then filled by the copies below.
            if (_workerFragment.ScoreHoleStat == null)
            {
                _workerFragment.ScoreHoleStat =
                    new ScoreHoleStat
                    {
                        ScorecardId = _workerFragment.Scorecard.Id,
                        HoleIndex = e.HoleStat.HoleIndex,
                        FairwayGolferEquipmentUID = e.HoleStat.FairwayGolferEquipmentUID,
                        GreenGolferEquipmentUID = e.HoleStat.GreenGolferEquipmentUID
                    };
                _workerFragment.Scorecard.Stats.ScoreHoleStats.Add(_workerFragment.ScoreHoleStat);
            }

            _workerFragment.ScoreHoleStat.FairwayHit = e.HoleStat.FairwayHit;
            _workerFragment.ScoreHoleStat.FairwayLie = e.HoleStat.FairwayLie;
            _workerFragment.ScoreHoleStat.FairwayClub = e.HoleStat.FairwayClub;
            _workerFragment.ScoreHoleStat.FairwayGolferEquipmentUID = e.HoleStat.FairwayGolferEquipmentUID;
            _workerFragment.ScoreHoleStat.GreenGolferEquipmentUID = e.HoleStat.GreenGolferEquipmentUID;
            _workerFragment.ScoreHoleStat.GreenHit = e.HoleStat.GreenHit;
            _workerFragment.ScoreHoleStat.GreenX = e.HoleStat.GreenX;
            _workerFragment.ScoreHoleStat.GreenY = e.HoleStat.GreenY;
            _workerFragment.ScoreHoleStat.GreenClub = e.HoleStat.GreenClub;
            _workerFragment.ScoreHoleStat.Putts = e.HoleStat.Putts;
            _workerFragment.ScoreHoleStat.BunkerShots = e.HoleStat.BunkerShots;
            _workerFragment.ScoreHoleStat.Penalties = e.HoleStat.Penalties;
        }

        /// <summary>
        /// The picker activity receives the scorecard's club types as JSON together with the name
        /// of the fragment to host, and returns the chosen type under the clubTypeResult extra.
        /// </summary>
        private void OpenSelectGolfClubTypeDialog(int requestId)
        {
            var intent = new Intent(Context, typeof(SecondaryActivity))
                .PutExtra("solsavia.stats.clubTypes",
                    JsonConvert.SerializeObject(_workerFragment.Scorecard.Stats.ClubTypes))
                .PutExtra("ContentFragment", typeof(ClubTypesFragment).FullName);
            StartActivityForResult(intent, requestId);
        }

        private void SetProgressBarVisibilityInternal(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        #endregion

        #region Update hole stat task handlers

        private void OnSaveHoleStatTaskCompleted()
        {
            // Rebuilds the menu so OnPrepareOptionsMenu can drop the spinner and show Save again.
            Activity.InvalidateOptionsMenu();
        }

        /// <summary>
        /// Picks a message by exception type: unreachable service gives a service error when the
        /// activity reports a connection and an offline message otherwise, an API error shows its
        /// own message, and anything else gives a general error.
        /// </summary>
        private void OnSaveHoleStatTaskError(Exception ex)
        {
            string errorMessage;
            if (ex is ServiceUnreachableException)
            {
                var activity = Activity as SecondaryActivity;
                errorMessage = GetString(activity.IsConnected ? Resource.String.service_error : Resource.String.offline);
            }
            else if (ex is ApiServiceException)
            {
                errorMessage = ex.Message;
            }
            else
            {
                errorMessage = GetString(Resource.String.service_general_error);
            }

            // The duration is in milliseconds, so the message stays for seven seconds.
            _errorSnackbar = Snackbar.Make(_mainLayout, errorMessage, 7000);
            _errorSnackbar.Show();
        }

        /// <summary>
        /// The activity is finished only when no update is flagged as running and the service
        /// returned a stat. The result carries that stat as JSON plus a force-refresh flag for the
        /// caller.
        /// </summary>
        private void OnSaveHoleStatTaskResult(ScoreHoleStat scoreHoleStat)
        {
            if (!_workerFragment.IsUpdateTaskRunning && scoreHoleStat != null)
            {
                var resultIntent = new Intent()
                    .PutExtra("solsavia.stats.editResult",  JsonConvert.SerializeObject(scoreHoleStat))
                    .PutExtra("solsavia.data.forceRefresh", true);
                Activity.SetResult(Result.Ok, resultIntent);
                Activity.Finish();
            }
        }

        /// <summary>
        /// Rebuilds the menu so the Save item can switch to its progress view.
        /// </summary>
        private void OnSaveHoleStatTaskStarting()
        {
            Activity.InvalidateOptionsMenu();
        }

        #endregion

        public event EventHandler<StatsEventArgs> ShowWarningPuttEvent;

        private void OnShowWarningPutt(int putt, int holeScore)
        {
            // StatsUtils decides whether the putt count is suspicious for the hole score; only
            // then is a long snackbar shown.
            if (StatsUtils.ShowPuttsWarning(holeScore, putt))
            {
                var snack = Snackbar.Make(View, Resource.String.warning_putt_message, Snackbar.LengthLong);
                snack.Show();
            }
        }
        /// <summary>
        /// Pairs a putt count with a hole score; the constructor takes the score first and the putt
        /// second.
        /// </summary>
        public class StatsEventArgs : EventArgs
        {
            public StatsEventArgs(int score, int putt)
            {
                Putt = putt;
                HoleScore = score;
            }

            public int Putt { get; }
            public int HoleScore { get; }
        }

        #region Nested type: WorkerFragment

        /// <summary>
        /// Holds the data being edited, reads it from the activity's intent, and runs the save on a
        /// background thread, reporting to the hosting EditHoleStatFragment through its handler
        /// methods.
        /// </summary>
        public class WorkerFragment : BaseFragment
        {
            private CancellationTokenSource _saveHoleStatTaskCancellation;
            private Task<ScoreHoleStat> _saveHoleStatTask;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // Both objects come from JSON extras on the activity's intent.
                Scorecard = JsonConvert.DeserializeObject<Scorecard>(Activity.Intent.GetStringExtra("solsavia.scorecard"));
                ScoreHoleStat =
                    JsonConvert.DeserializeObject<ScoreHoleStat>(
                        Activity.Intent.GetStringExtra("solsavia.scoreHoleStat"));
                // After reading, the extras are taken off the intent, so a later read of them
                // finds nothing.
                Activity.Intent.RemoveExtra("solsavia.scorecard");
                Activity.Intent.RemoveExtra("solsavia.scoreHoleStat");
            }

            /// <summary>
            /// Calls StatsService.SaveHoleStat with the scorecard id and the current stat. Each
            /// path runs the completed callback from the finally block; only a successful save goes
            /// on to the result callback.
            /// </summary>
            public async Tasks.Task SaveHoleStatAsync()
            {
                ScoreHoleStat scoreHoleStat = null;

                // The token source is kept in a local as well as the field, so this call always
                // disposes its own source even if a later call has replaced the field.
                var saveHoleStatTaskCancellation = _saveHoleStatTaskCancellation = new CancellationTokenSource();
                // Callbacks are sent to the UI thread and skipped when the fragment is detached or
                // its parent is not an EditHoleStatFragment.
                Activity?.RunOnUiThread(() => ParentFragment?.OnSaveHoleStatTaskStarting());
                try
                {
                    // The service call runs on a thread-pool thread so the UI thread is not
                    // blocked while awaiting it.
                    _saveHoleStatTask =
                        Tasks.Task.Run(
                            () =>
                                StatsService.SaveHoleStat(Scorecard.Id, ScoreHoleStat,
                                    ScoreHoleStat.ScoreHoleStatId,
                                    saveHoleStatTaskCancellation.Token));
                    scoreHoleStat = await _saveHoleStatTask;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is not an error
                    return;
                }
                catch (SolsaVia.Services.UnauthorizedAccessException)
                {
                    // An unauthorized reply asks for login and passes a callback that retries this
                    // save.
                    SecurityManager.RequireLogin(async () => { await SaveHoleStatAsync(); });
                    return;
                }
                catch (Exception ex)
                {
                    Activity?.RunOnUiThread(() => ParentFragment?.OnSaveHoleStatTaskError(ex));
                    return;
                }
                finally
                {
                    // The field is cleared only if it still refers to this call's source; a newer
                    // save's source is left in place.
                    if (saveHoleStatTaskCancellation == _saveHoleStatTaskCancellation)
                    {
                        _saveHoleStatTaskCancellation = null;
                    }

                    saveHoleStatTaskCancellation.Dispose();

                    // Runs on every exit path, including cancellation, login and error, so the
                    // menu is always rebuilt.
                    Activity?.RunOnUiThread(() => ParentFragment?.OnSaveHoleStatTaskCompleted());
                }

                // Reached only when the awaited call returns without throwing.
                Activity?.RunOnUiThread(() => ParentFragment?.OnSaveHoleStatTaskResult(scoreHoleStat));
            }

            /// <summary>
            /// Hides the base property with a typed view of the parent; it is null when the parent
            /// is some other fragment.
            /// </summary>
            private EditHoleStatFragment ParentFragment => base.ParentFragment as EditHoleStatFragment;

            /// <summary>
            /// Read by the parent's menu and result handlers to tell whether a save is still in
            /// flight.
            /// </summary>
            public bool IsUpdateTaskRunning { get; internal set; }

            public Scorecard Scorecard { get; internal set; }

            public ScoreHoleStat ScoreHoleStat { get; internal set; }
            
            /// <summary>
            /// The service used by SaveHoleStatAsync; it has a public setter and is given no value
            /// in this class.
            /// </summary>
            public IStatsService StatsService { get; set; }
        }

        #endregion
    }
}
