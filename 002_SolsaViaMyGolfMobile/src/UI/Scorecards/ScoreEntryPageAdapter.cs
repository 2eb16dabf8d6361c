/*
 * Shows one hole of a scorecard in a sectioned RecyclerView, either as score-entry rows or as a
 * single stats row. In score-entry mode, section 0 holds the primary player row and a footer or
 * empty slot. Section 1 holds an empty leading row, one row per playing partner and, when a side
 * match is on, a trailing side-match selector. Row handlers write scores and side-match results
 * straight into the shared scorecard, then raise ScoreUpdated, SidematchScoreUpdated or
 * HoleOptionsClicked for the host. In stats mode, one row edits fairway, green, putts, bunker and
 * penalty values and reports each change through ScoreHoleStatUpdated unless that event is
 * suppressed.
 */
using Android;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Core.Entities.Stats;
using SolsaVia.Enums;
using SolsaVia.Environment.Configuration;
using SolsaVia.Events;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Utils;
using Macaron.Widgets;
using Newtonsoft.Json;
using OxyPlot.Xamarin.Android;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Essentials;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// Relies on the base SectionedAdapter to turn flat positions into (section, position) pairs;
    /// SectionCount, GetItemCountInSection and GetItemViewType below define that layout.
    /// OnCreateViewHolder and OnBindViewHolder must agree on which holder class belongs to each
    /// view type, because binding casts the holder to that class.
    /// </summary>
    public class ScoreEntryPageAdapter : SectionedAdapter
    {
        /// <summary>
        /// Shared with every handler: score, side-match and summary changes are read from and
        /// written to this object directly, so swapping it through SetData or ReloadData changes
        /// what later clicks edit.
        /// </summary>
        private Core.Entities.Scorecards.Scorecard _scorecard;
        /// <summary>
        /// Every hole lookup compares HoleIndex against this value, except the stats binding, which
        /// can shift it by nine for back-nine courses.
        /// </summary>
        private int _holeIndex;
        private readonly IList<int> _filters;
        private ViewMode _viewMode;

        /// <summary>
        /// While true, stats buttons still change the holder's selection state, but
        /// RaiseScoreHoleStatUpdated returns before raising ScoreHoleStatUpdated.
        /// </summary>
        private bool _suppressStatsUpdatedEvent;

        public event EventHandler<EventArgs> ScoreButtonClicked;
        /// <summary>
        /// Raised by both putts buttons, carrying the primary player's score on this hole (0 when
        /// none) and the new putt count.
        /// </summary>
        public event EventHandler<StatsEventArgs> ShowWarningPuttEvent;
        /// <summary>
        /// Raised after a side-match radio change, once the side match has already been serialized
        /// back into the scorecard.
        /// </summary>
        public event EventHandler<SideMatchScoreUpdatedEventArgs> SidematchScoreUpdated;
        /// <summary>
        /// Raised by a row's hole-options button with a null score and a pickup flag that is true
        /// only when the stored hole score is 0.
        /// </summary>
        public event EventHandler<ScoreUpdatedEventArgs> HoleOptionsClicked;

        /// <summary>
        /// The view mode keeps its default (Undefined), which every branch below treats like score
        /// entry because only Stats is tested for.
        /// </summary>
        public ScoreEntryPageAdapter(Core.Entities.Scorecards.Scorecard scorecard, int holeIndex)
        {
            _scorecard = scorecard;
            _holeIndex = holeIndex;
        }

        /// <summary>
        /// Stats mode uses one section. Otherwise the count is 1, plus 1 when the scorecard reports
        /// playing partners or a side match is on. For example, a solo round without a side match
        /// gives 1 section, and a round with one partner gives 2.
        /// </summary>
        public override int SectionCount
        {
            get
            {
                if (_viewMode == ViewMode.Stats)
                {
                    // The single stats section always holds one StatsItem row, as
                    // GetItemCountInSection and GetItemViewType also return for Stats.
                    return 1;
                }
                else
                {
                    var sectionCount = 1;
                    sectionCount += _scorecard.HasPlayingPartners() || SideMatchOn ? 1 : 0;

                    return sectionCount;
                }
                
            }
        }

        /// <summary>
        /// Runs on every CheckedChange of the side-match radio group, including those caused by
        /// binding. It records the chosen result for the current hole, creating the hole's
        /// match-score record on the first pick, and then refreshes the running status text.
        /// </summary>
        private void OnSidematchItemClick(RecyclerView.ViewHolder viewHolder, int filterId, int filterIndex)
        {
            // A RadioGroup reports -1 when its check is cleared, as OnBindViewHolder does for a
            // hole with no result; returning here keeps a clear from creating or changing a
            // record.
            if (filterId == -1) return;
            var sidematch = _scorecard.GetSideMatch();
            var matchScore = sidematch.MatchScores.FirstOrDefault(s => s.HoleIndex == _holeIndex);
            if (matchScore == null)
            {
                matchScore = new Core.Entities.Scorecards.SideMatch.MatchScore()
                {
                    HoleIndex = _holeIndex
                };
                sidematch.MatchScores.Add(matchScore);
            }
            // Radio ids map to stored scores: one_up_radio is 1, all_square_radio is 0 and
            // two_up_radio is -1. Any other id leaves a newly created record at its default score.
            if (filterId == Resource.Id.one_up_radio)
            {
                matchScore.Score = 1;
            }
            else if (filterId == Resource.Id.all_square_radio)
            {
                matchScore.Score = 0;
            }
            else if (filterId == Resource.Id.two_up_radio)
            {
                matchScore.Score = -1;
            }
            // The side match is written back as JSON on the scorecard, so the change is held there
            // and not only in the object returned by GetSideMatch.
            _scorecard.SideMatchJSON = JsonConvert.SerializeObject(sidematch);

            // The running total from the scorecard picks the text. For example, 0 gives the square
            // string, 2 gives the "x up" string with 2, and -3 gives the "x down" string with the
            // minus stripped, so "3".
            var matchScores = _scorecard.GetOverallMatchScores();
            var context = viewHolder.ItemView.Context;
            var matchText = matchScores == 0 ? context.GetString(Resource.String.players_square) : matchScores > 0 ? context.GetString(Resource.String.players_x_up, matchScores) : context.GetString(Resource.String.player_x_down, matchScores.ToString().Replace("-", ""));
            (viewHolder as SideMatchScoreViewHolder).MatchStatusText.Text = matchText;

            // filterIndex is always 0 here, because SideMatchScoreViewHolder passes 0 for it.
            SidematchScoreUpdated?.Invoke(this, new SideMatchScoreUpdatedEventArgs(filterId, filterIndex, _holeIndex));
        }

        /// <summary>
        /// Payload of SidematchScoreUpdated: the checked radio id, the index passed by the holder
        /// and the hole it applies to.
        /// </summary>
        public class SideMatchScoreUpdatedEventArgs : EventArgs
        {
            public SideMatchScoreUpdatedEventArgs(int filterId, int index, int holeIndex)
            {
                FilterId = filterId;
                Index = index;
                HoleIndex = holeIndex;
            }

            public int FilterId { get; }

            public int Index { get; }

            /// <summary>
            /// Unlike the other two values, this can be reassigned after construction.
            /// </summary>
            public int HoleIndex { get; set; }
        }

        /// <summary>
        /// Payload of ShowWarningPuttEvent; HoleScore is 0 when the primary player has no score on
        /// the hole.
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

        /// <summary>
        /// Shared payload of ScoreUpdated and HoleOptionsClicked. Score is null when the event
        /// comes from the hole-options button. A pickup entered by typing arrives as score -2 with
        /// Pickup false.
        /// </summary>
        public class ScoreUpdatedEventArgs : EventArgs
        {
            public ScoreUpdatedEventArgs(int scoreEntryStageId, int holeNo, short? score, bool? pickup)
            {
                HoleNo = holeNo;
                Pickup = pickup;
                Score = score;
                ScoreEntryStageId = scoreEntryStageId;
            }

            public int HoleNo { get; set; }
            public bool? Pickup { get; set; }
            public short? Score { get; set; }
            public int ScoreEntryStageId { get; set; }
        }

        /// <summary>
        /// Replaces the scorecard and hole but keeps the current view mode, then rebinds every row.
        /// </summary>
        public void SetData(Core.Entities.Scorecards.Scorecard scorecard, int holeIndex)
        {
            _scorecard = scorecard;
            _holeIndex = holeIndex;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Counts through the scorecard's partner count, not the HasPlayingPartners method that
        /// SectionCount calls.
        /// </summary>
        public bool HasPlayingPartners => _scorecard.GetPlayingPartnersCount() > 0;

        /// <summary>
        /// A null flag counts as off.
        /// </summary>
        public bool SideMatchOn => _scorecard.IsSideMatchOn.GetValueOrDefault();

        public int CurrentHoleIndex => _holeIndex;

        /// <summary>
        /// Returns the value and does not assign it. Null becomes 0, and any other score goes
        /// through ScorecardUtils' cap. UpdateScore only calls this for values above 20, while the
        /// plus and minus handlers call it on every step.
        /// </summary>
        private short SetAdjustedScoreIfAboveMaximum(short? currentScore)
        {
            if (currentScore == null)
            {
                return 0;
            }
            return ScorecardUtils.GetAdjustedScoreIfAboveMaximum((short)currentScore);
        }

        /// <summary>
        /// One row per player with name, tee, handicap, strokes, Stableford points, the overall
        /// summary and the score field with its plus and minus buttons. The adapter attaches its
        /// handlers once in OnCreateViewHolder, and those handlers find the player through
        /// ScoreEntry. Bind must therefore set ScoreEntry before SetHoleScore.
        /// </summary>
        private class PlayerScoreEntryViewHolder : RecyclerView.ViewHolder
        {
            private readonly bool _isWHSRatedCourse;

            private Scorecard.ScoreEntryRec _scoreEntry;
            private bool _shouldHideHandicapReferences;

            public PlayerScoreEntryViewHolder(View itemView, int entryId, bool isWHSRatedCourse) : base(itemView)
            {
                _isWHSRatedCourse = isWHSRatedCourse;

                // Taken at creation from the first primary or first non-primary entry; binding
                // later sets ScoreEntry, which is what the handlers actually use.
                EntryId = entryId;

                NameText = itemView.FindViewById<TextView>(Resource.Id.name_text);
                AllocatedStrokes = itemView.FindViewById<TextView>(Resource.Id.allocated_strokes_text);
                PlayingHandicap = itemView.FindViewById<TextView>(Resource.Id.playing_handicap_text);
                TeeText = itemView.FindViewById<TextView>(Resource.Id.tee_text);
                MinusButton = itemView.FindViewById<Button>(Resource.Id.minus_button);
                ScoreField = itemView.FindViewById<EditText>(Resource.Id.score_field);
                PlusButton = itemView.FindViewById<Button>(Resource.Id.plus_button);
                StablefordPoints = itemView.FindViewById<TextView>(Resource.Id.stableford_points_text);
                OverallScores = itemView.FindViewById<TextView>(Resource.Id.overall_scores_text);
                HoleOptionsButton = itemView.FindViewById<Button>(Resource.Id.hole_options_button);
                ScoreLayout = itemView.FindViewById<FrameLayout>(Resource.Id.score_layout);
            }

            /// <summary>
            /// Setting this also fills the name and tee labels; a null value would throw on the
            /// first access.
            /// </summary>
            public Scorecard.ScoreEntryRec ScoreEntry
            {
                get
                {
                    return _scoreEntry;
                }
                set
                {
                    _scoreEntry = value;
                    NameText.Text = _scoreEntry.PlayerName;
                    TeeText.Text = _scoreEntry.MarkerName;
                }
            }

            public Scorecard.ScoreEntryRec.HoleScoreRec HoleScore { get; private set; }

            /// <summary>
            /// SetDetails reads the stored ScoreEntry for the handicap text, so ScoreEntry has to
            /// be set first, as OnBindViewHolder does.
            /// </summary>
            public void SetHoleScore(Scorecard.ScoreEntryRec.HoleScoreRec holeScore, bool hideHandicapReferences)
            {
                _shouldHideHandicapReferences = hideHandicapReferences;
                HoleScore = holeScore;
                SetDetails();
            }

            private void SetDetails()
            {
                // -2 is the stored code for a pickup and shows the localized pickup label, and
                // null shows an empty field. Setting Text raises TextChanged, so binding a row
                // that has a score runs OnScoreTextChanged and raises ScoreUpdated.
                ScoreField.Text = HoleScore.HoleScore != null ? HoleScore.HoleScore != -2 ? HoleScore.HoleScore.ToString() : ItemView.Context.GetString(Resource.String.pickup_button_label) : string.Empty;
                // Both 0 and the -2 pickup code get the pickup background.
                var shouldDisplayPickup = HoleScore.HoleScore == 0 || HoleScore.HoleScore == -2;
                DisplayPickupOrNotAttemptedScore(shouldDisplayPickup);

                var stablefordPoints = HoleScore.TryGetStablefordPoints();
                // When handicap references are hidden, the points, handicap and strokes views are
                // emptied or collapsed together.
                StablefordPoints.Text = _shouldHideHandicapReferences ? string.Empty : stablefordPoints.ToString();
                StablefordPoints.Visibility = _shouldHideHandicapReferences ? ViewStates.Gone : ViewStates.Visible;

                PlayingHandicap.Text = _shouldHideHandicapReferences ? null : ItemView.Context.GetString(Resource.String.courseHandicapText, _scoreEntry.CourseHandicapText);
                PlayingHandicap.Visibility = _shouldHideHandicapReferences ? ViewStates.Gone : ViewStates.Visible;

                var strokes = HoleScore.StrokeAllocation ?? 0;
                // Wording follows the count: 0 gives "0 strokes", 1 gives "1 stroke" and 3 gives
                // "3 strokes". A missing allocation counts as 0, and a negative one such as -1
                // takes the singular form.
                AllocatedStrokes.Text = strokes == 0 ? $"0 strokes" : strokes > 1 ? $"{strokes} strokes" : $"{strokes} stroke";
                AllocatedStrokes.Visibility = _shouldHideHandicapReferences ? ViewStates.Gone : ViewStates.Visible;
            }

            public void DisplayPickupOrNotAttemptedScore(bool isPickupOrNotAttempted)
            {
                if (isPickupOrNotAttempted)
                {
                    ScoreLayout.SetBackgroundResource(Resource.Drawable.pickup_button_background);
                }
                else
                {
                    // Resource id 0 removes the background set for a pickup.
                    ScoreLayout.SetBackgroundResource(0);
                }
            }

            public int PlayerNo { get; set; }
            public int EntryId { get; set; }
            /// <summary>
            /// The plus and minus handlers reset this to false.
            /// </summary>
            public bool Pickup { get; set; }

            public TextView NameText { get; private set; }
            public TextView PlayingHandicap { get; private set; }
            public TextView TeeText { get; private set; }
            public TextView AllocatedStrokes { get; private set; }
            public Button MinusButton { get; private set; }
            public Button PlusButton { get; private set; }
            public EditText ScoreField { get; private set; }
            public TextView StablefordPoints { get; private set; }
            public TextView OverallScores { get; private set; }
            public Button HoleOptionsButton { get; private set; }
            public FrameLayout ScoreLayout { get; private set; }
        }

        /// <summary>
        /// Handles every change to a row's score field, whether typed or set by code. A non-empty
        /// value is sent on through UpdateScore, and the pickup background and overall summary are
        /// then refreshed. The hole record itself is not written here; only the raised event
        /// carries the new value.
        /// </summary>
        private void OnScoreTextChanged(object sender, EventArgs args)
        {
            var viewHolder = sender as PlayerScoreEntryViewHolder;
            var player = _scorecard.GetPlayerByEntryId(viewHolder.ScoreEntry.ScoreEntryStageId);
            var holeScoreRec = player.Holes.Single(h => h.HoleIndex == _holeIndex);
            var context = viewHolder.ItemView.Context;

            var pickup = false;

            if (!string.IsNullOrEmpty(viewHolder.ScoreField.Text.ToString()))
            {
                // Pickup is detected by matching the localized pickup label exactly, and it is
                // sent on as the stored code -2.
                pickup = viewHolder.ScoreField.Text == viewHolder.ItemView.Context.GetString(Resource.String.pickup_button_label);
                var currentScore = !pickup ? viewHolder.ScoreField.Text : ((short)-2).ToString();
                // UpdateScore parses the text as a short, so the field is expected to hold either
                // a number or the pickup label at this point.
                UpdateScore(viewHolder, player.ScoreEntryStageId, false, currentScore);

                // A lone 1 keeps the keyboard open so a second digit can follow, as in 12. Any
                // other value that parses closes the keyboard.
                if (short.TryParse(viewHolder.ScoreField.Text, out var currentScoreValue) && currentScoreValue != 1)
                {
                    var inputManager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
                    inputManager.HideSoftInputFromWindow(viewHolder.ScoreField.WindowToken, HideSoftInputFlags.None);
                }
            }

            // Only a matched pickup label keeps the pickup background here; a typed 0, or an
            // emptied field, clears it.
            viewHolder.DisplayPickupOrNotAttemptedScore(pickup);

            // The summary is recomputed from the scorecard as it stands, and SetOverallScore keeps
            // the old text when nothing has been entered yet.
            var scoreSummary = ScorecardUtils.GetScoreSummaryForPlayer(_scorecard, player.ScoreEntryStageId);
            SetOverallScore(viewHolder, scoreSummary);
        }

        /// <summary>
        /// Steps the player's score down and writes it into the hole record. Setting the field text
        /// then fires TextChanged, so OnScoreTextChanged raises ScoreUpdated with the new value. An
        /// empty field or a pickup starts at par minus one; for example, par 4 gives 3.
        /// </summary>
        private void OnMinusButtonClicked(object sender, EventArgs args)
        {
            var viewHolder = sender as PlayerScoreEntryViewHolder;
            var player = _scorecard.GetPlayerByEntryId(viewHolder.ScoreEntry.ScoreEntryStageId);
            var holeScoreRec = player.Holes.Single(h => h.HoleIndex == _holeIndex);
            var context = viewHolder.ItemView.Context;

            // A missing par counts as 0, so an empty field on such a hole steps to -1.
            int par = (holeScoreRec?.Par).GetValueOrDefault();
            int strokeAlloc = holeScoreRec.StrokeAllocation.GetValueOrDefault();
            var scoreText = viewHolder.ScoreField.Text.ToString();
            if (string.IsNullOrEmpty(scoreText) || holeScoreRec.HoleScore == -2)
            {
                holeScoreRec.HoleScore = (short)--par;
            }
            else
            {
                var currentScore = short.Parse(scoreText);
                // A stored 0 jumps to par minus one instead of going below zero. For example, at
                // par 5 a score of 1 steps to 0, and the next press gives 4.
                currentScore = currentScore == 0 ? (short)--par : --currentScore;
                holeScoreRec.HoleScore = currentScore;
            }

            if(holeScoreRec.HoleScore != null)
            {
                // The result goes through the same cap as the plus button and large typed values.
                holeScoreRec.HoleScore = SetAdjustedScoreIfAboveMaximum(holeScoreRec.HoleScore);
            }        

            viewHolder.Pickup = false;
            viewHolder.ScoreField.Text = holeScoreRec.HoleScore == null ? string.Empty : holeScoreRec.HoleScore.ToString();
            var stablefordPoints = ScorecardUtils.TryGetStablefordPoints(holeScoreRec);

            // A null points value shows as empty text instead of a number.
            viewHolder.StablefordPoints.Text = stablefordPoints == null ? string.Empty : stablefordPoints.ToString();
            var scoreSummary = ScorecardUtils.GetScoreSummaryForPlayer(_scorecard, player.ScoreEntryStageId);
            SetOverallScore(viewHolder, scoreSummary);
        }

        /// <summary>
        /// Steps the score up and writes it into the hole record; the text change then raises
        /// ScoreUpdated through OnScoreTextChanged. An empty field or a pickup starts at par, so
        /// par 4 gives 4, and any other value adds one, so 4 becomes 5.
        /// </summary>
        private void OnPlusButtonClicked(object sender, EventArgs args)
        {
            var viewHolder = sender as PlayerScoreEntryViewHolder;
            var player = _scorecard.GetPlayerByEntryId(viewHolder.ScoreEntry.ScoreEntryStageId);
            var holeScoreRec = player.Holes.Single(h => h.HoleIndex == _holeIndex);
            var context = viewHolder.ItemView.Context;

            int par = (holeScoreRec?.Par).GetValueOrDefault();
            int strokeAlloc = holeScoreRec.StrokeAllocation.GetValueOrDefault();
            var scoreText = viewHolder.ScoreField.Text.ToString();
            if (string.IsNullOrEmpty(scoreText) || holeScoreRec.HoleScore == -2)
            {
                holeScoreRec.HoleScore = (short)par;
            }
            else
            {
                var currentScore = short.Parse(scoreText);
                currentScore++; 
                holeScoreRec.HoleScore = currentScore;
                holeScoreRec.HoleScore = currentScore;
            }

            // After this the score is never null, because the helper maps null to 0, so the field
            // text below is always a number.
            holeScoreRec.HoleScore = SetAdjustedScoreIfAboveMaximum(holeScoreRec.HoleScore);

            viewHolder.Pickup = false;
            viewHolder.ScoreField.Text = holeScoreRec.HoleScore.ToString();
            var stablefordPoints = ScorecardUtils.TryGetStablefordPoints(holeScoreRec);

            viewHolder.StablefordPoints.Text = stablefordPoints == null ? string.Empty : stablefordPoints.ToString();
            var scoreSummary = ScorecardUtils.GetScoreSummaryForPlayer(_scorecard, player.ScoreEntryStageId);
            SetOverallScore(viewHolder, scoreSummary);
        }

        /// <summary>
        /// The pickup flag compares the holder's bound hole score with 0. Before the first bind
        /// HoleScore is null, so the flag is false.
        /// </summary>
        private void OnHoleOptionsClicked(object sender, EventArgs args)
        {
            var viewHolder = sender as PlayerScoreEntryViewHolder;
            var player = _scorecard.GetPlayerByEntryId(viewHolder.ScoreEntry.ScoreEntryStageId);
            HoleOptionsClicked?.Invoke(sender, new ScoreUpdatedEventArgs(player.ScoreEntryStageId, _holeIndex, null, viewHolder.HoleScore?.HoleScore == 0));
        }

        /// <summary>
        /// Shared by player rows. When the summary reports no entered score, the text is left as it
        /// was, including any text from an earlier binding of a recycled holder.
        /// </summary>
        private void SetOverallScore(PlayerScoreEntryViewHolder viewHolder, PlayerScoreSummaryRec scoreSummary)
        {
            if (scoreSummary.LastEnteredScoreAtHoleNo == 0) return;

            viewHolder.OverallScores.Text = viewHolder.ItemView.Context.GetString(Resource.String.postgame_players_overalls_description_text, scoreSummary.TotalOverParText, scoreSummary.NumberOfHolesScored, scoreSummary.TotalStablefordPointsText);
        }

        /// <summary>
        /// Parses the score and raises ScoreUpdated for this hole. Values above 20 go through the
        /// cap first; exactly 20 does not. When the cap changes the field text, TextChanged fires
        /// again and OnScoreTextChanged runs once more with the capped value. The pickup code -2
        /// passes through unchanged.
        /// </summary>
        private void UpdateScore(object sender, int scoreEntryStageId, bool pickup, string score)
        {
            var currentScoreValue = short.Parse(score);
            if(currentScoreValue > 20)
            {
                currentScoreValue = SetAdjustedScoreIfAboveMaximum(currentScoreValue);
                var viewHolder = sender as PlayerScoreEntryViewHolder;
                if (viewHolder != null)
                {
                    viewHolder.ScoreField.Text = currentScoreValue.ToString();
                }
            }

            RaiseScoreUpdatedEvent(sender, scoreEntryStageId, pickup, currentScoreValue);
        }

        /// <summary>
        /// The sender is forwarded as given, which is the row's view holder for score changes.
        /// </summary>
        private void RaiseScoreUpdatedEvent(object sender, int scoreEntryStageId, bool pickup, short? score)
        {
            ScoreUpdated?.Invoke(sender, new ScoreUpdatedEventArgs(scoreEntryStageId, _holeIndex, score, pickup));
        }

        public event EventHandler<ScoreUpdatedEventArgs> ScoreUpdated;
        /// <summary>
        /// Builds one holder per view type and wires its handlers. Each lambda captures the holder
        /// itself and passes it as the sender, which the handlers cast back to reach the row and
        /// its ScoreEntry.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);

            if (viewType == ViewType.HeaderItem)
                return new HeaderViewHolder(inflater.Inflate(Resource.Layout.section_header, parent, false));

            if (viewType == ViewType.FooterItem)
                return new FooterViewHolder(inflater.Inflate(Resource.Layout.empty_hole_score_footer, parent, false));

            if (viewType == ViewType.PlayerItem)
            {
                // The primary entry supplies the holder's EntryId; the entry actually shown is set
                // again on every bind.
                var player = _scorecard.Entries.FirstOrDefault(p => p.IsPrimary);
                var holder = new PlayerScoreEntryViewHolder(inflater.Inflate(Resource.Layout.score_entry_item, parent, false), player.ScoreEntryStageId, _scorecard.IsWHSRatedCourse);
                holder.ScoreField.TextChanged += (s, e) => { OnScoreTextChanged(holder, e); };
                // After a plus or minus press on the primary row, adapter position 0 (section 0's
                // player row) is rebound with payload 1. Partner rows below get no such rebind.
                holder.PlusButton.Click += (s, e) => { OnPlusButtonClicked(holder, e); NotifyItemChanged(0, 1); };
                holder.MinusButton.Click += (s, e) => { OnMinusButtonClicked(holder, e); NotifyItemChanged(0, 1); };
                holder.HoleOptionsButton.Click += (s, e) => { OnHoleOptionsClicked(holder, e); };

                // The score field starts without focus and the plus button takes it.
                holder.ScoreField.ClearFocus();
                holder.PlusButton.RequestFocus();

                return holder;
            }
            if (viewType == ViewType.PlayingPartnerItem)
            {
                var player = _scorecard.Entries.FirstOrDefault(p => !p.IsPrimary);
                var holder = new PlayerScoreEntryViewHolder(inflater.Inflate(Resource.Layout.score_entry_item, parent, false), player.ScoreEntryStageId, _scorecard.IsWHSRatedCourse);
                holder.ScoreField.TextChanged += (s, e) => { OnScoreTextChanged(holder, e); };
                holder.PlusButton.Click += (s, e) => { OnPlusButtonClicked(holder, e); };
                holder.MinusButton.Click += (s, e) => { OnMinusButtonClicked(holder, e); };
                holder.HoleOptionsButton.Click += (s, e) => { OnHoleOptionsClicked(holder, e); };
                return holder;
            }
            if (viewType == ViewType.SideMatchItem)
            {
                // OnSidematchItemClick receives every CheckedChange of this row's radio group.
                return new SideMatchScoreViewHolder(inflater.Inflate(Resource.Layout.scoreboard_sidematch_filter_selector_item, parent, false), OnSidematchItemClick);
            }
            if (viewType == ViewType.StatsItem)
            {
                var player = _scorecard.Entries.FirstOrDefault(p => p.IsPrimary);
                var holder = new StatsInputViewHolder(inflater.Inflate(Resource.Layout.score_hole_stats_layout, parent, false), _holeIndex);
                // Pressing an unselected Hit sets the fairway to hit, and pressing it while
                // selected passes null, which clears hit, miss and the lie. Miss works the same
                // way with false.
                holder.FairwayHitButton.Click += (s, e) => { holder.SetFairwayHit(!holder.FairwayHitButton.Selected ? true : (bool?)null); RaiseScoreHoleStatUpdated(holder);  };
                holder.FairwayMissButton.Click += (s, e) => { holder.SetFairwayHit(!holder.FairwayMissButton.Selected ? false : (bool?)null); RaiseScoreHoleStatUpdated(holder); };
                // Each lie button passes its view Tag as the lie string, so the tags must match
                // the FairwayLie names that SetFairwayLie compares against.
                holder.FairwayLieLeftButton.Click += (s, e) => { OnFairwayLieSelected(holder, (string)((Button)s).Tag); RaiseScoreHoleStatUpdated(holder); };
                holder.FairwayLieCenterButton.Click += (s, e) => { OnFairwayLieSelected(holder, (string)((Button)s).Tag); RaiseScoreHoleStatUpdated(holder); };
                holder.FairwayLieRightButton.Click += (s, e) => { OnFairwayLieSelected(holder, (string)((Button)s).Tag); RaiseScoreHoleStatUpdated(holder); };
                // The club buttons only forward the click with the button as sender; they raise no
                // stat event and change no holder state.
                holder.FairwayClubUsedButton.Click += (s, e) => { FairwayGolfClubSelected?.Invoke(s, EventArgs.Empty); };
                holder.GreenHitButton.Click += (s, e) => { holder.SetGreenHit(!holder.GreenHitButton.Selected ? true : (bool?)null); RaiseScoreHoleStatUpdated(holder); };
                holder.GreenMissButton.Click += (s, e) => { holder.SetGreenHit(!holder.GreenMissButton.Selected ? false : (bool?)null); RaiseScoreHoleStatUpdated(holder); };
                // Left and right set the green's X lie, long and short its Y lie; each goes
                // through a toggle that clears the value when the same tag is pressed again.
                holder.GreenLieLeftButton.Click += (s, e) => { OnGreenXLieSelected(holder, (string)((Button)s).Tag); RaiseScoreHoleStatUpdated(holder); };
                holder.GreenLieRightButton.Click += (s, e) => { OnGreenXLieSelected(holder, (string)((Button)s).Tag); RaiseScoreHoleStatUpdated(holder); };
                holder.GreenLieLongButton.Click += (s, e) => { OnGreenYLieSelected(holder, (string)((Button)s).Tag); RaiseScoreHoleStatUpdated(holder); };
                holder.GreenLieShortButton.Click += (s, e) => { OnGreenYLieSelected(holder, (string)((Button)s).Tag); RaiseScoreHoleStatUpdated(holder); };
                holder.GreenClubUsedButton.Click += (s, e) => { GreenGolfClubSelected?.Invoke(s, EventArgs.Empty); };
                holder.PuttsEditText.ClearFocus();
                // Unparsable or empty text counts as 0. For example, 2 steps to 1, but 0 steps to
                // -1, which is stored as null and shown as "0". The warning then gets 0 for a null
                // count.
                holder.PuttsMinusButton.Click += (s, e) => 
                {
                    int.TryParse(holder.PuttsEditText.Text, out int putts);
                    holder.NumberOfPutts = --putts;
                    if (holder.NumberOfPutts < 0)
                    {
                        holder.NumberOfPutts = null;
                    }
                    holder.PuttsEditText.Text = holder.NumberOfPutts?.ToString() ?? "0";
                    RaiseScoreHoleStatUpdated(holder);
                    ShowWarningPutt(s, holder.NumberOfPutts.GetValueOrDefault());
                };

                // Starts from the parsed text, so an empty field goes to 1. The warning event
                // carries the new count.
                holder.PuttsPlusButton.Click += (s, e) => 
                {
                    int.TryParse(holder.PuttsEditText.Text, out int putts);
                    holder.NumberOfPutts = ++putts;
                    holder.PuttsEditText.Text = holder.NumberOfPutts?.ToString() ?? "0";
                    RaiseScoreHoleStatUpdated(holder);
                    ShowWarningPutt(s, holder.NumberOfPutts.GetValueOrDefault());
                };
                holder.BunkerShotsEditText.ClearFocus();
                // As with putts, stepping below zero stores null, but here a null count sets the
                // text to null instead of "0". For example, 1 gives 0, and the next press empties
                // the field.
                holder.BunkerShotsMinusButton.Click += (s, e) =>
                {
                    int.TryParse(holder.BunkerShotsEditText.Text, out int shots);
                    holder.NumberOfBunkerShots = --shots;
                    if (holder.NumberOfBunkerShots < 0)
                    {
                        holder.NumberOfBunkerShots = null;
                    }
                    holder.BunkerShotsEditText.Text = holder.NumberOfBunkerShots?.ToString();
                    RaiseScoreHoleStatUpdated(holder);
                };

                // An empty or unparsable field counts as 0, so the first press gives 1.
                holder.BunkerShotsPlusButton.Click += (s, e) =>
                {
                    int.TryParse(holder.BunkerShotsEditText.Text, out int shots);
                    holder.NumberOfBunkerShots = ++shots;
                    holder.BunkerShotsEditText.Text = holder.NumberOfBunkerShots?.ToString();
                    RaiseScoreHoleStatUpdated(holder);
                };

                holder.PenaltiesEditText.ClearFocus();
                // Same stepping as bunker shots: below zero stores null and empties the text.
                holder.PenaltiesMinusButton.Click += (s, e) =>
                {
                    int.TryParse(holder.PenaltiesEditText.Text, out int penalties);
                    holder.NumberOfPenalties = --penalties;
                    if (holder.NumberOfPenalties < 0)
                    {
                        holder.NumberOfPenalties = null;
                    }
                    holder.PenaltiesEditText.Text = holder.NumberOfPenalties?.ToString();
                    RaiseScoreHoleStatUpdated(holder);
                };

                holder.PenaltiesPlusButton.Click += (s, e) =>
                {
                    int.TryParse(holder.PenaltiesEditText.Text, out int penalties);
                    holder.NumberOfPenalties = ++penalties;
                    holder.PenaltiesEditText.Text = holder.NumberOfPenalties?.ToString();
                    RaiseScoreHoleStatUpdated(holder);
                };

                // Opens the help page whose address the current profile resolves, using
                // Xamarin.Essentials' Browser.
                holder.PlayerStatsDefinitionButton.Click += async (s, e) => 
                    await Browser.OpenAsync(BaseApp.Profile.ResolveLinkUrl(UrlName.HelpPlayerStatistics));

                return holder;
            }

            // EmptyItem and any unmatched type get a placeholder row. Its click handler is null,
            // so clicks do nothing.
            return new EmptyViewHolder(inflater.Inflate(Resource.Layout.empty_hole_score_placeholder_item, parent, false), null);
        }

        /// <summary>
        /// Looks up the primary entry's hole record for the current index and falls back to its
        /// lowest-indexed hole when there is no match. A null score is sent as 0.
        /// </summary>
        private void ShowWarningPutt(object s, int putt)
        {
            var holeScoreRec = _scorecard?.Entries?.FirstOrDefault(x => x.IsPrimary)?.Holes?.Where(h => h.HoleIndex == _holeIndex)?.FirstOrDefault();
            if(holeScoreRec is null)
            {
                holeScoreRec = _scorecard?.Entries?.FirstOrDefault(x => x.IsPrimary)?.Holes?.OrderBy(h => h.HoleIndex)?.FirstOrDefault();
            }
            short score = holeScoreRec.HoleScore.GetValueOrDefault();
            ShowWarningPuttEvent?.Invoke(s, new StatsEventArgs(score, putt));
        }

        /// <summary>
        /// Holds the text under the primary player row, filled in only for a hole marked not
        /// attempted.
        /// </summary>
        private class FooterViewHolder : RecyclerView.ViewHolder
        {
            public FooterViewHolder(View itemView) : base(itemView)
            {
                FooterText = itemView.FindViewById<TextView>(Resource.Id.empty_hole_score_textview);
            }

            public TextView FooterText { get;}
        }

        /// <summary>
        /// Omitting the mode switches to ScoreEntry, so a plain reload leaves stats mode. The hole
        /// index is kept.
        /// </summary>
        public void ReloadData(Core.Entities.Scorecards.Scorecard scorecard, ViewMode viewMode = ViewMode.ScoreEntry)
        {
            _scorecard = scorecard;
            _viewMode = viewMode;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Every row is rebound, because the section layout and view types depend on the mode.
        /// </summary>
        public void SetViewMode(ViewMode viewMode)
        {
            _viewMode = viewMode;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Section 0 always holds 2 rows: the player and the footer or empty slot. Section 1 holds
        /// an empty leading row, one per partner and one more when a side match is on. For example,
        /// 2 partners with a side match give 1 + 1 + 2 = 4. Any other section has no rows.
        /// </summary>
        public override int GetItemCountInSection(int section)
        {
            if (_viewMode == ViewMode.Stats)
            {
                return 1;
            }
            else
            {
                var result = 0;
                var isSideMatchOn = _scorecard.IsSideMatchOn.GetValueOrDefault();
                if (section == 0)
                {
                    return 2;
                }

                if (section == 1)
                {
                    result = 1;

                    if (isSideMatchOn)
                    {
                        result++;
                    }
                    result += _scorecard.GetPlayingPartnersCount();
                }

                return result;
            }
        }

        /// <summary>
        /// Chooses the type from section and position. Section 1 with 2 partners and a side match
        /// gives: position 0 empty, positions 1 and 2 partners, position 3 side match. Stats mode
        /// always yields StatsItem.
        /// </summary>
        public override int GetItemViewType(int section, int positionInSection)
        {
            if (_viewMode == ViewMode.Stats)
            {
                return ViewType.StatsItem;
            }

            // The leading row of every section after the first is an empty spacer.
            if (section != 0 && positionInSection == 0)
                return ViewType.EmptyItem;

            if (section == 0)
            {
                var playerScoreRec = _scorecard.GetEntryByPlayerNumber(0).Holes.FirstOrDefault(h => h.HoleIndex == _holeIndex);
                if (positionInSection == 0)
                {
                    return ViewType.PlayerItem;
                }
                else
                {
                    // The slot under the player becomes a footer only while player 0 has no score
                    // on this hole; once a score exists it is an empty row.
                    return playerScoreRec?.HoleScore == null ? ViewType.FooterItem : ViewType.EmptyItem;
                }
                
            }

            if (section == 1)
            {
                var isSideMatchOn = _scorecard.IsSideMatchOn.GetValueOrDefault();
                // The side-match row is always the last position, found by asking
                // GetItemCountInSection for the same section.
                if (positionInSection == (GetItemCountInSection(section) - 1) && isSideMatchOn)
                {
                    return ViewType.SideMatchItem;
                }
                return ViewType.PlayingPartnerItem;
            }
            if(section == 2)
            {
                return ViewType.SideMatchItem;
            }

            return ViewType.EmptyItem;
        }

        /// <summary>
        /// Recomputes the view type from the section position so it picks the same branch
        /// OnCreateViewHolder used, and the cast to that holder class holds.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            var (positionInSection, section) = GetPositionInSection(position);
            var viewType = GetItemViewType(section, positionInSection);

            if (viewType == ViewType.HeaderItem)
            {
                var headerHolder = (HeaderViewHolder)holder;
                // The side-match label is used for section 1 when there are no partners, and for
                // section 2; any other header keeps its layout text.
                if (section == 1 && !HasPlayingPartners || section == 2)
                {
                    headerHolder.HeaderText.Text = context.GetString(Resource.String.side_match_label);
                }
                return;
            }

            if (viewType == ViewType.FooterItem)
            {
                var footerHolder = (FooterViewHolder)holder;
                // Player 0 is checked for this hole; when it is not marked as not attempted, the
                // footer text is cleared.
                var isHoleNotAttempted = ScorecardUtils.IsHoleNotAttempted(_scorecard, 0, _holeIndex);
                footerHolder.FooterText.Text = isHoleNotAttempted ? context.GetString(Resource.String.hole_not_attempted_text) : null;
                return;
            }

            if (viewType == ViewType.PlayerItem)
            {
                // The primary row shows Entries[0] and sets it as the holder's ScoreEntry, which
                // the plus, minus and text handlers use from then on.
                var player = _scorecard.Entries[0];
                var holeScore = player.Holes.Single(h => h.HoleIndex == _holeIndex);
                var scoreSummary = ScorecardUtils.GetScoreSummaryForPlayer(_scorecard, player.ScoreEntryStageId);
                var playerHolder = (PlayerScoreEntryViewHolder)holder;
                playerHolder.ScoreEntry = player;
                playerHolder.SetHoleScore(holeScore, ScorecardUtils.ShouldHideHandicapReferences(_scorecard, holeScore));
                SetOverallScore(playerHolder, scoreSummary);
                return;
            }

            if (viewType == ViewType.PlayingPartnerItem)
            {
                // A partner's position in the section is its player number, so position 1 shows
                // player 1; position 0 is the spacer.
                var player = _scorecard.GetEntryByPlayerNumber(positionInSection);
                var holeScore = player.Holes.Single(h => h.HoleIndex == _holeIndex);
                var scoreSummary = ScorecardUtils.GetScoreSummaryForPlayer(_scorecard, player.ScoreEntryStageId);
                var playerHolder = (PlayerScoreEntryViewHolder)holder;
                playerHolder.ScoreEntry = player;
                playerHolder.SetHoleScore(holeScore, ScorecardUtils.ShouldHideHandicapReferences(_scorecard, holeScore));
                SetOverallScore(playerHolder, scoreSummary);
                return;
            }

            if (viewType == ViewType.SideMatchItem)
            {
                var sideMatchHolder = (SideMatchScoreViewHolder)holder;
                var matchScore = _scorecard.GetSideMatch().MatchScores.FirstOrDefault(s => s.HoleIndex == _holeIndex);
                if (matchScore != null)
                {
                    // Checking a radio raises CheckedChange, which runs OnSidematchItemClick. So
                    // binding a stored result also rewrites SideMatchJSON and raises
                    // SidematchScoreUpdated. A hole with no stored result clears the radio.
                    switch (matchScore.Score)
                    {
                        case 0:
                            sideMatchHolder.MatchScoreRadio.Check(Resource.Id.all_square_radio);
                            break;
                        case 1:
                            sideMatchHolder.MatchScoreRadio.Check(Resource.Id.one_up_radio);
                            break;
                        case -1:
                            sideMatchHolder.MatchScoreRadio.Check(Resource.Id.two_up_radio);
                            break;
                    }
                }
                else
                {
                    sideMatchHolder.MatchScoreRadio.ClearCheck();
                }

                var matchScores = _scorecard.GetOverallMatchScores();
                // Same text rule as OnSidematchItemClick: 0 is square, a positive total is "x up"
                // and a negative one is "x down" with the sign removed.
                sideMatchHolder.MatchStatusText.Text = matchScores == 0 ? context.GetString(Resource.String.players_square) : matchScores > 0 ? context.GetString(Resource.String.players_x_up, matchScores) : context.GetString(Resource.String.player_x_down, matchScores.ToString().Replace("-", ""));
                return;
            }

            // Fills the single stats row for the primary player. Setting values in code raises no
            // ScoreHoleStatUpdated, because only the click lambdas call RaiseScoreHoleStatUpdated.
            if (viewType == ViewType.StatsItem)
            {
                var player = _scorecard.Entries[0];
                var scoreSummary = ScorecardUtils.GetScoreSummaryForPlayer(_scorecard, player.ScoreEntryStageId);
                var holeScoreHoleIndex = _holeIndex;
                // On a back-nine course an index below 10 is moved up by nine to find the hole
                // record, so 3 reads hole index 12. The stat record uses ScorecardUtils' own index
                // mapping, and the holder keeps the unshifted index.
                if (_scorecard.Club.Course.Marker.IsBack9Course.GetValueOrDefault() && _holeIndex < 10)
                {
                    holeScoreHoleIndex = _holeIndex + 9;
                }

                var statsHolder = (StatsInputViewHolder)holder;
                statsHolder.HoleIndex = _holeIndex;
                var holeScore = _scorecard.GetEntryByPlayerNumber(0).Holes.Single(h => h.HoleIndex == holeScoreHoleIndex);
                var holeStatIndex = ScorecardUtils.GetHoleStatHoleIndexProperly(_holeIndex, _scorecard);
                var scoreHoleStat = ScorecardUtils.GetScoreHoleStatByHoleIndex(_scorecard, holeStatIndex);

                // Each label is one glyph drawn by a span using the Material Icons typeface. The
                // same spannable text is reused for the matching fairway and green buttons.
                var hitIcon = new SpannableString("\uE5CA");
                hitIcon.SetSpan(new MaterialIconsTypefaceSpan(context), 0, 1, SpanTypes.ExclusiveExclusive);
                var missIcon = new SpannableString("\uE5CD");
                missIcon.SetSpan(new MaterialIconsTypefaceSpan(context), 0, 1, SpanTypes.ExclusiveExclusive);
                statsHolder.FairwayHitButton.SetText(hitIcon, TextView.BufferType.Spannable);
                statsHolder.FairwayMissButton.SetText(missIcon, TextView.BufferType.Spannable);
                statsHolder.GreenHitButton.SetText(hitIcon, TextView.BufferType.Spannable);
                statsHolder.GreenMissButton.SetText(missIcon, TextView.BufferType.Spannable);

                var leftIcon = new SpannableString("\uF1E6");
                leftIcon.SetSpan(new MaterialIconsTypefaceSpan(context), 0, 1, SpanTypes.ExclusiveExclusive);
                var rightIcon = new SpannableString("\uF1DF");
                rightIcon.SetSpan(new MaterialIconsTypefaceSpan(context), 0, 1, SpanTypes.ExclusiveExclusive);
                var centerIcon = new SpannableString("\uE57B");
                centerIcon.SetSpan(new MaterialIconsTypefaceSpan(context), 0, 1, SpanTypes.ExclusiveExclusive);
                statsHolder.FairwayLieLeftButton.SetText(leftIcon, TextView.BufferType.Spannable);
                statsHolder.FairwayLieCenterButton.SetText(centerIcon, TextView.BufferType.Spannable);
                statsHolder.FairwayLieRightButton.SetText(rightIcon, TextView.BufferType.Spannable);
                statsHolder.GreenLieLeftButton.SetText(leftIcon, TextView.BufferType.Spannable);
                statsHolder.GreenLieRightButton.SetText(rightIcon, TextView.BufferType.Spannable);

                // SetDetails restores the hit state before the lies and clubs, whose enabled state
                // depends on it. EnableFairwayOption runs last so that on par 3 it overrides the
                // Enabled values SetDetails gave the fairway hit and miss buttons, hiding all
                // fairway controls; par above 3 shows them.
                statsHolder.SetDetails(scoreHoleStat);
                statsHolder.SetScoreHeader(player, holeScore);
                statsHolder.SetOverallScore(statsHolder, scoreSummary);
                statsHolder.EnableFairwayOption(holeScore.Par > 3);
            }
        }

        /// <summary>
        /// Wraps the side-match radio group and status text; every checked change, including one
        /// made in code, goes to the handler with this holder and index 0.
        /// </summary>
        private class SideMatchScoreViewHolder : RecyclerView.ViewHolder
        {
            public SideMatchScoreViewHolder(View itemView, Action<RecyclerView.ViewHolder, int, int> handler) : base(itemView)
            {
                MatchScoreRadio = itemView.FindViewById<RadioGroup>(Resource.Id.match_score_radio);
                MatchScoreRadio.CheckedChange += (sender, e) => { handler(this, e.CheckedId, 0); };
                MatchStatusText = itemView.FindViewById<TextView>(Resource.Id.match_status_text);
            }

            public RadioGroup MatchScoreRadio { get; private set; }
            public TextView MatchStatusText { get; private set; }
        }

        /// <summary>
        /// The click handler runs only while the holder still has an adapter position.
        /// </summary>
        private class EmptyViewHolder : RecyclerView.ViewHolder
        {
            public EmptyViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler?.Invoke(AdapterPosition); };
            }
        }

        /// <summary>
        /// Distinct ids returned by GetItemViewType and matched in OnCreateViewHolder and
        /// OnBindViewHolder; the three must stay in step.
        /// </summary>
        internal static class ViewType
        {
            internal const int PlayerItem = 0;
            internal const int PlayingPartnerItem = 1;
            internal const int SideMatchItem = 2;
            internal const int HeaderItem = 3;
            internal const int FooterItem = 4;
            internal const int EmptyItem = 5;
            internal const int StatsItem = 6;
        }

        /// <summary>
        /// Only Stats changes the layout in this adapter; Undefined, HoleInfo and ScoreEntry all
        /// give the score-entry rows.
        /// </summary>
        public enum ViewMode
        {
            Undefined,
            HoleInfo,
            ScoreEntry,
            Stats
        }
        /// <summary>
        /// Raised with the club button as sender; the adapter keeps no club state for it.
        /// </summary>
        public EventHandler<EventArgs> FairwayGolfClubSelected;
        public EventHandler<EventArgs> GreenGolfClubSelected;

        public void SuppressStatsUpdatedEvent(bool flag)
        {
            _suppressStatsUpdatedEvent = flag;
        }

        /// <summary>
        /// Builds a fresh HoleStat from the holder's current selections and counts, with the
        /// holder's unshifted hole index, and raises it with the adapter as sender. The cast comes
        /// before the suppression check, so the argument must be a stats holder even while events
        /// are suppressed.
        /// </summary>
        public void RaiseScoreHoleStatUpdated(object viewHolder)
        {
            var holder = (StatsInputViewHolder)viewHolder;

            if (_suppressStatsUpdatedEvent)
            {
                return;
            }

            ScoreHoleStatUpdated?.Invoke(this, new ScoreHoleStatEventArgs()
            {
                HoleStat = new HoleStat()
                {
                    HoleIndex = holder.HoleIndex,
                    FairwayClub = holder.SelectedFairwayClubUsed,
                    FairwayGolferEquipmentUID = holder.SelectedFairwayEquipmentId,
                    FairwayHit = holder.SelectedFairwayHit,
                    FairwayLie = holder.SelectedFairwayLie,
                    GreenHit = holder.SelectedGreenHit,
                    GreenX = holder.SelectedGreenX,
                    GreenY = holder.SelectedGreenY,
                    GreenClub = holder.SelectedGreenClubUsed,
                    GreenGolferEquipmentUID = holder.SelectedGreenEquipmentId,
                    Putts = holder.NumberOfPutts,
                    BunkerShots = holder.NumberOfBunkerShots,
                    Penalties = holder.NumberOfPenalties
                }
            });
        }
        public EventHandler<ScoreHoleStatEventArgs> ScoreHoleStatUpdated;

        /// <summary>
        /// Pressing the lie that is already selected clears it, and any other tag replaces it. For
        /// example, Left and then Left again gives null.
        /// </summary>
        public void OnFairwayLieSelected(object sender, string lie)
        {
            var holder = (StatsInputViewHolder)sender;
            var selectedLie = holder.SelectedFairwayLie == lie ? null : lie;
            holder.SetFairwayLie(selectedLie);
        }

        /// <summary>
        /// Same toggle for the green's left or right lie.
        /// </summary>
        public void OnGreenXLieSelected(object sender, string lie)
        {
            var holder = (StatsInputViewHolder)sender;
            var selectedLie = holder.SelectedGreenX == lie ? null : lie;
            holder.SetGreenX(selectedLie);
        }

        /// <summary>
        /// Same toggle for the green's long or short lie.
        /// </summary>
        public void OnGreenYLieSelected(object sender, string lie)
        {
            var holder = (StatsInputViewHolder)sender;
            var selectedLie = holder.SelectedGreenY == lie ? null : lie;
            holder.SetGreenY(selectedLie);
        }


        /// <summary>
        /// Keeps the selected stats in its own properties and mirrors them onto the buttons through
        /// SetButtonState. The adapter's click lambdas change these properties and then read them
        /// all back in RaiseScoreHoleStatUpdated. Fairway and green each have a three-state hit
        /// value: null for unset, true for hit and false for miss. Lie buttons are enabled only on
        /// a miss.
        /// </summary>
        private class StatsInputViewHolder : RecyclerView.ViewHolder
        {
            public StatsInputViewHolder(View itemView, int holeIndex) : base(itemView)
            {
                HoleIndex = holeIndex;

                FairwayLabel = itemView.FindViewById<TextView>(Resource.Id.fairway_label);
                FairwayHitButton = itemView.FindViewById<Button>(Resource.Id.hit_button);
                FairwayMissButton = itemView.FindViewById<Button>(Resource.Id.miss_button);
                FairwayLieLeftButton = itemView.FindViewById<Button>(Resource.Id.fairway_lie_left_button);
                FairwayLieCenterButton = itemView.FindViewById<Button>(Resource.Id.fairway_lie_center_button);
                FairwayLieRightButton = itemView.FindViewById<Button>(Resource.Id.fairway_lie_right_button);
                FairwayClubUsedButton = itemView.FindViewById<Button>(Resource.Id.fairway_club_used_button);

                GreenHitButton = itemView.FindViewById<Button>(Resource.Id.green_hit_button);
                GreenMissButton = itemView.FindViewById<Button>(Resource.Id.green_miss_button);
                GreenLieLeftButton = itemView.FindViewById<Button>(Resource.Id.green_lie_left_button);
                GreenLieRightButton = itemView.FindViewById<Button>(Resource.Id.green_lie_right_button);
                GreenLieLongButton = itemView.FindViewById<Button>(Resource.Id.green_lie_long_button);
                GreenLieShortButton = itemView.FindViewById<Button>(Resource.Id.green_lie_short_button);
                GreenClubUsedButton = itemView.FindViewById<Button>(Resource.Id.green_club_used_button);

                PuttsMinusButton = itemView.FindViewById<Button>(Resource.Id.putt_minus_button);
                PuttsEditText = itemView.FindViewById<EditText>(Resource.Id.putts_edittext);
                PuttsPlusButton = itemView.FindViewById<Button>(Resource.Id.putt_plus_button);

                BunkerShotsMinusButton = itemView.FindViewById<Button>(Resource.Id.bunker_shots_minus_button);
                BunkerShotsEditText = itemView.FindViewById<EditText>(Resource.Id.bunker_shots_edittext);
                BunkerShotsPlusButton = itemView.FindViewById<Button>(Resource.Id.bunker_shots_plus_button);

                PenaltiesMinusButton = itemView.FindViewById<Button>(Resource.Id.penalties_minus_button);
                PenaltiesEditText = itemView.FindViewById<EditText>(Resource.Id.penalties_edittext);
                PenaltiesPlusButton = itemView.FindViewById<Button>(Resource.Id.penalties_plus_button);

                PlayerStatsDefinitionButton = itemView.FindViewById<Button>(Resource.Id.score_details_stat_bubble);

                // These header views use the same ids as the score-entry row layout.
                NameLabel = itemView.FindViewById<TextView>(Resource.Id.name_text);
                ScoreLabel = itemView.FindViewById<EditText>(Resource.Id.score_field);
                StablefordLabel = itemView.FindViewById<TextView>(Resource.Id.stableford_points_text);
                ScoreDescriptionLabel = itemView.FindViewById<TextView>(Resource.Id.overall_scores_text);
            }

            /// <summary>
            /// Loads a stored stat into the holder and buttons. Null counts are shown as "0" while
            /// the count properties stay null.
            /// </summary>
            public void SetDetails(ScoreHoleStat scoreHoleStat)
            {
                SetFairwayHit(scoreHoleStat.FairwayHit);
                SetFairwayLie(scoreHoleStat.FairwayLie);
                SetFairwayClubUsed(scoreHoleStat);

                SetGreenHit(scoreHoleStat.GreenHit);
                SetGreenX(scoreHoleStat.GreenX);
                SetGreenY(scoreHoleStat.GreenY);
                SetGreenClubUsed(scoreHoleStat);

                NumberOfPutts = scoreHoleStat.Putts;
                PuttsEditText.Text = NumberOfPutts != null ? scoreHoleStat.Putts.ToString() : "0";

                NumberOfBunkerShots = scoreHoleStat.BunkerShots;
                BunkerShotsEditText.Text = NumberOfBunkerShots != null ? scoreHoleStat.BunkerShots.ToString() : "0";

                NumberOfPenalties = scoreHoleStat.Penalties;
                PenaltiesEditText.Text = NumberOfPenalties != null ? scoreHoleStat.Penalties.ToString() : "0";
            }

            /// <summary>
            /// Uses the same display rule as the score row: -2 shows the pickup label and null
            /// shows empty text.
            /// </summary>
            public void SetScoreHeader(Scorecard.ScoreEntryRec scoreEntry, Scorecard.ScoreEntryRec.HoleScoreRec holeScore)
            {
                NameLabel.Text = scoreEntry.PlayerName;
                ScoreLabel.Text = holeScore.HoleScore != null ? holeScore.HoleScore != -2 ? holeScore.HoleScore.ToString() : ItemView.Context.GetString(Resource.String.pickup_button_label) : string.Empty;
                var stablefordValue = holeScore.TryGetStablefordPoints();
                StablefordLabel.Text = stablefordValue.ToString();
            }

            /// <summary>
            /// Leaves the description unchanged while no score has been entered; the context comes
            /// from the holder passed in.
            /// </summary>
            public void SetOverallScore(StatsInputViewHolder viewHolder, PlayerScoreSummaryRec scoreSummary)
            {
                if (scoreSummary.LastEnteredScoreAtHoleNo == 0) return;

                ScoreDescriptionLabel.Text = viewHolder.ItemView.Context.GetString(Resource.String.postgame_players_overalls_description_text, scoreSummary.TotalOverParText, scoreSummary.NumberOfHolesScored, scoreSummary.TotalStablefordPointsText);
            }


            /// <summary>
            /// Enables only the hit and miss buttons, but shows or hides all seven fairway views
            /// together through one chained assignment.
            /// </summary>
            public void EnableFairwayOption(bool flag)
            {
                FairwayHitButton.Enabled = FairwayMissButton.Enabled = flag;
                FairwayLieLeftButton.Visibility =
                FairwayLieCenterButton.Visibility =
                FairwayLieRightButton.Visibility =
                FairwayHitButton.Visibility =
                FairwayMissButton.Visibility =
                FairwayLabel.Visibility =
                FairwayClubUsedButton.Visibility =
                    flag == true ? ViewStates.Visible : ViewStates.Gone;
            }

            /// <summary>
            /// Stores the hit state and updates the two buttons. A hit makes the lie buttons
            /// unselected and disabled, and a miss enables them.
            /// </summary>
            public void SetFairwayHit(bool? hit)
            {
                SelectedFairwayHit = hit;
                if (SelectedFairwayHit == null)
                {
                    FairwayHitButton.Selected = false;
                    FairwayMissButton.Selected = false;
                    // The helper enables the lie buttons for null, and SetFairwayLie(null) right
                    // after disables them again and clears the lie, so this order leaves them
                    // cleared and disabled.
                    SetFairwayLieButtonStates();
                    SetFairwayLie(null);
                }
                else
                {
                    SetButtonState(FairwayHitButton, SelectedFairwayHit.GetValueOrDefault(), true);
                    SetButtonState(FairwayMissButton, !SelectedFairwayHit.GetValueOrDefault(), true);
                    // On a hit the lie buttons are disabled and unselected, but SelectedFairwayLie
                    // itself is left as it was.
                    SetFairwayLieButtonStates();
                }
            }

            /// <summary>
            /// Marks the button whose FairwayLie name equals the tag; the buttons are enabled only
            /// while the fairway is a miss.
            /// </summary>
            public void SetFairwayLie(string tag)
            {
                SelectedFairwayLie = tag;
                SetButtonState(FairwayLieLeftButton, SelectedFairwayLie == FairwayLie.Left.ToString(), SelectedFairwayHit == false);
                SetButtonState(FairwayLieCenterButton, SelectedFairwayLie == FairwayLie.Center.ToString(), SelectedFairwayHit == false);
                SetButtonState(FairwayLieRightButton, SelectedFairwayLie == FairwayLie.Right.ToString(), SelectedFairwayHit == false);

            }

            /// <summary>
            /// The club button is never shown selected; it is disabled only while the hit state is
            /// unset. For a miss, or for unset, the lie buttons reflect the stored lie; for a hit
            /// they are cleared and disabled.
            /// </summary>
            private void SetFairwayLieButtonStates()
            {
                if (SelectedFairwayHit == null)
                {
                    SetButtonState(FairwayClubUsedButton, false, false);
                    SetButtonState(FairwayLieLeftButton, SelectedFairwayLie == FairwayLie.Left.ToString(), true);
                    SetButtonState(FairwayLieCenterButton, SelectedFairwayLie == FairwayLie.Center.ToString(), true);
                    SetButtonState(FairwayLieRightButton, SelectedFairwayLie == FairwayLie.Right.ToString(), true);

                }
                else if (SelectedFairwayHit == false)
                { 
                    SetButtonState(FairwayClubUsedButton, false, true);
                    SetButtonState(FairwayLieLeftButton, SelectedFairwayLie == FairwayLie.Left.ToString(), true);
                    SetButtonState(FairwayLieCenterButton, SelectedFairwayLie == FairwayLie.Center.ToString(), true);
                    SetButtonState(FairwayLieRightButton, SelectedFairwayLie == FairwayLie.Right.ToString(), true);
                }
                else
                {
                    SetButtonState(FairwayClubUsedButton, false, true);
                    SetButtonState(FairwayLieLeftButton, false, false);
                    SetButtonState(FairwayLieRightButton, false, false);
                    SetButtonState(FairwayLieCenterButton, false, false);
                }
            }

            /// <summary>
            /// An empty club name is stored as null and shows the "none" label. The equipment id is
            /// copied as stored even when the name is empty.
            /// </summary>
            public void SetFairwayClubUsed(ScoreHoleStat club)
            {
                var hasClubUsed = !string.IsNullOrEmpty(club.FairwayClub);
                SelectedFairwayClubUsed = hasClubUsed ? club.FairwayClub : null;
                SelectedFairwayEquipmentId = club.FairwayGolferEquipmentUID;
                FairwayClubUsedButton.Text = hasClubUsed ? SelectedFairwayClubUsed : ItemView.Context.GetString(Resource.String.none_label);

                SetButtonState(FairwayClubUsedButton, false, SelectedFairwayHit != null);

            }

            /// <summary>
            /// Mirrors SetFairwayHit for the green; clearing the hit also clears both the X and Y
            /// lies.
            /// </summary>
            public void SetGreenHit(bool? hit)
            {
                SelectedGreenHit = hit;
                if (SelectedGreenHit == null)
                {
                    GreenHitButton.Selected = false;
                    GreenMissButton.Selected = false;
                    SetGreenButtonStates();
                    SetGreenX(null);
                    SetGreenY(null);
                }
                else
                {
                    SetButtonState(GreenHitButton, SelectedGreenHit.GetValueOrDefault(), true);
                    SetButtonState(GreenMissButton, !SelectedGreenHit.GetValueOrDefault(), true);
                    SetGreenButtonStates();
                }
            }

            /// <summary>
            /// Same three cases as the fairway, except that a hit also clears the X and Y lies.
            /// </summary>
            private void SetGreenButtonStates()
            {
                if (SelectedGreenHit == null)
                {
                    SetButtonState(GreenClubUsedButton, false, false);
                    SetButtonState(GreenLieLeftButton, SelectedGreenX == GreenXLie.Left.ToString(), true);
                    SetButtonState(GreenLieRightButton, SelectedGreenX == GreenXLie.Right.ToString(), true);
                    SetButtonState(GreenLieLongButton, SelectedGreenY == GreenYLie.Long.ToString(), true);
                    SetButtonState(GreenLieShortButton, SelectedGreenY == GreenYLie.Short.ToString(), true);
                }
                else if (SelectedGreenHit == false)
                {
                    SetButtonState(GreenClubUsedButton, false, true);
                    SetButtonState(GreenLieLeftButton, SelectedGreenX == GreenXLie.Left.ToString(), true);
                    SetButtonState(GreenLieRightButton, SelectedGreenX == GreenXLie.Right.ToString(), true);
                    SetButtonState(GreenLieLongButton, SelectedGreenY == GreenYLie.Long.ToString(), true);
                    SetButtonState(GreenLieShortButton, SelectedGreenY == GreenYLie.Short.ToString(), true);
                }
                else
                {
                    SetButtonState(GreenClubUsedButton, false, true);
                    SetButtonState(GreenLieLeftButton, false, false);
                    SetButtonState(GreenLieRightButton, false, false);
                    SetButtonState(GreenLieLongButton, false, false);
                    SetButtonState(GreenLieShortButton, false, false);
                    SetGreenX(null);
                    SetGreenY(null);
                }
            }

            /// <summary>
            /// Picking Left or Right also unselects the Long and Short buttons, but only the
            /// buttons change; SelectedGreenY keeps its value. For example, Long and then Left
            /// leaves SelectedGreenY at Long.
            /// </summary>
            public void SetGreenX(string selected)
            {
                SelectedGreenX = selected;
                SetButtonState(GreenLieLeftButton, SelectedGreenX == GreenXLie.Left.ToString(), SelectedGreenHit == false);
                SetButtonState(GreenLieRightButton, SelectedGreenX == GreenXLie.Right.ToString(), SelectedGreenHit == false);

                if(SelectedGreenX == GreenXLie.Left.ToString() || SelectedGreenX == GreenXLie.Right.ToString())
                {
                    SetButtonState(GreenLieLongButton, false, SelectedGreenHit == false);
                    SetButtonState(GreenLieShortButton, false, SelectedGreenHit == false);
                }
            }

            /// <summary>
            /// The mirror of SetGreenX: Long or Short unselects the Left and Right buttons and
            /// leaves SelectedGreenX as it is.
            /// </summary>
            public void SetGreenY(string selected)
            {
                SelectedGreenY = selected;
                SetButtonState(GreenLieLongButton, SelectedGreenY == GreenYLie.Long.ToString(), SelectedGreenHit == false);
                SetButtonState(GreenLieShortButton, SelectedGreenY == GreenYLie.Short.ToString(), SelectedGreenHit == false);

                if(SelectedGreenY == GreenYLie.Long.ToString() || SelectedGreenY == GreenYLie.Short.ToString())
                {
                    SetButtonState(GreenLieLeftButton, false, SelectedGreenHit == false);
                    SetButtonState(GreenLieRightButton, false, SelectedGreenHit == false);
                }
            }

            /// <summary>
            /// Same rule as the fairway club: an empty name becomes null with the "none" label, and
            /// the button is enabled once a green hit state is set.
            /// </summary>
            public void SetGreenClubUsed(ScoreHoleStat club)
            {
                var hasClubUsed = !string.IsNullOrEmpty(club.GreenClub);
                SelectedGreenClubUsed = hasClubUsed ? club.GreenClub : null;
                SelectedGreenEquipmentId = club.GreenGolferEquipmentUID;
                GreenClubUsedButton.Text = hasClubUsed ? SelectedGreenClubUsed: ItemView.Context.GetString(Resource.String.none_label);

                SetButtonState(GreenClubUsedButton, false, SelectedGreenHit != null);
            }

            /// <summary>
            /// The enabled state is set first. A selected button is drawn bold and an unselected
            /// one in the default typeface, so the bold text is the only visual cue these methods
            /// apply.
            /// </summary>
            private void SetButtonState(Button button, bool selected, bool enabled = true)
            {
                button.Enabled = enabled;
                button.Selected = selected;
                if (button.Selected)
                {
                    button.SetTypeface(Typeface.DefaultBold, TypefaceStyle.Bold);
                }
                else
                {
                    button.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                }
            }

            public ScoreHoleStat ScoreHoleStat { get; set; }
            /// <summary>
            /// Set from the adapter's unshifted hole index and sent as HoleStat.HoleIndex.
            /// </summary>
            public int HoleIndex { get; set; }

            /// <summary>
            /// Null means unset, true means hit and false means miss; the green value follows the
            /// same rule.
            /// </summary>
            public bool? SelectedFairwayHit { get; set; }
            /// <summary>
            /// Holds a button Tag string compared with FairwayLie names; the green X and Y values
            /// do the same with GreenXLie and GreenYLie.
            /// </summary>
            public string SelectedFairwayLie { get; set; }
            public string SelectedFairwayClubUsed { get; set; }
            public Guid? SelectedFairwayEquipmentId { get; set; }

            public bool? SelectedGreenHit { get; set; }
            public string SelectedGreenX { get; set; }
            public string SelectedGreenY { get; set; }
            public string SelectedGreenClubUsed { get; set; }
            public Guid? SelectedGreenEquipmentId { get; set; }

            /// <summary>
            /// Null means no count; the plus and minus lambdas store null when a count would go
            /// below zero.
            /// </summary>
            public int? NumberOfPutts { get; set; }
            public int? NumberOfBunkerShots { get; set; }
            public int? NumberOfPenalties { get; set; }
            public Button FairwayHitButton { get; private set; }
            public Button FairwayMissButton { get; private set; }
            public Button FairwayLieLeftButton { get; private set; }
            public Button FairwayLieCenterButton { get; private set; }
            public Button FairwayLieRightButton { get; private set; }
            public Button FairwayClubUsedButton { get; private set; }

            public Button GreenHitButton { get; private set; }
            public Button GreenMissButton { get; private set; }
            public Button GreenLieLeftButton { get; private set; }
            public Button GreenLieRightButton { get; private set; }
            public Button GreenLieLongButton { get; private set; }
            public Button GreenLieShortButton { get; private set; }
            public Button GreenClubUsedButton { get; private set; }

            public Button PuttsMinusButton { get; private set; }
            public EditText PuttsEditText { get; private set; }
            public Button PuttsPlusButton { get; private set; }

            public Button BunkerShotsMinusButton { get; private set; }
            public EditText BunkerShotsEditText { get; private set; }
            public Button BunkerShotsPlusButton { get; private set; }

            public Button PenaltiesMinusButton { get; private set; }
            public EditText PenaltiesEditText { get; private set; }
            public Button PenaltiesPlusButton { get; private set; }

            public TextView FairwayLabel { get; private set; }
            public TextView NameLabel { get; private set; }
            public EditText ScoreLabel { get; private set; }
            public TextView StablefordLabel { get; private set; }
            public TextView ScoreDescriptionLabel { get; private set; }


            public Button PlayerStatsDefinitionButton {  get; private set; } 

        }
    }
}
