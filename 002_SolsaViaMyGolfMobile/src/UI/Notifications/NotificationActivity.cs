/*
 * Displays one message passed as JSON under "solsavia.message": the sender as the title, then the
 * date in local time and the text.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;
using SolsaVia.Core.Entities;

namespace SolsaVia.MyGolf.Mobile.UI.Notifications
{
    /// <summary>
    /// A plain inbox message, for messages that link to no other screen or page.
    /// </summary>
    [Activity(Theme = "@style/Theme.MyGolf")]
    public class NotificationActivity : SubActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_notification);
            InitializeToolbar();

            var message = JsonConvert.DeserializeObject<Message>(Intent.GetStringExtra("solsavia.message"));
            // A message without a sender name falls back to the generic notification title.
            Title = message.SenderName ?? GetString(Resource.String.notification);
            // CreationDate is treated as UTC and converted to local time before being shortened to
            // a date.
            FindViewById<TextView>(Resource.Id.notification_date).Text = message.CreationDate.UtcToLocalTime().ToShortDateFormat();
            FindViewById<TextView>(Resource.Id.notification_text).Text = message.Text;
        }
    }
}
