// Stand-in machinery: the installed app's AndroidManifest.xml (package, version, application meta-data, permissions).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.OS;

namespace Android.StandIn
{
    public sealed partial class Manifest
    {
        public string Package { get; private set; }
        public string VersionName { get; private set; }
        public int VersionCode { get; private set; }
        public Bundle MetaData { get; } = new Bundle();
        public IList<string> Permissions { get; private set; }

        public static Manifest Load(string path)
        {
            XNamespace android = ResourceTable.AndroidNs;
            var root = XDocument.Load(path).Root;
            var manifest = new Manifest
            {
                Package = (string)root.Attribute("package"),
                VersionName = (string)root.Attribute(android + "versionName"),
                VersionCode = (int?)root.Attribute(android + "versionCode") ?? 1,
                Permissions = root.Elements("uses-permission").Select(p => (string)p.Attribute(android + "name")).ToList()
            };
            // Android keeps meta-data values typed: booleans and integers as such, the rest as strings.
            foreach (var item in root.Element("application")?.Elements("meta-data") ?? Enumerable.Empty<XElement>())
            {
                var name = (string)item.Attribute(android + "name");
                var value = (string)item.Attribute(android + "value");
                // A value such as "1.5" stays a string here, while Android stores float meta-data
                // as a Float.
                if (bool.TryParse(value, out var flag))
                    manifest.MetaData.PutBoolean(name, flag);
                else if (int.TryParse(value, out var number))
                    manifest.MetaData.PutInt(name, number);
                else
                    manifest.MetaData.PutString(name, value);
            }
            return manifest;
        }

        internal Manifest For(string package) =>
            package == Package ? this : throw new Android.Content.PM.PackageManager.NameNotFoundException(package);
    }
}
