// Stands in for androidx.browser.customtabs (Chrome custom tabs): a launched URL opens outside the app.
using Android.Content;
using Android.StandIn;

namespace AndroidX.Browser.CustomTabs
{
    public partial class CustomTabsIntent : Java.Lang.Object
    {
        private CustomTabsIntent() { }

        public void LaunchUrl(Context context, Android.Net.Uri url) => Host.ExternalIntents.Add(new Intent(Intent.ActionView, url));

        public partial class Builder : Java.Lang.Object
        {
            public Builder SetShowTitle(bool showTitle) => this;

            public Builder SetToolbarColor(int color) => this;

            public CustomTabsIntent Build() => new CustomTabsIntent();
        }
    }
}
