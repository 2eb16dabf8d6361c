/*
 * Shows a list of facility types to choose from and returns the chosen one to the calling
 * activity. OnCreate finds or adds a headless, retained WorkerFragment that reads the types as
 * JSON from the activity's intent. OnCreateView builds the RecyclerView, and OnStart fills it from
 * the worker's list. Tapping a row puts the chosen type, serialized back to JSON, into the
 * activity result with Ok and finishes the activity. The worker therefore has to exist and have
 * its list before OnStart builds the adapter.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.Events;
using SolsaVia.MyGolf.Mobile.UI.Bookings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SolsaVia.MyGolf.Mobile.UI.Dashboard.Fragments {
    public class FacilityTypesFragment : BaseFragment {
        /// <summary>
        /// The worker is looked up by this tag, so a recreated fragment finds the instance it added
        /// earlier.
        /// </summary>
        private const string WorkerTag = "WorkerFragment";
        private WorkerFragment _workerFragment;
        private RecyclerView _facilityTypesRecyclerView;

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            // After a configuration change the retained worker is still in the child manager, and
            // reusing it avoids parsing the intent again.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null) {
                _workerFragment = new WorkerFragment();
                // The worker has no view; it is only added so it can hold the parsed list.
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
            Activity.SetTitle(Resource.String.location);
            // The slide transitions are only set on Lollipop and later: new screens come in from
            // the end side and leave toward the start side.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop) {
                EnterTransition = new AndroidX.Transitions.Slide((int)GravityFlags.End);
                ExitTransition = new AndroidX.Transitions.Slide((int)GravityFlags.Start);
            }
        }

        public override void OnStart() {
            base.OnStart();
            // OnStart runs each time the fragment becomes visible, so the adapter creation has to
            // guard against repeats.
            CreateAdapterIfNeeded();
        }

        private FacilityTypesAdapter CreateAdapterIfNeeded() {
            var adapter = _facilityTypesRecyclerView.GetAdapter() as FacilityTypesAdapter;
            // An adapter that is already attached is kept; making a new one each time would also
            // add another click handler.
            if (adapter != null) return adapter;

            // ToList gives the adapter its own copy of the worker's list.
            adapter = new FacilityTypesAdapter(_workerFragment.FacilityTypes.ToList());
            adapter.ItemClicked += OnItemCliked;
            _facilityTypesRecyclerView.SetAdapter(adapter);
            return adapter;
        }

        private void OnItemCliked(object sender, FacilityTypeSelectedEventArgs args) {
            // The caller reads the chosen type as a JSON string under this key and deserializes it
            // itself.
            var intent = new Intent()
                .PutExtra("solsavia.selected.facilityType", JsonConvert.SerializeObject(args.FacilityType));
            // The result is set before Finish so that it goes back to the activity that started
            // this one.
            Activity.SetResult(Result.Ok, intent);
            Activity.Finish();
        }

        public class WorkerFragment : BaseFragment {
            
            public IList<FacilityType> FacilityTypes { get; set; }

            public override void OnCreate(Bundle savedInstanceState) {
                base.OnCreate(savedInstanceState);
                // A retained worker survives activity recreation, so FacilityTypes stays loaded
                // across rotation.
                RetainInstance = true;
                // A missing "solsavia.filter.facilityTypes" extra makes GetStringExtra return null.
                FacilityTypes = JsonConvert.DeserializeObject<List<FacilityType>>(Activity.Intent
                    .GetStringExtra("solsavia.filter.facilityTypes"));
            }

        }
    }
}
