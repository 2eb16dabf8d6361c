using Android.App;
using Android.Gms.Iid;

namespace SolsaVia.MyGolf.Mobile.Utils
{
    /// <summary>
    /// Identifies this installation to analytics with the same id that AppContext.UniqueId gives
    /// the services and crash reports.
    /// </summary>
    public static class DeviceInfoUtils
    {
        public static string GetDeviceId()
        {
            return InstanceID.GetInstance(Application.Context).Id;
        }
    }
}
