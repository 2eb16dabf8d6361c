/*
 * Shows a competition leaderboard web page for the scorecard in the hosting activity's intent. It
 * uses the first registered competition whose leaderboard URL is a well-formed absolute URI, makes
 * that competition's name the title and loads its page with JavaScript enabled. If no competition
 * qualifies, the generic title is shown and the web view stays empty.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Newtonsoft.Json;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.MyGolf.Mobile.Utils;

namespace SolsaVia.MyGolf.Mobile.UI.Scorecards
{
    /// <summary>
    /// The leaderboard of the competition the round is entered in, as the competition's web page.
    /// </summary>
    public class LeaderboardFragment : BaseFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_leaderboard, container, false);
            var scorecard = JsonConvert.DeserializeObject<Scorecard>(Activity.Intent.GetStringExtra(IntentConstants.Scorecard));
            // A competition whose URL is missing or relative is skipped, so a later one with a
            // valid URL can still be chosen.
            var competition = scorecard.RegisteredCompetitions?.FirstOrDefault(c => Uri.IsWellFormedUriString(c.LeaderboardURL, UriKind.Absolute));

            Activity.Title = competition?.Name ?? GetString(Resource.String.title_leaderboard);
            var webView = view.FindViewById<WebView>(Resource.Id.leaderboardWebView);
            webView.Settings.JavaScriptEnabled = true;
            if (competition != null)
            {
                webView.LoadUrl(competition.LeaderboardURL);
            }
            return view;
        }
    }
}
