/*
 * Drives a sectioned list for signing a scorecard before it is submitted. The list has two
 * sections, each with a header row followed by one item. In the first section that item is the
 * player row, and in the second it is an empty placeholder. The player row shows the gross or
 * adjusted gross total and the player's name and course handicap, and it holds a signature pad.
 * Tapping the score button raises ScoreButtonClicked with the player's id. Finishing a stroke
 * raises SignatureUpdated with the signature as a base64 PNG, and clearing the pad raises it with
 * the cleared flag set.
 */
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using Android.Views;
using System;
using Macaron.Widgets;
using SolsaVia.Core.Entities.Scorecards;
using System.Linq;
using System.IO;
using System.Drawing;
using Xamarin.Controls;
using Android.Graphics;
using SolsaVia.Utils;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards {
    public class ScoreSubmitAdapter : SectionedAdapter {

        private Scorecard _scorecard;
        bool _requireRegisteredPlayerAsAttester;

        public EventHandler<ItemClickedEventArgs> ScoreButtonClicked;

        public ScoreSubmitAdapter(Scorecard scorecard , bool requireRegisteredPlayerAsAttester) {
            _scorecard = scorecard;
            _requireRegisteredPlayerAsAttester = requireRegisteredPlayerAsAttester;
        }

        /// <summary>
        /// Row kinds returned by GetItemViewType and used by OnCreateViewHolder to pick a layout,
        /// and by OnBindViewHolder to pick a cast.
        /// </summary>
        internal static class ViewType {
            internal const int HeaderItem = 0;
            internal const int PlayerItem = 1;
            internal const int PlayingPartnerItem = 2;
        }

        public override int SectionCount => 2;

        public override int GetItemCountInSection(int section) {
            // Both sections hold two rows, a header at offset 0 and one item at offset 1, so the
            // list shows four rows in total.
            return section == 0 ? 2 : 2;
        }

        /// <summary>
        /// Offset 0 is always a header; offset 1 is the player in section 0 and the playing partner
        /// in section 1; any other offset falls back to the playing-partner kind.
        /// </summary>
        public override int GetItemViewType(int section, int positionInSection) {
            switch (positionInSection) {
                case 0:
                    return ViewType.HeaderItem;
                case 1:
                    return section == 0 ? ViewType.PlayerItem : ViewType.PlayingPartnerItem;
                default:
                    return ViewType.PlayingPartnerItem;
            }
        }

        // ------------------------------------------------------
        // ViewHolders
        // ------------------------------------------------------
        private class PlayerScoreViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder {
            /// <summary>
            /// The id is fixed when the holder is created, so each tap on the gross button reports
            /// that id, not one read again at bind time.
            /// </summary>
            public PlayerScoreViewHolder(View itemView, int memberOrNonAffiliateId, System.Action<int> scoreButtonClickHandler) : base(itemView) {
                MemberOrNonAffiliateId = memberOrNonAffiliateId;
                PlayerText = itemView.FindViewById<TextView>(Resource.Id.playerText);
                GrossButton = itemView.FindViewById<Button>(Resource.Id.grossButton);
                GrossButton.Click += (s, e) => {
                    scoreButtonClickHandler(MemberOrNonAffiliateId);
                };
                SignaturePadView = itemView.FindViewById<SignaturePadView>(Resource.Id.signaturePad);
            }

            public int MemberOrNonAffiliateId { get; set; }
            public TextView PlayerText { get; set; }
            public Button GrossButton { get; set; }
            public SignaturePadView SignaturePadView { get; set; }
        }

        private class EmptyViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder {
            public EmptyViewHolder(View itemView) : base(itemView) {

            }
        }

        // ------------------------------------------------------
        // End view holders
        // ------------------------------------------------------
        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position) {

            var context = holder.ItemView.Context;
            // Turns the flat adapter position into a section and an offset; for example, position
            // 3 gives section 1, offset 1, which is a playing-partner row.
            var (positionInSection, section) = GetPositionInSection(position);
            var viewType = GetItemViewType(section, positionInSection);

            if (viewType == ViewType.PlayerItem) {
                // The player row only occurs at section 0, offset 1, so this picks the scorecard's
                // Player and the primary score entry.
                var player = viewType == ViewType.PlayerItem ? _scorecard.Player : _scorecard.PlayingPartner;
                var scoreEntry = positionInSection == 1 ? _scorecard.Entries?.FirstOrDefault(e => e.IsPrimary) : _scorecard.Entries?.FirstOrDefault(e => !e.IsPrimary);

                var playerViewHolder = (PlayerScoreViewHolder)holder;
                // Both totals are read for the entry's stage, but the scorecard decides which
                // format is shown: the adjusted total through a format string, or the plain gross
                // total.
                var grossScoreTotal = _scorecard.GetTotalGrossForPlayer(scoreEntry.ScoreEntryStageId);
                var adjustedGrossScoreTotal = _scorecard.GetTotalAdjustedGrossForPlayer(scoreEntry.ScoreEntryStageId);
                if (_scorecard.ShouldUseAdjustedGrossScoreFormat(scoreEntry.ScoreEntryStageId))
                {
                    playerViewHolder.GrossButton.Text = context.GetString(Resource.String.adjGrossScoreFormat, adjustedGrossScoreTotal);
                }
                else
                {
                    playerViewHolder.GrossButton.Text = grossScoreTotal.ToString();
                }
                // The caption is left empty when the entry has no course handicap text.
                playerViewHolder.PlayerText.Text = scoreEntry.CourseHandicapText != null ? context.GetString(Resource.String.playerScoreCaptionNoLabel, scoreEntry.PlayerName, scoreEntry.CourseHandicapText) : null;
                // Each completed stroke renders the whole pad as a 200 by 100 PNG in blue on light
                // gray, base64-encodes the bytes and reports them with the player's id, or -1 when
                // the id is missing.
                playerViewHolder.SignaturePadView.StrokeCompleted += async (s, e) => {
                    using (var fileStream = await ((SignaturePadView)s).GetImageStreamAsync(SignatureImageFormat.Png, Android.Graphics.Color.Blue, Android.Graphics.Color.LightGray, new SizeF { Width = 200, Height = 100 }))
                    using (var memoryStream = new MemoryStream()) {
                        fileStream.CopyTo(memoryStream);
                        var base64 = Convert.ToBase64String(memoryStream.ToArray());
                        OnSigatureStrokeCompleted(player.MemberOrNonAffiliateId.GetValueOrDefault(-1), scoreEntry.ScoreEntryStageId, base64);
                    }
                };
                playerViewHolder.SignaturePadView.Cleared += (s, e) => {
                    // The clear notice carries a null image; the event flag is set to true.
                    OnSignatureCleared(player.MemberOrNonAffiliateId.GetValueOrDefault(-1), scoreEntry.ScoreEntryStageId, null);
                };
                // The pad caption names the player whose signature is requested.
                playerViewHolder.SignaturePadView.CaptionText = context.GetString(Resource.String.playerSignatureTextPad,scoreEntry.PlayerName);

            } else if (viewType == ViewType.PlayingPartnerItem) {
                
                // The playing-partner row is an empty placeholder, so there is nothing to bind.
                var emptyViewHolder = (EmptyViewHolder)holder;

                return;
            } else {
                // The first header asks the player to confirm their scorecard; the second shows a
                // title only when a registered attester is required, and otherwise is blank.
                var text = section == 0 ? context.GetString(Resource.String.signatureConfirmPlayerScorecard) : _requireRegisteredPlayerAsAttester ? context.GetString(Resource.String.signatureConfirmTitle) : "";
                var header = (HeaderViewHolder)holder;
                header.HeaderText.Text = text;
            }
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            var inflater = LayoutInflater.FromContext(parent.Context);

            if (viewType == ViewType.PlayerItem) {
                // The id comes from the scorecard's Player, with -1 when it has none, and the same
                // id goes into every player holder.
                var playerId = _scorecard.Player.MemberOrNonAffiliateId.GetValueOrDefault(-1);
                return new PlayerScoreViewHolder(inflater.Inflate(Resource.Layout.layout_scorecard_submit_player, parent, false), playerId, OnItemClick);
            } else if (viewType == ViewType.PlayingPartnerItem) {
                // A bare view with no layout, so the playing-partner slot takes up a row but shows
                // no content.
                return new EmptyViewHolder(new View(parent.Context));
            } else {
                return new HeaderViewHolder(inflater.Inflate(Resource.Layout.layout_scorecard_submit_player_header, parent, false));
            }
        }

        /// <summary>
        /// Bridges the holder's id callback to the public ScoreButtonClicked field.
        /// </summary>
        void OnItemClick(int playerId) {
            ScoreButtonClicked?.Invoke(this, new ItemClickedEventArgs(playerId));
        }

        public event EventHandler<SignatureUpdatedEventArgs> SignatureUpdated;

        /// <summary>
        /// Reports a new signature image; the cleared flag stays false so listeners store the
        /// image.
        /// </summary>
        private void OnSigatureStrokeCompleted(int id, int scoreEntryStageId, string imageBase64) {
            SignatureUpdated?.Invoke(this, new SignatureUpdatedEventArgs {
                MemberOrNonAffiliateId = id,
                ScoreEntryStageId = scoreEntryStageId,
                SignatureCleared = false,
                ImageSignatureBase64 = imageBase64
            });
        }

        private void OnSignatureCleared(int id, int scoreEntryStageId, string imageBase64) {
            SignatureUpdated?.Invoke(this, new SignatureUpdatedEventArgs {
                MemberOrNonAffiliateId = id,
                ScoreEntryStageId = scoreEntryStageId,
                SignatureCleared = true,
                ImageSignatureBase64 = imageBase64
            });
        }

        /// <summary>
        /// Carries the id that the tapped row's holder captured when it was created.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs {
            public ItemClickedEventArgs(int playerId) {
                PlayerId = playerId;
            }

            public int PlayerId { get; }

        }

        /// <summary>
        /// Event data for one signature change: the stage and player it belongs to, whether the pad
        /// was cleared, and the base64 PNG, which is null on a clear.
        /// </summary>
        public class SignatureUpdatedEventArgs {
            public int ScoreEntryStageId { get; set; }
            public int MemberOrNonAffiliateId { get; set; }
            public bool SignatureCleared { get; set; }
            public string ImageSignatureBase64 { get; set; }
        }
    }
}
