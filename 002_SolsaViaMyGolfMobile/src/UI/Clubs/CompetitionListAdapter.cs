/*
 * Shows competitions as a single section: a header row, then one row per competition with its
 * name, date and a formatted line of gender, round number and hole count. SetResults stores the
 * list and refreshes, and until it is called the section has no rows. Clicks on competition rows
 * return through OnItemClick, which raises CompetitionItemClicked with the competition's index in
 * that list.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.MyGolf;
using Macaron.Widgets;

namespace SolsaVia.MyGolf.Mobile.UI.Clubs
{
    public class CompetitionListAdapter : SectionedAdapter
    {
        private static class ViewType
        {
            public const int HeaderItem = 0;
            public const int DefaultItem = 1;
        }

        public event EventHandler<ItemClickedEventArgs> CompetitionItemClicked;

        private IList<ListCompetitionsResponse.CompetitionRec> _competitions;

        /// <summary>
        /// Row 0 of the section is the header, and row n shows _competitions[n - 1]. The details
        /// string resource is a composite format that receives gender, round number and hole count
        /// as arguments 0, 1 and 2.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            var (clickedPosition, section) = GetPositionInSection(position);

            var viewType = GetItemViewType(section, clickedPosition);
            if (viewType == ViewType.HeaderItem)
            {
                ((HeaderViewHolder) holder).HeaderText.Text = context.GetString(Resource.String.search_competition_header);
            }
            else if (viewType == ViewType.DefaultItem)
            {
                ((DefaultViewHolder) holder).NameText.Text = _competitions[clickedPosition - 1].Name;
                ((DefaultViewHolder) holder).DateText.Text = _competitions[clickedPosition - 1].RoundDate.ToShortDateFormat();
                ((DefaultViewHolder) holder).DetailsText.Text = string.Format(context.GetString(Resource.String.search_competition_item_details),
                                                                              _competitions[clickedPosition - 1].Gender,
                                                                              _competitions[clickedPosition - 1].RoundNo,
                                                                              _competitions[clickedPosition - 1].NumberOfHoles);
            }
        }

        /// <summary>
        /// Every view type other than DefaultItem gets a header holder built from the club search
        /// header layout.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutInflater = LayoutInflater.FromContext(parent.Context);

            if (viewType == ViewType.DefaultItem)
            {
                return new DefaultViewHolder(layoutInflater.Inflate(Resource.Layout.item_competition_search_default, parent, false), OnItemClick);
            }

            return new HeaderViewHolder(layoutInflater.Inflate(Resource.Layout.item_club_search_header, parent, false));
        }

        /// <summary>
        /// 絞り込み
        /// </summary>
        /// <param name="results">検索結果</param>
        public void SetResults(IList<ListCompetitionsResponse.CompetitionRec> results)
        {
            // A null list leaves the section empty, while an empty list still yields the header
            // row.
            _competitions = results;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// リスト内のデータ数を返す
        /// </summary>
        public override int GetItemCountInSection(int section)
        {
            // For example, 4 competitions give 5 rows: the header and rows 1 to 4.
            if (_competitions != null)
            {
                return _competitions.Count + 1;
            }

            return 0;
        }

        /// <summary>
        /// 指定したポジションでアイテムタイプを取得する
        /// </summary>
        public override int GetItemViewType(int section, int positionInSection)
        {
            // データが取得できるまではHeader
            return positionInSection == 0 ? ViewType.HeaderItem : ViewType.DefaultItem;
        }

        /// <summary>
        /// アダプターの表示数
        /// </summary>
        public override int SectionCount
        {
            // GetItemCountInSection ignores its section argument, which is consistent only because
            // section 0 is the sole section.
            get
            {
                // リストを一種類のみ使用
                return 1;
            }
        }

        /// <summary>
        /// アイテムの選択
        /// </summary>
        private void OnItemClick(int position)
        {
            var (clickedPosition, section) = GetPositionInSection(position);
            var viewType = GetItemViewType(section, clickedPosition);
            // Only DefaultItem rows raise the event, so row 0 never produces index -1. Row 3 gives
            // index 2.
            if (viewType == ViewType.DefaultItem)
            {
                CompetitionItemClicked?.Invoke(this, new ItemClickedEventArgs(clickedPosition - 1));
            }
        }

        /// <summary>
        /// The index is zero-based into the list last passed to SetResults.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs
        {
            public ItemClickedEventArgs(int index)
            {
                Index = index;
            }

            public int Index { get; }
        }

        private class HeaderViewHolder : RecyclerView.ViewHolder
        {
            public HeaderViewHolder(View itemView) : base(itemView)
            {
                // The header layout's root view must itself be a TextView, or this cast throws
                // InvalidCastException.
                HeaderText = (TextView) itemView;
            }

            public TextView HeaderText { get; }
        }

        private class DefaultViewHolder : RecyclerView.ViewHolder
        {
            public DefaultViewHolder(View itemView, Action<int> handler) : base(itemView)
            {
                NameText = itemView.FindViewById<TextView>(Resource.Id.text_name);
                DateText = itemView.FindViewById<TextView>(Resource.Id.text_date);
                DetailsText = itemView.FindViewById<TextView>(Resource.Id.text_details);

                // Clicks arriving while the position is NoPosition, such as during removal of the
                // row, are ignored.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
            }

            public TextView NameText { get; set; }

            public TextView DateText { get; set; }

            public TextView DetailsText { get; set; }
        }
    }
}
