// Stand-in for the phone: boots the app as Android does (manifest, [Application] class, MainLauncher activity), runs the device commands and prints the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Device
{
    public sealed class Phone
    {
        private readonly string _appDir = AppContext.BaseDirectory;
        private readonly string _manifestPath;
        private readonly string _dataDir;

        /// <summary>A phone with the app installed: its manifest (the built one unless given) and its data folder.</summary>
        public Phone(string dataDir = null, string manifestPath = null)
        {
            _manifestPath = manifestPath ?? Path.Combine(_appDir, "Properties", "AndroidManifest.xml");
            _dataDir = dataDir;
        }

        public Application Application => Host.Application;

        public Activity Activity => Host.TopActivity;

        /// <summary>How long a command waits for the app to settle.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Starts the app's process: the [Application] class with the binding constructor, OnCreate, then the launcher activity.</summary>
        public string Boot()
        {
            var app = Assembly.Load("SolsaVia.MyGolf.Mobile");
            var manifest = Manifest.Load(_manifestPath);
            Host.Start(_manifestPath, Path.Combine(_appDir, "Resources"), _dataDir ?? Path.Combine(_appDir, "data", manifest.Package),
                app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null));
            Host.Run(() =>
            {
                var applicationType = app.GetTypes().SingleOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
                var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Host.Attach(application);
                application.OnCreate();
                var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                if (launcher != null)
                    application.StartActivity(new Intent(application, launcher).SetFlags(ActivityFlags.NewTask));
            });
            return Settle();
        }

        /// <summary>Runs one command line and returns the screen after it.</summary>
        public string Execute(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => words.Length > i ? words[i] : throw new ArgumentException($"{words[0]}: missing argument");
            switch (words[0])
            {
                case "screen":
                case "wait":
                    break;
                case "tap":
                    // PerformClick calls the click listener straight away; unlike a finger on a
                    // real screen, no touch events reach the view, so touch listeners and the
                    // pressed state never run.
                    Host.Run(() => Find<View>(Arg(1)).PerformClick());
                    break;
                case "type":
                    Host.Run(() =>
                    {
                        var field = Find<TextView>(Arg(1));
                        field.RequestFocus();
                        // The whole text is set in one change, so text watchers see a single edit,
                        // where typing on an Android keyboard sends one edit per key.
                        field.Text = words.Length > 2 ? words[2] : "";
                    });
                    break;
                case "row":
                    Host.Run(() => List(Arg(1)).PerformRowClick(Position(Arg(1), Arg(2))));
                    break;
                case "hold":
                    Host.Run(() => List(Arg(1)).Rows[Position(Arg(1), Arg(2))].PerformLongClick());
                    break;
                case "key":
                    Host.Run(() => { var field = Find<TextView>(Arg(1)); field.OnEditorAction(ImeActionOf(field)); });
                    break;
                case "location":
                    Host.Location = Arg(1) == "off" ? null : new Android.Locations.Location("gps")
                        { Latitude = double.Parse(Arg(1), CultureInfo.InvariantCulture), Longitude = double.Parse(Arg(2), CultureInfo.InvariantCulture) };
                    break;
                case "scroll":
                    Host.Run(() => (Find<View>(Arg(1)) as AndroidX.RecyclerView.Widget.RecyclerView ?? throw new InvalidOperationException($"{Arg(1)} does not scroll")).ScrollBy(0, 1));
                    break;
                case "tap-text":
                    Host.Run(() => TapText(line.Trim().Substring(8).Trim()));
                    break;
                case "tap-row":
                    Host.Run(() =>
                    {
                        var row = List(Arg(1)).Rows[Position(Arg(1), Arg(2).Split(' ')[0])];
                        var id = Arg(2).Split(' ').ElementAtOrDefault(1) ?? throw new ArgumentException("tap-row: missing id in row");
                        var view = row.FindViewById(IdOf(id));
                        if (view == null || !view.IsShown || !view.Enabled)
                            throw new InvalidOperationException($"no enabled {id} in that row");
                        view.PerformClick();
                    });
                    break;
                case "swipe":
                    Host.Run(() =>
                    {
                        var args = Arg(2).Split(' ');
                        var directions = new Dictionary<string, int> { ["start"] = 16, ["end"] = 32, ["left"] = 4, ["right"] = 8 };
                        if (args.Length < 2 || !directions.TryGetValue(args[1], out var direction))
                            throw new ArgumentException("swipe: <list> <position> start|end|left|right");
                        if (!Host.SwipeRow(Find<View>(Arg(1)), Position(Arg(1), args[0]), direction))
                            throw new InvalidOperationException($"{Arg(1)} takes no swipe {args[1]} on that row");
                    });
                    break;
                case "push":
                    Host.Run(() => Push(line.Trim().Substring(4)));
                    break;
                case "notification":
                    Host.Run(() => (Notifications.TryGetValue(int.Parse(Arg(1)), out var shown) ? shown : throw new ArgumentException($"no notification {Arg(1)}"))
                        .ContentIntent?.Send());
                    break;
                case "snackbar":
                    Host.Run(Host.TapSnackbarAction);
                    break;
                case "menu":
                    Host.Run(() => SelectMenu(Arg(1)));
                    break;
                case "back":
                    Host.Run(Host.Back);
                    break;
                case "dialog":
                    Host.Run(() => PressDialog(line.Trim().Substring(7).Trim()));
                    break;
                default:
                    throw new ArgumentException($"unknown command {words[0]} (screen, tap, tap-text, type, key, location, row, hold, scroll, tap-row, swipe, snackbar, push, notification, menu, back, dialog, wait)");
            }
            return Settle();
        }

        /// <summary>Lets the UI loop and the app's pending work finish; a crash on the UI thread is thrown here.</summary>
        private string Settle()
        {
            Host.WaitIdle(Timeout);
            Exception crash;
            lock (Host.Crashes)
            {
                crash = Host.Crashes.FirstOrDefault();
                Host.Crashes.Clear();
            }
            if (crash != null)
                throw new InvalidOperationException("the app crashed: " + crash, crash);
            return Screen();
        }

        private static IDictionary<int, Notification> Notifications => NotificationManager.FromContext(Host.Application).Notifications;

        /// <summary>A push message (data key=value pairs, values quoted when they hold spaces) handed to the app's messaging service, as Firebase does.</summary>
        private static void Push(string data)
        {
            var type = Host.Application.GetType().Assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(Firebase.Messaging.FirebaseMessagingService)));
            var service = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(type);
            // A new service object is made for every push, and OnMessageReceived runs inside
            // Host.Run like the other commands; Firebase calls OnMessageReceived on a background
            // thread of its own.
            service.OnCreate();
            service.OnMessageReceived(new Firebase.Messaging.RemoteMessage(System.Text.RegularExpressions.Regex.Matches(data, "(\\w+)=(\"[^\"]*\"|\\S+)")
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"'))));
        }

        private static int IdOf(string name) =>
            name == "home" ? Android.Resource.Id.Home : Host.ResourceTable.IdOf("id", name) is var id && id != 0 ? id : throw new ArgumentException($"no id named {name}");

        /// <summary>The view of that id in the top dialog, else in the top activity; it must be on screen and enabled.</summary>
        private static T Find<T>(string name) where T : View
        {
            var root = Host.Dialogs.LastOrDefault()?.Window.DecorView ?? Host.TopActivity?.Window.DecorView ?? throw new InvalidOperationException("no screen");
            var view = (Shown(root, IdOf(name)) ?? root.FindViewById(IdOf(name))) as T;
            if (view == null || !view.IsShown)
                throw new InvalidOperationException($"no {name} on screen");
            if (!view.Enabled)
                throw new InvalidOperationException($"{name} is disabled");
            return view;
        }

        /// <summary>The view of that id that is on screen (pages of a pager repeat their ids).</summary>
        private static View Shown(View view, int id) =>
            view.Id == id && view.IsShown ? view : view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(i => Shown(group.GetChildAt(i), id)).FirstOrDefault(v => v != null) : null;

        /// <summary>The action id that the keyboard's action key sends, as Android gives it: the field's action without its flag bits; none set is Next when a text field follows, else Done.</summary>
        private static ImeAction ImeActionOf(TextView field)
        {
            var action = (ImeAction)((int)field.ImeOptions & 0xff);
            if (action != 0)
                return action;
            var root = Host.Dialogs.LastOrDefault()?.Window.DecorView ?? Host.TopActivity.Window.DecorView;
            return Descendants(root).OfType<EditText>().Where(v => v.IsShown && v.Enabled).SkipWhile(v => v != field).Skip(1).Any() ? ImeAction.Next : ImeAction.Done;
        }

        /// <summary>A tap on the view showing that text (such as a row built without an id): the nearest view that takes clicks gets it.</summary>
        private static void TapText(string text)
        {
            var root = Host.Dialogs.LastOrDefault()?.Window.DecorView ?? Host.TopActivity?.Window.DecorView ?? throw new InvalidOperationException("no screen");
            var view = Descendants(root).FirstOrDefault(v => v is TextView field && field.IsShown && field.Text == text) ?? throw new InvalidOperationException($"no \"{text}\" on screen");
            for (; view != null; view = view.Parent as View)
                if (view.Enabled && view.PerformClick())
                    return;
            throw new InvalidOperationException($"\"{text}\" takes no tap");
        }

        private static IEnumerable<View> Descendants(View view)
        {
            yield return view;
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var inner in Descendants(group.GetChildAt(i)))
                        yield return inner;
        }

        private static IRows List(string name) => Find<View>(name) as IRows ?? throw new InvalidOperationException($"{name} is not a list");

        private static int Position(string list, string text)
        {
            var position = int.Parse(text);
            var rows = List(list).Rows.Count;
            return position >= 0 && position < rows ? position : throw new ArgumentException($"{list} has {rows} rows");
        }

        private static void SelectMenu(string name)
        {
            var activity = Host.TopActivity ?? throw new InvalidOperationException("no screen");
            if (name == "home")
            {
                Host.SelectOptionsItem(activity, null);
                return;
            }
            var id = IdOf(name);
            foreach (var menuView in activity.Window.DecorView.FindViewById(Android.Resource.Id.Content) is ViewGroup content ? Menus(content) : Enumerable.Empty<IMenuView>())
            {
                var item = menuView.Menu.FindItem(id);
                if (item != null && item.IsVisible && ((View)menuView).IsShown)
                {
                    menuView.Select(item);
                    return;
                }
            }
            var option = Host.OptionsMenu(activity).FindItem(id);
            if (option == null || !option.IsVisible)
                throw new InvalidOperationException($"no menu item {name}");
            Host.SelectOptionsItem(activity, option);
        }

        private static IEnumerable<IMenuView> Menus(View view)
        {
            if (view is IMenuView menuView)
                yield return menuView;
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var inner in Menus(group.GetChildAt(i)))
                        yield return inner;
        }

        /// <summary>A dialog button by kind (positive, negative, neutral) or text, or a list item by text.</summary>
        private static void PressDialog(string button)
        {
            var dialog = Host.Dialogs.LastOrDefault() as AlertDialog ?? throw new InvalidOperationException("no dialog with buttons");
            var kinds = new Dictionary<string, int> { ["positive"] = -1, ["negative"] = -2, ["neutral"] = -3 };
            var which = kinds.TryGetValue(button.ToLowerInvariant(), out var kind) ? kind
                : dialog.ButtonTypes.Cast<int?>().FirstOrDefault(b => string.Equals(dialog.GetButton(b.Value).Text, button, StringComparison.OrdinalIgnoreCase));
            if (which != null && dialog.GetButton(which.Value) is Button view)
            {
                if (!view.Enabled)
                    throw new InvalidOperationException($"{button} is disabled");
                dialog.Click(which.Value);
                return;
            }
            var item = Array.FindIndex(dialog.Items ?? new string[0], i => string.Equals(i, button, StringComparison.OrdinalIgnoreCase));
            if (item < 0)
                throw new InvalidOperationException($"the dialog has no {button}");
            dialog.ClickItem(item);
        }

        /// <summary>The current activity and its visible views (ids, texts, states, list rows), the options menu, the open dialog, the last toast and snackbar.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            Host.Run(() =>
            {
                var activity = Host.TopActivity;
                if (activity == null)
                    text.AppendLine("[no activity]");
                else
                {
                    text.AppendLine($"[{activity.GetType().Name}]{(activity.Title != null ? " " + activity.Title : "")}");
                    Print(activity.Window.DecorView, text, 1);
                    var items = Host.OptionsMenu(activity);
                    var visible = Enumerable.Range(0, items.Size()).Select(items.GetItem).Where(i => i.IsVisible).ToList();
                    if (visible.Count > 0)
                        text.AppendLine("  menu: " + string.Join(", ", visible.Select(i => $"{Name(i.ItemId)} \"{i.Title}\"")));
                }
                foreach (var dialog in Host.Dialogs)
                {
                    var alert = dialog as AlertDialog;
                    text.AppendLine("dialog:" + string.Concat(new[] { dialog.Title, alert?.Message }.Where(t => t != null).Select(t => $" \"{t}\"")));
                    Print(dialog.Window.DecorView, text, 1);
                    if (alert != null)
                    {
                        foreach (var item in alert.Items ?? new string[0])
                            text.AppendLine($"  item \"{item}\"");
                        foreach (var which in alert.ButtonTypes)
                        {
                            var button = alert.GetButton(which);
                            text.AppendLine($"  [{(which == -1 ? "positive" : which == -2 ? "negative" : "neutral")}] \"{button.Text}\"{(button.Enabled ? "" : " (disabled)")}");
                        }
                    }
                }
                if (Host.Toast != null)
                    text.AppendLine("toast: " + Host.Toast);
                if (Host.Snackbar != null && (Host.SnackbarActivity == null || Host.SnackbarActivity == Host.TopActivity))
                    text.AppendLine("snackbar: " + Host.Snackbar + (Host.SnackbarAction != null ? $" [{Host.SnackbarAction}]" : ""));
                foreach (var shown in Notifications)
                    text.AppendLine($"notification {shown.Key}: \"{shown.Value.Title}\" \"{shown.Value.Text}\"{(shown.Value.ContentIntent == null ? "" : " (opens)")}");
                if (Host.ExternalIntents.Count > 0)
                    text.AppendLine("opened outside: " + Host.ExternalIntents.Last());
            });
            return text.ToString().TrimEnd();
        }

        private static string Name(int id) => id == Android.Resource.Id.Home ? "home" : Host.ResourceTable.NameOf(id) ?? id.ToString();

        /// <summary>Visible views with an id or a text, indented by depth; list rows under their list.</summary>
        private static void Print(View view, StringBuilder text, int depth)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            var name = view.Id > 0 ? Host.ResourceTable.NameOf(view.Id) : null;
            if (name?.StartsWith("android:") == true)
                name = null;
            var content = view is TextView field && field.Text.Length > 0 ? $" \"{field.Text}\""
                : view is AndroidX.AppCompat.Widget.Toolbar { Title.Length: > 0 } toolbar ? $" \"{toolbar.Title}\"" : "";
            if (view is Android.Webkit.WebView web && web.Url != null)
                content = $" {web.Url} \"{System.Text.RegularExpressions.Regex.Replace(web.PageText ?? "", @"(<[^>]*>|\s)+", " ").Trim()}\"";
            if (name != null || content.Length > 0)
            {
                var states = new List<string>();
                if (!view.Enabled) states.Add("disabled");
                if (view is CompoundButton { Checked: true }) states.Add("checked");
                if (view.Selected) states.Add("selected");
                if (view is TextView { Text.Length: 0, Hint: not null } hinted) states.Add($"hint \"{hinted.Hint}\"");
                text.AppendLine($"{new string(' ', depth * 2)}{name ?? "-"} ({view.GetType().Name}){content}{(states.Count > 0 ? " [" + string.Join(", ", states) + "]" : "")}");
                depth++;
            }
            if (view is IMenuView menuView)
            {
                var items = Enumerable.Range(0, menuView.Menu.Size()).Select(menuView.Menu.GetItem).Where(i => i.IsVisible).ToList();
                if (items.Count > 0)
                    text.AppendLine($"{new string(' ', depth * 2)}items: " + string.Join(", ", items.Select(i => $"{Name(i.ItemId)} \"{i.Title}\"{(i.IsChecked ? " [checked]" : "")}")));
            }
            if (view is IRows list)
            {
                for (var i = 0; i < list.Rows.Count; i++)
                {
                    text.AppendLine($"{new string(' ', depth * 2)}row {i}:");
                    Print(list.Rows[i], text, depth + 1);
                }
                return;
            }
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    Print(group.GetChildAt(i), text, depth);
        }
    }
}
