// Stands in for android.view's menus (IMenu, IMenuItem, MenuInflater reading Resources/menu/*.xml).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Views
{
    public partial interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
    }

    public partial interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool isChecked);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetActionView(int resId);
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        private readonly Context _context;
        private readonly List<MenuItem> _items = new List<MenuItem>();

        public Menu(Context context) { _context = context; }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The groupId and order are ignored, so items stay in the order they were added, while
            // Android sorts them by order.
            var item = new MenuItem(_context, itemId, title);
            _items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem GetItem(int index) => _items[index];

        public int Size() => _items.Count;
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Context _context;

        public MenuItem(Context context, int itemId, string title)
        {
            _context = context;
            ItemId = itemId;
            Title = title;
        }

        public int ItemId { get; }
        public string Title { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public Java.Lang.ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);

        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public IMenuItem SetTitle(int title) => SetTitle(_context.GetString(title));
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetChecked(bool isChecked) { IsChecked = isChecked; return this; }
        /// <summary>
        /// The icon and the action view are not stored, unlike in Android.
        /// </summary>
        public IMenuItem SetIcon(int iconRes) => this;
        public IMenuItem SetActionView(int resId) => this;
    }

    public partial class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        public MenuInflater(Context context) { _context = context; }

        /// <summary>Adds the items of a menu resource (groups flattened) with their ids, titles and states.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            XNamespace android = ResourceTable.AndroidNs;
            var table = Host.Resources.Table;
            // Items of nested submenus are also added to the top menu, while Android puts them in
            // a SubMenu.
            foreach (var element in table.LoadXml(menuRes, "menu").Descendants("item"))
            {
                var title = (string)element.Attribute(android + "title");
                var item = menu.Add(0, table.IdOfReference((string)element.Attribute(android + "id")), 0, title == null ? null : table.ResolveText(title));
                item.SetVisible((bool?)element.Attribute(android + "visible") ?? true);
                item.SetEnabled((bool?)element.Attribute(android + "enabled") ?? true);
                item.SetChecked((bool?)element.Attribute(android + "checked") ?? false);
            }
        }
    }
}
