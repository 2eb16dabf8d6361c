/*
 * Base for secondary screens. The toolbar gets app branding, acts as the action bar and shows a
 * tinted close icon, and pressing that icon finishes the activity.
 */
namespace SolsaVia.MyGolf.Mobile.UI
{
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Views;
    using AndroidX.AppCompat.Widget;
    using AndroidX.Core.Graphics.Drawable;
    using AndroidX.VectorDrawable.Graphics.Drawable;
    using SolsaVia.MyGolf.Mobile.DroidConfiguration;
    using SolsaVia.MyGolf.Mobile.Utils;

    public abstract class SubActivity : BaseActivity
    {
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The home button, shown as the close icon, ends this screen; other items fall through
            // to the base handler.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Needs a layout with the toolbar id, so call it after SetContentView. Without a signed-in
        /// user, the theme is null and casual golfer defaults to false.
        /// </summary>
        protected virtual Toolbar InitializeToolbar()
        {
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            toolbar = (BaseApp.GetInstance() as IDroidConfigurator).ApplyBrandingFor(this.SecurityManager?.User?.AppUITheme, this.SecurityManager?.User?.Profile?.IsCasualGolfer ?? false, toolbar);

            // The action bar must be set before SetHomeAsCloseIndicator, which reads
            // SupportActionBar.
            this.SetSupportActionBar(toolbar);

            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            this.SupportActionBar.SetDisplayShowHomeEnabled(true);

            this.SetHomeAsCloseIndicator();
            return toolbar;
        }

        protected virtual void SetHomeAsCloseIndicator()
        {
            var color = this.SupportActionBar.ThemedContext.GetStyleAttributeColor(Android.Resource.Attribute.TextColorPrimary);

            Drawable indicator = DrawableCompat.Wrap(VectorDrawableCompat.Create(this.Resources, Resource.Drawable.ic_close, Theme));
            DrawableCompat.SetTint(indicator, (int)color);
            this.SupportActionBar.SetHomeAsUpIndicator(indicator);
        }
    }
}
