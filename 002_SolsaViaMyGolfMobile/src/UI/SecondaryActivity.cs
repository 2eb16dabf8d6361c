namespace SolsaVia.MyGolf.Mobile.UI
{
    using System;
    using Android.App;
    using Android.OS;
    using AndroidX.Fragment.App;

    /// <summary>
    /// Hosts the fragment whose type FullName the caller puts in the "ContentFragment" extra. The
    /// fragment reads the caller's extras from this activity's Intent and sets the activity result,
    /// which goes back to the caller when the screen finishes. Subclasses that set their own layout
    /// start it without that extra.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class SecondaryActivity : SubActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var contentFragment = Intent?.GetStringExtra("ContentFragment");
            if (contentFragment == null)
            {
                return;
            }

            SetContentView(Resource.Layout.activity_secondary);
            InitializeToolbar();

            // A recreated activity gets its fragments back from the fragment manager.
            if (savedInstanceState == null)
            {
                var fragment = (Fragment)Activator.CreateInstance(GetType().Assembly.GetType(contentFragment, true));
                SupportFragmentManager.BeginTransaction().Add(Resource.Id.fragment_container, fragment, contentFragment).Commit();
            }
        }

        /// <summary>
        /// Shows the next step of a flow in place of the current fragment; back returns to it.
        /// </summary>
        public void ReplaceFragment(Fragment fragment)
        {
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.fragment_container, fragment)
                .AddToBackStack(null)
                .Commit();
        }
    }
}
