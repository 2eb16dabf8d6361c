/*
 * Feeds the scorecard dashboard RecyclerView from two sections, using a SectionedAdapter base that
 * maps flat adapter positions to (positionInSection, section) pairs. Section 0 holds a header
 * showing the current location and one row per active scorecard, plus a footer offering to create
 * a scorecard or check in when there are none. Section 1 holds a header and one row per submitted
 * scorecard. Position 0 of each section is its header, so rows index their lists with
 * positionInSection - 1. SetData must run before layout, because the counts read its lists, and
 * taps come back from the view holders as positions that are turned into the public events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.Utils;
using Macaron.Utilities;
using Macaron.Widgets;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
	public class ScorecardsDashboardAdapter : SectionedAdapter
	{
		public class SubmittedScorecardItemEventArgs : EventArgs
		{
			public int ScorecardId { get; set; }
		}

		public class ScorecardItemEventArgs : EventArgs
		{
			public Scorecard Scorecard { get; set; }
		}

		/// <summary>
		/// Carries the id and attester name copied from the submitted scorecard whose reminder
		/// button was tapped.
		/// </summary>
		public class SendReminderEventArgs
		{
			public int ScorecardId { get; set; }
			public string AttesterName { get; set; }
		}

		/// <summary>
		/// Holds the views of one active scorecard row; a tap on the row passes its adapter
		/// position to the handler, which is OnItemClick.
		/// </summary>
		class ActiveScorecardViewHolder : RecyclerView.ViewHolder
		{
			public ActiveScorecardViewHolder(View itemView, Action<int> handler) : base(itemView)
			{
				// AdapterPosition is NoPosition while the row is being removed or is not yet laid
				// out, and this check keeps that value from reaching the handler.
				itemView.Click += (s, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
				CardNo = itemView.FindViewById<TextView>(Resource.Id.card_number);
				ClubText = itemView.FindViewById<TextView>(Resource.Id.clubName);
				DateTextView = itemView.FindViewById<TextView>(Resource.Id.date);
				MarkerHoleNo = itemView.FindViewById<TextView>(Resource.Id.marker_hole);
				CompetitionsTextView = itemView.FindViewById<TextView>(Resource.Id.competitions);
				CourseNameTextView = itemView.FindViewById<TextView>(Resource.Id.courseName);
			}

			public TextView CardNo { get; }
			public TextView ClubText { get; }
			public TextView DateTextView { get; }
			public TextView MarkerHoleNo { get; }
			public TextView CompetitionsTextView { get; }
			public TextView CourseNameTextView { get; }
		}

		class SubmittedScorecardViewHolder : RecyclerView.ViewHolder
		{
			/// <summary>
			/// Besides the row tap, the reminder button has its own click handler, which reports
			/// the same adapter position to sendReminderClicked.
			/// </summary>
			public SubmittedScorecardViewHolder(View itemView, Action<int> handler, Action<int> sendReminderClicked) : base(itemView)
			{
				itemView.Click += (s, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
				CourseTextView = itemView.FindViewById<TextView>(Resource.Id.course);
				DateTextView = itemView.FindViewById<TextView>(Resource.Id.date);
				HandicapTextView = itemView.FindViewById<TextView>(Resource.Id.handicap);
				ScoreTextView = itemView.FindViewById<ScoreTextView>(Resource.Id.adjusted_gross_score);
				ScoreIntentStatusTextView = itemView.FindViewById<TextView>(Resource.Id.score_intent_status);
				SendReminderButton = itemView.FindViewById<Button>(Resource.Id.btnSendReminder);
				SendReminderButton.Click += (s, e) => { if (AdapterPosition != RecyclerView.NoPosition) sendReminderClicked(AdapterPosition); };
			}

			public TextView CourseTextView { get; }
			public TextView DateTextView { get; }
			public TextView HandicapTextView { get; }
			public ScoreTextView ScoreTextView { get; }
			public TextView ScoreIntentStatusTextView { get; set; }
			public Button SendReminderButton { get; set; }
		}

		class FooterViewHolder : RecyclerView.ViewHolder
		{
			/// <summary>
			/// The footer has no row tap; only its action button invokes the handler.
			/// </summary>
			public FooterViewHolder(View itemView, Action handler) : base(itemView)
			{
				FooterText = itemView.FindViewById<TextView>(Resource.Id.footerText);
				ActionButton = itemView.FindViewById<Button>(Resource.Id.manage_scorecard_button);
				ActionButton.Click += (s, e) => handler();
			}

			public TextView FooterText { get; }
			public Button ActionButton { get; }

			/// <summary>
			/// A null or empty actionText hides the button with Gone, so it takes no space.
			/// Otherwise the text is set and the button is made visible again, which matters
			/// because footer holders are recycled.
			/// </summary>
			public void SetFooterDetail(string prompt, string actionText)
			{
				FooterText.Text = prompt;
				if (string.IsNullOrEmpty(actionText))
				{
					ActionButton.Visibility = ViewStates.Gone;
				}
				else
				{
					ActionButton.Text = actionText;
					ActionButton.Visibility = ViewStates.Visible;
				}
			}
		}

		protected class ActiveScorecardHeaderViewHolder : RecyclerView.ViewHolder
		{
			public ActiveScorecardHeaderViewHolder(View itemView) : base(itemView)
			{
				HeaderText = itemView.FindViewById<TextView>(Resource.Id.textView);
				CurrentLocationText = itemView.FindViewById<TextView>(Resource.Id.location);
			}

			public TextView HeaderText { get; }
			public TextView CurrentLocationText { get; set; }
		}

		protected class RecentScorecardsHeaderViewHolder : RecyclerView.ViewHolder
		{
			public RecentScorecardsHeaderViewHolder(View itemView) : base(itemView)
			{
				HeaderText = itemView.FindViewById<TextView>(Resource.Id.textView);
			}

			public TextView HeaderText { get; }
		}

		/// <summary>
		/// SetData sets all five fields. The count and bind methods read the two lists without a
		/// null check, so both must be set before the list lays out.
		/// </summary>
		private IList<Scorecard> _scorecards;
		private IList<SubmittedScorecard> _submittedScorecards;
		private CheckInAtClub _checkInRecord;
		private bool _enableMultipleOptionsForCreatingDigitalScorecard;
		private string _currentLocation;

		/// <summary>
		/// GetItemViewType returns these ids and OnCreateViewHolder switches on them. The section 0
		/// header has its own type because it carries an extra location line.
		/// </summary>
		private static class ViewType
		{
			public const int HeaderItem = 0;
			public const int FooterItem = 1;
			public const int ActiveScorecardItem = 2;
			public const int SubmittedScorecardItem = 3;
			public const int ActiveScorecardHeaderItem = 5;
		}

		/// <summary>
		/// The count is fixed at two: active scorecards first, then submitted ones.
		/// </summary>
		public override int SectionCount => 2;

		public override int GetItemCountInSection(int section)
		{
			int count = 1;  // header
			if (section == 0)
			{
				if (_scorecards.Count > 0)
				{
					count += _scorecards.Count;
				}
				// The footer row is added only when there are no active scorecards and either a
				// check-in record exists or the multiple-options flag is on. For example, 0
				// scorecards with a check-in record gives 1 + 0 + 1 = 2, while 3 scorecards give 1
				// + 3 + 0 = 4.
				count += _scorecards.Count > 0 || (_checkInRecord == null && !_enableMultipleOptionsForCreatingDigitalScorecard) ? 0 : 1;
			}
			else
			{
				// Section 1 never has a footer, so 5 submitted scorecards give 6 rows.
				count += _submittedScorecards.Count;
			}

			return count;
		}

		public override int GetItemViewType(int section, int positionInSection)
		{
			if (positionInSection == 0)
				return section == 0 ? ViewType.ActiveScorecardHeaderItem : ViewType.HeaderItem;
			
			switch (section)
			{
				case 0:
					var count = GetItemCountInSection(section);
					// This repeats the footer condition from GetItemCountInSection and tests it on
					// the last position, so the two must change together. With 0 scorecards and a
					// footer the count is 2, and position 1 is the footer.
					if (_scorecards.Count == 0 && positionInSection == count - 1 && (_checkInRecord != null || _enableMultipleOptionsForCreatingDigitalScorecard))
					{
						return ViewType.FooterItem;
					}
					return ViewType.ActiveScorecardItem;
				default:
					// Every row of section 1 after its header is a submitted scorecard.
					return ViewType.SubmittedScorecardItem;
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var context = holder.ItemView.Context;
			// Splits the flat position and then recomputes the view type, so the branch taken
			// matches the holder that OnCreateViewHolder built for that type.
			var (positionInSection, section) = GetPositionInSection(position);
			var viewType = GetItemViewType(section, positionInSection);
			if (viewType == ViewType.ActiveScorecardItem)
			{
				var activeScorecardViewHolder = (ActiveScorecardViewHolder)holder;
				var scorecard = _scorecards[positionInSection - 1];
				activeScorecardViewHolder.CardNo.Text = scorecard.CardNo.ToString();
				activeScorecardViewHolder.ClubText.Text = scorecard.Club.ClubName;
				// The hole count shows as "9H" or "18H", followed by the marker name.
				activeScorecardViewHolder.MarkerHoleNo.Text = $"{(scorecard.NineHole ? "9H" : "18H")} {scorecard.Club.Course.Marker.MarkerName}";
				activeScorecardViewHolder.DateTextView.Text = context.GetString(Resource.String.date_submitted, scorecard.DatePlayed.ToAppTime().ToJavaDate());
				activeScorecardViewHolder.CourseNameTextView.Text = scorecard.Club.Course.CourseName;
				// A null competition list counts as zero. When there are no competitions, no count
				// is shown.
				var registeredCompetitions = scorecard.RegisteredCompetitions?.Count() ?? 0;
				if (registeredCompetitions > 0)
				{
					// A null or blank team name is passed as an empty string. The string resource
					// holds the trophy glyph, which IndexOf locates so that the one-character span
					// can render it in the Material Icons typeface.
					var competitionsText = context.GetString(Resource.String.scorecard_competitions, string.IsNullOrWhiteSpace(scorecard.TeamName) ? "" : scorecard.TeamName, registeredCompetitions);
					var start = competitionsText.IndexOf(Icons.TrophyOutlined);
					var spannable = new SpannableString(competitionsText);
					spannable.SetSpan(new MaterialIconsTypefaceSpan(context), start, start + 1, SpanTypes.ExclusiveExclusive);
					activeScorecardViewHolder.CompetitionsTextView.SetText(spannable, TextView.BufferType.Spannable);
				}
				else
				{
					activeScorecardViewHolder.CompetitionsTextView.Text = "";
				}
			}
			else if (viewType == ViewType.SubmittedScorecardItem)
			{
				var submittedScorecard = _submittedScorecards[positionInSection - 1];
				var submittedScorecardViewHolder = (SubmittedScorecardViewHolder)holder;
				submittedScorecardViewHolder.DateTextView.Text = context.GetString(Resource.String.date_submitted, submittedScorecard.DatePlayed.ToAppTime().ToJavaDate());
				// The course_marker_hole string gets the course name, the marker and the hole
				// count as "9" or "18".
				submittedScorecardViewHolder.CourseTextView.Text = context.GetString(Resource.String.course_marker_hole, submittedScorecard.CourseName, submittedScorecard.Marker, submittedScorecard.NineHole ? "9" : "18");
				submittedScorecardViewHolder.ScoreTextView.Text = submittedScorecard.AdjustedGross.ToString();
				submittedScorecardViewHolder.ScoreIntentStatusTextView.Text = context.GetString(submittedScorecard.ScoreIntentFulfilled
					? Resource.String.scoreIntentStatus_fulfilled : Resource.String.scoreIntentStatus_pending);
				// The intent status line is shown only when an attester is named.
				submittedScorecardViewHolder.ScoreIntentStatusTextView.Visibility = string.IsNullOrEmpty(submittedScorecard.AttesterName) ? ViewStates.Gone : ViewStates.Visible;
				// On editable cards the same button shows a green send-reminder text; on all other
				// cards it shows an orange awaiting-approval label.
				if (submittedScorecard.PlayerCanEdit)
				{
					var text = context.GetString(Resource.String.sendReminder, submittedScorecard.AttesterName);
					var start = text.IndexOf(Icons.TimerSandEmpty);
					var spannable = new SpannableString(text);
					spannable.SetSpan(new MaterialIconsTypefaceSpan(context), start, 1, SpanTypes.ExclusiveExclusive);
					submittedScorecardViewHolder.SendReminderButton.SetText(spannable, TextView.BufferType.Spannable);
					submittedScorecardViewHolder.SendReminderButton.SetTextColor(new Color(ContextCompat.GetColor(context, Resource.Color.bluish_green)));
					submittedScorecardViewHolder.SendReminderButton.Visibility = ViewStates.Visible;
				}
				else
				{
					// Without an attester there is no one to wait for, so the button is hidden.
					submittedScorecardViewHolder.SendReminderButton.Text = context.GetString(Resource.String.awaiting_approval_from, submittedScorecard.AttesterName);
					submittedScorecardViewHolder.SendReminderButton.SetTextColor(new Color(ContextCompat.GetColor(context, Resource.Color.orangish)));
					submittedScorecardViewHolder.SendReminderButton.Visibility = string.IsNullOrEmpty(submittedScorecard.AttesterName) ? ViewStates.Gone : ViewStates.Visible;
				}
			}
			else if (viewType == ViewType.ActiveScorecardHeaderItem)
			{
				var recentHeaderViewHolder = (ActiveScorecardHeaderViewHolder)holder;
				// This view type is produced only for section 0, so the active header string is
				// the one chosen here.
				var headerStringId = section == 0 ? Resource.String.scorecardDashboard_activeHeader : Resource.String.scorecardDashboard_recentSubmittedHeader_sectioned;
				recentHeaderViewHolder.HeaderText.Text = context.GetString(headerStringId);
				// A null or empty location shows the unknown-value text instead of the labelled
				// location.
				if (string.IsNullOrEmpty(_currentLocation))
				{
					recentHeaderViewHolder.CurrentLocationText.Text = context.GetString(Resource.String.nearestCourse_unknownValue);
				}
				else
				{
					var text = context.GetString(Resource.String.nearestCourse_locationLabel, _currentLocation);
					var start = text.IndexOf(Icons.CrosshairsGps);
					var spannable = new SpannableString(text);
					spannable.SetSpan(new MaterialIconsTypefaceSpan(context), start, 1, SpanTypes.ExclusiveExclusive);
					recentHeaderViewHolder.CurrentLocationText.SetText(spannable, TextView.BufferType.Spannable);
				}
			}
			else if (viewType == ViewType.HeaderItem)
			{
				var recentHeaderViewHolder = (RecentScorecardsHeaderViewHolder)holder;
				// This view type is produced only for section 1, so the recent-submitted header
				// string is the one chosen here.
				var headerStringId = section == 0 ? Resource.String.scorecardDashboard_activeHeader : Resource.String.scorecardDashboard_recentSubmittedHeader_sectioned;
				recentHeaderViewHolder.HeaderText.Text = context.GetString(headerStringId);
			}
			else if (viewType == ViewType.FooterItem)
			{
				var footerViewHolder = (FooterViewHolder)holder;
				// A null check-in record counts as being unable to create a scorecard and as
				// having app green fee payment off.
				var canCreateScorecard = _checkInRecord?.CanCreateScorecard ?? false;
                var appGreenFeePaymentEnabled = _checkInRecord?.AppGreenFeePaymentEnabled ?? false;
				// The first match wins: the create text if a scorecard can be created, otherwise
				// the check-in text if green fee payment is enabled, otherwise null, which hides
				// the button in SetFooterDetail.
				string buttonText = canCreateScorecard ? context.GetString(Resource.String.createScorecard) : appGreenFeePaymentEnabled ? context.GetString(Resource.String.open_app_and_check_in) : null;
				var prompt = _checkInRecord?.Prompt;
				// The multiple-options flag overrides both the prompt and the button text, even
				// when there is no check-in record.
				if (_enableMultipleOptionsForCreatingDigitalScorecard)
				{
					prompt = context.GetString(Resource.String.create_scorecard_text);
					buttonText = context.GetString(Resource.String.createScorecard);
				}
				// When a scorecard can be created, a blank prompt falls back to the
				// empty-active-scorecards text.
				if (canCreateScorecard)
				{
					prompt = string.IsNullOrWhiteSpace(prompt) ? context.GetString(Resource.String.scorecardDashboard_emptyActiveScorecards) : prompt;
				}
				footerViewHolder.SetFooterDetail(prompt, buttonText);
			}
		}

		/// <summary>
		/// Each view type inflates its own layout, and the default branch builds the section 1
		/// header (HeaderItem). Click handlers are wired once per holder here, not on every bind.
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var inflater = LayoutInflater.FromContext(parent.Context);
			switch (viewType)
			{
				case ViewType.ActiveScorecardItem:
					var activeScorecardLayout = inflater.Inflate(Resource.Layout.scorecard_dashboard_active_scorecard_item, parent, false);
					return new ActiveScorecardViewHolder(activeScorecardLayout, OnItemClick);
				case ViewType.SubmittedScorecardItem:
					var submittedScorecardLayout = inflater.Inflate(Resource.Layout.scorecard_dashboard_submitted_scorecard_item, parent, false);
					return new SubmittedScorecardViewHolder(submittedScorecardLayout, OnItemClick, OnSendReminderClick);
				case ViewType.FooterItem:
					var footerLayout = inflater.Inflate(Resource.Layout.scorecard_dashboard_footer, parent, false);
					return new FooterViewHolder(footerLayout, OnActionButtonClicked);
				case ViewType.ActiveScorecardHeaderItem:
					var activeHeaderLayout = inflater.Inflate(Resource.Layout.scorecard_dashboard_active_header, parent, false);
					return new ActiveScorecardHeaderViewHolder(activeHeaderLayout);
				default:
					var headerLayout = inflater.Inflate(Resource.Layout.scorecard_dashboard_recent_submitted_header, parent, false);
					return new RecentScorecardsHeaderViewHolder(headerLayout);
			}
		}

		/// <summary>
		/// Replaces every list and setting at once and redraws all rows. Counts and view types are
		/// recomputed from these values on the next layout.
		/// </summary>
		public void SetData(IList<Scorecard> scorecards, IList<SubmittedScorecard> submittedScorecards, CheckInAtClub checkInRecord, bool enableMultipleOptionsForCreatingDigitalScorecard, string location)
		{
			_scorecards = scorecards;
			_submittedScorecards = submittedScorecards;
			_checkInRecord = checkInRecord;
			_enableMultipleOptionsForCreatingDigitalScorecard = enableMultipleOptionsForCreatingDigitalScorecard;
			_currentLocation = location;
			NotifyDataSetChanged();
		}

		/// <summary>
		/// The location appears only in the section 0 header, so only section 0 is refreshed.
		/// </summary>
		public void SetLocation(string location)
		{
			_currentLocation = location;
			NotifySectionChanged(0);
		}

		public event EventHandler<ScorecardItemEventArgs> ActiveScorecardItemClicked;
		public event EventHandler<EventArgs> ActionButtonClicked;
		public event EventHandler<SubmittedScorecardItemEventArgs> SubmittedScorecardItemClicked;
		public event EventHandler<SendReminderEventArgs> SendReminderClicked;

		private void OnActionButtonClicked() => ActionButtonClicked?.Invoke(this, new EventArgs());

		/// <summary>
		/// Only active and submitted rows wire a row click. Any section 0 position that arrives
		/// here is therefore a scorecard row, and positionInSection - 1 indexes the list; headers
		/// and the footer never call this method.
		/// </summary>
		private void OnItemClick(int position)
		{
			(int positionInSection, int section) = GetPositionInSection(position);
			if (section == 0)
			{
				ActiveScorecardItemClicked?.Invoke(this, new ScorecardItemEventArgs { Scorecard = _scorecards[positionInSection - 1] });
			}
			else if (section == 1)
			{
				SubmittedScorecardItemClicked?.Invoke(this, new SubmittedScorecardItemEventArgs { ScorecardId = _submittedScorecards[positionInSection - 1].Id });
			}
		}

		/// <summary>
		/// On non-editable cards the reminder button is still visible as an awaiting-approval
		/// label. The PlayerCanEdit check makes taps on it do nothing in that case.
		/// </summary>
		private void OnSendReminderClick(int position)
		{
			(int positionInSection, _) = GetPositionInSection(position);
			var submittedScorecard = _submittedScorecards[positionInSection - 1];
			if (!submittedScorecard.PlayerCanEdit)
				return;
			SendReminderClicked?.Invoke(this, new SendReminderEventArgs { ScorecardId = submittedScorecard.Id, AttesterName = submittedScorecard.AttesterName });
		}
	}
}
