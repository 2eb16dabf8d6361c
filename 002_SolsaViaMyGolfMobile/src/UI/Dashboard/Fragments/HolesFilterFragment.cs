/*
 * Shows a list of hole counts to filter by and returns the chosen count to the calling activity.
 * OnCreate finds or adds a headless, retained WorkerFragment that reads the counts as a JSON array
 * from the activity's intent. OnCreateView builds the RecyclerView, and OnStart fills it from the
 * worker's list. Tapping a row puts the chosen count into the activity result as an int extra with
 * Ok and finishes the activity. The worker must hold its list before OnStart builds the adapter.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Events;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace SolsaVia.MyGolf.Mobile.UI.Dashboard.Fragments {
    public class HolesFilterFragment : BaseFragment {
        /// <summary>
        /// The tag lets a recreated fragment find the worker it added earlier rather than adding a
        /// second one.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";
        private WorkerFragment _workerFragment;
        private RecyclerView _facilityTypesRecyclerView;

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            // The retained worker outlives the activity on configuration changes, so its parsed
            // list is reused.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null) {
                _workerFragment = new WorkerFragment();
                // The worker has no view; it only holds the parsed counts.
                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var view = inflater.Inflate(Resource.Layout.layout_basic_recyclerview, container, false);

            _facilityTypesRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.list_options);
            _facilityTypesRecyclerView.AddItemDecoration(new BookingEntryDividerItemDecoration(Context));
            _facilityTypesRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            return view;
        }

        public override void OnDestroyView() {
            base.OnDestroyView();
        }

        public override void OnActivityCreated(Bundle savedInstanceState) {
            base.OnActivityCreated(savedInstanceState);
            // The title joins the holes string resource with a fixed English suffix.
            Activity.Title = Context.GetString(Resource.String.holes) + " Number of Holes";
            // The slide transitions are only set on Lollipop and later: new screens enter from the
            // end and leave toward the start.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop) {
                EnterTransition = new AndroidX.Transitions.Slide((int)GravityFlags.End);
                ExitTransition = new AndroidX.Transitions.Slide((int)GravityFlags.Start);
            }
        }

        public override void OnStart() {
            base.OnStart();
            // OnStart can run many times, so the adapter is only built once per view.
            CreateAdapterIfNeeded();
        }

        private HolesFilterAdapter CreateAdapterIfNeeded() {
            var adapter = _facilityTypesRecyclerView.GetAdapter() as HolesFilterAdapter;
            // A new view from OnCreateView has no adapter and gets one; an existing adapter is
            // kept so handlers are not stacked.
            if (adapter != null) return adapter;

            // ToList gives the adapter its own copy of the worker's counts.
            adapter = new HolesFilterAdapter(_workerFragment.NumberOfHolesFilter.ToList());
            adapter.ItemClicked += OnItemCliked;
            _facilityTypesRecyclerView.SetAdapter(adapter);
            return adapter;
        }

        private void OnItemCliked(object sender, NumberOHolesSelectedEventArgs args) {
            var intent = new Intent()
                .PutExtra("solsavia.selected.numberOfHoles", args.NumberOfHoles);
            // The result is set before Finish so the starting activity receives it.
            Activity.SetResult(Result.Ok, intent);
            Activity.Finish();
        }

        public class WorkerFragment : BaseFragment {
            
            public IList<int> NumberOfHolesFilter { get; set; }

            public override void OnCreate(Bundle savedInstanceState) {
                base.OnCreate(savedInstanceState);
                // A retained worker keeps NumberOfHolesFilter loaded across rotation.
                RetainInstance = true;
                // Expects a JSON array of integers under "solsavia.filter.numOfHoles".
                NumberOfHolesFilter = JsonConvert.DeserializeObject<List<int>>(Activity.Intent
                    .GetStringExtra("solsavia.filter.numOfHoles"));
            }

        }
    }
}
