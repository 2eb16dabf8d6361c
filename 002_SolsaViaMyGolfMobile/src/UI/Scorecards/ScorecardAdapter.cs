/*
 * Feeds a RecyclerView with one golf scorecard laid out as a single section: a header, a row of
 * player names with course handicaps, one row per hole, a subtotal row after each block of nine
 * holes, and a total footer. GetItemCountInSection and GetViewTypeAndIndexedScore together map a
 * flat position to a row kind and a 1-based hole index. OnCreateViewHolder inflates the layout for
 * that kind, and OnBindViewHolder fills it from the scorecard stored by SetScorecard. Each row has
 * two player columns, and the page number passed with the scorecard chooses which pair of entries
 * fills them. Hole rows tint the gross score by its relation to par, and taps on hole rows raise
 * ItemClicked with the hole index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics.Drawable;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.Utils;
using SolsaVia.Utils;
using Macaron.Widgets;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using static SolsaVia.Core.Entities.Scorecards.Scorecard;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// Uses exactly one section, so every row position is also its position inside section 0.
    /// </summary>
    public class ScorecardAdapter : SectionedAdapter
    {
	    /// <summary>
	    /// Row kinds returned by GetItemViewType; OnCreateViewHolder turns each one into its own
	    /// layout and holder.
	    /// </summary>
	    private const int ScoreDateViewType = 2;
	    private const int ScoreFooterViewType = 1;
	    private const int ScoreHeaderViewType = 0;
	    private const int ScoreHoleViewType = 3;
	    private const int ScoreSumViewType = 4;
	    /// <summary>
	    /// Holes per half of the card; this sets how many hole rows sit between subtotals and how
	    /// far a back-nine course shifts hole indexes.
	    /// </summary>
	    private const int HoleSectionRowCount = 9;
	    /// <summary>
	    /// Fixed rows added to the hole count: header, date/player row and footer.
	    /// </summary>
	    private const int ItemCountOffset = 3;
	    
	    private readonly string _playerName;
		private readonly int _profilePicturePlaceholderId;
		private readonly string _profilePictureUrl;
		
		private Scorecard _scorecard;
		private Color? _textColorPrimary;
		private Color? _textColorPrimaryInverse;
		/// <summary>
		/// Only zero versus non-zero matters: zero shows the primary entry with the non-primary
		/// PlayerNum 1 entry, and any other value shows the non-primary PlayerNum 2 and PlayerNum 3
		/// entries.
		/// </summary>
		private int _loadPageNum = 0;
		
		public override int SectionCount { get; } = 1;

		public event EventHandler<ItemClickedEventArgs> ItemClicked;

		public ScorecardAdapter()
		{
		}
		
		/// <summary>
		/// The hole count is read from the first entry only, and it is 0 when no scorecard or entry
		/// is set.
		/// </summary>
		public override int GetItemCountInSection(int section)
		{
			var holeCount = this._scorecard?.Entries
				?.FirstOrDefault()
				?.Holes
				?.Count ?? 0;

			// Adds one subtotal row per full nine holes. For 18 holes this gives 18 + 2 + 3 = 23
			// rows, for 9 holes 13 rows, and with no scorecard 3 rows.
			return holeCount + (holeCount / HoleSectionRowCount + ItemCountOffset);
		}

		public override int GetItemViewType(int section, int positionInSection)
		{
			var (itemType, _, _) = this.GetViewTypeAndIndexedScore(positionInSection);
			
			return itemType;
		}
		
		/// <summary>
		/// Returns the row kind and, for hole rows, the 1-based hole index before any back-nine
		/// shift; for subtotal rows it returns the first hole of that block (1 or 10), and -1 where
		/// no hole applies. The layout assumes at most 18 holes.
		/// </summary>
		private (int viewType, Scorecard scorecard, int holeIndex) GetViewTypeAndIndexedScore(int position)
		{
			if (position == 0)
			{
				return (ScoreHeaderViewType, this._scorecard, -1);
			}
			
			// The footer test comes before the date and subtotal tests, so with no holes (3 rows)
			// position 2 becomes the footer and not a hole row.
			if (position == (GetItemCountInSection(0) - 1))
			{
				return (ScoreFooterViewType, this._scorecard, -1);
			}

			var scores = this._scorecard;

			// Hole rows before the first subtotal sit one place after their hole number, because
			// of the date row. Later hole rows sit two places after it, because of the subtotal at
			// position 11. For example, position 2 is hole 1 and position 12 is hole 10.
			var holeIndex = position < 11 ? position - 1 : position - 2;

			if (position == 1)
			{
				return (ScoreDateViewType, scores, -1);
			}
			
			// Position 11 always ends the first nine, and position 21 ends the second nine on an
			// 18-hole card. On a 9-hole card, position 12 is already the footer, so 21 is never
			// reached.
			if (position == 11) 
			{
				return (ScoreSumViewType, scores, 1);
			}
			
			if (position == (21))
			{
				return (ScoreSumViewType, scores, 10);
			}

			return (ScoreHoleViewType, scores, holeIndex);
		}

		/// <summary>
		/// Header rows have no case here and keep their inflated layout unchanged.
		/// </summary>
		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var context = holder.ItemView.Context;
			// The adapter position is first converted to a section and an offset, and that offset
			// is what GetViewTypeAndIndexedScore expects.
			var (positionInSection, section) = this.GetPositionInSection(position);

			if (section == 0)
			{
				
				var (viewType, scores, holeIndex) = this.GetViewTypeAndIndexedScore(positionInSection);

				switch (viewType)
				{
					case ScoreHoleViewType:

						ScoreEntryRec? playerOneScoreEntryRec;
						
						// SingleOrDefault throws if more than one entry matches a selector, so
						// each pair of player slots must be unique among the entries.
						if (_loadPageNum != 0)
						{
							playerOneScoreEntryRec = _scorecard.Entries
								.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 2);
						}
						else
						{
							playerOneScoreEntryRec = _scorecard.Entries
								.SingleOrDefault(p => p.IsPrimary);
						}

	                    // On a back-nine course, row hole numbers 1–9 map to stored hole indexes
	                    // 10–18. The shifted value is also used below for the side-match lookups.
	                    if (this._scorecard.Club.Course.Marker.IsBack9Course != null && this._scorecard.Club.Course.Marker.IsBack9Course.Value)
		                    holeIndex += HoleSectionRowCount;
	                    
						// The left-column entry must exist and hold a record for this hole,
						// because its par and alias are read without a null check.
						var playerScoreForHole = playerOneScoreEntryRec.Holes.FirstOrDefault(h => h.HoleIndex == holeIndex);

	                    var parForHolePlayer1 = playerScoreForHole.Par;
						
						var viewHolder = (ScoreHoleViewHolder)holder;
						viewHolder.HoleTextView.Text = playerScoreForHole.Alias;
						viewHolder.ParTextView.Text = parForHolePlayer1.ToString();

						// Writes the gross text and tints its background by the score relative to
						// par; see the overload that takes the raw numbers.
						this.SetTextColorForScore(viewHolder.GrossTextView, context, playerScoreForHole, false);

						// With one player, or with no entry in the right-column slot, the second
						// gross cell is cleared and its tint reset, so a recycled holder shows no
						// stale value.
						if (this._scorecard.GetPlayerCount() > 1)
						{
							ScoreEntryRec? playerTwoScoreEntryRec;

							if (_loadPageNum != 0)
							{
								playerTwoScoreEntryRec = _scorecard.Entries
									.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 3);
							}
							else
							{
								playerTwoScoreEntryRec = _scorecard.Entries
									.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 1);
							}

							if (playerTwoScoreEntryRec != null)
							{
								var playerTwoScoreForHole =
									playerTwoScoreEntryRec.Holes.FirstOrDefault(h => h.HoleIndex == holeIndex);
								
								SetTextColorForScore(viewHolder.GrossTextView2, context, playerTwoScoreForHole, false);
							}
							else
							{
								this.ScoreNotEntered(viewHolder.GrossTextView2);
							}
						}
						else
							this.ScoreNotEntered(viewHolder.GrossTextView2);
						// Match play shows two parts: the running match state up to this hole and
						// the result of this hole alone.
						if (this._scorecard.IsSideMatchOn == true)
						{
							var matchScores = ScorecardUtils.GetSideMatch(this._scorecard);
	                        // Adds up per-hole match scores up to and including this hole. For
	                        // example, scores of 1, 0 and −1 on holes 1–3 give a running total of
	                        // 0 at hole 3.
	                        var matchSum = matchScores?.MatchScores?
		                        .Where(h => h.HoleIndex <= holeIndex)
		                        .Sum(s => s.Score);
							var matchScore = matchScores?.MatchScores?
								.FirstOrDefault(x => x.HoleIndex == holeIndex)?.Score;

							// A hole score of 1 reads as won, 0 as halved and any negative value
							// as lost; a missing score or any value above 1 shows nothing.
							var result = matchScore switch
							{
								1 => context.GetString(Resource.String.MatchResult_Won),
								0 => context.GetString(Resource.String.MatchResult_Halved),
								< 0 => context.GetString(Resource.String.MatchResult_Lost),
								_ => string.Empty,
							};
							// The running total is shown as the square string when 0, as up by the
							// total when positive, and as down by its magnitude when negative. For
							// example, −2 becomes down 2.
							var totalText = matchSum switch
							{
								0 => context.GetString(Resource.String.UnitName_ScoreA, string.Empty),
								> 0 => context.GetString(Resource.String.UnitName_ScoreUp_Template, matchSum),
								_ => context.GetString(Resource.String.UnitName_ScoreDown_Template, -matchSum)
							};
							viewHolder.SidematchTextView.Text = 
								context.GetString(Resource.String.MatchScore_Display, totalText, result);
							break;
						}

						break;
					
					case ScoreDateViewType:

						var dateViewHolder = (ScoreDateViewHolder)holder;

						ScoreEntryRec playerOneDateScores;

						if (_loadPageNum != 0)
						{
							playerOneDateScores = _scorecard.Entries
								.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 2);
						}
						else
						{
							playerOneDateScores = _scorecard.Entries
								.SingleOrDefault(p => p.IsPrimary);
						}
						
						dateViewHolder.Player1TextView.Text = context.GetString(
							Resource.String.ScorecardPlayerNameHandicap_Template, playerOneDateScores.PlayerName,
							playerOneDateScores.CourseHandicap);

						// The right-column name is written only when the scorecard has more than
						// one player; otherwise Player2TextView keeps whatever text it already
						// had.
						if (this._scorecard.GetPlayerCount() > 1)
						{
							ScoreEntryRec playerTwoDateScores;

							if (_loadPageNum != 0)
							{
								playerTwoDateScores = _scorecard.Entries
								.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 3);
							}
							else
							{
								playerTwoDateScores = _scorecard.Entries
								.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 1);
							}

							if (playerTwoDateScores != null)
							{
								dateViewHolder.Player2TextView.Text = context.GetString(
									Resource.String.ScorecardPlayerNameHandicap_Template, playerTwoDateScores.PlayerName,
									playerTwoDateScores.CourseHandicap);
								
							}
							else
								dateViewHolder.Player2TextView.Text = string.Empty;
						}

						break;

					// A subtotal row covers nine consecutive holes, starting at the hole index
					// from GetViewTypeAndIndexedScore.
					case ScoreSumViewType:

						ScoreEntryRec playerOneSumScores;
						
						if (_loadPageNum != 0)
						{
							playerOneSumScores = _scorecard.Entries
								.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 2);
						}
						else
						{
							playerOneSumScores = _scorecard.Entries
								.SingleOrDefault(p => p.IsPrimary);
						}

						var sumViewHolder = (ScoreSumViewHolder)holder;

						// For the first subtotal the range is holes 1–9, and for the second it is
						// holes 10–18. On a back-nine course, both ranges move up by nine.
						var startIndex = holeIndex;
						var endIndex = startIndex + HoleSectionRowCount - 1;

						// This shift matches the one applied to hole rows, so the subtotals add up
						// the same stored holes that the hole rows above them show.
						if (this._scorecard.Club.Course.Marker.IsBack9Course == true)
						{
							startIndex = startIndex + HoleSectionRowCount;
							endIndex = endIndex + HoleSectionRowCount;
						}

						var playerOneScoreForHoleDictionary =
							playerOneSumScores.Holes.Where(h => h.HoleIndex >= (startIndex) && h.HoleIndex <= endIndex).ToList();

						var didPlayerOnePickupOnHole = this._scorecard
							.PlayerDidPickupOnHole(playerOneSumScores.ScoreEntryStageId, startIndex, endIndex);

						var playerOneScoreForHole = this.GetTotalGrossAndAdjGross(this._scorecard, playerOneSumScores.ScoreEntryStageId,
							startIndex, endIndex);
						
						// The out/in label appears only on cards with more than nine holes. A
						// back-nine course starts at 10 and is therefore labelled in.
						sumViewHolder.HoleTextView.Text = playerOneSumScores.Holes.Count > HoleSectionRowCount ?
							context.GetString(startIndex == 1 ? Resource.String.UnitName_Out : Resource.String.UnitName_In) : null;
                        sumViewHolder.ParTextView.Text = playerOneScoreForHoleDictionary.Sum(h => h.Par).ToString();
                        // If the player picked up on any hole in the range, only the adjusted
                        // total is shown with the pickup template. Otherwise the gross total is
                        // shown, and the adjusted total is added only when the two differ.
                        if (didPlayerOnePickupOnHole == false)
                            sumViewHolder.GrossTextView.Text = playerOneScoreForHole.total != playerOneScoreForHole.scoreAdj ? context.GetString(Resource.String.ScorecardGrossScore_Template, playerOneScoreForHole.total, playerOneScoreForHole.scoreAdj) : playerOneScoreForHole.total.ToString();
                        else
                            sumViewHolder.GrossTextView.Text = context.GetString(Resource.String.ScorecardGrossPickup_Template, playerOneScoreForHole.scoreAdj);
						// The same variable is reused for the right-column entry, while the par
						// cell keeps the left player's sum for the range.
						if (this._scorecard.GetPlayerCount() > 1)
						{

							if (_loadPageNum != 0)
							{
								playerOneSumScores = _scorecard.Entries
									.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 3);
							}
							else
							{
								
								playerOneSumScores = _scorecard.Entries
									.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 1);
							}
							
							
							if (playerOneSumScores != null)
							{
								var didPlayerTwoPickupOnHole = this._scorecard.PlayerDidPickupOnHole(playerOneSumScores.ScoreEntryStageId, startIndex, endIndex);
								playerOneScoreForHole = this.GetTotalGrossAndAdjGross(this._scorecard, playerOneSumScores.ScoreEntryStageId,
									startIndex, endIndex);

								if (didPlayerTwoPickupOnHole == false)
									sumViewHolder.GrossTextView2.Text = playerOneScoreForHole.total != playerOneScoreForHole.scoreAdj ? context.GetString(Resource.String.ScorecardGrossScore_Template, playerOneScoreForHole.total, playerOneScoreForHole.scoreAdj) : playerOneScoreForHole.total.ToString();
								else
									sumViewHolder.GrossTextView2.Text = context.GetString(Resource.String.ScorecardGrossPickup_Template, playerOneScoreForHole.scoreAdj);
								
							}
							else
							{
								ScoreNotEntered(sumViewHolder.GrossTextView2);
							}
						}

						// The match total for the range is the plain sum of the per-hole match
						// scores, with 0 when no side match data exists.
						if (this._scorecard.IsSideMatchOn == true)
						{
							var matchScores = ScorecardUtils.GetSideMatch(this._scorecard);
							var matchScore = matchScores?.MatchScores?
								.Where(h => h.HoleIndex >= startIndex && h.HoleIndex <= endIndex)
								.Sum(s => s.Score) ?? 0;

							sumViewHolder.SidematchTextView.Text = GetMatchScoreTotalText(matchScore, context);
							break;
						}
						break;
					
					// The footer repeats the subtotal logic over the whole round: range bounds are
					// not passed, so the whole-round totals are used.
					case ScoreFooterViewType:
						
						var footerViewHolder = (ScoreFooterViewHolder)holder;

						ScoreEntryRec playerOneFooterScores;
						
						if (_loadPageNum != 0)
						{
							playerOneFooterScores = _scorecard.Entries
								.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 2);
						}
						else
						{
							playerOneFooterScores = _scorecard.Entries
								.SingleOrDefault(p => p.IsPrimary);
						}

						var grossScoreFooter = this.GetTotalGrossAndAdjGross(this._scorecard, playerOneFooterScores.ScoreEntryStageId);
						var didPlayerOnePickupFooter = this._scorecard
							.PlayerDidPickupOnHole(playerOneFooterScores.ScoreEntryStageId);
						
						footerViewHolder.HoleTextView.Text = context.GetString(Resource.String.ScorecardLabelTotal);
						// Par is the sum over every hole record of the left-column entry.
						footerViewHolder.ParTextView.Text = playerOneFooterScores?.Holes?.Sum(h => h.Par).ToString();
						
						if (didPlayerOnePickupFooter == false)
							footerViewHolder.GrossTextView.Text = grossScoreFooter.total != grossScoreFooter.scoreAdj ? context.GetString(Resource.String.ScorecardGrossScore_Template, grossScoreFooter.total, grossScoreFooter.scoreAdj) : grossScoreFooter.total.ToString();
						else
							footerViewHolder.GrossTextView.Text = context.GetString(Resource.String.ScorecardGrossPickup_Template, grossScoreFooter.scoreAdj);
						
						if (this._scorecard.GetPlayerCount() > 1)
						{
							
							if (_loadPageNum != 0)
							{
								playerOneFooterScores = _scorecard.Entries
									.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 3);
							}
							else
							{
								playerOneFooterScores = _scorecard.Entries
									.SingleOrDefault(p => !p.IsPrimary && p.PlayerNum == 1);
							}
							if (playerOneFooterScores != null)
							{
								var didPlayerOnePickupFooter2 = this._scorecard
									.PlayerDidPickupOnHole(playerOneFooterScores.ScoreEntryStageId);
								var grossScoreFooter2 = this.GetTotalGrossAndAdjGross(this._scorecard, playerOneFooterScores.ScoreEntryStageId);

								if (didPlayerOnePickupFooter2 == false)
									footerViewHolder.GrossTextView2.Text = grossScoreFooter2.total != grossScoreFooter2.scoreAdj ? context.GetString(Resource.String.ScorecardGrossScore_Template, grossScoreFooter2.total, grossScoreFooter2.scoreAdj) : grossScoreFooter2.total.ToString();
								else
									footerViewHolder.GrossTextView2.Text = context.GetString(Resource.String.ScorecardGrossPickup_Template, grossScoreFooter2.scoreAdj);
								
							}
							else
							{
								ScoreNotEntered(footerViewHolder.GrossTextView2);
							}
							
						}
						
						if (this._scorecard.IsSideMatchOn == true)
						{
							var sideMatch = ScorecardUtils.GetSideMatch(this._scorecard);
							// The whole-round match state is the sum of all per-hole match scores.
							// For example, 1, 1 and −1 give 1, which is shown as one up.
							var matchScores = sideMatch?.MatchScores?.Sum(s => s.Score) ?? 0;
							
							footerViewHolder.SidematchTextView.Text = GetMatchScoreTotalText(matchScores, context);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Any view type not matched by the checks falls through to the footer layout.
		/// </summary>
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var layoutInflater = LayoutInflater.FromContext(parent.Context);

			if (viewType == ScoreHoleViewType)
			{
				var itemView = layoutInflater.Inflate(Resource.Layout.list_item_scorecard_hole, parent, false);

				return new ScoreHoleViewHolder(itemView, this.OnItemClick);
			}
			
			if (viewType == ScoreSumViewType)
			{
				var itemView = layoutInflater.Inflate(Resource.Layout.list_item_scorecard_sum, parent, false);

				return new ScoreSumViewHolder(itemView);
			}
			
			if (viewType == ScoreDateViewType)
			{
				var itemView = layoutInflater.Inflate(Resource.Layout.list_item_scorecard_date, parent, false);

				return new ScoreDateViewHolder(itemView);
			}
			
			if (viewType == ScoreHeaderViewType)
			{
				var itemView = layoutInflater.Inflate(Resource.Layout.list_item_scorecard_header, parent, false);

				return new ScoreHeaderViewHolder(itemView);
			}
			
			var itemView2 = layoutInflater.Inflate(Resource.Layout.list_item_scorecard_footer, parent, false);

			return new ScoreFooterViewHolder(itemView2);
		}

		/// <summary>
		/// The page number is stored before the data refresh, so the rebind that follows already
		/// uses the new column pairing. NotifyDataSetChanged makes the row count and all rows get
		/// computed again.
		/// </summary>
		public void SetScorecard(Scorecard scorecard, int loadPageNumber)
		{
			_loadPageNum = loadPageNumber;
			_scorecard = scorecard;
			this.NotifyDataSetChanged();
		}

		/// <summary>
		/// Requires a non-null hole with a par value. The adjusted gross comes from
		/// ScorecardUtils.GetMaxScoreForHole, and the pickup flag counts as false when it is unset.
		/// </summary>
		private void SetTextColorForScore(TextView textView, Context context, ScoreEntryRec.HoleScoreRec hole, bool isPrimaryPlayer)
		{
			var actualGross = hole?.HoleScore;
			var adjustedGross = ScorecardUtils.GetMaxScoreForHole(hole);
			SetTextColorForScore(textView, context, hole.Par.Value,
				actualGross.HasValue ? (int?)actualGross.GetValueOrDefault() : null, (int)adjustedGross, hole.IsPickup.GetValueOrDefault());
		}

		/// <summary>
		/// The text is set first, then the colours. The tint follows the score relative to par: two
		/// or more under, one under, one over, two or more over, or level.
		/// </summary>
		private void SetTextColorForScore(TextView textView, Context context, int par, int? actualGross,
			int adjustedGross, bool isPickup)
		{
			Color? textColorPrimary;
			Color? textColorPrimaryInverse;

			if (isPickup)
			{
				textView.Text = context.GetString(Resource.String.ScorecardGrossPickup_Template, adjustedGross);
			}
			else
			{
				// A stored gross of 0 is shown like a pickup, using the adjusted score.
				if (actualGross.HasValue && actualGross == 0)
				{
					textView.Text = context.GetString(Resource.String.ScorecardGrossPickup_Template, adjustedGross);
				}
				else if (actualGross.HasValue && actualGross > adjustedGross)
				{
					textView.Text = context.GetString(Resource.String.ScorecardGrossScore_Template, actualGross.GetValueOrDefault(), adjustedGross);
				}
				else
				{
					textView.Text = actualGross.ToString();
				}
			}
				
			textColorPrimary = StyleUtil.GetStyleAttributeColor(context, Android.Resource.Attribute.TextColorPrimary);
			textColorPrimaryInverse = StyleUtil.GetStyleAttributeColor(context, Android.Resource.Attribute.TextColorPrimaryInverse);

			int? relativeValue;
			// With a real gross the value is strokes minus par (par 4 and 3 strokes gives −1).
			// With no gross or a gross of 0, the adjusted score itself is used, so an adjusted 6
			// falls into the two-or-more bucket.
			relativeValue = (actualGross.GetValueOrDefault() > 0)
				? (actualGross - par)
				: adjustedGross;

            // Without a background drawable there is nothing to tint, and the text colour is left
            // as it was.
            var background = DrawableCompat.Wrap(textView.Background);
            if (background == null)
                return;

            // Each tinted case uses inverse text, so the text stays readable on the coloured
            // background.
            if (actualGross.HasValue && relativeValue <= -2)
			{
				textView.SetTextColor(textColorPrimaryInverse.Value);
				background.SetTint(ContextCompat.GetColor(context, Resource.Color.hole_score_albatross_background));
				return;
			}
			
			if (actualGross.HasValue && relativeValue == -1)
			{
				textView.SetTextColor(textColorPrimaryInverse.Value);
                background.SetTint(ContextCompat.GetColor(context, Resource.Color.hole_score_birdie_background));
				return;
			}
			
			if (actualGross.HasValue && relativeValue == 1)
			{
				textView.SetTextColor(textColorPrimaryInverse.Value);
                background.SetTint(ContextCompat.GetColor(context, Resource.Color.hole_score_bogey_background));
				return;
			}
			
			// Two or more over par: for example, par 4 with 7 strokes gives +3 and a black
			// background.
			if (actualGross.HasValue && relativeValue >= 2)
			{
				textView.SetTextColor(textColorPrimaryInverse.Value);
                background.SetTint((int)Color.Black);
				return;
			}
			
			//Normal score
			if (actualGross.HasValue)
			{
				textView.SetTextColor(textColorPrimary.Value);
				background.SetTint((int)Color.Transparent);
				return;
			}

			//Missing score
			textView.SetTextColor(textColorPrimaryInverse.Value);
            background.SetTint((int)Color.Transparent);
		}

		/// <summary>
		/// Both totals come from ScorecardUtils for the same player and range. A null range is
		/// passed on unchanged, and the footer relies on this for the whole round.
		/// </summary>
		private (int total, int scoreAdj) GetTotalGrossAndAdjGross(Scorecard scorecard, int scoreEntryStageId, int? startIndex = null, int? endIndex = null)
		{
			var total = ScorecardUtils.GetTotalGrossForPlayer(scorecard, scoreEntryStageId, startIndex, endIndex);
			var scoreAdj = ScorecardUtils.GetTotalAdjustedGrossForPlayer(scorecard, scoreEntryStageId, startIndex, endIndex);

			return (total, scoreAdj);
		}

		/// <summary>
		/// Unlike the per-hole running text, 0 shows the square string, a positive value uses the
		/// up wording with the number, and a negative value is printed as a signed number, so −2
		/// shows as "-2".
		/// </summary>
		private string GetMatchScoreTotalText(int matchScore, Context context)
		{
			var result = matchScore switch
			{
				0 => context.GetString(Resource.String.UnitName_ScoreA, string.Empty),
				> 0 => context.GetString(Resource.String.UnitName_ScoreD, context.GetString(Resource.String.UnitName_ScoreUp), matchScore),
				_ => matchScore.ToString()
			};

			return result;
		}

		/// <summary>
		/// Clears a gross cell and resets its tint, so a recycled holder shows no stale value or
		/// colour.
		/// </summary>
		private void ScoreNotEntered(TextView textView)
		{
			var background = DrawableCompat.Wrap(textView.Background);
			
			if (background != null)
			{
				background.SetTint((int)Color.Transparent);
			}

			textView.Text = string.Empty;
		}

		/// <summary>
		/// Receives the holder's adapter position and uses it directly as a position in the single
		/// section.
		/// </summary>
		private void OnItemClick(int position)
		{
			EventHandler<ItemClickedEventArgs> handler = this.ItemClicked;
			var result = this.GetViewTypeAndIndexedScore(position);

			// Only hole rows raise the event; taps on other rows are ignored.
			if (result.viewType != ScoreHoleViewType)
				return;

			var holeIndex = result.holeIndex;
			// Applies the same back-nine shift as the binding code, so listeners receive the
			// stored 1-based hole index. For example, the first hole row on a back-nine course
			// reports 10.
			if (this._scorecard.Club.Course.Marker.IsBack9Course == true)
				holeIndex += HoleSectionRowCount;
			
			if (handler != null)
			{
				handler(this, new ItemClickedEventArgs(holeIndex));
			}
		}

		/// <summary>
		/// Carries the stored hole index of the tapped hole row.
		/// </summary>
		public class ItemClickedEventArgs : EventArgs
		{
			public ItemClickedEventArgs(int holeIndex)
			{
				this.HoleIndex = holeIndex;
			}

			public int HoleIndex { get; set; }
		}

		/// <summary>
		/// Finds every text view once at creation; binding fills only the two player name views.
		/// </summary>
		private class ScoreDateViewHolder : ViewHolder
		{
			public ScoreDateViewHolder(View itemView) : base(itemView)
			{
				this.CourseTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_club_course_name);
				this.DateTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_begin);
				this.MarkerTextView = itemView.FindViewById<TextView>(Resource.Id.text_marker);
				this.Player1TextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_player_name_1);
				this.Player2TextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_player_name_2);

			}

			public TextView CourseTextView { get; }

			public TextView DateTextView { get; }

			public TextView MarkerTextView { get; }

			public TextView Player1TextView { get; }

			public TextView Player2TextView { get; }
		}

		private class ScoreFooterViewHolder : ViewHolder
		{
			public ScoreFooterViewHolder(View itemView) : base(itemView)
			{
				this.HoleTextView = itemView.FindViewById<TextView>(Resource.Id.text_hole);
				this.SidematchTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_sidematch);
				this.GrossTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_gross);
				this.GrossTextView2 = itemView.FindViewById<TextView>(Resource.Id.scorecard_gross2);
				this.ParTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_par);
			}

			public TextView HoleTextView { get; }
			public TextView SidematchTextView { get; }
			public TextView GrossTextView { get; }
			public TextView GrossTextView2 { get; }
			public TextView ParTextView { get; }
		}

		private class ScoreHeaderViewHolder : ViewHolder
		{
			public ScoreHeaderViewHolder(View itemView) : base(itemView)
			{
			}
		}

		/// <summary>
		/// The click handler is attached once per holder. It reads AdapterPosition at tap time, so
		/// a recycled holder reports its current row.
		/// </summary>
		private class ScoreHoleViewHolder : ViewHolder
		{
			public ScoreHoleViewHolder(View itemView, Action<int> handler) : base(itemView)
			{
				itemView.Click += (sender, e) => handler(this.AdapterPosition);

				this.SidematchTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_sidematch);
				this.GrossTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_gross);
				this.GrossTextView2 = itemView.FindViewById<TextView>(Resource.Id.scorecard_gross2);
				this.HoleTextView = itemView.FindViewById<TextView>(Resource.Id.text_hole);
				this.ParTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_par);
			}

			public TextView SidematchTextView { get; }
			public TextView GrossTextView { get; }
			public TextView GrossTextView2 { get; }
			public TextView HoleTextView { get; }
			public TextView ParTextView { get; }
		}

		private class ScoreSumViewHolder : ViewHolder
		{
			public ScoreSumViewHolder(View itemView) : base(itemView)
			{
				this.SidematchTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_sidematch);
				this.GrossTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_gross);
				this.GrossTextView2 = itemView.FindViewById<TextView>(Resource.Id.scorecard_gross2);
				this.HoleTextView = itemView.FindViewById<TextView>(Resource.Id.text_hole);
				this.ParTextView = itemView.FindViewById<TextView>(Resource.Id.scorecard_par);
			}

			public TextView SidematchTextView { get; }
			public TextView GrossTextView { get; }
			public TextView GrossTextView2 { get; }
			public TextView HoleTextView { get; }
			public TextView ParTextView { get; }
		}
    }
}
