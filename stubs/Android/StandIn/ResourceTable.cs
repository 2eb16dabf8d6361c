// Stand-in machinery: the app's resources as Android's resource table holds them (ids from the app's generated Resource class, values from Resources/values*/*.xml, layout and menu files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.StandIn
{
    public sealed partial class ResourceTable
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";

        // Nested class of the generated Resource class -> resource type as aapt names it.
        private static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>
        {
            ["Animation"] = "anim", ["Animator"] = "animator", ["Attribute"] = "attr", ["Boolean"] = "bool", ["Array"] = "array",
            ["Color"] = "color", ["Dimension"] = "dimen", ["Drawable"] = "drawable", ["Font"] = "font", ["Id"] = "id",
            ["Integer"] = "integer", ["Layout"] = "layout", ["Menu"] = "menu", ["Mipmap"] = "mipmap", ["Plurals"] = "plurals",
            ["Raw"] = "raw", ["String"] = "string", ["Style"] = "style", ["Xml"] = "xml"
        };

        // Framework values the app reads through Android.Resource.
        private static readonly Dictionary<string, string> FrameworkValues = new Dictionary<string, string>
        {
            ["string/cancel"] = "Cancel", ["string/ok"] = "OK",
            ["color/white"] = "#ffffffff", ["color/black"] = "#ff000000"
        };

        private readonly Dictionary<int, (string Type, string Name)> _names = new Dictionary<int, (string, string)>();
        private readonly Dictionary<(string Type, string Name), int> _ids = new Dictionary<(string, string), int>();
        private readonly Dictionary<(string Type, string Name), XElement> _values = new Dictionary<(string, string), XElement>();
        private readonly string _resDir;

        public ResourceTable(string resDir, Type resourceClass)
        {
            _resDir = resDir;
            Register(typeof(global::Android.Resource), "android:");
            if (resourceClass != null)
                Register(resourceClass, "");
            // Only the unqualified values folder is read, so entries in folders such as values-de
            // or values-night never replace the defaults, unlike Android, which picks qualified
            // folders by the device's configuration.
            var values = Path.Combine(resDir, "values");
            if (Directory.Exists(values))
                foreach (var file in Directory.GetFiles(values, "*.xml"))
                    foreach (var element in XDocument.Load(file).Root.Elements())
                    {
                        var name = (string)element.Attribute("name");
                        var type = element.Name.LocalName switch
                        {
                            "string-array" or "integer-array" => "array",
                            "item" => (string)element.Attribute("type"),
                            var other => other
                        };
                        if (name != null && type != null)
                            _values[(type, name)] = element;
                    }
        }

        private void Register(Type resourceClass, string prefix)
        {
            foreach (var nested in resourceClass.GetNestedTypes())
            {
                if (!TypeNames.TryGetValue(nested.Name, out var type))
                    continue;
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetValue(null);
                    _names[id] = (type, prefix + field.Name);
                    _ids[(type, prefix + field.Name)] = id;
                }
            }
        }

        public (string Type, string Name)? Lookup(int id) => _names.TryGetValue(id, out var entry) ? entry : null;

        /// <summary>The resource name of an id ("loginButton"), or null.</summary>
        public string NameOf(int id) => Lookup(id)?.Name;

        /// <summary>The id of a named resource, 0 when there is none.</summary>
        public int IdOf(string type, string name)
        {
            if (_ids.TryGetValue((type, name), out var id))
                return id;
            // Xamarin's Resource class keeps the case of file names that aapt saw lower-cased.
            return _ids.FirstOrDefault(p => p.Key.Type == type && string.Equals(p.Key.Name, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>The id a reference such as "@+id/name", "@string/name" or "@android:color/white" names.</summary>
        public int IdOfReference(string reference)
        {
            var (type, name) = ParseReference(reference);
            return IdOf(type, name);
        }

        private static (string Type, string Name) ParseReference(string reference)
        {
            var body = reference.TrimStart('@', '?', '+');
            var framework = body.StartsWith("android:");
            if (framework)
                body = body.Substring(8);
            var slash = body.IndexOf('/');
            return (body.Substring(0, slash), (framework ? "android:" : "") + body.Substring(slash + 1));
        }

        private string Value(int id, string type)
        {
            var entry = Lookup(id);
            if (entry == null || entry.Value.Type != type)
                throw new global::Android.Content.Res.Resources.NotFoundException($"{type} resource ID #0x{id:x}");
            return Value(type, entry.Value.Name);
        }

        private string Value(string type, string name)
        {
            // Only the four framework values listed above resolve; any other android: value throws
            // NotFoundException, while Android has them all, and these four are fixed texts rather
            // than localized ones.
            if (name.StartsWith("android:") && FrameworkValues.TryGetValue(type + "/" + name.Substring(8).ToLowerInvariant(), out var framework))
                return framework;
            if (!_values.TryGetValue((type, name), out var element))
                throw new global::Android.Content.Res.Resources.NotFoundException($"{type}/{name}");
            return Resolve(element.Value, type == "string");
        }

        /// <summary>A value with its references followed ("@string/x" gives the text of x).</summary>
        private string Resolve(string value, bool text)
        {
            if (value.StartsWith("@") && value.Contains('/') && !value.StartsWith("@+"))
            {
                var (type, name) = ParseReference(value);
                return Value(type, name);
            }
            return text ? Unescape(value) : value.Trim();
        }

        /// <summary>A layout attribute's text: a literal, or the value a reference names.</summary>
        public string ResolveText(string value) => Resolve(value, true);

        public int ResolveColor(string value) => ParseColor(Resolve(value, false));

        /// <summary>Android's string rules: quotes keep spaces, whitespace runs collapse otherwise, backslash escapes.</summary>
        private static string Unescape(string raw)
        {
            var quoted = raw.Length > 1 && raw.StartsWith("\"") && raw.EndsWith("\"");
            var text = quoted ? raw.Substring(1, raw.Length - 2) : Regex.Replace(raw, @"\s+", " ").Trim();
            var result = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] != '\\' || i + 1 == text.Length)
                {
                    result.Append(text[i]);
                    continue;
                }
                var next = text[++i];
                result.Append(next switch { 'n' => '\n', 't' => '\t', _ => next });
            }
            return result.ToString();
        }

        public static int ParseColor(string value)
        {
            var hex = value.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => $"{c}{c}"));
            if (hex.Length == 6)
                hex = "ff" + hex;
            return unchecked((int)Convert.ToUInt32(hex, 16));
        }

        public string GetString(int id) => Value(id, "string");

        public int GetColor(int id) => ParseColor(Value(id, "color"));

        public bool GetBoolean(int id) => bool.Parse(Value(id, "bool"));

        public int[] GetIntArray(int id) =>
            ArrayItems(id).Select(item => Resolve(item.Value, false)).Select(value => value.StartsWith("#") ? ParseColor(value) : int.Parse(value)).ToArray();

        /// <summary>The items of an array resource (string-array, integer-array or array).</summary>
        private IEnumerable<XElement> ArrayItems(int id)
        {
            var entry = Lookup(id);
            if (entry?.Type != "array" || !_values.TryGetValue(("array", entry.Value.Name), out var array))
                throw new global::Android.Content.Res.Resources.NotFoundException($"array resource ID #0x{id:x}");
            return array.Elements("item");
        }

        internal bool HasValue(string type, int id) => NameOf(id) is string name && _values.ContainsKey((type, name));

        public string[] GetStringArray(int id) => ArrayItems(id).Select(item => Resolve(item.Value, true)).ToArray();

        /// <summary>The XML file of a layout or menu resource.</summary>
        public XElement LoadXml(int id, string type)
        {
            var entry = Lookup(id);
            if (entry == null || entry.Value.Type != type)
                throw new global::Android.Content.Res.Resources.NotFoundException($"{type} resource ID #0x{id:x}");
            // Only the unqualified layout or menu folder is searched, so a file in a folder such
            // as layout-land is not found, unlike on Android.
            var file = Directory.GetFiles(Path.Combine(_resDir, type), "*.xml")
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), entry.Value.Name, StringComparison.OrdinalIgnoreCase))
                ?? throw new global::Android.Content.Res.Resources.NotFoundException($"{type}/{entry.Value.Name}.xml");
            return XDocument.Load(file).Root;
        }
    }

    /// <summary>java.util.Formatter's conversions as Android's getString(id, args) uses them.</summary>
    public static class JavaFormatter
    {
        private static readonly Regex Specifier = new Regex(@"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([tT][a-zA-Z]|[a-zA-Z%])");

        public static string Format(string format, params Java.Lang.Object[] args)
        {
            var next = 0;
            return Specifier.Replace(format, m =>
            {
                var conversion = m.Groups[5].Value;
                if (conversion == "%")
                    return "%";
                if (conversion == "n")
                    return "\n";
                var index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                // With too few arguments this throws IndexOutOfRangeException, where
                // java.util.Formatter throws MissingFormatArgumentException.
                var value = args[index]?.BoxedValue;
                var flags = m.Groups[2].Value;
                var precision = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : -1;
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                // %x and %X widen the value to long, so an Integer -1 gives ffffffffffffffff where
                // Java gives ffffffff; %e, %g, %o, %c and %h fall to the argument's ToString where
                // Java gives scientific, octal, character or hash output; and %t needs a DateTime
                // value, where Java also takes a Long of milliseconds or a Calendar.
                var text = conversion switch
                {
                    "d" => Convert.ToInt64(value).ToString(flags.Contains(',') ? "#,0" : "0", culture),
                    "f" => Convert.ToDouble(value).ToString((flags.Contains(',') ? "#,0." : "0.") + new string('0', precision < 0 ? 6 : precision), culture).TrimEnd('.'),
                    "x" or "X" => Convert.ToInt64(value).ToString(conversion),
                    "b" => (value != null && !(value is bool b && !b)).ToString().ToLowerInvariant(),
                    _ when conversion.Length == 2 => FormatTime((DateTime)value, conversion[1], culture),
                    _ => args[index]?.ToString() ?? "null"
                };
                if (precision >= 0 && conversion == "s" && text.Length > precision)
                    text = text.Substring(0, precision);
                if (conversion == "S" || conversion.StartsWith("T"))
                    text = text.ToUpperInvariant();
                if (m.Groups[3].Success)
                {
                    var width = int.Parse(m.Groups[3].Value);
                    // With the 0 flag, a negative number pads as "000-5" here, where Java gives
                    // "-0005".
                    text = flags.Contains('-') ? text.PadRight(width) : text.PadLeft(width, flags.Contains('0') ? '0' : ' ');
                }
                return text;
            });
        }

        /// <summary>The %t conversions (date and time fields) of java.util.Formatter.</summary>
        private static string FormatTime(DateTime t, char field, System.Globalization.CultureInfo culture) => field switch
        {
            'A' => t.ToString("dddd", culture),
            'a' => t.ToString("ddd", culture),
            'B' => t.ToString("MMMM", culture),
            'b' or 'h' => t.ToString("MMM", culture),
            'd' => t.ToString("dd"),
            'e' => t.Day.ToString(),
            'm' => t.ToString("MM"),
            'Y' => t.ToString("yyyy"),
            'y' => t.ToString("yy"),
            'H' => t.ToString("HH"),
            'k' => t.Hour.ToString(),
            'I' => t.ToString("hh"),
            'l' => (t.Hour % 12 == 0 ? 12 : t.Hour % 12).ToString(),
            'M' => t.ToString("mm"),
            'S' => t.ToString("ss"),
            'p' => t.Hour < 12 ? "am" : "pm",
            'R' => t.ToString("HH:mm"),
            'T' => t.ToString("HH:mm:ss"),
            'D' => t.ToString("MM/dd/yy", System.Globalization.CultureInfo.InvariantCulture),
            'F' => t.ToString("yyyy-MM-dd"),
            _ => throw new FormatException($"Unknown date/time conversion 't{field}'")
        };
    }
}
