/*
 * When the fragment is retained, clears the dialog's dismiss message before the view is torn down.
 */
using AndroidX.AppCompat.App;

namespace SolsaVia.MyGolf.Mobile.UI
{
  public abstract class BaseDialogFragment: AppCompatDialogFragment
  {
    public override void OnDestroyView()
    {
      if (RetainInstance)
      {
        Dialog?.SetDismissMessage(null);
      }

      base.OnDestroyView();
    }
  }
}
