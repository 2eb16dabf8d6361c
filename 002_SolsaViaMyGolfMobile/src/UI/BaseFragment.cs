/*
 * Base for the app's fragments, following the activity base. Properties such as SecurityManager
 * are injected from the application's container on create. IsFirstRun comes from a flag that
 * saving always writes as false, and location errors go to analytics. The class also holds at most
 * one pending dialog with its tag, which ShowPendingDialogIfAny shows through FragmentManager and
 * then forgets.
 */
using AndroidX.Fragment.App;
using Autofac;
using SolsaVia.MobileAnalytics;
using SolsaVia.Security;

namespace SolsaVia.MyGolf.Mobile.UI
{

  public abstract class BaseFragment : Fragment
  {
    private const string FirstRunKey = "solsavia.firstRun";

    private BaseDialogFragment _pendingDialogFragment;
    private string _pendingDialogTag;

    protected bool IsFirstRun { get; private set; }
    public ISecurityManager SecurityManager { get; set; }

    public override void OnCreate(global::Android.OS.Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      ((App)Activity.Application).ComponentContext.InjectUnsetProperties(this);
      if (savedInstanceState != null)
      {
        IsFirstRun = savedInstanceState.GetBoolean(FirstRunKey, true);
      }
      else
      {
        IsFirstRun = true;
      }
    }

    public override void OnSaveInstanceState(global::Android.OS.Bundle outState)
    {
      base.OnSaveInstanceState(outState);
      outState.PutBoolean(FirstRunKey, false);
    }

    internal void SetPendingDialog(BaseDialogFragment dialogFragment, string tag)
    {
      _pendingDialogFragment = dialogFragment;
      _pendingDialogTag = tag;
    }

    internal void ShowPendingDialogIfAny()
    {
      // Nothing happens when no dialog is pending. Both fields are cleared either way, so each
      // SetPendingDialog call leads to at most one show.
      _pendingDialogFragment?.Show(FragmentManager, _pendingDialogTag);

      _pendingDialogFragment = null;
      _pendingDialogTag = null;
    }

    public void LogLocationError(string screenName, string callerName, System.Exception exception = null)
    {
      if (Activity.Application is App app)
      {
        app.ComponentContext.Resolve<IMobileAnalytics>()?.LogLocationError(screenName, callerName, exception);
      }
    }

    public void LogLocationError(string screenName, string callerName, string message)
    {
      if (Activity.Application is App app)
      {
        app.ComponentContext.Resolve<IMobileAnalytics>()?.LogLocationError(screenName, callerName, message);
      }
    }
  }
}
