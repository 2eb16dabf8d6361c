// Stands in for android.app.Dialog and AlertDialog: dialogs the phone's screen shows (title, message, view, items, buttons) until dismissed.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        private Window _window;

        public Dialog(Context context) { Context = context; }

        public Context Context { get; }

        public Window Window => _window ??= new Window(Context);

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public string Title { get; private set; }

        /// <summary>The dialog fragment this dialog belongs to, told when the dialog goes away.</summary>
        internal AndroidX.Fragment.App.DialogFragment Owner { get; set; }

        public event EventHandler ShowEvent;

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public void SetTitle(string title) => Title = title;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        /// <summary>Android keeps a message to send on dismissal (the app clears it); nothing here is sent by message.</summary>
        public void SetDismissMessage(Java.Lang.Object msg) { }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            OnCreateOnce();
            IsShowing = true;
            Host.Dialogs.Add(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Creates the dialog's content without showing it.</summary>
        public void Create() => OnCreateOnce();

        private bool _created;

        private void OnCreateOnce()
        {
            if (_created)
                return;
            _created = true;
            OnCreate(null);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        public void Hide()
        {
            IsShowing = false;
            Host.Dialogs.Remove(this);
        }

        public virtual void Dismiss()
        {
            if (!Host.Dialogs.Contains(this) && !IsShowing)
                return;
            Hide();
            DismissEvent?.Invoke(this, EventArgs.Empty);
            Owner?.OnDismiss(this);
        }

        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Owner?.OnCancel(this);
            Dismiss();
        }
    }

    public partial class AlertDialog : Dialog
    {
        private readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler, Button View)> _buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>, Button)>();

        protected internal AlertDialog(Context context) : base(context) { }

        public string Message { get; private set; }

        public void SetMessage(string message) => Message = message;

        /// <summary>List items (SetItems), tapped by index.</summary>
        public string[] Items { get; internal set; }

        internal EventHandler<DialogClickEventArgs> ItemsHandler { get; set; }

        internal View View { get; set; }

        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler) =>
            _buttons[which] = (text, handler, new Button(Context) { Text = text, Id = which });

        /// <summary>The button of a DialogButtonType (Positive -1, Negative -2, Neutral -3), or null.</summary>
        public Button GetButton(int whichButton) => _buttons.TryGetValue(whichButton, out var button) ? button.View : null;

        public IEnumerable<int> ButtonTypes => _buttons.Keys;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            if (View != null)
                SetContentView(View);
        }

        /// <summary>A tap on a button: its handler runs, then the dialog goes away.</summary>
        public void Click(int which)
        {
            var button = _buttons[which];
            button.Handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        /// <summary>A tap on a list item: the items handler runs, then the dialog goes away.</summary>
        public void ClickItem(int index)
        {
            ItemsHandler?.Invoke(this, new DialogClickEventArgs(index));
            Dismiss();
        }
    }

}

namespace Android.Content
{
    /// <summary>
    /// Android also defines Negative as -2; this stub leaves it out, and the builder passes -2
    /// directly for negative buttons.
    /// </summary>
    public enum DialogButtonType
    {
        Positive = -1,
        Neutral = -3
    }

    public partial interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }
}

namespace Android.StandIn
{
    /// <summary>The builder both AlertDialog classes (Android's and AppCompat's) share.</summary>
    public abstract class AlertDialogBuilder<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : AlertDialogBuilder<TBuilder, TDialog>
        where TDialog : Android.App.AlertDialog
    {
        private readonly Context _context;
        private readonly Func<Context, TDialog> _create;
        private readonly List<Action<TDialog>> _steps = new List<Action<TDialog>>();

        protected AlertDialogBuilder(Context context, Func<Context, TDialog> create)
        {
            _context = context;
            _create = create;
        }

        private TBuilder Step(Action<TDialog> step)
        {
            _steps.Add(step);
            return (TBuilder)this;
        }

        private string Text(int resId) => _context.GetString(resId);

        public TBuilder SetTitle(string title) => Step(d => d.SetTitle(title));
        public TBuilder SetTitle(int titleId) => SetTitle(Text(titleId));
        public TBuilder SetMessage(string message) => Step(d => d.SetMessage(message));
        public TBuilder SetMessage(int messageId) => SetMessage(Text(messageId));
        public TBuilder SetView(View view) => Step(d => d.View = view);
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(-1, text, handler));
        public TBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Text(textId), handler);
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(-2, text, handler));
        public TBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Text(textId), handler);
        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(-3, text, handler));
        public TBuilder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(Text(textId), handler);
        public TBuilder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Step(d => { d.Items = items; d.ItemsHandler = handler; });

        public TDialog Create()
        {
            var dialog = _create(_context);
            foreach (var step in _steps)
                step(dialog);
            return dialog;
        }

        public TDialog Show()
        {
            var dialog = Create();
            dialog.Show();
            return dialog;
        }
    }
}
