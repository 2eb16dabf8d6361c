// Stands in for android.content.Intent (target activity class, action, data, flags, extras) and its flags.
using System;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    public partial class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";

        private Bundle _extras;

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// The context is ignored: when the intent is resolved, the component's package comes from
        /// Host.Manifest, where Android takes it from the context.
        /// </summary>
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        public Intent(Intent other)
        {
            ComponentType = other.ComponentType;
            Action = other.Action;
            Data = other.Data;
            Flags = other.Flags;
            if (other._extras != null)
                _extras = new Bundle(other._extras);
        }

        /// <summary>The activity class an explicit intent names.</summary>
        public Type ComponentType { get; set; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; set; }

        private Bundle Store => _extras ??= new Bundle();

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        private Intent Put(string key, object value)
        {
            Store.Values[key] = value;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public void RemoveExtra(string name) => _extras?.Remove(name);

        /// <summary>The activity that would take the intent: the app's own, or the browser for a web link; null when nothing on this phone handles it.</summary>
        public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm)
        {
            // The package manager argument is not consulted. Any explicit intent resolves,
            // whatever type it names, and the only implicit intent that finds a handler is a view
            // of an http or https link.
            if (ComponentType != null)
                return new ComponentName(Android.StandIn.Host.Manifest.Package, ComponentType.FullName);
            var scheme = Data == null ? null : System.Uri.TryCreate(Data.ToString(), System.UriKind.Absolute, out var uri) ? uri.Scheme : null;
            return Action == ActionView && (scheme == "http" || scheme == "https") ? new ComponentName("com.android.browser", "com.android.browser.BrowserActivity") : null;
        }

        public bool HasExtra(string name) => _extras?.ContainsKey(name) == true;
        public string GetStringExtra(string name) => _extras?.Get<string>(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras == null ? defaultValue : _extras.Get(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.Get(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => _extras == null ? defaultValue : _extras.Get(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => _extras?.Get<Java.Lang.Object>(name);

        public override string ToString() => ComponentType?.Name ?? $"{Action} {Data}";
    }

    public sealed partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(string package, string className)
        {
            PackageName = package;
            ClassName = className;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }
}
