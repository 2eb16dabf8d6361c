// Stands in for androidx.browser.customtabs (Chrome custom tabs).
namespace AndroidX.Browser.CustomTabs
{
    /// <summary>Chrome custom tabs (the app imports the namespace).</summary>
    public partial class CustomTabsIntent : Java.Lang.Object { }
}
