/*
 * Runs a given action when a snackbar closes by timing out. Any other way of dismissing it skips
 * the action.
 */
using Android.Runtime;
using Google.Android.Material.Snackbar;
using System;

namespace SolsaVia.MyGolf.Mobile.UI.Friends {
    public class UndoRemoveFriendSnackbarCallback : Snackbar.Callback {
        private readonly Action _callBack;

        public UndoRemoveFriendSnackbarCallback(Action callback) {
            _callBack = callback;
        }

        public override void OnDismissed(Snackbar transientBottomBar, [GeneratedEnum] int @event) {
            base.OnDismissed(transientBottomBar, @event);
            // Only the timeout case runs the action; for example, tapping the snackbar's action or
            // swiping it away does not.
            if (@event == DismissEventTimeout) _callBack.Invoke();
        }
    }
}
