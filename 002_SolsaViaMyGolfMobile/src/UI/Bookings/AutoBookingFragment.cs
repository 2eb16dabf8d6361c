/*
 * Edits an auto-booking passed in as JSON: the day, the course, an hour range and up to four
 * players. The course list loads once from the tee booking service. Empty player places open a
 * player search, and a found player becomes a new editable entry. Saving turns the spinner choices
 * into start and end times, sends the auto-booking, and on success returns a confirmation message
 * to the calling activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using SolsaVia.Core.Entities;
using SolsaVia.Services;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    /// <summary>
    /// A standing request for a tee time on a day whose tee sheet is not open yet: the course, the
    /// range of start times and the players. The club books it when the sheet opens.
    /// </summary>
    public class AutoBookingFragment : BaseFragment
    {
        /// <summary>
        /// The hour spinners hold Range(6, 15), that is 15 entries from "06:00" to "20:00"; a
        /// spinner position p stands for hour 6 + p.
        /// </summary>
        private const int FirstHour = 6;
        private const int LastHour = 20;

        private AutoBooking _autoBooking;
        private IList<Course> _courses;
        private BookingEntryAdapter _adapter;
        private Spinner _courseSpinner;
        private Spinner _fromSpinner;
        private Spinner _toSpinner;
        private Button _saveButton;
        private ProgressBar _progressBar;

        public ITeeBookingService TeeBookingService { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The "solsavia.autoBooking" extra must be present; everything below reads
            // _autoBooking.
            _autoBooking = JsonConvert.DeserializeObject<AutoBooking>(Activity.Intent.GetStringExtra("solsavia.autoBooking"));
            // A new auto-booking with no entries starts with the signed-in user in place 1.
            _autoBooking.Entries = _autoBooking.Entries ?? new List<AutoBookingEntry>
            {
                new AutoBookingEntry { Index = 1, PlayerId = int.Parse(SecurityManager.User.UserId), PlayerName = SecurityManager.User.Profile.Name }
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_auto_booking, container, false);

            view.FindViewById<TextView>(Resource.Id.date_textView).Text = _autoBooking.StartDate.ToString("dddd d MMMM");
            _courseSpinner = view.FindViewById<Spinner>(Resource.Id.course_spinner);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            var hours = Enumerable.Range(FirstHour, LastHour - FirstHour + 1).Select(h => $"{h:00}:00").ToList();
            _fromSpinner = view.FindViewById<Spinner>(Resource.Id.from_spinner);
            _fromSpinner.Adapter = new ArrayAdapter(Context, Android.Resource.Layout.SimpleSpinnerItem, hours);
            // Position 2 is 08:00, and position 4 below is 10:00.
            _fromSpinner.SetSelection(2);
            _toSpinner = view.FindViewById<Spinner>(Resource.Id.to_spinner);
            _toSpinner.Adapter = new ArrayAdapter(Context, Android.Resource.Layout.SimpleSpinnerItem, hours);
            _toSpinner.SetSelection(4);

            // Four places, the argument MemberBookingFragment gives as MaxPlayerCount.
            _adapter = new BookingEntryAdapter(4);
            _adapter.ItemClicked += OnEmptyEntryClicked;
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetAdapter(_adapter);

            _saveButton = view.FindViewById<Button>(Resource.Id.saveButton);
            _saveButton.Click += OnSaveButtonClick;

            return view;
        }

        public override async void OnStart()
        {
            base.OnStart();

            // Entries are rebound on every start so that players added while the fragment was
            // stopped appear.
            _adapter.SetBookingEntries(_autoBooking.Entries);
            // Courses are fetched only once; a later start keeps the loaded list and the spinner
            // choice.
            if (_courses != null)
                return;

            await ServiceCalls.RunAsync(View, SecurityManager, async () =>
            {
                var (courses, isCourseSelectionAllowed) = await TeeBookingService.GetCoursesAsync(_autoBooking.Club.Id, CancellationToken.None);
                _courses = courses;
                _courseSpinner.Adapter = new ArrayAdapter(Context, Android.Resource.Layout.SimpleSpinnerItem, courses.Select(c => c.Name).ToList());
                // When the club does not allow a course choice, the spinner stays on its first
                // course.
                _courseSpinner.Enabled = isCourseSelectionAllowed;
            });
        }

        private void OnEmptyEntryClicked(object sender, BookingEntryAdapter.ItemClickedEventArgs e)
        {
            // Adapter positions start at 0 and entry indexes at 1, so the third row becomes Index
            // 3.
            var index = e.Position + 1;
            PlayerSearchDialog.Show(this, name => TeeBookingService.FindPlayersAsync(name, _autoBooking.Id, _autoBooking.Club.Id, _autoBooking.StartDate, 10, CancellationToken.None), async player =>
            {
                _autoBooking.Entries.Add(new AutoBookingEntry { Index = index, PlayerId = player.Id, PlayerName = player.Name, IsEditable = true });
                _adapter.SetBookingEntries(_autoBooking.Entries);
            });
        }

        private async void OnSaveButtonClick(object sender, EventArgs e)
        {
            var day = _autoBooking.StartDate.Date;
            // ElementAtOrDefault gives null when courses never loaded or nothing is selected, and
            // the save then has no course.
            _autoBooking.Course = _courses?.ElementAtOrDefault(_courseSpinner.SelectedItemPosition);
            // Example: "From" at position 2 and "To" at position 4 give StartDate day 08:00 and
            // EndDate day 10:00.
            _autoBooking.StartDate = day.AddHours(FirstHour + _fromSpinner.SelectedItemPosition);
            _autoBooking.EndDate = day.AddHours(FirstHour + _toSpinner.SelectedItemPosition);

            _progressBar.Visibility = ViewStates.Visible;
            _saveButton.Enabled = false;
            var saved = await ServiceCalls.RunAsync(View, SecurityManager, () => TeeBookingService.SaveAutoBookingAsync(_autoBooking, CancellationToken.None));

            // Puts StartDate back to the bare day, whether or not the save worked, so the date
            // shown and the next save both start from midnight.
            _autoBooking.StartDate = day;
            // The fragment may have been detached during the await, and then its views and
            // Activity must not be used.
            if (!IsAdded)
                return;

            _progressBar.Visibility = ViewStates.Gone;
            _saveButton.Enabled = true;
            if (saved)
            {
                // The caller receives a string resource id to show as the confirmation.
                Activity.SetResult(Result.Ok, new Intent().PutExtra("solsavia.message", Resource.String.autoBooking_confirmation));
                Activity.Finish();
            }
        }
    }
}
