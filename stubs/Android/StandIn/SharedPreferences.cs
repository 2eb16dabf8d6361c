// Stand-in machinery: SharedPreferences kept in memory and in an XML file under the app's data folder (shared_prefs/NAME.xml, as Android keeps them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.StandIn
{
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly string _path;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public SharedPreferences(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            foreach (var element in XDocument.Load(path).Root.Elements())
            {
                var value = (string)element.Attribute("value");
                // A string-set entry becomes the joined text of its items here; Android reads it
                // back as a set.
                _values[(string)element.Attribute("name")] = element.Name.LocalName switch
                {
                    "boolean" => bool.Parse(value),
                    "int" => int.Parse(value),
                    "long" => long.Parse(value),
                    "float" => float.Parse(value, System.Globalization.CultureInfo.InvariantCulture),
                    _ => element.Value
                };
            }
        }

        private T Get<T>(string key, T defValue) => _values.TryGetValue(key, out var value) ? (T)value : defValue;

        public string GetString(string key, string defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            new XElement("map", _values.Select(pair => pair.Value switch
            {
                string s => new XElement("string", new XAttribute("name", pair.Key), s),
                bool b => new XElement("boolean", new XAttribute("name", pair.Key), new XAttribute("value", b ? "true" : "false")),
                float f => new XElement("float", new XAttribute("name", pair.Key), new XAttribute("value", f.ToString(System.Globalization.CultureInfo.InvariantCulture))),
                var other => new XElement(other is long ? "long" : "int", new XAttribute("name", pair.Key), new XAttribute("value", other))
            })).Save(_path);
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _preferences;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            public Editor(SharedPreferences preferences) { _preferences = preferences; }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public bool Commit()
            {
                lock (_preferences._values)
                {
                    foreach (var change in _changes)
                    {
                        if (change.Value == null)
                            _preferences._values.Remove(change.Key);
                        else
                            _preferences._values[change.Key] = change.Value;
                    }
                    _preferences.Save();
                }
                return true;
            }

            /// <summary>
            /// The file is written before this returns; Android's Apply updates memory at once and
            /// writes the file in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Content
{
    public partial interface ISharedPreferences : IDisposable
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public partial interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }
}
