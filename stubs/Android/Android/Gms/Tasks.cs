// Stands in for Google Play services tasks (Android.Gms.Tasks.Task, Android.Gms.Extensions.AsAsync) and instance ids (Android.Gms.Iid).
using System;
using Android.Content;
using Android.StandIn;

namespace Android.Gms.Tasks
{
    /// <summary>A Play services task: completed with a result, or failed with an exception.</summary>
    public partial class Task : Java.Lang.Object
    {
        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> inner) { Inner = inner; }

        internal System.Threading.Tasks.Task<Java.Lang.Object> Inner { get; }

        internal static Task FromResult(Java.Lang.Object result) => new Task(System.Threading.Tasks.Task.FromResult(result));
    }
}

namespace Android.Gms.Extensions
{
    public static partial class TasksExtensions
    {
        public static async System.Threading.Tasks.Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : Java.Lang.Object =>
            (TResult)await task.Inner;
    }
}

namespace Android.Gms.Iid
{
    /// <summary>The app instance's id: made once per install and kept in the app's data.</summary>
    public partial class InstanceID : Java.Lang.Object
    {
        private InstanceID(string id) { Id = id; }

        public string Id { get; }

        public static InstanceID GetInstance(Context context)
        {
            var preferences = Host.GetSharedPreferences("com.google.android.gms.appid");
            var id = preferences.GetString("id", null);
            if (id == null)
            {
                id = Guid.NewGuid().ToString("N").Substring(0, 11);
                preferences.Edit().PutString("id", id).Commit();
            }
            return new InstanceID(id);
        }
    }
}
