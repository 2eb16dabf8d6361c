// Stands in for Material's Snackbar (com.google.android.material.snackbar): a shown snackbar's text stays on the phone's screen until it times out, is replaced or its action is tapped; callbacks hear why it went.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Google.Android.Material.Snackbar
{
    public abstract partial class BaseTransientBottomBar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        public abstract partial class BaseCallback : Java.Lang.Object
        {
            public const int DismissEventAction = 1;
            public const int DismissEventTimeout = 2;
            public const int DismissEventManual = 3;
            public const int DismissEventConsecutive = 4;
        }
    }

    public partial class Snackbar : BaseTransientBottomBar
    {
        /// <summary>The snackbar on screen, if any.</summary>
        internal static Snackbar Current;

        private readonly List<Callback> _callbacks = new List<Callback>();
        private readonly View _view;
        private readonly int _duration;
        private string _text;
        private Action<View> _action;

        private Snackbar(View view, string text, int duration)
        {
            _view = view;
            _text = text;
            _duration = duration;
        }

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text, duration);

        public static Snackbar Make(View view, int resId, int duration) => new Snackbar(view, view.Context.GetString(resId), duration);

        public bool IsShown => Current == this;

        /// <summary>The activity whose window shows the snackbar.</summary>
        internal global::Android.App.Activity ShownOn { get; private set; }

        /// <summary>The action button's text, or null.</summary>
        public string ActionText { get; private set; }

        public Snackbar SetText(string text)
        {
            _text = text;
            if (IsShown)
                Host.Snackbar = text;
            return this;
        }

        public Snackbar SetText(int resId) => SetText(_view.Context.GetString(resId));

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            ActionText = text;
            _action = clickHandler;
            return this;
        }

        public Snackbar SetAction(int resId, Action<View> clickHandler) => SetAction(_view.Context.GetString(resId), clickHandler);

        public Snackbar SetActionTextColor(int color) => this;

        public Snackbar AddCallback(Callback callback)
        {
            _callbacks.Add(callback);
            return this;
        }

        /// <summary>Replaces the snackbar on screen; it goes after its duration (short 1.5 s, long 2.75 s, or the milliseconds given), counted from when the screen has settled, as a user sees it.</summary>
        public void Show()
        {
            Current?.Dismissed(BaseCallback.DismissEventConsecutive);
            Current = this;
            ShownOn = Host.TopActivity;
            Host.Snackbar = _text;
            foreach (var callback in _callbacks.ToArray())
                callback.OnShown(this);
            var millis = _duration == LengthShort ? 1500 : _duration == LengthLong ? 2750 : _duration;
            if (_duration == LengthIndefinite || millis < 0)
                return;
            var looper = Looper.MainLooper;
            System.Threading.Tasks.Task.Run(async () =>
            {
                looper.WaitIdle(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(30));
                await System.Threading.Tasks.Task.Delay(millis);
                looper.Post(() => Dismissed(BaseCallback.DismissEventTimeout));
            });
        }

        public void Dismiss() => Dismissed(BaseCallback.DismissEventManual);

        /// <summary>A tap on the action button: the handler runs and the snackbar goes.</summary>
        public void PerformAction()
        {
            if (!IsShown || _action == null)
                throw new InvalidOperationException("the snackbar has no action on screen");
            _action(_view);
            Dismissed(BaseCallback.DismissEventAction);
        }

        private void Dismissed(int dismissEvent)
        {
            if (Current != this)
                return;
            Current = null;
            if (Host.Snackbar == _text)
                Host.Snackbar = null;
            foreach (var callback in _callbacks.ToArray())
                callback.OnDismissed(this, dismissEvent);
        }

        public partial class Callback : BaseCallback
        {
            public virtual void OnShown(Snackbar sb) { }

            public virtual void OnDismissed(Snackbar transientBottomBar, [global::Android.Runtime.GeneratedEnum] int e) { }
        }
    }
}
