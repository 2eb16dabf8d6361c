/*
 * Shows a scorecard's summary before submission, gathers the player's and attester's signatures
 * and the attester's identity, then validates the scorecard and sends it through
 * IScorecardService. The visible fragment owns the views and the attester choice, while a retained
 * child WorkerFragment, added by tag without a container, holds the Scorecard, runs validation and
 * the service call, and reports back through OnScorecardTaskComplete and the OnSubmitScoresTask*
 * callbacks. The scorecard arrives as JSON in the activity's intent and goes into the worker. The
 * adapters and signature pad write into its fields, and it leaves for the service together with
 * AttesterInfo. An attester comes from the bottom sheet's playing-partner list, from typed free
 * text, or from AttesterSearchActivity, whose answer returns through OnActivityResult. The success
 * dialog is parked on the worker instead of shown when the activity has already saved its state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;
using Autofac;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Environment.Configuration;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using SolsaVia.MyGolf.Mobile.Shared.UI.Scorecards;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Services;
using SolsaVia.Utils;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.TextField;
using Newtonsoft.Json;
using Xamarin.Controls;
using UnauthorizedAccessException = SolsaVia.Services.UnauthorizedAccessException;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    public class ScoreSubmitFragment : BaseFragment
    {
        /// <summary>
        /// Tags for the dialogs this fragment shows. The fragment manager uses them to tell the
        /// dialogs apart, and the key on this line names the progress bar state in the
        /// saved-instance bundle.
        /// </summary>
        const string ScoreSubmitProgressBarVisibility = "solsavia.scoreSubmitProgressBarVisibility";
        const string SubmitScoresResultAlertDialog = "solsavia.submitScoresAlertDialog";
        const string AttesterOptionsDialog = "solsavia.attesterOptionsDialog";
        const string HoleNotAttemptedAlertDialog = "solsavia.holeNotAttemptedAlertDialog";
        public const string ConfirmScoreSubmitAlertDialog = "solsavia.confirmScoreSubmitAlertDialog";
        /// <summary>
        /// Request codes for activities started for a result; OnActivityResult acts only on
        /// AttesterSearchRequest.
        /// </summary>
        const int ViewScorecardRequest = 1;
        const int AttesterSearchRequest = 2;

        RecyclerView _recyclerView;

        /// <summary>
        /// Child fragment that outlives view recreation and holds the scorecard and the running
        /// submission; it is found again by WorkerTag in OnCreate.
        /// </summary>
        WorkerFragment _workerFragment;
        
        const string WorkerTag = "WorkerFragment";

        Bundle _bundle;
        ProgressBar _progressBar;
        Button _submitScoresButton;

        Group _contentGroup;

        /// <summary>
        /// Starts as an empty Attester. It is replaced whole when a partner is picked or a search
        /// result returns, and only its Name changes when text is typed. The worker reads it during
        /// validation and submission.
        /// </summary>
        public Attester AttesterInfo { get; private set; } = new Attester();
        EditText _attesterField;
        TextView _attesterText;
        SignaturePadView _attesterSignaturePadView { get; set; }
        
        RecyclerView _attesterRecyclerView;
        RecyclerView _competitionsRecyclerView;

        LinearLayout _bottomSheetLayout;
        BottomSheetBehavior _bottomSheetBehavior;

        Button _enterInfoButton;
        Button _searchPlayerButton;
        Button _cancelButton;
        
        /// <summary>
        /// Static so the worker's validation can read the pad's visibility through the class name.
        /// OnCreateView and InitAttesterSignaturePad point it at the current pad.
        /// </summary>
        static SignaturePadView _attesterSignature;
        /// <summary>
        /// Set in OnScorecardTaskComplete from the current attester and read by the worker as a
        /// second check before calling the service.
        /// </summary>
        bool _requireRegisteredPlayerAsAttester;

        View _rootView;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // With RetainInstance the same fragment object, and so _rootView and its handlers,
            // survive a configuration change. That is what lets OnCreateView hand back the cached
            // view.
            RetainInstance = true;

            _bundle = savedInstanceState;
            ((Activity)Activity).SetTitle(Resource.String.title_score_summary);
            
            // Reuses a worker that the child fragment manager already holds, so a running
            // submission and its scorecard are not lost or doubled.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;

            if (_workerFragment == null)
            {
                // The fragment's Arguments go into the worker's bundle constructor. A worker
                // rebuilt by the system uses the parameterless constructor instead.
                _workerFragment = new WorkerFragment(Arguments);

                ChildFragmentManager.BeginTransaction()
                    .Add(_workerFragment, WorkerTag)
                    .Commit();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view is built only once per retained instance. Returning the cached tree keeps
            // every event handler attached exactly once; building it again would subscribe Click
            // and StrokeCompleted a second time.
            if (_rootView != null)
            {
                return _rootView;
            }

            _rootView = inflater.Inflate(Resource.Layout.fragment_score_submit, container, false);

            _bottomSheetLayout = _rootView.FindViewById<LinearLayout>(Resource.Id.bottom_sheet);
            _bottomSheetBehavior = BottomSheetBehavior.From(_bottomSheetLayout);
            // Hideable must be true before the state can be set to StateHidden, which
            // SetBottomSheetVisibility relies on.
            _bottomSheetBehavior.Hideable = true;
            _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;

            _attesterRecyclerView = _bottomSheetLayout.FindViewById<RecyclerView>(Resource.Id.attester_recycler_view);
            _attesterRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            _attesterSignaturePadView = _rootView.FindViewById<SignaturePadView>(Resource.Id.attester_signature_pad_view);
            // Hidden until OnScorecardTaskComplete or InitAttesterSignaturePad decides whether an
            // attester signature is needed.
            _attesterSignaturePadView.Visibility = ViewStates.Gone;

            // Attached once, with the view, so the attester's signature is recorded whether the
            // attester is typed in or chosen from the bottom sheet.
            _attesterSignaturePadView.StrokeCompleted += async (s, e) =>
            {
                const float height = 100;
                const float width = 200;
                // The image comes out at 200 by 100.
                var size = new SizeF(width, height);

                // After each completed stroke the whole pad is rendered again as a PNG in blue on
                // light grey. The image is base64 encoded and stored as the partner signature, so
                // the stored value always matches everything drawn so far.
                using (var stream = await ((SignaturePadView)s).GetImageStreamAsync(SignatureImageFormat.Png,
                           Android.Graphics.Color.Blue,
                           Android.Graphics.Color.LightGray,
                           size))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        var base64String = Convert.ToBase64String(memoryStream.ToArray());
                        _workerFragment.Scorecard.PlayingPartnerSignature = base64String;
                    }
                }
            };

            _attesterSignaturePadView.Cleared += (s, e) =>
            {
                // An empty string counts as a missing signature in ValidateScoreEntries, which
                // uses IsNullOrEmpty.
                _workerFragment.Scorecard.PlayingPartnerSignature = string.Empty;
            };

            _enterInfoButton = _bottomSheetLayout.FindViewById<Button>(Resource.Id.enter_info_btn);
            _enterInfoButton.Click += OnEnterInfoButtonClicked;

            _searchPlayerButton = _bottomSheetLayout.FindViewById<Button>(Resource.Id.search_player_btn);
            _searchPlayerButton.Click += OnSearchPlayerButtonClicked;

            _cancelButton = _bottomSheetLayout.FindViewById<Button>(Resource.Id.cancel_btn);
            _cancelButton.Click += (s, e) => SetBottomSheetVisibility(false);
            
            _attesterSignature = _attesterSignaturePadView;

            _recyclerView = _rootView.FindViewById<RecyclerView>(Resource.Id.recycler_view);

            _submitScoresButton = _rootView.FindViewById<Button>(Resource.Id.button_submit);
            _submitScoresButton.Text = GetString(Resource.String.title_button_submit);
            _submitScoresButton.Click += OnSubmitScoresButtonClicked;
            
            _contentGroup = _rootView.FindViewById<Group>(Resource.Id.scorecard_content_group);
            _progressBar = _rootView.FindViewById<ProgressBar>(Resource.Id.progress_bar);

            _attesterField = _rootView.FindViewById<EditText>(Resource.Id.attester_field);
            _attesterText = _rootView.FindViewById<TextView>(Resource.Id.attester_text_view);
            var attesterLayout = _rootView.FindViewById<TextInputLayout>(Resource.Id.attester_layout);

            // When the profile requires an attester passport id, the free-text layout is hidden
            // and the attester is chosen by tapping a text view, which opens the bottom sheet or
            // the search.
            if (((MyGolfAppFeatures)((App)Activity.Application).ComponentContext.Resolve<IDroidConfigurator>().Profile.Features).RequireAttesterPassportId)
            {
                attesterLayout.Visibility = ViewStates.Gone;
                _attesterText.Click += OnAttesterTextClicked;
                _attesterText.Visibility = ViewStates.Visible;
            }

            _competitionsRecyclerView = _rootView.FindViewById<RecyclerView>(Resource.Id.competitions_recycler_view);
            _competitionsRecyclerView.AddItemDecoration(new BookingEntryDividerItemDecoration(Context));
            _competitionsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            if (savedInstanceState != null)
            {
                // Restores whether a submission was in progress; the current visibility is the
                // default when the key is absent. The content group is switched to match.
                var state = (ViewStates)savedInstanceState.GetInt(ScoreSubmitProgressBarVisibility, (int)_progressBar.Visibility);
                SetScoreSubmitProgressBarVisibility(state == ViewStates.Visible);
            }

            return _rootView;
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // A cancelled search returns no data, and a null intent stops here, before the base
            // class is called.
            if (data == null) return;
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == AttesterSearchRequest && resultCode == (int)Result.Ok)
            {
                // The search activity sends the chosen player back as JSON under
                // "solsavia.player". This replaces AttesterInfo whole, so values left from an
                // earlier choice do not remain.
                AttesterInfo = JsonConvert.DeserializeObject<Attester>(data.GetStringExtra("solsavia.player"));
                LoadPlayerSelected();
            }
            
        }

        public override void OnStart()
        {
            base.OnStart();

            // Only a scorecard that is eligible for handicapping and still has an unattempted hole
            // gets past here; see HasHolesNotAttempted.
            if (HasHolesNotAttempted == false)
            {
                return;
            }

            // Reaching this line means HasHolesNotAttempted is true, so the submit button is
            // disabled.
            _submitScoresButton.Enabled = HasHolesNotAttempted == false;

            var totalHolesNotAttempted = _workerFragment.Scorecard.NumberOfHolesNotAttempted();
            // Picks the singular for exactly one hole, so a count of 1 reads "1 hole" and a count
            // of 3 reads "3 holes" in the message.
            var holeText = totalHolesNotAttempted == 1 ? "hole" : "holes";

            var message = GetString(Resource.String.info_hole_not_attempted, $"{totalHolesNotAttempted} {holeText}");

            new AlertDialogFragment()
                .SetTitle(Resource.String.placeholder_empty_scorecards_title)
                .SetMessage(message)
                .SetPositiveButton(Android.Resource.String.Ok)
                .Show(FragmentManager, HoleNotAttemptedAlertDialog);
        }

        async void OnSubmitScoresButtonClicked(object sender, EventArgs e)
        {
            // When team partners are required, the user first confirms in a dialog, and submission
            // goes on in OnContinueButtonClicked.
            if (CompetitionEntryHelper.RequireTeamPartners(_workerFragment.Scorecard))
            {
                new AlertDialogFragment()
                    .SetTitle(Resource.String.title_cancel_submit)
                    .SetMessage(Resource.String.message_cancel_submit)
                    .SetNegativeButton(Resource.String.button_caption_cancel)
                    .SetPositiveButton(Resource.String.button_caption_continue)
                    .SetHandler(OnContinueButtonClicked)
                    .Show(FragmentManager, ConfirmScoreSubmitAlertDialog);
            }
            else
            {
                // The typed field wins over the text view. The text view is used only when the
                // field is blank or whitespace, and if both are blank the name already in
                // AttesterInfo stays.
                if (!string.IsNullOrWhiteSpace(_attesterField.Text))
                {
                    AttesterInfo.Name = _attesterField.Text; 
                }
                else if (!string.IsNullOrWhiteSpace(_attesterText.Text))
                {
                    AttesterInfo.Name = _attesterText.Text;
                }

                await _workerFragment.SubmitScoresAsync();
            }
        }

        async void OnContinueButtonClicked(object sender, DialogClickEventArgs e)
        {
            // Any button other than the positive one only closes the dialog.
            if (e.Which != (int)DialogButtonType.Positive) return;

            // Only the typed field is copied here. A name chosen through the text view is already
            // in AttesterInfo from LoadPlayerSelected, the enter-info dialog or
            // OnScorecardTaskComplete.
            if (!string.IsNullOrWhiteSpace(_attesterField.Text))
            {
                AttesterInfo.Name = _attesterField.Text;
            }

            await _workerFragment.SubmitScoresAsync();
        }
        
        /// <summary>
        /// Called by the worker once it has read the scorecard from the intent, so it needs the
        /// views from OnCreateView to exist. Adapters are created on the first call and reused
        /// afterwards, so their event handlers are attached only once.
        /// </summary>
        public void OnScorecardTaskComplete()
        {
            var adapter = _attesterRecyclerView.GetAdapter() as PlayingPartnersAdapter;

            if (adapter == null)
            {
                adapter = new PlayingPartnersAdapter();
                adapter.PlayerSelected += OnPlayerSelected;
            }

            _attesterRecyclerView.SetAdapter(adapter);

            var allowFreeTextInputForAttester = _workerFragment.AllowFreeTextInputForAttester;

            // The list offered in the bottom sheet depends on whether free-text attesters are
            // allowed.
            adapter.SetData(_workerFragment.Scorecard.GetEligibleAttesters(allowFreeTextInputForAttester));

            // Uses whatever attester is known at this moment, which may still be the empty
            // starting Attester.
            _requireRegisteredPlayerAsAttester = BaseApp.Features.RequireRegisteredPlayerAsAttester(_workerFragment.Scorecard, new ScorecardPlayer()
            {
                IsInternationalGolfer = AttesterInfo.IsInternationalGolfer,
                PassportId = AttesterInfo.PassportId,
                MemberOrNonAffiliateId = AttesterInfo.MemberOrNonAffiliateId,
                GolferID = AttesterInfo.GolferID,
                Name = AttesterInfo.Name
            });
            
            var scoreAdapter = _recyclerView.GetAdapter() as ScoreSubmitAdapter;

            if (scoreAdapter == null)
            {
                scoreAdapter = new ScoreSubmitAdapter(_workerFragment.Scorecard, _requireRegisteredPlayerAsAttester);
                scoreAdapter.ScoreButtonClicked += OnScoreButtonClicked;
                scoreAdapter.SignatureUpdated += OnSignatureUpdated;
                _recyclerView.SetAdapter(scoreAdapter);
            }

            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            var competitionsAdapter = _competitionsRecyclerView.GetAdapter() as CompetitionsAdapter;

            if (competitionsAdapter == null)
            {
                competitionsAdapter = new CompetitionsAdapter(_workerFragment.Scorecard);
                _competitionsRecyclerView.SetAdapter(competitionsAdapter);
            }

            // With a passport-id profile and no free-text option, an attester already stored on
            // the scorecard is filled in as the current attester and shown in the text view.
            if (_workerFragment.Scorecard.AttesterPassportId.HasValue &&
                BaseApp.Features.RequireAttesterPassportId &&
                !_workerFragment.AllowFreeTextInputForAttester)
            {
                AttesterInfo.PassportId = _workerFragment.Scorecard.AttesterPassportId.Value;
                AttesterInfo.Name = _workerFragment.Scorecard.AttesterInfo;

                _attesterText.Text = AttesterInfo.Name;
            }

            var eligibleForHandicapping = _workerFragment.Scorecard.ScorecardEligibleForHandicapping();
            // A scorecard that is not eligible for handicapping gets no submit button at all,
            // since validation would reject it anyway.
            _submitScoresButton.Visibility = eligibleForHandicapping ? ViewStates.Visible : ViewStates.Gone;

            SetScoreSubmitProgressBarVisibility(false);

            var attesterSignatureNotRequired = !BaseApp.Features.RequireAttesterSignature(_workerFragment.Scorecard,
                new ScorecardPlayer()
                {
                    IsInternationalGolfer = AttesterInfo.IsInternationalGolfer,
                    PassportId = AttesterInfo.PassportId,
                    MemberOrNonAffiliateId = AttesterInfo.MemberOrNonAffiliateId,
                    GolferID = AttesterInfo.GolferID,
                    Name = AttesterInfo.Name,
                    IsGuest = AttesterInfo.IsGuestPlayer
                });

            // The pad and typed field are hidden when no signature is needed or the scorecard
            // needs no attester. The text view is hidden only when no attester is needed, so a
            // passport-id attester can still be picked without signing.
            _attesterSignaturePadView.Visibility =
                attesterSignatureNotRequired || !_workerFragment.Scorecard.RequireAttester()
                    ? ViewStates.Gone
                    : ViewStates.Visible;
            _attesterField.Visibility =
                attesterSignatureNotRequired || !_workerFragment.Scorecard.RequireAttester()
                    ? ViewStates.Gone
                    : ViewStates.Visible;
            _attesterText.Visibility = !_workerFragment.Scorecard.RequireAttester()
                ? ViewStates.Gone
                : ViewStates.Visible;

        }

        void OnPlayerSelected(object sender, PlayingPartnersAdapter.PlayerSelectedEventArgs e)
        {
            // The sheet is expanded when a partner is tapped in it, so this toggle closes it.
            var visible = _bottomSheetBehavior.State == BottomSheetBehavior.StateExpanded;
            SetBottomSheetVisibility(!visible);

            // Built fresh from the chosen partner, so PassportId keeps its default and nothing
            // from an earlier attester carries over.
            AttesterInfo = new Attester()
            {
                MemberOrNonAffiliateId = e.Player.MemberOrNonAffiliateId,
                Name = e.Player.PlayerName,
                IsInternationalGolfer = e.Player.IsInternationalGolfer,
                GolferID = e.Player.GolferID,
                IsGuestPlayer = e.Player.IsGuest
            };

            LoadPlayerSelected();
        }

        /// <summary>
        /// Shows the pad and the typed field for the attester chosen, with the attester's name as
        /// the pad's caption; the pad's handlers are attached once, in OnCreateView.
        /// </summary>
        void InitAttesterSignaturePad(string name)
        {
            // Here visibility depends only on whether the chosen attester must sign, since an
            // attester has just been chosen.
            var attesterSignatureNotRequired = !BaseApp.Features.RequireAttesterSignature(_workerFragment.Scorecard,
                new ScorecardPlayer()
                {
                    IsInternationalGolfer = AttesterInfo.IsInternationalGolfer,
                    PassportId = AttesterInfo.PassportId,
                    MemberOrNonAffiliateId = AttesterInfo.MemberOrNonAffiliateId,
                    GolferID = AttesterInfo.GolferID,
                    Name = AttesterInfo.Name
                });

            _attesterSignaturePadView.Visibility = attesterSignatureNotRequired ? ViewStates.Gone : ViewStates.Visible;
            _attesterField.Visibility = attesterSignatureNotRequired ? ViewStates.Gone : ViewStates.Visible;

            _attesterSignaturePadView.CaptionText = GetString(Resource.String.info_attester_signature, name);
            _attesterSignature = _attesterSignaturePadView;
        }
        
        void LoadPlayerSelected()
        {
            // Uses the theme's primary text colour, the same colour used when a name is typed
            // through the enter-info dialog.
            var color = StyleUtil.GetStyleAttributeColor(Context, Android.Resource.Attribute.TextColorPrimary);
            
            _attesterText.Text = AttesterInfo.Name;
            _attesterText.SetTextColor(color);

            InitAttesterSignaturePad(AttesterInfo.Name);
        }

        void OnScoreButtonClicked(object sender, ScoreSubmitAdapter.ItemClickedEventArgs e)
        {
            // The summary activity gets the scorecard id and the whole in-memory scorecard as
            // JSON, signatures included. This activity then finishes, so this screen's state goes
            // no further than that JSON.
            var intent = new Intent(Activity.ApplicationContext, typeof(ScorecardSummaryActivity))
                .PutExtra("solsavia.scorecardId", _workerFragment.Scorecard.Id)
                .PutExtra("solsavia.scorecard", JsonConvert.SerializeObject(_workerFragment.Scorecard));

            StartActivity(intent);
            Activity.Finish();
        }

        void OnSignatureUpdated(object sender, ScoreSubmitAdapter.SignatureUpdatedEventArgs e)
        {
            // The stage id picks the entry whose signature row changed. A non-primary entry's
            // image goes to the partner signature and the primary entry's image to the player
            // signature.
            if (_workerFragment.Scorecard.Entries.FirstOrDefault(p => p.ScoreEntryStageId == e.ScoreEntryStageId).IsPrimary == false)
            {
                _workerFragment.Scorecard.PlayingPartnerSignature = e.ImageSignatureBase64;
                return;
            }
            _workerFragment.Scorecard.PlayerSignature = e.ImageSignatureBase64;
        }
        
        void SetScoreSubmitProgressBarVisibility(bool visible)
        {
            _progressBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            // The content group is always the opposite of the progress bar, so only one of the two
            // is on screen.
            _contentGroup.Visibility = _progressBar.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
        }

        public bool HasHolesNotAttempted
        {
            // False when no scorecard has been loaded yet. Otherwise true only when a hole is
            // unattempted and the card is eligible for handicapping.
            get =>
                _workerFragment.Scorecard != null &&
                _workerFragment.Scorecard.HasHoleNotAttempted() &&
                _workerFragment.Scorecard.ScorecardEligibleForHandicapping();
        }

        public void OnSubmitScoresTaskStarting()
        {
            SetScoreSubmitProgressBarVisibility(true);
        }

        public void OnSubmitScoresTaskError(string errorMessage = null)
        {
            // These callbacks can arrive after the fragment has left the screen. Showing a dialog
            // needs the fragment attached, so they do nothing then.
            if (!IsAdded || IsDetached || IsHidden) return;

            // A null or empty reason falls back to the generic submit-failed text.
            var message = string.IsNullOrEmpty(errorMessage) ? GetString(Resource.String.validation_submit_failed) : errorMessage;

            new AlertDialogFragment()
                .SetTitle(Resource.String.title_score_summary)
                .SetMessage(message)
                .SetNegativeButton(Resource.String.button_caption_ok)
                .Show(FragmentManager, SubmitScoresResultAlertDialog);

            SetScoreSubmitProgressBarVisibility(false);
        }

        /// <summary>
        /// Shows no dialog and only hides the progress bar. The failure message comes later from
        /// OnSubmitScoresTaskCompleted in the worker's finally block.
        /// </summary>
        public void OnSubmitScoresTaskError(Func<Task> p)
        {
            if (!IsAdded || IsDetached || IsHidden) return;
            SetScoreSubmitProgressBarVisibility(false);
        }

        /// <summary>
        /// Called from the worker's finally block on every finished run. Success only hides the
        /// progress bar; the success dialog comes next from OnSubmitScoresTaskResult.
        /// </summary>
        public void OnSubmitScoresTaskCompleted(bool success, string errorMessage)
        {
            if (!IsAdded || IsDetached || IsHidden) return;

            SetScoreSubmitProgressBarVisibility(false);

            if (!success)
            {
                OnSubmitScoresTaskError(errorMessage);
            }
        }

        public void OnSubmitScoresTaskResult()
        {
            if (!IsAdded || IsDetached || IsHidden) return;

            var dialog = new AlertDialogFragment()
                .SetTitle(Resource.String.title_scorecard_summary)
                .SetMessage(Resource.String.validation_submit_successful)
                .SetNegativeButton(Resource.String.button_caption_ok)
                .SetHandler(SubmitScoresAlertDialogHandler);

            // Not cancelable, so the only way out is the OK button, whose handler leaves the
            // screen.
            dialog.Cancelable = false;

            // After the activity has saved its state, showing a dialog fragment commits a
            // transaction that the fragment manager rejects. The dialog is handed to the retained
            // worker to show later.
            if ((Activity as BaseActivity)?.HasSavedInstanceState == true)
            {
                _workerFragment.SetPendingDialog(dialog, SubmitScoresResultAlertDialog);
            }
            else
            {
                dialog.Show(FragmentManager, SubmitScoresResultAlertDialog);
            }
        }

        void SubmitScoresAlertDialogHandler(object sender, DialogClickEventArgs e)
        {
            // The dialog has only a negative button, so this branch runs when OK is pressed. It
            // broadcasts the navigate-to-scorecards intent locally and finishes the activity with
            // Result.Ok.
            if (e.Which != (int)DialogButtonType.Positive)
            {
                var intent = new Intent("solsavia.navigateToScorecards");
                LocalBroadcastManager.GetInstance(Context).SendBroadcast(intent);

                Activity.SetResult(Result.Ok, intent);
                Activity.Finish();
            }
        }
        
        void OnAttesterTextClicked(object sender, EventArgs args)
        {
            var features = (MyGolfAppFeatures)((App)Activity.Application).ComponentContext.Resolve<IDroidConfigurator>().Profile.Features;
            
            // When free text is allowed, the bottom sheet offers typing a name or searching.
            // Otherwise the tap goes straight to the player search.
            if (_workerFragment.AllowFreeTextInputForAttester)
            {
                var visible = _bottomSheetBehavior.State == BottomSheetBehavior.StateExpanded;
                SetBottomSheetVisibility(!visible);
            }
            else
            {
                NavigateToAttesterSearch();
            }
        }

        void OnSearchPlayerButtonClicked(object sender, EventArgs e)
        {
            // The sheet is open when its button is pressed, so this closes it before the search
            // activity starts.
            var visible = _bottomSheetBehavior.State == BottomSheetBehavior.StateExpanded;
            SetBottomSheetVisibility(!visible);

            NavigateToAttesterSearch();
        }
        
        void OnEnterInfoButtonClicked(object sender, EventArgs e)
        {
            // The typed text becomes the attester's name only when OK is pressed. Other
            // AttesterInfo fields such as the ids are left as they were.
            new InputTextAlertDialogFragment(Context.GetString(Resource.String.title_enter_information),
                    Context.GetString(Resource.String.default_hint_enter_information))
                .SetPositiveButton(GetString(Android.Resource.String.Ok))
                .SetPositiveButtonClickedHandler(args =>
                {
                    AttesterInfo.Name = args.Remarks;
                    
                    var color = StyleUtil.GetStyleAttributeColor(Context, Android.Resource.Attribute.TextColorPrimary);

                    _attesterText.Text = AttesterInfo.Name;
                    _attesterText.SetTextColor(color);

                    InitAttesterSignaturePad(_attesterText.Text);
                })
                .Show(FragmentManager, AttesterOptionsDialog);

            // Runs at once, not from the dialog's handler, so the sheet closes while the input
            // dialog is still open.
            var visible = _bottomSheetBehavior.State == BottomSheetBehavior.StateExpanded;
            SetBottomSheetVisibility(!visible);
        }

        void NavigateToAttesterSearch()
        {
            // Stays empty when every entry is primary, and an empty JSON list is still sent.
            List<Attester> attesters = new List<Attester>();

            if (_workerFragment.Scorecard.Entries.Any(e => !e.IsPrimary))
            {
                // Each non-primary entry becomes a candidate attester with PassportId 0. A
                // scorecard with one primary player and two partners therefore sends two
                // candidates.
                attesters = _workerFragment.Scorecard.Entries
                    .Where(e => !e.IsPrimary)
                    .Select(e => new Attester
                    {
                        PassportId = 0,
                        MemberOrNonAffiliateId = e.MemberOrNonAffiliateId,
                        Name = e.PlayerName,
                        IsInternationalGolfer = e.IsInternationalGolfer,
                        IsGuestPlayer = e.IsGuest
                    })
                    .ToList();
            }
            
            var intent = new Intent(Context, typeof(AttesterSearchActivity))
                .PutExtra("solsavia.scorecard", JsonConvert.SerializeObject(_workerFragment.Scorecard))
                .PutExtra("solsavia.score.attesters", JsonConvert.SerializeObject(attesters));
            
            // The chosen player returns in OnActivityResult under AttesterSearchRequest.
            StartActivityForResult(intent, AttesterSearchRequest);
        }

        void SetBottomSheetVisibility(bool visible)
        {
            _bottomSheetBehavior.State = visible ? BottomSheetBehavior.StateExpanded : BottomSheetBehavior.StateHidden;
        }
        
        class WorkerFragment : BaseFragment
        {
            /// <summary>
            /// The service call of the latest run. SubmitScoresAsync checks it so that a second tap
            /// while it is running starts nothing.
            /// </summary>
            Task<(bool Successful, string errorMessage)> _submitScoresTask;
            /// <summary>
            /// Source of the token passed to the service for the current run; cleared and disposed
            /// in the finally block.
            /// </summary>
            CancellationTokenSource _submitScoresTaskCancellation;
            /// <summary>
            /// Outcome of the latest run, reset at its start and read by the finally block and the
            /// success check.
            /// </summary>
            bool _submitScoresSuccessful;
            string _submitScoresFailedReason;

            Bundle _bundle;
            
            // The fragment manager recreates a restored worker through this constructor.
            public WorkerFragment()
            {
            }

            public WorkerFragment(Bundle savedInstanceState)
            {
                _bundle = savedInstanceState;
            }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                RetainInstance = true;
            }

            public override View OnCreateView(LayoutInflater inflater,
                ViewGroup container,
                Bundle savedInstanceState)
            {
                var view = base.OnCreateView(inflater, container, savedInstanceState);

                // The scorecard is read only while the extra is present. Removing it afterwards
                // means a later view creation will not deserialize the original again and replace
                // the in-memory scorecard and its signatures.
                if (((Activity)Activity).Intent.HasExtra("solsavia.scorecard"))
                {
                    Scorecard = JsonConvert.DeserializeObject<Scorecard>(((Activity)Activity).Intent.GetStringExtra("solsavia.scorecard"));
                    ((Activity)Activity).Intent.RemoveExtra("solsavia.scorecard");
                    ParentFragment?.OnScorecardTaskComplete();
                }

                return view;
            }

            public override void OnStart()
            {
                base.OnStart();
            }

            (bool isSuccessful, string errorMessage) ValidateScoreEntries()
            {
                // The chosen attester as a ScorecardPlayer, used to ask the feature rules whether
                // a registered attester and a signature are needed.
                var attester = new ScorecardPlayer()
                {
                    IsInternationalGolfer = ParentFragment.AttesterInfo.IsInternationalGolfer,
                    PassportId = ParentFragment.AttesterInfo.PassportId,
                    MemberOrNonAffiliateId = ParentFragment.AttesterInfo.MemberOrNonAffiliateId,
                    GolferID = ParentFragment.AttesterInfo.GolferID,
                    Name = ParentFragment.AttesterInfo.Name,
                    IsGuest = ParentFragment.AttesterInfo.IsGuestPlayer
                };
                
                var features = BaseApp.Features;
                var isInternationalGolfer = ParentFragment.AttesterInfo?.IsInternationalGolfer ?? false;
                var attesterPassportId = ParentFragment.AttesterInfo?.PassportId ?? 0;
                var attesterMemberOrNonAffiliateId = ParentFragment.AttesterInfo?.MemberOrNonAffiliateId ?? 0;
                
                var requireRegisteredPlayerAsAttester = BaseApp.Features.RequireRegisteredPlayerAsAttester(Scorecard, attester);

                var attesterSignatureNotRequired = !BaseApp.Features.RequireAttesterSignature(Scorecard, attester);

                if (!Scorecard.ScorecardEligibleForHandicapping())
                {
                    return (false, "Incomplete hole-by-hole scores.");
                }
                
                if (string.IsNullOrEmpty(Scorecard.PlayerSignature))
                {
                    return (false, "Player signature is required.");
                }

                // A scorecard needing no attester passes once the player has signed; none of the
                // attester checks below apply.
                if (!Scorecard.RequireAttester())
                {
                    return (true, "");
                }
                
                // An attester signature is demanded only when the rules require one, none is
                // stored, and the pad is on screen.
                if (!attesterSignatureNotRequired && string.IsNullOrEmpty(Scorecard.PlayingPartnerSignature) &&
                    ScoreSubmitFragment._attesterSignature.Visibility == ViewStates.Visible)
                {
                    return (false, "Attester signature is required.");
                }

                if (features.RequireAttesterPassportId)
                {
                    // The passport-id profile rejects an attester with no passport id, no member
                    // id, no international flag and no free-text option, when a registered
                    // attester is required.
                    if (requireRegisteredPlayerAsAttester && 
                        attesterPassportId == 0 &&
                        attesterMemberOrNonAffiliateId == 0 &&
                        !isInternationalGolfer &&
                        !AllowFreeTextInputForAttester)
                    {
                        return (false, GetString(Resource.String.validation_empty_attester));
                    }
                }

                // Every scorecard needing an attester must end up with a non-blank attester name,
                // however it was chosen.
                if (string.IsNullOrWhiteSpace(ParentFragment.AttesterInfo?.Name))
                {
                    return (false, GetString(Resource.String.validation_empty_attester));
                }
                
                return (true, "");
            }

            public async Task SubmitScoresAsync()
            {
                // Both local functions run the whole submission again. The Task form goes to the
                // service-unreachable callback and the void form to the login prompt as its
                // callback.
                async Task asyncFunc()
                {
                    await this.SubmitScoresAsync();
                }

                async void voidFunc()
                {
                    await this.SubmitScoresAsync();
                }

                async Task SubmitScoresTaskFunc()
                {
                    // Kept both in a local and in the field, so the finally block can tell whether
                    // a newer run has since replaced the field.
                    var submitScoresTaskCancellation = _submitScoresTaskCancellation = new CancellationTokenSource();
                    ParentFragment?.OnSubmitScoresTaskStarting();
                    // Resetting the outcome here keeps a previous run's success or reason from
                    // being reported for this one.
                    _submitScoresSuccessful = false;
                    _submitScoresFailedReason = null;

                    try
                    {
                        var validationResult = ValidateScoreEntries();

                        if (!validationResult.isSuccessful)
                        {
                            _submitScoresFailedReason = validationResult.errorMessage;
                        }
                        else if (ParentFragment._requireRegisteredPlayerAsAttester &&
                                 string.IsNullOrEmpty(ParentFragment?.AttesterInfo?.Name) &&
                                 AllowFreeTextInputForAttester == false)
                        {
                            _submitScoresFailedReason = GetString(Resource.String.validation_empty_attester);
                        }
                        else
                        {
                            // The service call runs on the thread pool with the attester's name,
                            // passport id, member id and international flag, and with the
                            // cancellation token of this run.
                            _submitScoresTask = Task.Run(() => ScorecardService.SubmitScores(Scorecard,
                                ParentFragment?.AttesterInfo?.Name,
                                ParentFragment?.AttesterInfo?.PassportId,
                                ParentFragment?.AttesterInfo?.MemberOrNonAffiliateId,
                                ParentFragment?.AttesterInfo?.IsInternationalGolfer,
                                submitScoresTaskCancellation.Token));
                            var result = await _submitScoresTask;
                            _submitScoresSuccessful = result.Successful;
                            _submitScoresFailedReason = result.errorMessage;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancelling or an unexpected exception ends the run without a reason, so
                        // the finally block reports it with the generic failure message.
                        return;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // After an authorization failure the submission is passed to the login
                        // prompt, so the same scorecard can be sent again.
                        SecurityManager.RequireLogin(voidFunc);
                        return;
                    }
                    catch (SolsaVia.Services.ServiceUnreachableException)
                    {
                        ParentFragment?.OnSubmitScoresTaskError(asyncFunc);
                        return;
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    finally
                    {
                        // Clears the field only if it still holds this run's source, so a newer
                        // run's source is not lost.
                        if (submitScoresTaskCancellation == _submitScoresTaskCancellation)
                        {
                            _submitScoresTaskCancellation = null;
                        }

                        submitScoresTaskCancellation?.Dispose();

                        // Runs on every path, including validation failures and early returns from
                        // the catch blocks, so the progress bar is always hidden again. It is the
                        // one place that tells a failure: the validation message, the server's
                        // reason, or the generic message. The outcome is reset at the start of
                        // each run.
                        ParentFragment?.OnSubmitScoresTaskCompleted(_submitScoresSuccessful, _submitScoresFailedReason);
                    }

                    // Reached only when no catch block returned. The failure report in the finally
                    // block comes first, and the success dialog after it.
                    if (_submitScoresSuccessful)
                    {
                        ParentFragment?.OnSubmitScoresTaskResult();
                    }
                }

                // A new run starts when no service call has been made yet or the last one has
                // finished. A tap during a service call is ignored.
                if (_submitScoresTask == null || _submitScoresTask.IsCompleted)
                {
                    await SubmitScoresTaskFunc();
                }
            }

            public Scorecard Scorecard { get; set; }
            public IScorecardService ScorecardService { get; set; }

            /// <summary>
            /// Null when the parent is not a ScoreSubmitFragment, which is why most calls through
            /// it are null-conditional.
            /// </summary>
            ScoreSubmitFragment ParentFragment => base.ParentFragment as ScoreSubmitFragment;

            /// <summary>
            /// True only when the enter-attester-info option is exactly true and the verification
            /// workflow is not true. A null workflow setting with the option on allows free text,
            /// and any null along the chain with the option missing gives false.
            /// </summary>
            public bool AllowFreeTextInputForAttester => Scorecard?.ScorecardSettings?.EnableEnterAttesterInfoOption == true && Scorecard?.ScorecardSettings?.ScoreVerificationWorkflowEnabled != true;
        }
    }
}
