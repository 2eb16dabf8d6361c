/*
 * Lets the user pick a golf club type from a list passed to the hosting activity as JSON in the
 * "solsavia.stats.clubTypes" extra. The choice goes back as JSON in the activity result, and then
 * the activity finishes. A retained child WorkerFragment holds the deserialized list, so it
 * survives configuration changes. OnCreate finds or adds the worker, and OnCreateView sets up the
 * recycler. OnStart then attaches an adapter built from the worker's list, unless one is already
 * attached.
 */
namespace SolsaVia.MyGolf.Mobile.UI.Stats
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Views;
    using AndroidX.RecyclerView.Widget;
    using AndroidX.Transitions;
    using SolsaVia.Core.Entities.Stats;
    using SolsaVia.Events;
    using SolsaVia.MyGolf.Mobile.UI.Bookings;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Linq;

    public class ClubTypesFragment : BaseFragment
    {
        private const string WorkerTag = "WorkerFragment";
        private WorkerFragment _workerFragment;

        private RecyclerView _clubTypeOptionRecycler;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Looking up the tag first reuses a retained worker after recreation. Adding one
            // unconditionally would stack a second worker.
            _workerFragment = ChildFragmentManager.FindFragmentByTag(WorkerTag) as WorkerFragment;
            if (_workerFragment == null)
            {
                _workerFragment = new WorkerFragment();
                ChildFragmentManager.BeginTransaction().Add(_workerFragment, WorkerTag).Commit();
            }
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.frag_scorecard_clubmap, container, false);

            _clubTypeOptionRecycler = view.FindViewById<RecyclerView>(Resource.Id.addscore_clubmap_recycler);
            _clubTypeOptionRecycler.AddItemDecoration(new BookingEntryDividerItemDecoration(Context));
            _clubTypeOptionRecycler.SetLayoutManager(new LinearLayoutManager(Context));

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            Activity.SetTitle(Resource.String.addscore_selectclubclass);

            // The slide enter and exit transitions are set only on API level 21 and above.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                EnterTransition = new Slide(GravityFlags.End);
                ExitTransition = new Slide(GravityFlags.Start);
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            CreateAdapterIfNeeded();
        }

        private ClubTypesAdapter CreateAdapterIfNeeded()
        {
            // OnStart runs again each time the fragment returns to the foreground. Reusing the
            // attached adapter keeps the list from being rebuilt and OnItemCliked from being
            // subscribed twice.
            var adapter = _clubTypeOptionRecycler.GetAdapter() as ClubTypesAdapter;
            if (adapter != null)
                return adapter;

            // ToList copies the worker's list, so the adapter does not share the worker's
            // collection.
            adapter = new ClubTypesAdapter(_workerFragment.GolfClubTypes.ToList());
            adapter.ItemClicked += OnItemCliked;

            _clubTypeOptionRecycler.SetAdapter(adapter);

            return adapter;
        }

        private void OnItemCliked(object sender, GolfClubTypeSelectedEventArgs args)
        {
            // The caller reads the choice from the "solsavia.stats.clubTypeResult" extra and must
            // deserialize it as a GolfClubType.
            var resultIntent = new Intent().PutExtra(
                "solsavia.stats.clubTypeResult",
                JsonConvert.SerializeObject(args.ClubType));

            Activity.SetResult(Result.Ok, resultIntent);
            Activity.Finish();
        }

        public class WorkerFragment : BaseFragment
        {
            public IList<GolfClubType> GolfClubTypes { get; set; }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // The instance is kept across configuration changes, so the list parsed below is
                // not parsed again on rotation.
                RetainInstance = true;

                GolfClubTypes = JsonConvert.DeserializeObject<List<GolfClubType>>(Activity.Intent.GetStringExtra("solsavia.stats.clubTypes"));
            }
        }
    }
}
