// Stands in for android.content.res (Resources reading the app's Resources/values, themes, colour state lists, typed attribute arrays, configuration).
using System;
using Android.StandIn;
using Android.Util;

namespace Android.Content.Res
{
    public enum Orientation
    {
        Portrait = 1,
        Landscape = 2
    }

    /// <summary>The app's assets (fonts): none are read here.</summary>
    public partial class AssetManager : Java.Lang.Object { }

    public partial class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public partial class Resources : Java.Lang.Object
    {
        private readonly ResourceTable _table;

        internal ResourceTable Table => _table;

        internal Resources(ResourceTable table)
        {
            _table = table;
            DefaultTheme = new Theme(this);
        }

        internal Theme DefaultTheme { get; }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();

        public string GetString(int id) => _table.GetString(id);

        public string GetString(int id, params Java.Lang.Object[] formatArgs) => JavaFormatter.Format(_table.GetString(id), formatArgs);

        public string[] GetStringArray(int id) => _table.GetStringArray(id);

        public int[] GetIntArray(int id) => _table.GetIntArray(id);

        public int GetColor(int id, Theme theme) => _table.GetColor(id);

        public bool GetBoolean(int id) => _table.GetBoolean(id);

        public string GetResourceEntryName(int id) => _table.Lookup(id)?.Name ?? throw new NotFoundException($"Resource ID #0x{id:x}");

        /// <summary>A colour resource's colour; a selector (a drawable or colour file) keeps no colour, colours being cosmetic.</summary>
        public ColorStateList GetColorStateList(int id, Theme theme) => new ColorStateList(_table.Lookup(id)?.Type == "color" && _table.HasValue("color", id) ? _table.GetColor(id) : 0);

        public partial class Theme : Java.Lang.Object
        {
            internal Theme(Resources resources) { Resources = resources; }

            public Resources Resources { get; }
        }

        public partial class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    /// <summary>A colour state list keeps only its default colour (colours are cosmetic).</summary>
    public partial class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int defaultColor) { DefaultColor = defaultColor; }

        public int DefaultColor { get; }
    }

    /// <summary>Attribute values of one view's layout element, in the order of the styleable the caller passed.</summary>
    public partial class TypedArray : Java.Lang.Object
    {
        private readonly string[] _values;

        internal TypedArray(IAttributeSet set, int[] attrs)
        {
            // Only attributes written on the element count. The theme, defStyleAttr and
            // defStyleRes are never consulted, so a value Android would take from a style reads as
            // null here.
            _values = new string[attrs.Length];
            for (var i = 0; i < attrs.Length; i++)
                _values[i] = (set as XmlAttributeSet)?.GetValue(Host.Resources.Table.Lookup(attrs[i])?.Name);
        }

        public string GetString(int index) => _values[index] == null ? null : Host.Resources.Table.ResolveText(_values[index]);

        public Android.Graphics.Color GetColor(int index, Android.Graphics.Color defValue) => _values[index] == null ? defValue : new Android.Graphics.Color(Host.Resources.Table.ResolveColor(_values[index]));

        public Android.Graphics.Drawables.Drawable GetDrawable(int index) => _values[index] == null ? null : new Android.Graphics.Drawables.Drawable();

        /// <summary>
        /// Does nothing, so the array stays readable after recycling, where Android throws on later
        /// use.
        /// </summary>
        public void Recycle() { }
    }
}

namespace Android.Util
{
    public partial class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2340;
        public int DensityDpi { get; set; } = 420;
    }

    public partial interface IAttributeSet { }

    /// <summary>The attributes of one element of a layout file (local names; android: ones prefixed "android:").</summary>
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        private readonly System.Xml.Linq.XElement _element;

        public XmlAttributeSet(System.Xml.Linq.XElement element) { _element = element; }

        public string GetValue(string name)
        {
            if (name == null)
                return null;
            foreach (var attribute in _element.Attributes())
            {
                var local = attribute.Name.NamespaceName == ResourceTable.AndroidNs ? "android:" + attribute.Name.LocalName : attribute.Name.LocalName;
                // Names match ignoring case, although XML attribute names are case-sensitive on
                // Android.
                if (string.Equals(local, name, System.StringComparison.OrdinalIgnoreCase))
                    return attribute.Value;
            }
            return null;
        }
    }
}
