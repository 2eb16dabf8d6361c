/*
 * Runs a course search each time the search field reports an editor action, and lists the results.
 * _courses holds the last result, and the rows are built from it in the same order, so a tapped
 * position indexes it. An unauthorized error hands a rerun of the search to
 * SecurityManager.RequireLogin. Other failures show a snackbar message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;
using SolsaVia.Core.Entities;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Clubs
{
    /// <summary>
    /// Finds courses by name. A chosen course opens its markers, or, when the caller asks for it
    /// ("solsavia.navigateToMarkersOnCourseSelected" false), goes back as the result
    /// "solsavia.clubSearchResult". "solsavia.search.includeOffCourseFacilities" widens the search.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class CoursesActivity : SubActivity
    {
        private EditText _searchField;
        private ListView _coursesListView;
        private ProgressBar _progressBar;
        /// <summary>
        /// Starts empty and is replaced, not appended to, by each search.
        /// </summary>
        private IList<Course> _courses = new List<Course>();

        public IMyGolfService MyGolfService { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetTitle(Resource.String.courses_title);
            SetContentView(Resource.Layout.activity_list);
            InitializeToolbar();

            _searchField = FindViewById<EditText>(Resource.Id.searchField);
            _searchField.Visibility = ViewStates.Visible;
            _searchField.EditorAction += async (sender, e) => await FindCoursesAsync();
            _coursesListView = FindViewById<ListView>(Resource.Id.list);
            _coursesListView.ItemClick += OnCourseClick;
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            _progressBar.Visibility = ViewStates.Gone;
        }

        private async Task FindCoursesAsync()
        {
            // Blank input does nothing and keeps the previous results on screen.
            if (string.IsNullOrWhiteSpace(_searchField.Text))
                return;

            _progressBar.Visibility = ViewStates.Visible;
            try
            {
                // Defaults to true when the caller did not set the extra.
                var includeOffCourseFacilities = Intent.GetBooleanExtra("solsavia.search.includeOffCourseFacilities", true);
                _courses = await MyGolfService.FindCourse(_searchField.Text.Trim(), BaseApp.Profile.CountryCode, includeOffCourseFacilities, false, null, CancellationToken.None);
                // A course named like its club, or with no club name, shows only its name; club
                // "Lakes" with course "Red" shows "Lakes - Red".
                var rows = _courses.Select(c => c.ClubName == c.Name || string.IsNullOrEmpty(c.ClubName) ? c.Name : $"{c.ClubName} - {c.Name}").ToList();
                _coursesListView.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, rows);
                // The adapter is set first, so an empty result also clears the old rows before the
                // message appears.
                if (_courses.Count == 0)
                    Snackbar.Make(_coursesListView, Resource.String.courses_none_found, Snackbar.LengthLong).Show();
            }
            catch (SolsaVia.Services.UnauthorizedAccessException)
            {
                // The callback reruns the whole search, reading the field's text at that time.
                SecurityManager.RequireLogin(async () => await FindCoursesAsync());
            }
            catch (Exception ex)
            {
                // A ServiceException's own message is shown. Otherwise the text depends on whether
                // IsConnected reports a network.
                var message = ex is ServiceException ? ex.Message : GetString(IsConnected ? Resource.String.error_general : Resource.String.network_unavailable);
                Snackbar.Make(_coursesListView, message, Snackbar.LengthLong).Show();
            }
            finally
            {
                // Runs on success and after every caught failure, so the bar is hidden however the
                // search ends.
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        private void OnCourseClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Serialized once and used by both paths below.
            var course = JsonConvert.SerializeObject(_courses[e.Position]);
            // Defaults to true, so a caller must pass false to get the course back as a result.
            if (Intent.GetBooleanExtra("solsavia.navigateToMarkersOnCourseSelected", true))
            {
                // This activity stays open underneath, so going back returns to the search list.
                StartActivity(new Intent(this, typeof(MarkersActivity)).PutExtra("solsavia.course", course));
                return;
            }

            SetResult(Result.Ok, new Intent().PutExtra("solsavia.clubSearchResult", course));
            Finish();
        }
    }
}
