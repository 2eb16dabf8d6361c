// Stands in for androidx.core (ContextCompat reading colours and checking permissions, DrawableCompat, GravityCompat; drawables are cosmetic).
using Android.Content;
using Android.Graphics.Drawables;

namespace AndroidX.Core.Content
{
    public static partial class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id, context.Theme);

        public static Android.Content.Res.ColorStateList GetColorStateList(Context context, int id) => context.GetColorStateList(id);

        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => new Android.Graphics.Drawables.Drawable();

        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }

    /// <summary>Support-library permission checks (the app names the type).</summary>
    public static partial class PermissionChecker
    {
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public static partial class DrawableCompat
    {
        public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable drawable) => drawable;

        public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint) { }
    }
}

namespace AndroidX.Core.View
{
    public static partial class GravityCompat
    {
        public const int Start = (int)Android.Views.GravityFlags.Start;
    }
}

namespace AndroidX.Core.Content.Res
{
    /// <summary>Support-library resource helpers (the app imports the namespace).</summary>
    internal static class ResourcesCompat { }
}

namespace AndroidX.ConstraintLayout.Helper.Widget
{
    /// <summary>ConstraintLayout's virtual layouts (the app imports the namespace).</summary>
    internal sealed class Flow { }
}

namespace Android.Text.Format
{
    /// <summary>Android's date formatting (the app imports the namespace).</summary>
    internal static class DateFormat { }
}

namespace Android.Preferences
{
    /// <summary>Android's framework preferences (the app imports the namespace).</summary>
    internal static class PreferenceManager { }
}
