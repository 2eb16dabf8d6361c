/*
 * Builds an AppCompat alert dialog from values gathered through fluent setters before the fragment
 * is shown. The title, the message and each of the three buttons can hold either a literal string
 * or a resource id. Each setter clears the other form. OnCreateDialog prefers a nonzero id over a
 * non-empty string and leaves out any slot with neither. Every button reports to the same handler.
 */
using System;
using Android.App;
using AndroidX.AppCompat.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace SolsaVia.MyGolf.Mobile.UI
{
  public class AlertDialogFragment : BaseDialogFragment
  {
    private EventHandler<DialogClickEventArgs> _handler;
    private string _message;
    private int _messageId;
    private string _negativeButtonText;
    private int _negativeButtonTextId;
    private string _neutralButtonText;
    private int _neutralButtonTextId;
    private string _positiveButtonText;
    private int _positiveButtonTextId;
    private string _title;
    private int _titleId;

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      // The setter values live only in fields and are never written to the bundle, so retaining
      // the instance is what keeps them across configuration changes; BaseDialogFragment clears
      // the dismiss message for retained dialogs.
      RetainInstance = true;
    }

    public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
    {
      var builder = new AlertDialog.Builder(Context);

      // Zero means "no resource id". The setters keep at most one form set, so the string branch
      // is reached when only the string setter was used or the id setter was given 0.
      if (_titleId != 0)
      {
        builder.SetTitle(_titleId);
      }
      else if (!string.IsNullOrEmpty(_title))
      {
        builder.SetTitle(_title);
      }

      if (_messageId != 0)
      {
        builder.SetMessage(_messageId);
      }
      else if (!string.IsNullOrEmpty(_message))
      {
        builder.SetMessage(_message);
      }

      if (_negativeButtonTextId != 0)
      {
        // The one handler goes to every button; it can tell them apart by the Which value in
        // DialogClickEventArgs.
        builder.SetNegativeButton(_negativeButtonTextId, _handler);
      }
      else if (!string.IsNullOrEmpty(_negativeButtonText))
      {
        builder.SetNegativeButton(_negativeButtonText, _handler);
      }

      if (_neutralButtonTextId != 0)
      {
        builder.SetNeutralButton(_neutralButtonTextId, _handler);
      }
      else if (!string.IsNullOrEmpty(_neutralButtonText))
      {
        builder.SetNeutralButton(_neutralButtonText, _handler);
      }

      if (_positiveButtonTextId != 0)
      {
        builder.SetPositiveButton(_positiveButtonTextId, _handler);
      }
      else if (!string.IsNullOrEmpty(_positiveButtonText))
      {
        builder.SetPositiveButton(_positiveButtonText, _handler);
      }

      return builder.Create();
    }

    /// <summary>
    /// Returns this so calls chain, for example Create(text).SetPositiveButton(id).SetHandler(h).
    /// </summary>
    public AlertDialogFragment SetHandler(EventHandler<DialogClickEventArgs> handler)
    {
      _handler = handler;

      return this;
    }

    public AlertDialogFragment SetMessage(string message)
    {
      _message = message;
      _messageId = 0;

      return this;
    }

    public AlertDialogFragment SetMessage(int messageId)
    {
      _message = null;
      _messageId = messageId;

      return this;
    }

    public AlertDialogFragment SetNegativeButton(string text)
    {
      _negativeButtonText = text;
      _negativeButtonTextId = 0;

      return this;
    }

    public AlertDialogFragment SetNegativeButton(int textId)
    {
      _negativeButtonText = null;
      _negativeButtonTextId = textId;

      return this;
    }

    public AlertDialogFragment SetNeutrialButton(string text)
    {
      _neutralButtonText = text;
      _neutralButtonTextId = 0;

      return this;
    }

    public AlertDialogFragment SetNeutrialButton(int textId)
    {
      _neutralButtonText = null;
      _neutralButtonTextId = textId;

      return this;
    }

    public AlertDialogFragment SetPositiveButton(string text)
    {
      _positiveButtonText = text;
      _positiveButtonTextId = 0;

      return this;
    }

    public AlertDialogFragment SetPositiveButton(int textId)
    {
      _positiveButtonText = null;
      _positiveButtonTextId = textId;

      return this;
    }

    public AlertDialogFragment SetTitle(string title)
    {
      _titleId = 0;
      _title = title;

      return this;
    }

    public AlertDialogFragment SetTitle(int titleId)
    {
      _title = null;
      _titleId = titleId;

      return this;
    }
    /// <summary>
    /// A null or whitespace-only message leaves the message unset, so the dialog has no message
    /// body unless SetMessage is called later.
    /// </summary>
    public static AlertDialogFragment Create(string message)
    {
      var alertDialog = new AlertDialogFragment();
      if (!string.IsNullOrWhiteSpace(message))
      {
        alertDialog.SetMessage(message);
      }

      return alertDialog;
    }
  }
}
