/*
 * Base for the app's activities. On create it fills unset public properties, such as
 * SecurityManager, from the application's Autofac container. It also tracks whether the activity
 * is starting fresh: IsFirstRun is true unless a saved bundle carries the flag, and
 * OnSaveInstanceState always writes that flag as false. HasSavedInstanceState is set on save and
 * cleared on resume. Location errors are passed to the container's analytics service.
 */
using System;
using AndroidX.AppCompat.App;
using Autofac;
using SolsaVia.MobileAnalytics;
using SolsaVia.Security;
using Xamarin.Essentials;

namespace SolsaVia.MyGolf.Mobile.UI
{
  public abstract class BaseActivity : AppCompatActivity
  {
    private const string FirstRunKey = "solsavia.firstRun";

    internal bool HasSavedInstanceState { get; private set; }
    protected bool IsFirstRun { get; private set; }

    public bool IsConnected
    {
      get
      {
        return Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;
      }
    }
    public ISecurityManager SecurityManager { get; set; }

    protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      ((App)Application).ComponentContext.InjectUnsetProperties(this);
      // A recreated activity, for example after rotation, reads false from its bundle. A bundle
      // without the key still counts as a first run.
      IsFirstRun = savedInstanceState != null ? savedInstanceState.GetBoolean(FirstRunKey, true) : true;
    }

    protected override void OnResume()
    {
      base.OnResume();
      HasSavedInstanceState = false;
    }

    protected override void OnSaveInstanceState(global::Android.OS.Bundle outState)
    {
      base.OnSaveInstanceState(outState);
      outState.PutBoolean(FirstRunKey, false);
      HasSavedInstanceState = true;
    }

    public void LogLocationError(string screenName, string callerName, Exception exception = null)
    {
      if (Application is App app)
      {
        app.ComponentContext.Resolve<IMobileAnalytics>()?.LogLocationError(screenName, callerName, exception);
      }
    }

    public void LogLocationError(string screenName, string callerName, string message)
    {
      if (Application is App app)
      {
        app.ComponentContext.Resolve<IMobileAnalytics>()?.LogLocationError(screenName, callerName, message);
      }
    }
  }
}
