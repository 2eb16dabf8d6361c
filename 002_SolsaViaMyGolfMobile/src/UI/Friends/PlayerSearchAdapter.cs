/*
 * Drives a search screen's list in which the first one or two positions are filter rows and every
 * later position maps to a search result. The owner pushes state in through SetClub,
 * SetSelectedCountry, SetQuery and SetResults, and each setter except SetQuery redraws the whole
 * list. Row clicks come back as the adapter's events. Filter rows raise the club or country event
 * by position. Result rows raise PlayerClicked or Friended with the result under that position.
 * SetQuery only stores the text, so it must come before the SetResults call whose empty list
 * should name it in the no-results hint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Interop;

namespace SolsaVia.MyGolf.Mobile.UI.Friends
{
    /// <summary>
    /// The player search list: the club filter row, the country filter row when that filter is
    /// enabled, then one row per result with its friend button (hidden in scorecard mode).
    /// </summary>
    public class PlayerSearchAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View type for the one or two leading filter rows; GetItemViewType picks it by position
        /// alone.
        /// </summary>
        private const int FilterViewType = 0;
        private const int ResultViewType = 1;
        private Club _club;
        private InteropCountry _country;
        private bool _isOtherCountry;
        private string _query;
        /// <summary>
        /// Null means no search has produced a list yet, which differs from an empty list: only an
        /// empty, non-null list can show the no-results hint.
        /// </summary>
        private IList<FriendSearchResult> _results;
        private string _searchHint;
        private bool _showSearchHint;

        public event EventHandler ClubFilterClicked;
        public event EventHandler CountryFilterClicked;
        public event EventHandler<ResultEventArgs> Friended;
        public event EventHandler<ResultEventArgs> PlayerClicked;

        public bool DisableFriends { get; set; }
        public bool EnableCountryFilter { get; set; }

        /// <summary>
        /// Number of filter rows ahead of the results, and the offset subtracted from every result
        /// position: with the country filter on, position 3 maps to _results[1].
        /// </summary>
        private int FilterCount => EnableCountryFilter ? 2 : 1;

        /// <summary>
        /// With no results yet, the list holds only the filter rows.
        /// </summary>
        public override int ItemCount => FilterCount + (_results?.Count ?? 0);

        public override int GetItemViewType(int position) => position < FilterCount ? FilterViewType : ResultViewType;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            if (viewType == FilterViewType)
                return new FilterViewHolder(inflater.Inflate(Resource.Layout.listitem_player_search_filter, parent, false), OnFilterClicked);
            // The click lambdas index _results when the click happens, not when the holder is
            // created, so a recycled holder always reports the result now bound at its position.
            return new ResultViewHolder(inflater.Inflate(Resource.Layout.listitem_player_search_result, parent, false),
                position => PlayerClicked?.Invoke(this, new ResultEventArgs(_results[position - FilterCount])),
                position => Friended?.Invoke(this, new ResultEventArgs(_results[position - FilterCount])));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            if (holder is FilterViewHolder filter)
            {
                // The club row also carries the hint: the server's, a search that found no one, or
                // the union's rule for searching outside the home club.
                bool isClubRow = position == 0;
                // The club row is switched off once a country other than the home one is chosen;
                // the country row is always enabled.
                filter.ItemView.Enabled = !isClubRow || !_isOtherCountry;
                filter.TitleText.Text = context.GetString(isClubRow ? Resource.String.player_search_club : Resource.String.player_search_country);
                // With no club chosen the club row reads as all clubs; the country row shows the
                // country name, or nothing until one is set.
                filter.ValueText.Text = isClubRow ? _club?.Name ?? context.GetString(Resource.String.player_search_all_clubs) : _country?.Name;
                // Hint priority on the club row: a server hint, then the no-results text when the
                // list is empty and a query is known, then the club hint when requested. The
                // country row never shows one.
                filter.HintText.Text = !isClubRow ? null
                    : _searchHint ?? (_results?.Count == 0 && _query != null ? context.GetString(Resource.String.player_search_no_results, _query)
                    : _showSearchHint ? context.GetString(Resource.String.player_search_club_hint) : null);
                // Rows with no hint collapse the hint view instead of leaving a blank line.
                filter.HintText.Visibility = string.IsNullOrEmpty(filter.HintText.Text) ? ViewStates.Gone : ViewStates.Visible;
                return;
            }

            var result = _results[position - FilterCount];
            var row = (ResultViewHolder)holder;
            row.NameText.Text = result.Name;
            // Only non-empty parts are joined, so a player with no home club shows just the
            // handicap label with no stray separator.
            row.DetailsText.Text = string.Join(" · ", new[] { result.HomeClub, result.HandicapLabel }.Where(s => !string.IsNullOrEmpty(s)));
            row.FriendButton.Visibility = DisableFriends ? ViewStates.Gone : ViewStates.Visible;
            // Disabled only while a request is pending and the player is not yet a friend; a
            // friend can still be removed with the same button.
            row.FriendButton.Enabled = result.IsFriend || !result.FriendRequestSent;
            row.FriendButton.Text = context.GetString(result.IsFriend ? Resource.String.player_search_remove_friend
                : result.FriendRequestSent ? Resource.String.player_search_request_sent : Resource.String.player_search_add_friend);
        }

        /// <summary>
        /// showSearchHint only takes effect when there is no server hint and no no-results message,
        /// following the order set in OnBindViewHolder.
        /// </summary>
        public void SetClub(Club club, bool showSearchHint)
        {
            _club = club;
            _showSearchHint = showSearchHint;
            NotifyDataSetChanged();
        }

        public void SetQuery(string query)
        {
            _query = query;
        }

        /// <summary>
        /// Null results clear the list (the query too when no hint is given with them).
        /// </summary>
        public void SetResults(IList<FriendSearchResult> results, string searchHint = null)
        {
            _results = results;
            _searchHint = searchHint;
            // Clearing the query here stops a later empty result set that arrives without a new
            // SetQuery from naming the old search text.
            if (results == null && searchHint == null)
                _query = null;
            NotifyDataSetChanged();
        }

        public void SetSelectedCountry(InteropCountry country, bool isOtherCountry)
        {
            _country = country;
            _isOtherCountry = isOtherCountry;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Position 0 is the club row and any other filter position is the country row.
        /// </summary>
        private void OnFilterClicked(int position)
        {
            (position == 0 ? ClubFilterClicked : CountryFilterClicked)?.Invoke(this, EventArgs.Empty);
        }

        public class ResultEventArgs : EventArgs
        {
            public ResultEventArgs(FriendSearchResult result)
            {
                Result = result;
            }

            public FriendSearchResult Result { get; }
        }

        private class FilterViewHolder : RecyclerView.ViewHolder
        {
            public FilterViewHolder(View itemView, Action<int> clickHandler) : base(itemView)
            {
                // AdapterPosition is NoPosition while the row is being removed or laid out again,
                // and such a click is dropped rather than passed on with an invalid index.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) clickHandler(AdapterPosition); };
                TitleText = itemView.FindViewById<TextView>(Resource.Id.player_search_filter_title);
                ValueText = itemView.FindViewById<TextView>(Resource.Id.player_search_filter_value);
                HintText = itemView.FindViewById<TextView>(Resource.Id.player_search_filter_hint);
            }

            public TextView TitleText { get; }
            public TextView ValueText { get; }
            public TextView HintText { get; }
        }

        private class ResultViewHolder : RecyclerView.ViewHolder
        {
            public ResultViewHolder(View itemView, Action<int> clickHandler, Action<int> friendHandler) : base(itemView)
            {
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) clickHandler(AdapterPosition); };
                NameText = itemView.FindViewById<TextView>(Resource.Id.player_search_result_name);
                DetailsText = itemView.FindViewById<TextView>(Resource.Id.player_search_result_details);
                FriendButton = itemView.FindViewById<Button>(Resource.Id.player_search_result_friend);
                // The friend button has its own listener, so a tap on it raises Friended and not
                // PlayerClicked.
                FriendButton.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) friendHandler(AdapterPosition); };
            }

            public TextView NameText { get; }
            public TextView DetailsText { get; }
            public Button FriendButton { get; }
        }
    }
}
