/*
 * Drives a sectioned club search list whose layout depends on whether a query is set. With no
 * query, section 0 shows a header and the current location, and section 1 shows a header plus the
 * regions when any exist. With a query, a clubs section highlights the matched text in each club
 * name, and a places section lists autocomplete predictions and ends in a footer. The setters
 * store lists or the query and trigger refreshes, while the counting, view-type and binding
 * methods all read those same fields, so they must agree on which section holds what. Row clicks
 * return through OnItemClick, which maps the row to a section and raises one of four events with
 * an index that skips the header.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.MyGolf.Mobile.Utils;
using Google.Places;
using Macaron.Widgets;
using Region = SolsaVia.Core.Entities.Region;

namespace SolsaVia.MyGolf.Mobile.UI.Clubs
{
    public class ClubSearchAdapter : SectionedAdapter
    {
        /// <summary>
        /// Row view types returned by GetItemViewType and passed back to OnCreateViewHolder, which
        /// uses them to choose the layout and holder.
        /// </summary>
        private static class ViewType
        {
            public const int HeaderItem = 0;
            public const int DefaultItem = 1;
            public const int PlaceItem = 2;
            public const int Club = 3;
            public const int FooterItem = 4;
        }

        /// <summary>
        /// Raised with the zero-based index into the clubs list last passed to SetResults.
        /// </summary>
        public event EventHandler<ItemClickedEventArgs> ClubItemClicked;

        /// <summary>
        /// Raised without an index, for the current location row of the no-query layout.
        /// </summary>
        public event EventHandler CurrentLocationItemClicked;

        /// <summary>
        /// The index points into the predictions list given to SetPlaces.
        /// </summary>
        public event EventHandler<ItemClickedEventArgs> PlaceItemClicked;

        /// <summary>
        /// The index points into the regions list given to SetRegions, counted after the section
        /// header.
        /// </summary>
        public event EventHandler<ItemClickedEventArgs> RegionItemClicked;

        private string _currentLocation;

        /// <summary>
        /// A null or empty value selects the no-query layout in the counting, typing and binding
        /// methods.
        /// </summary>
        private string _query;

        private IList<Club> _Clubs;

        private IList<Region> _regions;

        private IList<AutocompletePrediction> _places;

        private Color? _textColorPrimary;

        private string _location;

        /// <summary>
        /// Converts the flat adapter position into a section and a row within it, then fills the
        /// holder that OnCreateViewHolder made for the same view type. Row 0 of each section is the
        /// header, so data rows read index row - 1. Footer rows match none of the branches and get
        /// no binding.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            var (clickedPosition, section) = GetPositionInSection(position);

            var viewType = GetItemViewType(section, clickedPosition);
            // Without a query section 0 holds the current location and section 1 the regions.
            if (string.IsNullOrEmpty(_query))
            {
                // レジストリベースのクラブリストの場合
                if (viewType == ViewType.HeaderItem)
                {
                    ((HeaderViewHolder) holder).HeaderText.Text = context.GetString(Resource.String.club_search_item_header_favorites);
                    return;
                }
                ((DefaultViewHolder) holder).PlaceText.Text = section == 0 ? _currentLocation : _regions[clickedPosition - 1].Name;
            }
            else
            {
                if (viewType == ViewType.HeaderItem)
                {
                    ((HeaderViewHolder) holder).HeaderText.Text = context.GetString(IsClubsSection(section) ? Resource.String.club_search_item_header_favorites : Resource.String.club_search_item_header_places);
                }
                else if (viewType == ViewType.DefaultItem)
                {
                    var Club = _Clubs[clickedPosition - 1];
                    // This is an ordinal, case-insensitive search for the first match. A name of
                    // "Sunrise Hills" with query "hill" gives start 8, so characters 8 to 11 get
                    // the secondary colour. No match returns -1 and the name is shown unstyled.
                    var start = Club.Name.IndexOf(_query, StringComparison.OrdinalIgnoreCase);
                    var text = new SpannableString(Club.Name);
                    var defaultViewHolder = (DefaultViewHolder) holder;
                    if (start != -1)
                    {
                        // ExclusiveExclusive keeps the span from growing over text inserted at
                        // either of its ends.
                        text.SetSpan(new ForegroundColorSpan(defaultViewHolder.TextColorSecondary), start, start + _query.Length, SpanTypes.ExclusiveExclusive);
                    }
                    defaultViewHolder.PlaceText.SetText(text, TextView.BufferType.Spannable);
                }
                else if (viewType == ViewType.PlaceItem)
                {
                    var place = _places[clickedPosition - 1];
                    var viewHolder = (PlaceViewHolder) holder;
                    // The place's name and its details, each with the secondary text colour on the
                    // matched part.
                    viewHolder.PlaceText.SetText(place.GetPrimaryText(new ForegroundColorSpan(viewHolder.TextColorSecondary)), TextView.BufferType.Spannable);
                    viewHolder.DetailsText.SetText(place.GetSecondaryText(new ForegroundColorSpan(viewHolder.TextColorSecondary)), TextView.BufferType.Spannable);
                }
            }
        }

        /// <summary>
        /// Any view type other than Default, Footer or Place gets a header holder. Default and
        /// place holders receive OnItemClick so their rows report clicks, while the footer holder
        /// gets no handler.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutInflater = LayoutInflater.FromContext(parent.Context);

            if (viewType == ViewType.DefaultItem)
            {
                return new DefaultViewHolder(layoutInflater.Inflate(Resource.Layout.item_club_search_default, parent, false), OnItemClick);
            }

            if (viewType == ViewType.FooterItem)
            {
                return new PlaceFooterViewHolder(layoutInflater.Inflate(Resource.Layout.item_club_search_place_footer, parent, false));
            }

            if (viewType == ViewType.PlaceItem)
            {
                return new PlaceViewHolder(layoutInflater.Inflate(Resource.Layout.item_club_search_place, parent, false), OnItemClick);
            }

            return new HeaderViewHolder(layoutInflater.Inflate(Resource.Layout.item_club_search_header, parent, false));
        }

        /// <summary>
        /// 絞り込み
        /// </summary>
        /// <param name="results">検索結果</param>
        public void SetResults(IList<Club> results)
        {
            // The current query is kept. The whole list is refreshed because the number of
            // sections may change.
            _Clubs = results;
            NotifyDataSetChanged();
        }

        public void SetResults(IList<Club> results, string query)
        {
            // A null query becomes empty, which selects the no-query layout. The query is stored
            // before SetResults refreshes so the new counts already use it.
            _query = query ?? string.Empty;
            SetResults(results);
        }

        /// <summary>
        /// 現在地の標準
        /// </summary>
        /// <param name="location">場所</param>
        public void SetLocation(string location)
        {
            _location = location;
            NotifyItemChanged(1);
        }

        /// <summary>
        /// 場所の設定をする
        /// </summary>
        /// <param name="places">場所</param>
        public void SetPlaces(IList<AutocompletePrediction> places)
        {
            // Everything is refreshed because an empty or non-empty places list removes or adds a
            // whole section.
            _places = places;
            NotifyDataSetChanged();
        }

        public void SetQuery(string query)
        {
            // Blank input clears clubs, places and query together so the counts fall back to the
            // no-query layout. Non-blank input stores the query and refreshes, since the counts
            // follow the results of the query.
            if (string.IsNullOrWhiteSpace(query))
            {
                _Clubs = null;
                _places = null;
                _query = null;
                NotifyDataSetChanged();
            }
            else
            {
                _query = query;
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// 地域の設定
        /// </summary>
        /// <param name="regions">地域</param>
        public void SetRegions(IList<Region> regions)
        {
            // The regions section appears only when this list has entries, so the section count
            // can change here.
            _regions = regions;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// リスト内のデータ数を返す
        /// </summary>
        public override int GetItemCountInSection(int section)
        {
            // With a query, a section that is neither clubs nor places counts 0 rows. _Clubs and
            // _places are dereferenced only after IsClubsSection or IsPlacesSection has shown them
            // non-empty.
            if (string.IsNullOrEmpty(_query))
            {
                // Section 0 has its header and the current location, while the region section has
                // a header plus one row per region, e.g. 3 regions give 4 rows.
                return section == 0 ? 2 : _regions?.Count > 0 ? _regions.Count + 1 : 0;
            }

            if (IsClubsSection(section))
            {
                // One header row plus one row per club.
                return _Clubs.Count + 1;
            }

            // For 3 predictions this gives 5 rows: the header at 0, places at 1 to 3 and the
            // footer at 4.
            if (IsPlacesSection(section))
            {
                // Header+places+footer
                return _places.Count + 2;
            }

            return 0;
        }

        /// <summary>
        /// 指定したポジションでアイテムタイプを取得する
        /// </summary>
        public override int GetItemViewType(int section, int positionInSection)
        {
            // Without a query, every section starts with a header and all other rows use the
            // default layout.
            if (string.IsNullOrEmpty(_query))
            {
                // 現在地セクションで、データが取得できるまではHeader
                return positionInSection == 0 ? ViewType.HeaderItem : ViewType.DefaultItem;
            }

            if (IsPlacesSection(section))
            {
                if (positionInSection == 0)
                {
                    return ViewType.HeaderItem;
                }

                // The last row counted by GetItemCountInSection is the footer. With 5 rows,
                // position 4 is the footer and positions 1 to 3 are places.
                return positionInSection == GetItemCountInSection(section) - 1 ? ViewType.FooterItem : ViewType.PlaceItem;
            }

            // データが取得できるまではHeader
            return positionInSection == 0 ? ViewType.HeaderItem : ViewType.DefaultItem;
        }

        /// <summary>
        /// アダプターの表示数
        /// </summary>
        public override int SectionCount
        {
            get
            {
                // Without a query there is 1 section, or 2 when regions exist. With a query each
                // non-empty list adds a section, so no results give 0 sections and no rows are
                // requested.
                var count = 0;

                if (string.IsNullOrEmpty(_query))
                {
                    count++;
                    if (_regions?.Count > 0)
                    {
                        count++;
                    }
                }
                else
                {
                    if (_Clubs?.Count > 0)
                    {
                        count++;
                    }

                    if (_places?.Count > 0)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        public void SetCurrentLocation(string location)
        {
            _currentLocation = location;
            // Adapter position 0 is only refreshed in the no-query layout, where section 0 shows
            // _currentLocation under its header.
            if (string.IsNullOrEmpty(_query))
            {
                NotifyItemChanged(0);
            }
        }

        /// <summary>
        /// Clubs take section 0 whenever there are any. With no clubs, section 0 goes to places.
        /// </summary>
        private bool IsClubsSection(int section)
        {
            return section == 0 && _Clubs?.Count > 0;
        }

        private bool IsPlacesSection(int section)
        {
            // Places take section 1 when clubs exist and section 0 otherwise. With 2 clubs and 3
            // places, section 0 is clubs and section 1 is places. With 0 clubs and 3 places,
            // section 0 is places.
            return _places?.Count > 0 && (!IsClubsSection(section) || section == 1);
        }

        /// <summary>
        /// アイテムの選択
        /// </summary>
        private void OnItemClick(int position)
        {
            // The first two checks read only the lists, not _query. So the current location and
            // region events depend on _Clubs and _places being null or empty, as SetQuery leaves
            // them on blank input. After that, section 0 is the current location and any other
            // section is the regions.
            var (clickedPosition, section) = GetPositionInSection(position);

            if (IsClubsSection(section))
            {
                // Subtracting 1 drops the header row, so row 1 becomes index 0.
                ClubItemClicked?.Invoke(this, new ItemClickedEventArgs(clickedPosition - 1));
            }
            else if (IsPlacesSection(section))
            {
                PlaceItemClicked?.Invoke(this, new ItemClickedEventArgs(clickedPosition - 1));
            }
            else if (section == 0)
            {
                CurrentLocationItemClicked?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                RegionItemClicked?.Invoke(this, new ItemClickedEventArgs(clickedPosition - 1));
            }
        }

        /// <summary>
        /// Carries a zero-based index into the list behind the clicked section.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(int index)
            {
                Index = index;
            }

            public int Index { get; }
        }

        private class ItemViewHolder : RecyclerView.ViewHolder
        {
            public ItemViewHolder(View itemView, Action<int> itemClickHandler) : base(itemView)
            {
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) itemClickHandler(AdapterPosition); };

                ClubTextView = itemView.FindViewById<TextView>(Resource.Id.text_club_name);
                DistanceTextView = itemView.FindViewById<TextView>(Resource.Id.text_distance);
            }

            public TextView ClubTextView { get; }

            public TextView DistanceTextView { get; }
        }

        /// <summary>
        /// Used for the current location, region and club rows, and all three bind only PlaceText.
        /// </summary>
        private class DefaultViewHolder : RecyclerView.ViewHolder
        {
            public DefaultViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                // AdapterPosition is NoPosition while the row is being removed or before a pending
                // layout places it. Such clicks are dropped instead of being mapped to the wrong
                // row.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };

                PlaceText = itemView.FindViewById<TextView>(Resource.Id.text_place);
                // The secondary colour is resolved once per holder from the theme of the item's
                // context and reused for every highlight span.
                TextColorSecondary = StyleUtil.GetStyleAttributeColor(itemView.Context, Android.Resource.Attribute.TextColorSecondary);
            }

            public TextView PlaceText { get; }

            public Color TextColorSecondary { get; }
        }

        /// <summary>
        /// Holds the footer row that closes the places section. It has no fields and
        /// OnBindViewHolder never fills it.
        /// </summary>
        private class PlaceFooterViewHolder : RecyclerView.ViewHolder
        {
            public PlaceFooterViewHolder(View itemView) : base(itemView)
            { }
        }

        /// <summary>
        /// Place rows show the prediction's primary text in PlaceText and its secondary text in
        /// DetailsText.
        /// </summary>
        private class PlaceViewHolder : RecyclerView.ViewHolder
        {
            public PlaceViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };

                DetailsText = itemView.FindViewById<TextView>(Resource.Id.text_details);
                PlaceText = itemView.FindViewById<TextView>(Resource.Id.text_place);
                TextColorSecondary = StyleUtil.GetStyleAttributeColor(itemView.Context, Android.Resource.Attribute.TextColorSecondary);
            }

            public TextView DetailsText { get; }

            public TextView PlaceText { get; }

            public Color TextColorSecondary { get; }
        }
    }
}
