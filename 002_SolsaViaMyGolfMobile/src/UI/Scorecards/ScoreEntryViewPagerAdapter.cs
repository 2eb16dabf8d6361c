/*
 * Feeds a ViewPager one score-entry page per hole, keyed by hole number (pager position plus one).
 * Pages are built on first request and kept in a dictionary. Later requests return the stored page
 * after giving it the current scorecard, discrepancies and course info. SetScorecard and
 * SetScoreDiscrepancies replace the shared data and push it into every stored page, so pages
 * already on screen show the new values.
 */
using AndroidX.Fragment.App;
using System.Collections.Generic;
using SolsaVia.Core.Entities.Scorecards;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards {
    internal class ScoreEntryViewPagerAdapter : FragmentPagerAdapter {

        Scorecard _scorecard;
        IList<SaveScoreResponse.HoleScoreDiscrepancyRec> _scoreDiscrepancies;
        readonly CourseInfo _courseInfo;

        public System.EventHandler<System.EventArgs> ScoreButtonClicked;

        /// <summary>
        /// Stored pages keyed by one-based hole number; an entry is added only the first time
        /// GetItem sees a position, and none are ever removed.
        /// </summary>
        Dictionary<int, BaseFragment> _pages = new Dictionary<int, BaseFragment>();

        public ScoreEntryViewPagerAdapter(FragmentManager fm, Scorecard scorecard, IList<SaveScoreResponse.HoleScoreDiscrepancyRec> scoreDiscrepancies,CourseInfo courseInfo = null) : base(fm) {
            _scorecard = scorecard;
            _scoreDiscrepancies = scoreDiscrepancies;
            _courseInfo = courseInfo;

        }
        public override int Count {
            // With no scorecard the pager shows no pages rather than failing on a null reference.
            get { return _scorecard != null ? _scorecard.GetNumberOfHoles() : 0; }
        }

        private void RaiseScoreButtonclicked(object sender, System.EventArgs args) {
            ScoreButtonClicked?.Invoke(sender, args);
        }
        public override AndroidX.Fragment.App.Fragment GetItem(int position) {
            
            // Position 0 maps to hole 1, so a stored page is looked up under position + 1; reusing
            // it keeps its subscription and refreshes its data in place.
            if (_pages.ContainsKey(position + 1)) {
                var f = _pages[position + 1] as ScoreEntryPageFragment;
                f.SetScorecard(_scorecard, _scoreDiscrepancies, position + 1);
                f.SetCourseInfo(_courseInfo);
                return f;
            }
            var page = ScoreEntryPageFragment.NewInstance(position + 1, _scorecard, _scoreDiscrepancies,_courseInfo);
            // This adds the handler value held at this moment, so a page built while
            // ScoreButtonClicked is null gets no handler, and later changes to the field do not
            // reach existing pages.
            page.ViewScorecardClicked += ScoreButtonClicked;
            _pages.Add(position + 1, page);
            return page;
        }

        public override int GetItemPosition(Java.Lang.Object @object) {
            return base.GetItemPosition(@object);
        }

        /// <summary>
        /// Stored here and passed on to every page already created.
        /// </summary>
        internal void SetScorecard(Scorecard scorecard) {
            _scorecard = scorecard;
            RefreshPages();
        }

        internal void SetScoreDiscrepancies(IList<SaveScoreResponse.HoleScoreDiscrepancyRec> scoreDiscrepancies) {
            _scoreDiscrepancies = scoreDiscrepancies;
            RefreshPages();
        }

        /// <summary>
        /// Only the scorecard and discrepancies are pushed here; entries that are not
        /// ScoreEntryPageFragment are skipped by the null-conditional call.
        /// </summary>
        private void RefreshPages() {
            foreach (var entry in _pages) {
                var f = entry.Value as ScoreEntryPageFragment;
                f?.SetScorecard(_scorecard, _scoreDiscrepancies, entry.Key);
            }
        }
    }
}
