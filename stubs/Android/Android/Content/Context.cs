// Stands in for android.content.Context and ContextWrapper: package, resources, preferences, styled attributes, starting activities.
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.StandIn;
using Android.Util;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public partial class Context : Java.Lang.Object
    {
        public Context() { }

        public Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        public virtual Context ApplicationContext => Host.Application;

        public string PackageName => Host.Manifest.Package;

        public PackageManager PackageManager { get; } = new PackageManager();

        public virtual Resources Resources => Host.Resources;

        public AssetManager Assets { get; } = new AssetManager();

        public virtual Resources.Theme Theme => Host.Resources.DefaultTheme;

        /// <summary>Themes are cosmetic here: accepted and ignored.</summary>
        public virtual void SetTheme(int resid) { }

        public const string InputMethodService = "input_method";

        /// <summary>The system services this phone has: the input method manager.</summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == InputMethodService ? Android.Views.InputMethods.InputMethodManager.FromContext(this) : null;

        public int GetColor(int id) => Resources.GetColor(id, Theme);

        /// <summary>
        /// Any id, known or not, gives a new empty drawable, where Android loads the drawable
        /// resource and throws Resources.NotFoundException for an unknown id.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable();

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public ColorStateList GetColorStateList(int id) => Resources.GetColorStateList(id, Theme);

        /// <summary>
        /// With no attribute set, every slot reads null and callers get their defaults, where
        /// Android would fill the slots from the current theme.
        /// </summary>
        public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(null, attrs);

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray(set, attrs);

        /// <summary>This phone grants the permissions the manifest requests.</summary>
        public Permission CheckSelfPermission(string permission) => Host.Manifest.Permissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Host.GetSharedPreferences(name);

        public virtual void StartActivity(Intent intent)
        {
            // Android refuses a start from outside an activity without a new task.
            if (!(this is Android.App.Activity) && !intent.Flags.HasFlag(ActivityFlags.NewTask))
                throw new Android.Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            Host.StartActivity(intent, null, -1, null);
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public partial class ContextWrapper : Context
    {
        public ContextWrapper() { }

        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }

        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Context BaseContext { get; }
    }
}

namespace Android.Util
{
    public partial class AndroidRuntimeException : Exception
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }
}
