// Stands in for android.os.Bundle: a typed key-value map (saved state, intent extras, meta-data).
using System.Collections.Generic;

namespace Android.OS
{
    public partial class Bundle : Java.Lang.Object, IParcelable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle source)
        {
            if (source != null)
                PutAll(source);
        }

        public bool ContainsKey(string key) => Values.ContainsKey(key);

        public void Remove(string key) => Values.Remove(key);

        public void Clear() => Values.Clear();

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle.Values)
                Values[pair.Key] = pair.Value;
        }

        /// <summary>The value under the key converted to T, or the default when missing or of another type.</summary>
        internal T Get<T>(string key, T defaultValue = default) =>
            key != null && Values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;

        /// <summary>
        /// A null key throws here, since Dictionary refuses it, and every getter gives the default
        /// for it, while Android's bundles accept a null key.
        /// </summary>
        public void PutString(string key, string value) => Values[key] = value;
        public string GetString(string key) => Get<string>(key);

        public void PutBoolean(string key, bool value) => Values[key] = value;
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);

        public void PutInt(string key, int value) => Values[key] = value;
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);

        public void PutLong(string key, long value) => Values[key] = value;
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);

        public void PutIntArray(string key, int[] value) => Values[key] = value;
        public int[] GetIntArray(string key) => Get<int[]>(key);

        public void PutStringArrayList(string key, IList<string> value) => Values[key] = value;
        public IList<string> GetStringArrayList(string key) => Get<IList<string>>(key);
    }

    public partial interface IParcelable { }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
        S = 31,
        Tiramisu = 33
    }

    public static partial class Build
    {
        public static partial class VERSION
        {
            /// <summary>
            /// A fixed value: every version check sees API 33, where Android reports the device's
            /// own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }
}
