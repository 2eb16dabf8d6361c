/*
 * Feeds a two-section RecyclerView that shows one golf scorecard and its comment thread. Section 0
 * starts with a header row. For the main score, and for an optional parent score, it then shows a
 * date and rating row, one row per hole, and a subtotal row after each full block of nine holes. A
 * footer with combined totals closes the section. Section 1 holds a comment header with an input
 * box, followed by one row per comment. SetScore must run before any count or bind, since both
 * read _score and the date-sorted _comments copy. Add, edit and delete actions come back from the
 * view holders as callbacks and leave the adapter as events.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Preferences;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics.Drawable;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Bumptech.Glide;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Resource.Bitmap;
using Bumptech.Glide.Request;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile.DroidConfiguration;
using SolsaVia.MyGolf.Mobile.Utils;
using Macaron.Utilities;
using Macaron.Widgets;
using SolsaVia.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ActivityStyleUtil = SolsaVia.MyGolf.Mobile.Utils.StyleUtil;

namespace SolsaVia.MyGolf.Mobile.UI.Scores
{
    /// <summary>
    /// Row positions are split into sections by the SectionedAdapter base. Section 0 is the
    /// scorecard table and section 1 is the comment thread.
    /// </summary>
    public class ScorecardAdapter : SectionedAdapter
    {
        /// <summary>
        /// View type identifiers returned by GetItemViewType and switched on in OnCreateViewHolder
        /// and OnBindViewHolder. Each value must stay distinct, because OnCreateViewHolder treats
        /// any value it does not match as the comment header.
        /// </summary>
        private const int CommentHeaderViewType = 5;
        private const int CommentViewType = 6;
        private const int ScoreDateViewType = 2;
        private const int ScoreFooterViewType = 1;
        private const int ScoreHeaderViewType = 0;
        private const int ScoreHoleViewType = 3;
        private const int ScoreSumViewType = 4;
        /// <summary>
        /// Number of holes per block. A subtotal row follows each full block. The position
        /// arithmetic in GetViewTypeAndIndexedScore uses the literal 10 for a block plus its
        /// subtotal row, so both must change together.
        /// </summary>
        private const int HoleSectionRowCount = 9;

        /// <summary>
        /// Copy of _score.Comments sorted oldest first. It is rebuilt by SetScore and
        /// NotifyCommentsChanged, and indexed by comment row position minus one.
        /// </summary>
        private IList<Comment> _comments;
        /// <summary>
        /// Glide request manager, created lazily from the context of the first bound row that loads
        /// a picture, then reused for all later rows.
        /// </summary>
        private RequestManager _glideRequestManager;
        /// <summary>
        /// Optional second score shown below the main one. It may be null, and every use of it
        /// checks for null.
        /// </summary>
        private Score _parentScore;
        private readonly string _playerName;
        /// <summary>
        /// Drawable used as placeholder and error image for the current player's picture in the
        /// comment header. It is chosen by gender in the constructor.
        /// </summary>
        private readonly int _profilePicturePlaceholderId;
        private readonly string _profilePictureUrl;
        private readonly IComponentContext _componentContext;
        private readonly IDroidConfigurator _droidConfigurator;
        private Score _score;
        /// <summary>
        /// Optional score that, when set, supplies the handicap differential shown in the date row.
        /// It also supplies the PCC when the score itself has none.
        /// </summary>
        private Score _whsBriefScore;
        /// <summary>
        /// Theme colours cached on the first hole row bound, so the style lookup runs once per
        /// adapter rather than once per row.
        /// </summary>
        private Color? _textColorPrimary;
        private Color? _textColorPrimaryInverse;

        /// <summary>
        /// Always two sections: the scorecard table and the comments.
        /// </summary>
        public override int SectionCount { get; } = 2;

        /// <summary>
        /// Raised with the trimmed-of-nothing raw text typed into the comment header box. It is
        /// only raised when that text is not blank.
        /// </summary>
        public event EventHandler<CommentAddingEventArgs> CommentAdding;

        /// <summary>
        /// Raised with the Comment behind the tapped delete button, if anyone is subscribed.
        /// </summary>
        public event EventHandler<CommentEventArgs> CommentDeleting;

        /// <summary>
        /// Raised after the Comment's Text has already been replaced with the edited text.
        /// </summary>
        public event EventHandler<CommentEventArgs> CommentEditing;

        /// <summary>
        /// Resolves IDroidConfigurator from the container once. Its Strings.PlayingHandicap label
        /// is later used by the date row.
        /// </summary>
        public ScorecardAdapter(string playerName, string profilePictureUrl, Gender gender, IComponentContext componentContext)
        {
            _playerName = playerName;
            _profilePicturePlaceholderId = gender == Gender.Female ? Resource.Drawable.avatar_placeholder_female : Resource.Drawable.avatar_placeholder_male;
            _profilePictureUrl = profilePictureUrl;
            _componentContext = componentContext;
            _droidConfigurator = componentContext.Resolve<IDroidConfigurator>();
        }

        /// <summary>
        /// Row counts must agree exactly with GetViewTypeAndIndexedScore, which treats the last
        /// section-0 row as the footer.
        /// </summary>
        public override int GetItemCountInSection(int section)
        {
            // A null score or null hole list counts as zero holes.
            int curActualCount = _score?.Holes?.Count ?? default;
            int curParentCount = _parentScore?.Holes?.Count ?? default;

            if (section == 1)
            {
                // The comment section shows nothing while both scores have no holes. Otherwise it
                // shows one header row plus one row per comment. For example, three comments give
                // 4 rows.
                return curActualCount + curParentCount is 0 ? 0 : (_comments?.Count ?? 0) + 1;
            }
            else
            {
                // Adds one subtotal row per full block of nine holes. Example: 18 holes gives 18 +
                // 2 = 20.
                curActualCount += curActualCount / HoleSectionRowCount;
                curParentCount += curParentCount / HoleSectionRowCount;
                // Adds the date and rating row for each score that has rows at all. Continuing the
                // example: 20 becomes 21.
                curActualCount = curActualCount is 0 ? 0 : curActualCount + 1;
                curParentCount = curParentCount is 0 ? 0 : curParentCount + 1;
                int sumActual = curActualCount + curParentCount;

                // Adds the table header and footer. An 18-hole score with no parent gives 23 rows.
                // A 9-hole score plus a 9-hole parent gives 11 + 11 + 2 = 24.
                return sumActual is 0 ? 0 : sumActual + 2;
            }
        }

        /// <summary>
        /// Section-0 types come from the shared position arithmetic. In section 1, row 0 is the
        /// comment header and every later row is a comment.
        /// </summary>
        public override int GetItemViewType(int section, int positionInSection)
        {
            if (section == 0)
            {
                return GetViewTypeAndIndexedScore(positionInSection).Item1;
            }
            else
            {
                return positionInSection == 0 ? CommentHeaderViewType : CommentViewType;
            }
        }

        /// <summary>
        /// A single method binds both sections. The flat adapter position is first converted to a
        /// position within its section.
        /// </summary>
        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            (int positionInSection, int section) = GetPositionInSection(position);

            if (section == 0)
            {
                (int viewType, Score scoreItem, int scoreHoleIndex) = GetViewTypeAndIndexedScore(positionInSection);

                // scoreItem is either _score or _parentScore, and scoreHoleIndex indexes that
                // score's Holes list.
                if (viewType == ScoreHoleViewType)
                {
                    Hole hole = scoreItem.Holes[scoreHoleIndex];
                    // Colour is judged from the actual gross when one was entered, falling back to
                    // the adjusted gross. Example: par 4, actual 0, adjusted 6 gives +2.
                    int grossOverPar = (hole.ActualGross != default) ? hole.ActualGross - hole.Par : hole.AdjustedGross - hole.Par;
                    var holder_ = (ScoreHoleViewHolder)holder;
                    holder_.HoleTextView.Text = hole.Alias;
                    holder_.ParTextView.Text = hole.Par.ToString();
                    holder_.DistanceTextView.Text = hole.Distance.ToString();

                    // Gross text cases. If actual and adjusted are equal, show the number, or the
                    // unreported text when both are 0. If actual exceeds a positive adjusted, show
                    // both values. If only an adjusted value exists, show it in the adjusted
                    // format. Anything else also shows both values.
                    if (hole.ActualGross == hole.AdjustedGross)
                    {
                        holder_.GrossTextView.Text = (hole.ActualGross == default) ? context.GetString(Resource.String.score_hole_gross_unreported) : hole.ActualGross.ToString();
                    }
                    else if (hole.ActualGross > hole.AdjustedGross && hole.AdjustedGross > default(int))
                    {
                        holder_.GrossTextView.Text = context.GetString(Resource.String.score_hole_actual_gross_adjusted, hole.ActualGross, hole.AdjustedGross);
                    }
                    else if (hole.ActualGross == default(int) && hole.AdjustedGross != default(int))
                    {
                        holder_.GrossTextView.Text = context.GetString(Resource.String.score_hole_adjusted_gross, hole.AdjustedGross);
                    }
                    else
                    {
                        holder_.GrossTextView.Text = context.GetString(Resource.String.score_hole_actual_gross_adjusted, hole.ActualGross, hole.AdjustedGross);
                    }

                    // Theme colours are read from the row's context once and reused for all later
                    // rows.
                    if (_textColorPrimary == null)
                        _textColorPrimary = ActivityStyleUtil.GetStyleAttributeColor(context, Android.Resource.Attribute.TextColorPrimary);
                    if (_textColorPrimaryInverse == null)
                        _textColorPrimaryInverse = ActivityStyleUtil.GetStyleAttributeColor(context, Android.Resource.Attribute.TextColorPrimaryInverse);

                    // Wraps the background so DrawableCompat tinting works on all API levels.
                    var drawable = DrawableCompat.Wrap(holder_.GrossTextView.Background);

                    // Played is nullable, so only an explicit false counts as unplayed. The hide
                    // flag is always read from _score, even when the row belongs to the parent
                    // score.
                    if ((!hole.Played ?? false) && _score.HideAdjustedGrossScores)
                    {
                        holder_.GrossTextView.SetTextColor(_textColorPrimaryInverse.Value);
                        DrawableCompat.SetTint(drawable, (int)Color.Black);
                    }
                    else if (grossOverPar <= -2)
                    {
                        holder_.GrossTextView.SetTextColor(_textColorPrimaryInverse.Value);
                        DrawableCompat.SetTint(drawable, ContextCompat.GetColor(context, Resource.Color.score_under_par_2));
                    }
                    else if (grossOverPar == -1)
                    {
                        holder_.GrossTextView.SetTextColor(_textColorPrimaryInverse.Value);
                        DrawableCompat.SetTint(drawable, ContextCompat.GetColor(context, Resource.Color.score_under_par_1));
                    }
                    else if (grossOverPar == 1)
                    {
                        holder_.GrossTextView.SetTextColor(_textColorPrimaryInverse.Value);
                        DrawableCompat.SetTint(drawable, ContextCompat.GetColor(context, Resource.Color.score_over_par_1));
                    }
                    else if (grossOverPar >= 2)
                    {
                        holder_.GrossTextView.SetTextColor(_textColorPrimaryInverse.Value);
                        DrawableCompat.SetTint(drawable, (int)Color.Black);
                    }
                    else
                    {
                        // Par, or any difference not handled above, leaves the cell untinted with
                        // normal text colour.
                        holder_.GrossTextView.SetTextColor(_textColorPrimary.Value);
                        DrawableCompat.SetTint(drawable, (int)Color.Transparent);
                    }
                }
                else if (viewType == ScoreDateViewType)
                {
                    // Date row for one score: course, marker, ratings, handicap values and an
                    // eligibility indicator.
                    var holder_ = (ScoreDateViewHolder)holder;

                    holder_.CourseTextView.Text = scoreItem.Course?.Name;
                    holder_.MarkerTextView.Text = scoreItem.Marker?.Name;
                    // Ratings are blank for non-affiliate scores. Otherwise CourseRating and
                    // SlopeRating are unwrapped with .Value and must be present.
                    var rating = scoreItem.IsNonAffiliate ? "" : scoreItem.CourseRating.Value.ToString(CultureInfo.InvariantCulture);
                    var slope = scoreItem.IsNonAffiliate ? "" : scoreItem.SlopeRating.Value.ToString(CultureInfo.InvariantCulture);
                    holder_.CourseRatingTextView.Text = context.GetString(Resource.String.score_date_course_rating, rating);
                    holder_.SlopeTextView.Text = context.GetString(Resource.String.score_date_slope_rating, slope);

                    // The WHS brief score, when supplied, overrides the score's own differential.
                    float scoreDiff = _whsBriefScore != null ? _whsBriefScore.HandicapDifferential : scoreItem.HandicapDifferential;
                    holder_.ScoreDiffTextView.Text = context.GetString(Resource.String.score_date_score_differential, scoreDiff.ToString(CultureInfo.CurrentCulture));
                    // The differential uses Invisible so it keeps its space. The other WHS fields
                    // below use Gone.
                    holder_.ScoreDiffTextView.Visibility = scoreItem.IsPlayedAtWHSRatedCourse && !scoreItem.IsNonAffiliate ? ViewStates.Visible : ViewStates.Invisible;
                    // PCC falls back from the score to the brief score, and then to the sentinel
                    // -999, which is shown as a dash. Real values are printed with no decimals.
                    decimal pcc = scoreItem.Pcc ?? _whsBriefScore?.Pcc ?? -999m;

                    holder_.PCCTextView.Text = context.GetString(Resource.String.score_date_pcc, pcc == -999m ? "-" : pcc.ToString("F0"));
                    holder_.HandicapTextView.Text = context.GetString(Resource.String.score_date_handicap, scoreItem.HandicapIndexText);
                    holder_.CourseHandicapTextView.Text = context.GetString(Resource.String.score_date_playing_handicap, context.GetString(_droidConfigurator.Strings.PlayingHandicap), ScorecardUtils.GetPlayingHandicapText(scoreItem.CourseHandicapIndex));
                    // Combined scores show a fixed label instead of a date. A missing PlayDate
                    // leaves the date empty.
                    holder_.DateTextView.Text = scoreItem.IsCombined ? context.GetString(Resource.String.score_combined) : scoreItem.PlayDate != null ? context.GetString(Resource.String.core_score_date, scoreItem.PlayDate.Value.ToAppTime().ToJavaDate()) : null;

                    ViewStates whsScoreVisibility = scoreItem.IsPlayedAtWHSRatedCourse && !scoreItem.IsNonAffiliate ? ViewStates.Visible : ViewStates.Gone;
                    holder_.CourseHandicapTextView.Visibility = whsScoreVisibility;
                    holder_.CourseRatingTextView.Visibility = whsScoreVisibility;
                    holder_.HandicapTextView.Visibility = whsScoreVisibility;
                    holder_.SlopeTextView.Visibility = whsScoreVisibility;
                    holder_.PCCTextView.Visibility = whsScoreVisibility;

                    // The indicator is shown for affiliate scores that are either not counted for
                    // the handicap index or marked as penalty scores. The status text shares the
                    // indicator's visibility.
                    bool indicatorVisible = !scoreItem.IsNonAffiliate && (!scoreItem.IsEligibleForHandicapping || scoreItem.IsPenaltyScore);
                    holder_.ScoreIndicatorTextView.Visibility = indicatorVisible ? ViewStates.Visible : ViewStates.Gone;
                    holder_.ScoreStatusTextView.Visibility = holder_.ScoreIndicatorTextView.Visibility;

                    // Not being eligible takes precedence over the penalty case. That case shows a
                    // one-character glyph drawn with a Material Icons typeface span.
                    if (!scoreItem.IsEligibleForHandicapping)
                    {
                        holder_.ScoreStatusTextView.Text = context.GetString(Resource.String.score_date_not_used_for_index);
                        var spannable = new SpannableString("\uE14B");
                        spannable.SetSpan(new MaterialIconsTypefaceSpan(context, true), 0, 1, SpanTypes.ExclusiveExclusive);
                        holder_.ScoreIndicatorTextView.SetText(spannable, TextView.BufferType.Spannable);
                        holder_.ScoreIndicatorTextView.SetBackgroundColor(new Color(ContextCompat.GetColor(context, Resource.Color.score_non_handicap_background)));
                        holder_.ScoreIndicatorTextView.SetTextColor(new Color(ContextCompat.GetColor(context, Resource.Color.score_non_handicap_foreground)));
                    }
                    else if (scoreItem.IsPenaltyScore)
                    {
                        // Penalty scores get a black badge with white text and a text indicator
                        // instead of an icon.
                        holder_.ScoreStatusTextView.Text = context.GetString(Resource.String.core_penalty_score);
                        holder_.ScoreIndicatorTextView.SetBackgroundColor(new Color(ContextCompat.GetColor(context, Android.Resource.Color.Black)));
                        holder_.ScoreIndicatorTextView.SetTextColor(new Color(ContextCompat.GetColor(context, Android.Resource.Color.White)));
                        holder_.ScoreIndicatorTextView.Text = context.GetString(Resource.String.score_date_penalty_indicator);
                    }
                }
                else if (viewType == ScoreSumViewType)
                {
                    // Subtotal for the nine holes ending at scoreHoleIndex.
                    var holder_ = (ScoreSumViewHolder)holder;
                    // scoreHoleIndex is the last hole of the block. Example: index 17 gives holes
                    // 9 to 17 (startIndex 9, endIndex 18).
                    int startIndex = scoreHoleIndex - HoleSectionRowCount + 1;
                    int endIndex = startIndex + HoleSectionRowCount;
                    var holeSegment = scoreItem.Holes.Where((h, i) => i >= startIndex && i < endIndex).ToList();

                    int grossToBeAdded = holeSegment.Sum(h => h.ActualGross);
                    int adjustedGrossToBeAdded = holeSegment.Sum(h => h.AdjustedGross);

                    // Labels the block only when the score has more than nine holes. The first
                    // block gets the "out" text and any later block gets "in".
                    holder_.HoleTextView.Text = scoreItem.Holes.Count > HoleSectionRowCount ? context.GetString(startIndex == 0 ? Resource.String.score_hole_table_out : Resource.String.score_hole_table_in) : null;

                    // The subtotal is hidden when the hide flag is set and at least one hole in
                    // the block is explicitly unplayed.
                    bool hideGross = scoreItem.HideAdjustedGrossScores && holeSegment.Any(h => !h.Played ?? false);

                    if (hideGross)
                    {
                        holder_.GrossTextView.Text = context.GetString(Resource.String.score_hole_gross_unreported);
                    }
                    else if (grossToBeAdded > adjustedGrossToBeAdded && adjustedGrossToBeAdded > 0)
                    {
                        holder_.GrossTextView.Text = context.GetString(Resource.String.score_hole_actual_gross_adjusted, grossToBeAdded, adjustedGrossToBeAdded);
                    }
                    else
                    {
                        // With equal totals, shows the number, or the unreported text when it is
                        // 0. Otherwise shows the adjusted total in the adjusted format.
                        holder_.GrossTextView.Text = grossToBeAdded == adjustedGrossToBeAdded ? (grossToBeAdded == 0 ? context.GetString(Resource.String.score_hole_gross_unreported) : grossToBeAdded.ToString()) : context.GetString(Resource.String.score_hole_adjusted_gross, adjustedGrossToBeAdded);
                    }

                    holder_.ParTextView.Text = holeSegment.Sum(h => h.Par).ToString();
                    holder_.DistanceTextView.Text = holeSegment.Sum(h => h.Distance).ToString();
                }
                else if (viewType == ScoreFooterViewType)
                {
                    // Footer totals span both the main and the parent score.
                    var holder_ = (ScoreFooterViewHolder)holder;

                    // Gross totals come from the scores' own ActualGross and AdjustedGross. Par
                    // and distance are summed from the hole lists.
                    int actual = _score.ActualGross + (_parentScore?.ActualGross ?? default);
                    int adjusted = _score.AdjustedGross + (_parentScore?.AdjustedGross ?? default);
                    int curPar = _score.Holes.Sum(h => h.Par) + (_parentScore?.Holes.Sum(h => h.Par) ?? default);
                    int curDistance = _score.Holes.Sum(h => h.Distance) + (_parentScore?.Holes.Sum(h => h.Distance) ?? default);

                    // Default text is set first. The two branches below may then overwrite it: the
                    // hide flag forces the unreported text, and an actual total above a positive
                    // adjusted total shows both values.
                    holder_.GrossTextView.Text = actual == adjusted ? (actual == 0 ? context.GetString(Resource.String.score_hole_gross_unreported) : actual.ToString()) : context.GetString(Resource.String.score_hole_adjusted_gross, adjusted);

                    if (_score.HideAdjustedGrossScores)
                    {
                        holder_.GrossTextView.Text = context.GetString(Resource.String.score_hole_gross_unreported);
                    }
                    else if (actual > adjusted && adjusted > 0)
                    {
                        holder_.GrossTextView.Text = context.GetString(Resource.String.score_hole_actual_gross_adjusted, actual, adjusted);
                    }

                    holder_.ParTextView.Text = curPar.ToString();
                    holder_.DistanceTextView.Text = curDistance.ToString();
                }
            }
            else
            {
                // Section 1: row 0 is the header and later rows are comments.
                int viewType = GetItemViewType(section, positionInSection);

                if (viewType == CommentViewType)
                {
                    var holder_ = (CommentViewHolder)holder;
                    // Row 0 is the header, so comment row n shows _comments[n - 1].
                    var comment = _comments[positionInSection - 1];
                    var commentDate = comment.Date.UtcToLocalTime();
                    // Age is measured between local calendar dates, not elapsed hours. A comment
                    // from 23:50 yesterday viewed at 00:10 gives one day and shows "yesterday".
                    var commentAge = DateTime.UtcNow.UtcToLocalTime().Date - comment.Date.UtcToLocalTime().Date;

                    if (_glideRequestManager == null)
                        _glideRequestManager = Glide.With(context);

                    // Sender pictures always use the male placeholder, center-cropped and then
                    // passed through the profile picture transformation.
                    _glideRequestManager
                        .Load(comment.SenderProfilePictureUrl)
                        .Apply(new RequestOptions().Error(Resource.Drawable.avatar_placeholder_male).Placeholder(Resource.Drawable.avatar_placeholder_male).Transform(new MultiTransformation(new CenterCrop(), new ProfilePictureTransformation())))
                        .Into(holder_.ProfileImageView);

                    holder_.SenderTextView.Text = comment.SenderName;
                    holder_.CommentTextView.Text = comment.Text;
                    // Edit and delete buttons are Gone unless the comment permits the action. The
                    // comment view holder relies on this to restore only the buttons it hid
                    // itself.
                    holder_.EditButton.Visibility = comment.IsUpdatable ? ViewStates.Visible : ViewStates.Gone;
                    holder_.DeleteButton.Visibility = comment.IsDeletable ? ViewStates.Visible : ViewStates.Gone;

                    // Under one day shows the time, under two shows "yesterday", under seven shows
                    // the weekday, and anything older shows a short date.
                    if (commentAge.TotalDays < 1)
                    {
                        holder_.DateTextView.Text = commentDate.ToTimeFormat();
                    }
                    else if (commentAge.TotalDays < 2)
                    {
                        holder_.DateTextView.SetText(Resource.String.notifications_yesterday);
                    }
                    else if (commentAge.TotalDays < 7)
                    {
                        holder_.DateTextView.Text = commentDate.ToWeekdayFormat();
                    }
                    else
                    {
                        holder_.DateTextView.Text = commentDate.ToShortDateFormat();
                    }
                }
                else if (viewType == CommentHeaderViewType)
                {
                    var holder_ = (CommentHeaderViewHolder)holder;
                    // Comment count is the section row count minus the header row.
                    var commentsCount = GetItemCountInSection(section) - 1;
                    var title = context.GetString(Resource.String.score_header_comments, commentsCount);

                    using (var spannable = new SpannableString(title))
                    {
                        var accentColor = new Color(ContextCompat.GetColor(context, Resource.Color.colorAccent));
                        // Colours the single character where the count's text first appears in the
                        // title.
                        int start = title.IndexOf(commentsCount.ToString(), StringComparison.CurrentCulture);
                        spannable.SetSpan(new ForegroundColorSpan(accentColor), start, start + 1, SpanTypes.ExclusiveExclusive);
                        holder_.TitleTextView.SetText(spannable, TextView.BufferType.Spannable);
                    }

                    // When comments are allowed, shows the input area with the current player's
                    // picture, using the gender-based placeholder.
                    if (_score.AllowsComments)
                    {
                        holder_.CommentLayout.Visibility = ViewStates.Visible;
                        holder_.NoCommentTextView.Visibility = ViewStates.Gone;

                        if (_glideRequestManager == null)
                            _glideRequestManager = Glide.With(context);

                        _glideRequestManager
                            .Load(_profilePictureUrl)
                            .Apply(new RequestOptions().Error(_profilePicturePlaceholderId).Placeholder(_profilePicturePlaceholderId).Transform(new MultiTransformation(new CenterCrop(), new ProfilePictureTransformation())))
                            .Into(holder_.ProfileImageView);
                    }
                    else
                    {
                        // The "commenting off" message is shown only when a player name is known.
                        holder_.CommentLayout.Visibility = ViewStates.Gone;

                        if(!string.IsNullOrEmpty(_playerName))
                        {
                            holder_.NoCommentTextView.Text = context.GetString(Resource.String.score_header_commenting_off, _playerName);
                            holder_.NoCommentTextView.Visibility = ViewStates.Visible;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Each known view type inflates its layout. Any other value, in practice the comment
        /// header type, falls through to the comment header row.
        /// </summary>
        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);

            if (viewType == ScoreHoleViewType)
            {
                var view = inflater.Inflate(Resource.Layout.core_score_hole_item, parent, false);
                return new ScoreHoleViewHolder(view);
            }
            if (viewType == CommentViewType)
            {
                var view = inflater.Inflate(Resource.Layout.core_comment_item, parent, false);
                // Comment rows get the edit and delete callbacks, which map the row's adapter
                // position back to a comment.
                return new CommentViewHolder(view, OnCommentEditButtonClick, OnCommentDeleteButtonClick);
            }
            if (viewType == ScoreSumViewType)
            {
                var view = inflater.Inflate(Resource.Layout.core_score_sum_item, parent, false);
                return new ScoreSumViewHolder(view);
            }
            if (viewType == ScoreDateViewType)
            {
                var view = inflater.Inflate(Resource.Layout.core_score_date_item, parent, false);
                return new ScoreDateViewHolder(view);
            }
            if (viewType == ScoreHeaderViewType)
            {
                var view = inflater.Inflate(Resource.Layout.core_score_hole_header_item, parent, false);
                return new ScoreHeaderViewHolder(view);
            }
            if (viewType == ScoreFooterViewType)
            {
                var view = inflater.Inflate(Resource.Layout.core_score_hole_footer_item, parent, false);
                return new ScoreFooterViewHolder(view);
            }

            var view_ = inflater.Inflate(Resource.Layout.core_comment_header_item, parent, false);
            // The header row gets the callback that raises CommentAdding.
            return new CommentHeaderViewHolder(view_, OnCommentTextEditorAction);
        }

        /// <summary>
        /// Re-reads _score.Comments after they change and refreshes only the comment section.
        /// SetScore must have run first.
        /// </summary>
        public void NotifyCommentsChanged()
        {
            _comments = _score.Comments.OrderBy(c => c.Date).ToList();
            NotifySectionChanged(1);
        }

        /// <summary>
        /// Output: ViewType, Score, ScoreIndex
        /// </summary>
        private (int, Score, int) GetViewTypeAndIndexedScore(int position)
        {
            // Maps a section-0 position to its view type, its score and that score's hole index,
            // which is -1 for header, footer and date rows. Position 0 is the header and the last
            // position is the footer.
            if (position == 0)
            {
                return (ScoreHeaderViewType, null, -1);
            }
            else if (position == GetItemCountInSection(0) - 1)
            {
                return (ScoreFooterViewType, null, -1);
            }
            else
            {
                // From here the position counts rows below the header, starting at 0.
                position--;
                // Rows used by the main score: holes, one subtotal per full nine, and one date
                // row. For 18 holes that is 21, so positions 0 to 20 belong to it.
                int actualCount = _score.Holes.Count + (_score.Holes.Count / HoleSectionRowCount) + 1;
                bool isActual = position < actualCount;
                var curScore = isActual ? _score : _parentScore;
                // Parent rows are offset by the main score's rows, so i is the row index within
                // the current score.
                int curOffset = curScore == _parentScore ? actualCount : default;
                var i = position - curOffset;
                // Hole index skips the date row and one subtotal per ten rows. Example: i = 1
                // gives 0, i = 11 gives 9. A subtotal at i = 10 gives 8, the last hole of its
                // block, and i = 20 gives 17.
                var scoreInd = i - (i / 10) - 1;

                // Row 0 of each score is its date row. Every tenth row (9 holes plus 1 subtotal)
                // is a subtotal. All other rows are holes. A final partial block of fewer than
                // nine holes gets no subtotal.
                if (position == 0 || isActual is false && position - actualCount == 0)
                    return (ScoreDateViewType, curScore, -1);
                else if (isActual is true && position % 10 == 0 || isActual is false && i % 10 == 0)
                    return (ScoreSumViewType, curScore, scoreInd);
                else
                    return (ScoreHoleViewType, curScore, scoreInd);
            }
        }

        /// <summary>
        /// Replaces all data and redraws everything. score must not be null, because its Comments
        /// are read at once. parentScore and whsBriefScore may be null.
        /// </summary>
        public void SetScore(Score score, Score parentScore, Score whsBriefScore = null)
        {
            _score = score;
            _parentScore = parentScore;
            _whsBriefScore = whsBriefScore;

            // Comments are kept oldest first. Comment rows and the edit and delete callbacks index
            // this list.
            _comments = _score.Comments.OrderBy(c => c.Date).ToList();

            NotifyDataSetChanged();
        }

        /// <summary>
        /// position is the adapter position passed back by the view holder.
        /// </summary>
        private void OnCommentDeleteButtonClick(int position)
        {
            var handler = CommentDeleting;

            // Nothing is looked up when no one listens for deletes.
            if (handler == null)
                return;

            // Converts to the position within the comment section and drops the header row.
            int commentIndex = GetPositionInSection(position).Item1 - 1;
            var comment = _comments[commentIndex];

            handler(this, new CommentEventArgs(comment));
        }

        private void OnCommentEditButtonClick(int position, string text)
        {
            var handler = CommentEditing;

            if (handler == null)
                return;

            int commentIndex = GetPositionInSection(position).Item1 - 1;
            var comment = _comments[commentIndex];
            // The edited text is written into the shared Comment object before the event fires,
            // and only when a handler exists.
            comment.Text = text;

            handler(this, new CommentEventArgs(comment));
        }

        private void OnCommentTextEditorAction(string comment)
        {
            CommentAdding?.Invoke(this, new CommentAddingEventArgs(comment));
        }

        /// <summary>
        /// Carries the new comment text typed into the header box.
        /// </summary>
        public class CommentAddingEventArgs : EventArgs
        {
            public CommentAddingEventArgs(string comment)
            {
                Comment = comment;
            }

            public string Comment { get; }
        }

        /// <summary>
        /// Carries the existing Comment that is being edited or deleted.
        /// </summary>
        public class CommentEventArgs : EventArgs
        {
            public CommentEventArgs(Comment comment)
            {
                Comment = comment;
            }

            public Comment Comment { get; }
        }

        /// <summary>
        /// Comment section header with the title, the add-comment box and the player's picture.
        /// </summary>
        private class CommentHeaderViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            public CommentHeaderViewHolder(View itemView, Action<string> handler) : base(itemView)
            {
                CommentEditText = itemView.FindViewById<EditText>(Resource.Id.core_comment_comment_text_view);
                // Forces a single-line text input whose action key is Done, so the EditorAction
                // handler receives Done.
                CommentEditText.ImeOptions = ImeAction.Done;
                CommentEditText.SetRawInputType(Android.Text.InputTypes.ClassText);
                CommentEditText.EditorAction += (sender, e) =>
                {
                    if (e.ActionId != ImeAction.Done)
                        return;

                    // Hides the keyboard before the text is submitted.
                    using(var imm = InputMethodManager.FromContext(itemView.Context))
                        imm.HideSoftInputFromWindow(itemView.WindowToken, HideSoftInputFlags.NotAlways);

                    // Blank input is dropped silently, but the box is still cleared below.
                    if (string.IsNullOrWhiteSpace(CommentEditText.Text) is false)
                        handler(CommentEditText.Text);

                    // Clears the box and its focus after every Done, whether or not a comment was
                    // sent.
                    CommentEditText.Text = null;
                    CommentEditText.ClearFocus();
                };
                CommentLayout = itemView.FindViewById<ViewGroup>(Resource.Id.core_header_comment_layout);
                NoCommentTextView = itemView.FindViewById<TextView>(Resource.Id.core_header_no_comments);
                ProfileImageView = itemView.FindViewById<ImageView>(Resource.Id.core_comment_profile_image_view);
                TitleTextView = itemView.FindViewById<TextView>(Resource.Id.core_header_title_text_view);
            }

            public EditText CommentEditText { get; }
            public ViewGroup CommentLayout { get; }
            public TextView NoCommentTextView { get; }
            public ImageView ProfileImageView { get; }
            public TextView TitleTextView { get; }
        }

        /// <summary>
        /// A comment row that can switch between showing its text and editing it in place.
        /// </summary>
        private class CommentViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            public CommentViewHolder(View itemView, Action<int, string> editHandler, Action<int> deleteHandler) : base(itemView)
            {
                CommentEditText = itemView.FindViewById<TextView>(Resource.Id.core_comment_comment_edit_text);
                CommentEditText.ImeOptions = ImeAction.Done;
                CommentEditText.SetRawInputType(InputTypes.ClassText);

                // Losing focus ends editing without saving. Only Done, below, passes the new text
                // on.
                CommentEditText.FocusChange += (sender, e) =>
                {
                    if (!e.HasFocus)
                    {
                        OnFocusCleared();
                    }
                };

                CommentEditText.EditorAction += (sender, e) =>
                {
                    if (e.ActionId != ImeAction.Done)
                        return;

                    using (var imm = InputMethodManager.FromContext(itemView.Context))
                        imm.HideSoftInputFromWindow(itemView.WindowToken, HideSoftInputFlags.NotAlways);

                    // Restores the display state before checking for changes.
                    OnFocusCleared();

                    // The edit callback fires only when the text differs from what was shown. It
                    // receives the row's current adapter position.
                    if (CommentTextView.Text != CommentEditText.Text)
                    {
                        CommentTextView.Text = CommentEditText.Text;
                        editHandler?.Invoke(AdapterPosition, CommentEditText.Text);
                    }
                };

                CommentTextView = itemView.FindViewById<TextView>(Resource.Id.core_comment_comment_text_view);
                DateTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_date_text_view);
                DeleteButton = itemView.FindViewById<ImageButton>(Resource.Id.core_comment_delete_button);
                // The delete callback receives the row's adapter position, which the adapter maps
                // to a comment.
                DeleteButton.Click += (sender, e) => deleteHandler?.Invoke(AdapterPosition);
                EditButton = itemView.FindViewById<ImageButton>(Resource.Id.core_comment_edit_button);
                // Starts editing: copies the shown text into the editor, focuses it and asks for
                // the keyboard.
                EditButton.Click += (sender, e) =>
                {
                    CommentTextView.Visibility = ViewStates.Gone;

                    CommentEditText.Text = CommentTextView.Text;
                    CommentEditText.Visibility = ViewStates.Visible;
                    CommentEditText.RequestFocus();

                    using (var imm = InputMethodManager.FromContext(itemView.Context))
                        imm.ShowSoftInput(CommentEditText, ShowFlags.Implicit);

                    // Visible buttons are set to Invisible, not Gone. This lets OnFocusCleared
                    // tell them apart from buttons the adapter hid as Gone because the action is
                    // not allowed.
                    if (DeleteButton.Visibility == ViewStates.Visible)
                        DeleteButton.Visibility = ViewStates.Invisible;

                    if (EditButton.Visibility == ViewStates.Visible)
                        EditButton.Visibility = ViewStates.Invisible;
                };
                ProfileImageView = itemView.FindViewById<ImageView>(Resource.Id.core_comment_profile_image_view);
                SenderTextView = itemView.FindViewById<TextView>(Resource.Id.core_comment_sender_text_view);
            }

            /// <summary>
            /// Returns the row to display mode.
            /// </summary>
            private void OnFocusCleared()
            {
                CommentEditText.Visibility = ViewStates.Gone;
                CommentTextView.Visibility = ViewStates.Visible;

                // Only buttons that editing set to Invisible are made visible again. Buttons that
                // are Gone stay hidden.
                if (DeleteButton.Visibility == ViewStates.Invisible)
                    DeleteButton.Visibility = ViewStates.Visible;
                if (EditButton.Visibility == ViewStates.Invisible)
                    EditButton.Visibility = ViewStates.Visible;
            }

            public TextView CommentEditText { get; }
            public TextView CommentTextView { get; }
            public TextView DateTextView { get; }
            public ImageButton DeleteButton { get; }
            public ImageButton EditButton { get; }
            public ImageView ProfileImageView { get; }
            public TextView SenderTextView { get; }
        }

        /// <summary>
        /// Holds the text views of the date and rating row for one score.
        /// </summary>
        private class ScoreDateViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            public ScoreDateViewHolder(View itemView) : base(itemView)
            {
                CourseTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_course_text_view);
                DateTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_date_text_view);
                MarkerTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_marker_text_view);
                CourseRatingTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_course_rating_text_view);
                SlopeTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_slope_text_view);
                ScoreDiffTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_handicap_diff_text_view);
                PCCTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_pcc_text_view);
                HandicapTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_handicap_text_view);
                CourseHandicapTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_course_handicap_text_view);
                ScoreIndicatorTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_hcindex_indicator_text_view);
                ScoreStatusTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_status_text_view);
            }

            public TextView CourseTextView { get; }
            public TextView DateTextView { get; }
            public TextView MarkerTextView { get; }
            public TextView CourseRatingTextView { get; }
            public TextView SlopeTextView { get; }
            public TextView ScoreDiffTextView { get; }
            public TextView PCCTextView { get; }
            public TextView HandicapTextView { get; }
            public TextView CourseHandicapTextView { get; }
            public TextView ScoreIndicatorTextView { get; }
            public TextView ScoreStatusTextView { get; }
        }

        /// <summary>
        /// Holds the combined gross, par and distance views for the footer row.
        /// </summary>
        private class ScoreFooterViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            public ScoreFooterViewHolder(View itemView) : base(itemView)
            {
                DistanceTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_hole_distance_text_view);
                GrossTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_hole_text_view);
                ParTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_par_text_view);
            }

            public TextView DistanceTextView { get; }
            public TextView GrossTextView { get; }
            public TextView ParTextView { get; }
        }

        /// <summary>
        /// The table header row has no bound content, so nothing is looked up.
        /// </summary>
        private class ScoreHeaderViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            public ScoreHeaderViewHolder(View itemView) : base(itemView)
            {

            }
        }

        /// <summary>
        /// Holds the hole alias, par, distance and the tinted gross cell.
        /// </summary>
        private class ScoreHoleViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            public ScoreHoleViewHolder(View itemView) : base(itemView)
            {
                DistanceTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_hole_distance_text_view);
                GrossTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_hole_text_view);
                HoleTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_hole_no_text_view);
                ParTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_par_text_view);
            }

            public TextView DistanceTextView { get; }
            public TextView GrossTextView { get; }
            public TextView HoleTextView { get; }
            public TextView ParTextView { get; }
        }

        /// <summary>
        /// Subtotal row. It uses the same view ids as a hole row, with the hole cell showing the
        /// out or in label.
        /// </summary>
        private class ScoreSumViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            public ScoreSumViewHolder(View itemView) : base(itemView)
            {
                DistanceTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_hole_distance_text_view);
                GrossTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_hole_text_view);
                HoleTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_hole_no_text_view);
                ParTextView = itemView.FindViewById<TextView>(Resource.Id.core_score_par_text_view);
            }

            public TextView DistanceTextView { get; }
            public TextView GrossTextView { get; }
            public TextView HoleTextView { get; }
            public TextView ParTextView { get; }
        }
    }
}
