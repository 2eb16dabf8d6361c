/*
 * Asks the user for text in an alert dialog built from the EditTextAlertDialog layout, with the
 * message and hint given at construction. The positive button is enabled only while the text box
 * is non-empty. Pressing it passes the typed text to the positive handler inside an event-args
 * object, while the negative button calls the cancel handler. Button captions fall back to the
 * platform's Cancel and OK strings when none were set.
 */
using System;
using Android.App;
using AndroidX.AppCompat.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace SolsaVia.MyGolf.Mobile.UI
{
  public class InputTextAlertDialogFragment : BaseDialogFragment
  {
    private System.Action _cancelHandler;
    private System.Action<InputTextAlertDialogEventArgs> _deleteHandler;
    private EditText _remarksEditText;
    private string _remarksHint;
    private string _message;
    private string _negativeButtonText;
    private string _positiveButtonText;

    public InputTextAlertDialogFragment(string message, string hint)
    {
      _message = message;
      _remarksHint = hint;
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      // Handlers and texts are held only in fields, so retaining the instance keeps them across
      // configuration changes.
      RetainInstance = true;
    }

    public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
    {
      var view = View.Inflate(Context, Resource.Layout.EditTextAlertDialog, null);
      var dialog = new AlertDialog.Builder(Context)
        .SetView(view)
        .SetMessage(_message)
        .SetNegativeButton(string.IsNullOrEmpty(_negativeButtonText) ? Context.GetString(Android.Resource.String.Cancel) : _negativeButtonText, OnNegativeButtonClicked)
        .SetPositiveButton(string.IsNullOrEmpty(_positiveButtonText) ? Context.GetString(Android.Resource.String.Ok) : _positiveButtonText, OnPositiveButtonClicked)
        .Create();

      _remarksEditText = view.FindViewById<EditText>(Resource.Id.remarks_edit);
      _remarksEditText.FocusChange += (sender, e) =>
      {
        // The enabled state is rechecked on focus changes as well, and the soft keyboard is forced
        // open when the box gains focus.
        dialog.GetButton((int)DialogButtonType.Positive).Enabled = !string.IsNullOrEmpty(_remarksEditText.Text);
        if (e.HasFocus)
        {
          dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
        }
      };
      _remarksEditText.AfterTextChanged += (sender, e) =>
      {
        dialog.GetButton((int)DialogButtonType.Positive).Enabled = !string.IsNullOrEmpty(_remarksEditText.Text);
      };
      _remarksEditText.Hint = _remarksHint;
      // The dialog's buttons exist only once it is shown, so the initial enabled state is set
      // here; an empty box starts with OK disabled.
      dialog.ShowEvent += (s, e) =>
      {
        dialog.GetButton((int)DialogButtonType.Positive).Enabled = !string.IsNullOrEmpty(_remarksEditText.Text);
      };

      return dialog;
    }

    public InputTextAlertDialogFragment SetNegativeButtonClickHandler(System.Action handler)
    {
      _cancelHandler = handler;

      return this;
    }

    public InputTextAlertDialogFragment SetPositiveButtonClickedHandler(System.Action<InputTextAlertDialogEventArgs> handler)
    {
      _deleteHandler = handler;

      return this;
    }

    /// <summary>
    /// Also updates a hint that is already on screen. If this is called before OnCreateDialog, the
    /// stored hint is applied when the view is built.
    /// </summary>
    public InputTextAlertDialogFragment SetRemarksHint(string hint)
    {
      _remarksHint = hint;
      if (_remarksEditText != null)
      {
        _remarksEditText.Hint = hint;
      }
      return this;
    }

    /// <summary>
    /// Caption setters take effect only when called before the dialog is created; a null or empty
    /// value keeps the platform default.
    /// </summary>
    public InputTextAlertDialogFragment SetPositiveButton(string positiveButtonText)
    {
      _positiveButtonText = positiveButtonText;
      return this;
    }

    public InputTextAlertDialogFragment SetNegativeButton(string negativeButtonText)
    {
      _negativeButtonText = negativeButtonText;
      return this;
    }

    private void OnPositiveButtonClicked(object sender, EventArgs args)
    {
      // Reads the text at click time. The button is disabled while the box is empty, so Remarks is
      // normally non-empty.
      var eventArgs = new InputTextAlertDialogEventArgs() { Remarks = _remarksEditText.Text };
      _deleteHandler?.Invoke(eventArgs);
    }

    private void OnNegativeButtonClicked(object sender, DialogClickEventArgs e)
    {
      _cancelHandler?.Invoke();
    }

    public class InputTextAlertDialogEventArgs 
    {
      public string Remarks { get; set; }
    }
  }
}
