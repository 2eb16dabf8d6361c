/*
 * Feeds a RecyclerView list of club competition events grouped by month. The list has a filter row
 * at the top, then a header row and event rows for each month, and a progress row at the end while
 * fewer events are loaded than the total. Callers push data through SetClubEvents, SetClub, SetAds
 * and SetAvailableCompetitionType, and each of these rebinds the whole list. Section counts, row
 * counts and view types are all worked out on demand from SectionHeaders, which regroups the
 * loaded events each time it is read; section 0 is kept for the filter. The nested view holders
 * pass button, radio and banner taps to private adapter methods, which raise them again as the
 * adapter's public events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.MyGolf.Mobile.UI.Widgets;
using Macaron.Utilities;
using Macaron.Widgets;

namespace SolsaVia.MyGolf.Mobile.UI.Competitions
{
    public class ClubEventsAdapter : SectionedAdapter
    {
        /// <summary>
        /// Used both as the grouping key for months and as the header text shown for each month
        /// section.
        /// </summary>
        private const string DateFormat = "MMM yyyy";
        /// <summary>
        /// Positions inside a section that GetItemViewType checks against when a row lies beyond
        /// the section's event rows.
        /// </summary>
        private IList<int> _adIndices;
        private IList<AdInfo> _ads;
        private RequestManager _glideRequestManager;
        /// <summary>
        /// The loaded page of events; it is null until SetClubEvents is called, and HasEvents and
        /// SectionHeaders both test for that null.
        /// </summary>
        private IList<ClubEventDetail> _clubEvents;
        private Club _selectedClub;
        /// <summary>
        /// The total number of events available. Comparing it with _clubEvents.Count decides
        /// whether the last section gets a trailing progress row.
        /// </summary>
        private int _totalCount;
        private string _selectedDateFilter = "Future";
        /// <summary>
        /// Supplies the segment buttons of the filter row and maps a segment index back to its
        /// display text in OnSegmentedItemClicked.
        /// </summary>
        private IList<AvailableCompetitionType> AvailableCompetitionType;
        public event EventHandler<EventArgs> FilterClicked;
        public event EventHandler<SegmentedClickedEventArgs> SegmentedClicked;
        public event EventHandler<ItemClickedEventArgs> ItemClicked;
        public event EventHandler<AdView.BannerClickedEventArgs> AdClicked;
        public event EventHandler<ItemChangedEventArgs> ItemChanged;

        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; set; }
        }

        public class ItemChangedEventArgs : EventArgs
        {
            public ItemChangedEventArgs(int id, int competitionRoundId, int clubId)
            {
                Id = id;
                CompetitionRoundId = competitionRoundId;
                ClubId = clubId;
            }

            public int Id { get; set; }

            public int CompetitionRoundId { get; set; }

            public int ClubId { get; set; }
        }

        public class SegmentedClickedEventArgs : EventArgs
        {
            public SegmentedClickedEventArgs(string displayText)
            {
                DisplayText = displayText;
            }

            public string DisplayText { get; set; }
        }

        /// <summary>
        /// The events shown as selected; event rows read this list at bind time through
        /// IsAlreadySelectedEvent.
        /// </summary>
        public List<ClubEventDetail> ClubEventDetails = new List<ClubEventDetail>();

        public override int GetItemCountInSection(int section)
        {
            if (section == 0)
            {
                return 1;
            }

            // One extra row per month section for its header at position 0; rows 1..N are that
            // month's events. The filter section 0 has no header. The last month ends with the
            // progress row while more events are to load.
            return CalculateNumberOfRowsInSection(section) + 1 + (section == SectionCount - 1 && _clubEvents.Count < _totalCount ? 1 : 0);
        }

        /// <summary>
        /// Checks run in a fixed order: the filter section first, then the -1 guards, then the
        /// header at position 0, then the progress row, then event rows. For example, the last
        /// month with 3 events and more to load has 5 rows: 0 is the header, 1 to 3 are events, and
        /// 4 is progress.
        /// </summary>
        public override int GetItemViewType(int section, int positionInSection)
        {
            if (section == 0)
            {
                return ViewType.FilterItem;
            }

            // The -1 check comes before GetItemCountInSection, so an unmapped position is given
            // the empty layout without any row count being worked out.
            if ((section == -1) || (positionInSection == -1))
            {
                return ViewType.EmptyItem;
            }

            var sectionRows = GetItemCountInSection(section);
            
            if (positionInSection == 0)
            {
                return ViewType.HeaderItem;
            }

            //Progress
            if (section == SectionCount - 1 && (positionInSection == sectionRows - 1) &&  _clubEvents.Count < _totalCount)
            {
                return ViewType.ProgressItem;
            }

            //Club Event Detail
            if (positionInSection <= sectionRows - 1)
            {
                return ViewType.ClubEventItem;
            }


            //Ad
            if (!_adIndices.Any(i => i == positionInSection))
            {
                // Rows past the section's row count are only ads when their position appears in
                // _adIndices.
                return ViewType.ClubEventItem;
            }
            
            return ViewType.AdItem;
        }

        public override int SectionCount
        {
            // With no events loaded, SectionHeaders is null and only the filter section is
            // counted.
            get { return 1 + (SectionHeaders?.Count ?? 0); }
        }

        public override int ItemCount
        {
            get
            {
                // Starts at 1 for the filter row. Each month section then adds its events plus its
                // header.
                var result = 1;
                var n = 0;
                foreach (var sectionHeader in SectionHeaders.Keys)
                {
                    n += SectionHeaders[sectionHeader].Count + 1;
                }

                // A trailing progress row is added while fewer events are loaded than the server
                // total: e.g. 2 months of 3 and 4 events give n = 3+1 + 4+1 = 9; with _totalCount
                // 20 the count is 1 + 9 + 1 = 11, with _totalCount 7 it is 1 + 9 = 10.
                result += _clubEvents.Count < _totalCount ? n + 1 : n;
                return result;
            }
        }

        /// <summary>
        /// Each view type gets its own layout and holder. Any type not matched here, including
        /// EmptyItem, falls through to the no-events layout.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);
            if (viewType == ViewType.ClubEventItem)
            {
                var itemView = inflater.Inflate(Resource.Layout.item_club_event, parent, false);
                return new ClubEventViewHolder(itemView, OnItemChanged);
            }
            if (viewType == ViewType.HeaderItem)
            {
                var itemView = inflater.Inflate(Resource.Layout.item_section_header, parent, false);
                return new HeaderViewHolder(itemView);
            }
            if (viewType == ViewType.FilterItem)
            {
                var itemView = inflater.Inflate(Resource.Layout.item_club_event_header, parent, false);
                // The segment radio buttons are built from AvailableCompetitionType as it stands
                // when this holder is created. Binding only sets the club button text.
                return new FilterViewHolder(itemView, AvailableCompetitionType, OnFilterItemClicked, OnSegmentedItemClicked);
            }
            if (viewType == ViewType.AdItem)
            {
                var itemView = inflater.Inflate(Resource.Layout.item_ad, parent, false);
                return new AdViewHolder(itemView, OnAdClicked);
            }
            if (viewType == ViewType.ProgressItem)
            {
                var itemView = inflater.Inflate(Resource.Layout.item_club_event_progress, parent, false);
                return new ProgressViewHolder(itemView);
            }

            {
                var itemView = inflater.Inflate(Resource.Layout.item_no_clubevent, parent, false);
                return new EmptyViewHolder(itemView);    
            }
        }

        public bool IsAlreadySelectedEvent(int competitionId, int competitionRoundId)
        {
            // Matches by competition and round id, so a detail counts as selected even if it is a
            // different instance, and each round of a competition is selected on its own.
            return ClubEventDetails.Any(x => x.Id == competitionId && x.CompetitionRoundId == competitionRoundId);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            // Turns the flat adapter position into a section and a row within it. Section 0 is the
            // filter, so month sections begin at 1.
            var (positionInSection, sectionRow) = GetPositionInSection(position);
            var type = GetItemViewType(sectionRow, positionInSection);

            if (type == ViewType.HeaderItem)
            {
                ((HeaderViewHolder)holder).HeaderText.Text = SectionHeaders.Keys.ToList()[sectionRow - 1];
            }
            else if (type == ViewType.FilterItem)
            {
                ((FilterViewHolder)holder).ClubFilterButton.Text = _selectedClub?.Name;
            }
            else if (type == ViewType.ClubEventItem)
            {
                // Both indices drop by one: the section index skips the filter section, and the
                // row index skips the header row. For example, section 2, row 3 gives the third
                // event of the second month key.
                var clubEvent = SectionHeaders[SectionHeaders.Keys.ToList()[sectionRow - 1]].ToList()[positionInSection - 1];
                if (holder is ClubEventViewHolder viewHolder)
                {
                    viewHolder.CompetitionNameTextView.Text = clubEvent.Name;
                    // The fee is cast to a nullable float before it is put into the text.
                    viewHolder.EventPriceTextView.Text = $"{BaseApp.Profile.CurrencySymbol} {(float?)clubEvent.EntryFee}";
                    viewHolder.CompetitionTypeTextView.Text = clubEvent.CompetitionType;
                    
                    StyleUtil.SetTextMaterialFontIcon(context, viewHolder.ClubNameTextView, context.GetString(Resource.String.text_clubevent_clubname, clubEvent.ClubName), '\ue903');
                    var dateText = context.GetString(Resource.String.text_clubevent_date, context.GetString(Resource.String.date_string, clubEvent.RoundDate.ToAppTime().ToJavaDate()));
                    StyleUtil.SetTextMaterialFontIcon(context, viewHolder.DateTextView, dateText, '\ue964');
                    // The ids go onto the button as tags so that its click handler reports the
                    // event bound now. Recycled holders get new tags on each bind.
                    viewHolder.SelectButton.SetTag(Resource.Id.ClubEventId, clubEvent.Id);
                    viewHolder.SelectButton.SetTag(Resource.Id.CompetitionRoundId, clubEvent.CompetitionRoundId);
                    viewHolder.SelectButton.SetTag(Resource.Id.ClubId, clubEvent.ClubId);
                    // Selection is looked up by competition and round id in ClubEventDetails
                    // rather than stored on the event, so rebinding after that list changes
                    // refreshes the button.
                    SetSelected(viewHolder, IsAlreadySelectedEvent(clubEvent.Id, clubEvent.CompetitionRoundId), clubEvent.AutoEntry);
                    // This must run after SetSelected. For a disabled event it replaces the
                    // selected colours with grey text on a transparent background.
                    AllowSelect(viewHolder, !clubEvent.DisableSelect);
                }
            }
        }

        private void OnItemChanged(int id, int competitionRoundId, int clubId)
        {
            this.ItemChanged?.Invoke(this, new ItemChangedEventArgs(id, competitionRoundId, clubId));
        }

        /// <summary>
        /// autoEntry only changes the label when the event is selected; an unselected button always
        /// reads "Select" in blue.
        /// </summary>
        private void SetSelected(ClubEventViewHolder viewHolder, bool selected, bool autoEntry = false)
        {
            var selectedColor = selected ? Color.White : Color.Blue;
            viewHolder.SelectButton.Text = selected ? (autoEntry ? "AutoEntry" : "Selected") : "Select";
            viewHolder.SelectButton.SetTextColor(selectedColor);
            viewHolder.SelectButton.SetBackgroundColor(selected ? Color.DarkGreen : Color.Transparent);
        }

        private void AllowSelect(ClubEventViewHolder viewHolder, bool allowSelect)
        {
            viewHolder.SelectButton.Enabled = allowSelect;
            if (!allowSelect)
            {
                viewHolder.SelectButton.SetTextColor(Color.DimGray);
                viewHolder.SelectButton.SetBackgroundColor(Color.Transparent);
            }
        }

        /// <summary>
        /// Duplicates are skipped through List.Contains, which uses the type's Equals rather than
        /// the id match in IsAlreadySelectedEvent.
        /// </summary>
        void AddClubEvent(ClubEventDetail clubEventDetail)
        {
            if (!ClubEventDetails.Contains(clubEventDetail))
            {
                ClubEventDetails.Add(clubEventDetail);
            }
        }

        /// <summary>
        /// The indices are compared with positions inside a section, not with flat adapter
        /// positions.
        /// </summary>
        public void SetAds(IList<AdInfo> ads, List<int> indices)
        {
            _ads = ads;
            _adIndices = indices;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Sets the events and the total together, because the progress row depends on both. For
        /// example, 10 loaded events of 25 show a progress row, while 25 of 25 do not.
        /// </summary>
        public void SetClubEvents(IList<ClubEventDetail> clubEvents, int totalCount)
        {
            _clubEvents = clubEvents;
            _totalCount = totalCount;
            NotifyDataSetChanged();
        }

        public void SetClub(Club club)
        {
            _selectedClub = club;
            NotifyDataSetChanged();
        }

        public void SetAvailableCompetitionType(IList<AvailableCompetitionType> availableCompetitionType)
        {
            this.AvailableCompetitionType = availableCompetitionType;
            NotifyDataSetChanged();
        }
        private void OnAdClicked(string adLink)
        {
            AdClicked?.Invoke(this, new AdView.BannerClickedEventArgs(adLink));
        }

        /// <summary>
        /// Maps the flat position back to its event. It then returns the index of the first loaded
        /// event with the same round id, or -1 if none has it.
        /// </summary>
        private void OnItemClicked(int position)
        {
            var (positionInSection, sectionRow) = GetPositionInSection(position);
            var clubEvent = SectionHeaders[SectionHeaders.Keys.ToList()[sectionRow - 1]].ToList()[positionInSection - 1] ;
            var indexOf = _clubEvents.ToList().FindIndex(ce => ce.CompetitionRoundId == clubEvent.CompetitionRoundId);
            ItemClicked?.Invoke(this, new ItemClickedEventArgs(indexOf));
        }

        /// <summary>
        /// The position from the holder is not passed on; listeners only learn that the club button
        /// was tapped.
        /// </summary>
        private void OnFilterItemClicked(int position)
        {
            FilterClicked?.Invoke(this, new EventArgs());
        }

        private void OnSegmentedItemClicked(int position)
        {
            // A negative index, as when the radio group reports no checked button, is treated as
            // the first segment.
            var positionToUse = position < 0 ? 0 : position;
            SegmentedClicked?.Invoke(this, new SegmentedClickedEventArgs(AvailableCompetitionType[positionToUse]?.DisplayText));
        }

        /// <summary>
        /// Builds a new dictionary on every read, so changes made to a returned value do not carry
        /// over. Callers that read it several times regroup the events each time.
        /// </summary>
        public Dictionary<string, List<ClubEventDetail>> SectionHeaders
        {
            get
            {
                if (this._clubEvents == null)
                {
                    return null;
                }
                
                // The key is the round date formatted as a month and year in the current culture.
                // The same month in two different years forms two groups.
                var result = this._clubEvents
                    .GroupBy(c => c.RoundDate.ToString(DateFormat))
                    .ToDictionary(g => g.Key, g => g.ToList());

                return result;
            }
        }

        /// <summary>
        /// Month section n reads the event count of the key at n - 1. It returns 0 when no events
        /// are loaded or when section is negative.
        /// </summary>
        public int CalculateNumberOfRowsInSection(int section)
        {
            if(section < 0) return 0;
            if (section == 0) return 1;
            return HasEvents ? SectionHeaders[SectionHeaders.Keys.ToList()[section - 1]].Count : 0;
        }

        public bool HasEvents => _clubEvents != null;

        #region ADAPTER STUFF
        /// <summary>
        /// Passes the banner link to the adapter, which raises it as AdClicked.
        /// </summary>
        class AdViewHolder : RecyclerView.ViewHolder
        {
            public AdView AdView { get; }

            public AdViewHolder(View itemView, Action<string> handler) : base(itemView)
            {
                this.AdView = itemView.FindViewById<AdView>(Resource.Id.adView);
                this.AdView.BannerClicked += (sender, e) =>
                {
                    handler(e.AdLink);
                };
            }
        }

        class ClubEventViewHolder : RecyclerView.ViewHolder
        {
            readonly Action<int, int, int> _onItemChanged;
            public TextView EventPriceTextView { get; }
            public TextView CompetitionNameTextView { get; }
            public TextView ClubNameTextView { get; }
            public TextView CompetitionTypeTextView { get; }
            public Button SelectButton { get; }
            public TextView DateTextView { get; }
            public ClubEventViewHolder(View itemView, Action<int, int, int> handler) : base(itemView)
            {
                _onItemChanged = handler;
                CompetitionNameTextView = itemView.FindViewById<TextView>(Resource.Id.textCompetitionName);
                DateTextView = itemView.FindViewById<TextView>(Resource.Id.textDate);
                ClubNameTextView = itemView.FindViewById<TextView>(Resource.Id.textClubName);
                CompetitionTypeTextView = itemView.FindViewById<TextView>(Resource.Id.textCompetitionType);
                EventPriceTextView =  itemView.FindViewById<TextView>(Resource.Id.textEventPrice);
                SelectButton = itemView.FindViewById<Button>(Resource.Id.buttonSelect);
                SelectButton.Click += SelectButton_Click;
            }
            
            /// <summary>
            /// The casts unbox the int tags that OnBindViewHolder set. The ids then go to the
            /// adapter, which raises ItemChanged with them.
            /// </summary>
            private void SelectButton_Click(object sender, EventArgs e)
            {
                var currButton = sender as Button;
                if (currButton == null) return;

                var id = (int)currButton.GetTag(Resource.Id.ClubEventId);
                var competitionRoundId = (int)currButton.GetTag(Resource.Id.CompetitionRoundId);
                var clubId = (int)currButton.GetTag(Resource.Id.ClubId);
                _onItemChanged(id, competitionRoundId, clubId);
            }
        }

        class FilterViewHolder : RecyclerView.ViewHolder
        {
            public Button ClubFilterButton { get; }

            public RadioGroup ClubSegmentedRadioGroup { get; }

            readonly Action<int> _onSegmentedItemClicked;
            public List<RadioButton> RadioBtns = new List<RadioButton>();
            public TextView SearchHint { get; set; }


            public FilterViewHolder(View itemView, IList<AvailableCompetitionType> availableCompetitionTypes, Action<int> clickHandler, Action<int> onSegmentedItemClicked) : base(itemView)
            {
                _onSegmentedItemClicked = onSegmentedItemClicked;
                ClubFilterButton = itemView.FindViewById<Button>(Resource.Id.buttonClubDropDown);
                ClubSegmentedRadioGroup = itemView.FindViewById<RadioGroup>(Resource.Id.clubEventSegmentedRadioGroup);
                // Taps are ignored while the holder has no adapter position, as when it is not
                // bound.
                ClubFilterButton.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) clickHandler(AdapterPosition); };

                var tempRadioBtns = new List<RadioButton>();
                if (availableCompetitionTypes != null)
                {
                    for (var i = 0; i < availableCompetitionTypes.Count; i++)
                    {
                        var radio = CreateRadioBtn(availableCompetitionTypes[i]?.DisplayText, itemView.Context);
                        tempRadioBtns.Add(radio);
                        ClubSegmentedRadioGroup.AddView(radio);
                    }
                }
                // The handler is attached before the first button is checked. Checking it
                // therefore raises CheckedChange, which reports segment 0 while the holder is
                // still being created.
                ClubSegmentedRadioGroup.CheckedChange += ClubSegmentedRadioGroup_CheckedChange;
                if (tempRadioBtns != null && tempRadioBtns.Any())
                {
                    tempRadioBtns[0].Checked = true;
                }
                SearchHint = itemView.FindViewById<TextView>(Resource.Id.textSearchHint);
            }

            private void ClubSegmentedRadioGroup_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
            {
                // Turns the checked view id into the button's child index, which matches its index
                // in the competition type list because the buttons were added in that order.
                var rb = ClubSegmentedRadioGroup.FindViewById<RadioButton>(e.CheckedId);
                var position = ClubSegmentedRadioGroup.IndexOfChild(rb);
                _onSegmentedItemClicked(position);
            }

            private RadioButton CreateRadioBtn(string text, Context context)
            {
                var radio = new SegmentButton(context);
                radio.Text = text;
                radio.Gravity = GravityFlags.Center;

                return radio;
            }
        }

        class ProgressViewHolder : RecyclerView.ViewHolder
        {
            public ProgressViewHolder(View itemView) : base(itemView)
            {
            }
        }

        class EmptyViewHolder : RecyclerView.ViewHolder
        {
            public EmptyViewHolder(View itemView) : base(itemView)
            {
            }
        }

        /// <summary>
        /// The ids that GetItemViewType returns and that OnCreateViewHolder and OnBindViewHolder
        /// switch on; each value is distinct.
        /// </summary>
        public static class ViewType
        {
            public const int HeaderItem = 1;
            public const int ClubEventItem = 2;
            public const int AdItem = 3;
            public const int ProgressItem = 4;
            public const int FilterItem = 5;
            public const int EmptyItem = 6;
        }
        #endregion
    }
}
