// Stands in for android.view.LayoutInflater: builds view trees from the app's Resources/layout/*.xml (stand-in or app view classes, ids, texts, states; <include>, <merge>, <fragment>).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
    public partial class LayoutInflater : Java.Lang.Object
    {
        private static Dictionary<string, Type> _viewTypes;
        private readonly Context _context;

        private LayoutInflater(Context context) { _context = context; }

        internal LayoutInflater(Context context, AndroidX.Fragment.App.Fragment parent) : this(context) { ParentFragment = parent; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public static LayoutInflater FromContext(Context context) => From(context);

        /// <summary>The fragment whose child fragment manager takes &lt;fragment&gt; elements (null: the activity's manager).</summary>
        internal AndroidX.Fragment.App.Fragment ParentFragment { get; set; }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            // Framework row layouts (simple_list_item_1, simple_spinner_item, ...) hold just a text view.
            if (Host.ResourceTable.Lookup(resource)?.Name.StartsWith("android:") == true)
                return new Android.Widget.TextView(_context) { Id = Android.Resource.Id.Text1 };
            var xml = Host.Resources.Table.LoadXml(resource, "layout");
            // Android throws when a <merge> layout is inflated without a root or with attachToRoot
            // false, but this stub adds its children to root in either case.
            if (xml.Name.LocalName == "merge")
            {
                AddChildren(xml, root);
                return root;
            }
            var view = Create(xml);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            // When there is a root and attachToRoot is false, Android sets layout params made by
            // the root on the view, but this stub leaves LayoutParameters unset.
            return view;
        }

        private void AddChildren(XElement parent, ViewGroup group)
        {
            foreach (var element in parent.Elements())
            {
                // Android makes the parent view request focus for a <requestFocus> element, but
                // this stub skips the element.
                if (element.Name.LocalName == "requestFocus")
                    continue;
                if (element.Name.LocalName == "include")
                {
                    var included = Inflate(Host.Resources.Table.IdOfReference((string)element.Attribute("layout")), group, false);
                    if (included != group)
                    {
                        // Only the id of an <include> element is applied here, while Android also
                        // applies its visibility.
                        ApplyId(element, included);
                        group.AddView(included);
                    }
                    continue;
                }
                group.AddView(Create(element));
            }
        }

        private View Create(XElement element)
        {
            var name = element.Name.LocalName;
            if (name == "fragment" || name == "androidx.fragment.app.FragmentContainerView")
                return CreateFragment(element);
            if (name == "view")
                name = (string)element.Attribute("class");
            var type = FindViewType(name) ?? throw new InvalidOperationException($"Binary XML: error inflating class {name}");
            var attrs = new XmlAttributeSet(element);
            // Android needs the (Context, AttributeSet) constructor and fails without it, but this
            // stub falls back to a constructor that takes only a Context.
            var view = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) is ConstructorInfo withAttrs
                ? (View)withAttrs.Invoke(new object[] { _context, attrs })
                : (View)Activator.CreateInstance(type, _context);
            Apply(element, view);
            if (view is ViewGroup group)
                AddChildren(element, group);
            view.FinishInflate();
            return view;
        }

        private View CreateFragment(XElement element)
        {
            // For a <fragment> element Android returns the fragment's own view, but this stub
            // returns a new FrameLayout that carries the element's id and is handed to the
            // fragment manager.
            var container = new Android.Widget.FrameLayout(_context);
            ApplyId(element, container);
            var className = Attr("name") ?? (string)element.Attribute("class");
            var manager = ParentFragment?.ChildFragmentManager ?? ((AndroidX.Fragment.App.FragmentActivity)_context).SupportFragmentManager;
            manager.AddFromLayout(FindType(className), container, Attr("tag"));
            return container;

            string Attr(string attribute) => (string)element.Attribute(XName.Get(attribute, ResourceTable.AndroidNs));
        }

        private static void ApplyId(XElement element, View view)
        {
            var id = (string)element.Attribute(XName.Get("id", ResourceTable.AndroidNs));
            if (id != null)
                view.Id = Host.Resources.Table.IdOfReference(id);
        }

        /// <summary>The android: attributes that set a view's state.</summary>
        private static void Apply(XElement element, View view)
        {
            ApplyId(element, view);
            var table = Host.Resources.Table;
            foreach (var attribute in element.Attributes().Where(a => a.Name.NamespaceName == ResourceTable.AndroidNs))
            {
                var value = attribute.Value;
                switch (attribute.Name.LocalName)
                {
                    case "visibility":
                        view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    case "enabled":
                        view.Enabled = bool.Parse(value);
                        break;
                    case "tag":
                        view.Tag = table.ResolveText(value);
                        break;
                    case "text" when view is Android.Widget.TextView text:
                        text.Text = table.ResolveText(value);
                        break;
                    case "hint" when view is Android.Widget.TextView hinted:
                        hinted.Hint = table.ResolveText(value);
                        break;
                    case "checked" when view is Android.Widget.CompoundButton compound:
                        compound.Checked = bool.Parse(value);
                        break;
                }
            }
        }

        /// <summary>A view class by layout element name: "TextView", "androidx.appcompat.widget.Toolbar", "com.google.android.material...", or the app's own class.</summary>
        internal static Type FindViewType(string name)
        {
            if (!name.Contains('.'))
                return FindType("android.widget." + name) ?? FindType("android.views." + name) ?? FindType("android.webkit." + name);
            return FindType(name) ?? FindType(StripPrefix(name, "com.")) ?? FindType(StripPrefix(name, "com.google."));
        }

        private static string StripPrefix(string name, string prefix) => name.StartsWith(prefix) ? name.Substring(prefix.Length) : name;

        /// <summary>A class of the stand-in or the app by full name, any case (Java package names are lower case).</summary>
        internal static Type FindType(string name)
        {
            if (_viewTypes == null)
            {
                var types = new Dictionary<string, Type>();
                foreach (var assembly in new[] { typeof(View).Assembly, Host.Application?.GetType().Assembly }.Where(a => a != null).Distinct())
                    foreach (var type in assembly.GetTypes().Where(t => t.FullName != null))
                        types[type.FullName.Replace('+', '.').ToLowerInvariant()] = type;
                if (Host.Application == null)
                    return types.GetValueOrDefault(name.ToLowerInvariant());
                _viewTypes = types;
            }
            return _viewTypes.GetValueOrDefault(name.ToLowerInvariant());
        }
    }
}
