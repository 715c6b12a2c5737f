// The device's input: one text command a line (tap, type, check, set, select, swipe, menu, open, back, answer, shake, offline, online, tap-notification, wait), each run on the main thread and followed by the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace HuntTagDevice
{
    public static class Commands
    {
        public const string Help =
            "tap <name or text> (or Kind#n: the n-th of that kind) | type <name or placeholder> <text> | check <checkbox or radio> | " +
            "set <stepper> <number> | select <list item text> | swipe <left|right|up|down> | " +
            "menu | open <menu title> | back | answer <button or prompt text> | shake | offline | online | tap-notification <n> | " +
            "wait <seconds> | screen | help | quit";

        /// <summary>How long the device must be idle before the screen is printed: HUNTTAG_IDLE_MS, else 300 ms.</summary>
        public static TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(int.TryParse(Environment.GetEnvironmentVariable("HUNTTAG_IDLE_MS"), out var ms) ? ms : 300);

        /// <summary>The longest wait for idle after a command.</summary>
        public static TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Waits until the booted app shows its application (at most <paramref name="timeout"/>) and is idle; returns the screen.</summary>
        public static string WaitForStart(TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (Screen.ShownApplication == null && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }
            Phone.Loop.WaitIdle(Quiet, MaxWait);
            return Screen.Render();
        }

        /// <summary>Runs one command, waits until the device is idle and returns the screen (after a line starting with "! " when the command could not be done).</summary>
        public static string Run(string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string message = null;
            switch (verb)
            {
                case "":
                case "screen":
                    break;
                case "help":
                    message = Help;
                    break;
                case "wait":
                    if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                    {
                        message = "wait needs a number of seconds";
                        break;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    break;
                case "tap-notification":
                    if (!int.TryParse(rest, out var number) || number < 1 || number > Phone.Notifications.Count)
                    {
                        message = "there is no notification \"" + rest + "\"";
                        break;
                    }
                    Phone.TapNotification(number);
                    break;
                default:
                    message = Phone.Loop.Invoke(() =>
                    {
                        try
                        {
                            return Execute(verb, rest);
                        }
                        catch (CommandException e)
                        {
                            return e.Message;
                        }
                    });
                    break;
            }

            Phone.Loop.WaitIdle(Quiet, MaxWait);
            return (message == null ? "" : "! " + message + Environment.NewLine) + Screen.Render();
        }

        /// <summary>The user leaves the app: the top activity pauses (the app gets OnSleep).</summary>
        public static void Quit()
        {
            // Only the pause runs here, while Android also stops the activity after it pauses when
            // the user leaves the app.
            Phone.Loop.Invoke(() => Phone.TopActivity?.PerformPause());
        }

        private static string Execute(string verb, string rest)
        {
            var dialog = Screen.Dialogs.LastOrDefault();
            if (dialog != null && verb != "answer" && verb != "back" && verb != "shake" && verb != "offline" && verb != "online")
            {
                return "the " + dialog.Kind + " \"" + dialog.Title + "\" is open: answer it (or back) first";
            }

            switch (verb)
            {
                case "tap":
                    Tap(Find(rest, i => true, "element"));
                    return null;
                case "type":
                    var (field, text) = Split(rest, i => i.Element is Entry || i.Element is Editor, i => Placeholder(i.Element), "text field");
                    Type(field, text);
                    return null;
                case "check":
                    Check(Find(rest, i => i.Element is CheckBox || i.Element is RadioButton, "checkbox or radio button"));
                    return null;
                case "set":
                    var (control, value) = Split(rest, i => i.Element is Stepper, i => null, "stepper");
                    SetValue(control.Element, value);
                    return null;
                case "select":
                    var item = Find(rest, i => i.ListItem != null, "list item");
                    Select(item);
                    return null;
                case "swipe":
                    Swipe(rest);
                    return null;
                case "menu":
                    CurrentShell().FlyoutIsPresented = true;
                    return null;
                case "open":
                    Open(rest);
                    return null;
                case "back":
                    return Back();
                case "answer":
                    if (Screen.Dialogs.Count == 0)
                    {
                        return "there is no open dialog";
                    }
                    return Screen.Answer(rest) ? null : "the dialog has no button \"" + rest + "\"";
                case "shake":
                    return Accelerometer.SimulateShake() ? null : "the app is not watching the accelerometer";
                case "offline":
                    Connectivity.SetConnectionProfiles();
                    return null;
                case "online":
                    Connectivity.SetConnectionProfiles(ConnectionProfile.WiFi);
                    return null;
                default:
                    return "unknown command \"" + verb + "\" (" + Help + ")";
            }
        }

        /// <summary>The shown element by x:Name, else by text, else by text in any case.</summary>
        private static ScreenItem Find(string key, Func<ScreenItem, bool> accept, string what)
        {
            var items = Screen.Items().Where(accept).ToList();
            var found = items.FirstOrDefault(i => i.Name == key)
                ?? ByKind(items, key)
                ?? items.FirstOrDefault(i => i.Text == key)
                ?? items.FirstOrDefault(i => string.Equals(i.Text, key, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                throw new CommandException("there is no " + what + " \"" + key + "\" on the screen");
            }
            return found;
        }

        /// <summary>"Kind#n" names the n-th element of that kind on the screen (1 = first), for elements without a name or text.</summary>
        private static ScreenItem ByKind(List<ScreenItem> items, string key)
        {
            var hash = key.LastIndexOf('#');
            if (hash <= 0 || !int.TryParse(key.Substring(hash + 1), out var n) || n < 1)
            {
                return null;
            }
            var kind = key.Substring(0, hash);
            return items.Where(i => i.Kind == kind).Skip(n - 1).FirstOrDefault();
        }

        /// <summary>Splits "key value" where the key (x:Name, or the label <paramref name="other"/> gives) may hold spaces: the longest key that names an element wins.</summary>
        private static (ScreenItem Item, string Value) Split(string rest, Func<ScreenItem, bool> accept, Func<ScreenItem, string> other, string what)
        {
            var items = Screen.Items().Where(accept).ToList();
            var cut = rest.Length;
            while (cut > 0)
            {
                var key = rest.Substring(0, cut);
                var value = cut < rest.Length ? rest.Substring(cut + 1) : "";
                var found = items.FirstOrDefault(i => i.Name == key)
                    ?? ByKind(items, key)
                    ?? items.FirstOrDefault(i => other(i) == key)
                    ?? items.FirstOrDefault(i => string.Equals(other(i), key, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                {
                    return (found, value);
                }
                cut = rest.LastIndexOf(' ', cut - 1);
            }
            throw new CommandException("there is no " + what + " named in \"" + rest + "\" on the screen");
        }

        private static void Tap(ScreenItem item)
        {
            if (item.Element is MenuItem menuItem)
            {
                // A disabled element fails the command with a message here, while on a phone a tap
                // on it simply does nothing.
                Enabled(menuItem.IsEnabled, item);
                ((IMenuItemController)menuItem).Activate();
                return;
            }

            for (var element = item.Element; element != null && !(element is Page); element = element.Parent)
            {
                switch (element)
                {
                    case Button _:
                    case ImageButton _:
                        Enabled(((VisualElement)element).IsEnabled, item);
                        var button = (IButtonController)element;
                        // Pressed, Released and Clicked come one after another with no time
                        // between them, so a press that depends on how long the finger stays down
                        // cannot be tried.
                        button.SendPressed();
                        button.SendReleased();
                        button.SendClicked();
                        return;
                    case CheckBox _:
                    case RadioButton _:
                        Check(item);
                        return;
                    case View view when Screen.IsTappable(view):
                        Enabled(view.IsEnabled, item);
                        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToArray())
                        {
                            tap.SendTapped(view);
                        }
                        return;
                    case ItemsView _:
                        Select(item);
                        return;
                }
            }
            throw new CommandException(item.Line + " cannot be tapped");
        }

        private static void Select(ScreenItem item)
        {
            if (item.ListItem == null)
            {
                throw new CommandException(item.Line + " is not a list item");
            }
            var owner = item.Owner ?? FindOwner(item.Element);
            switch (owner)
            {
                case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Single:
                    Enabled(selectable.IsEnabled, item);
                    // The item is selected straight away, without the tap or a pressed state shown
                    // first on the list.
                    selectable.SelectedItem = item.ListItem;
                    return;
                case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Multiple:
                    Enabled(selectable.IsEnabled, item);
                    if (!selectable.SelectedItems.Remove(item.ListItem))
                    {
                        selectable.SelectedItems.Add(item.ListItem);
                    }
                    return;
                default:
                    throw new CommandException("the list of " + item.Line + " does not select items");
            }
        }

        private static Element FindOwner(Element element)
        {
            while (element != null && !(element is ItemsView))
            {
                element = element.Parent;
            }
            return element;
        }

        private static void Type(ScreenItem item, string text)
        {
            var view = (InputView)item.Element;
            Enabled(view.IsEnabled && !view.IsReadOnly, item);
            // The whole text is set in one step, so the app sees a single text change, while a
            // keyboard on a phone changes the text key by key.
            view.Text = text;
        }

        private static void Check(ScreenItem item)
        {
            var element = (VisualElement)item.Element;
            Enabled(element.IsEnabled, item);
            switch (element)
            {
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return;
                case RadioButton radio:
                    radio.IsChecked = true;
                    return;
            }
        }

        private static void SetValue(Element element, string value)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                throw new CommandException("set needs a number, not \"" + value + "\"");
            }
            ((Stepper)element).Value = number;
        }

        private static void Swipe(string direction)
        {
            if (!Enum.TryParse<SwipeDirection>(direction, true, out var swipe))
            {
                throw new CommandException("swipe needs left, right, up or down");
            }
            foreach (var item in Screen.Items())
            {
                if (item.Element is View view)
                {
                    // The first element on the screen that takes this direction gets the swipe,
                    // wherever it is, while on a phone the swipe goes to the element under the
                    // finger.
                    var recognizer = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().FirstOrDefault(r => r.Direction.HasFlag(swipe));
                    if (recognizer != null)
                    {
                        recognizer.SendSwiped(view, swipe);
                        return;
                    }
                }
            }
            throw new CommandException("nothing on the screen takes a swipe " + direction);
        }

        private static void Open(string title)
        {
            var shell = CurrentShell();
            var entries = Screen.FlyoutEntries(shell).ToList();
            var entry = entries.FirstOrDefault(e => e.Title == title);
            if (entry.Element == null)
            {
                entry = entries.FirstOrDefault(e => string.Equals(e.Title, title, StringComparison.OrdinalIgnoreCase));
            }
            if (entry.Element == null)
            {
                throw new CommandException("the menu has no \"" + title + "\" (" + string.Join(" | ", entries.Select(e => e.Title)) + ")");
            }
            ((IShellController)shell).OnFlyoutItemSelected(entry.Element);
            shell.FlyoutIsPresented = false;
        }

        private static string Back()
        {
            if (Screen.Dialogs.Count > 0)
            {
                Screen.Answer(null);
                return null;
            }
            var main = Screen.ShownApplication?.MainPage;
            if (main == null)
            {
                return "there is no page to go back from";
            }
            if (main is Shell shell && shell.FlyoutIsPresented)
            {
                shell.FlyoutIsPresented = false;
                return null;
            }
            return main.SendBackButtonPressed() ? null : "nothing to go back to (the app would go to the background)";
        }

        private static Shell CurrentShell()
        {
            return Screen.ShownApplication?.MainPage as Shell ?? throw new CommandException("the app shows no Shell menu");
        }

        private static string Placeholder(Element element)
        {
            return (element as InputView)?.Placeholder;
        }

        private static void Enabled(bool enabled, ScreenItem item)
        {
            if (!enabled)
            {
                throw new CommandException(item.Line + " is disabled");
            }
        }

        private sealed class CommandException : Exception
        {
            public CommandException(string message)
                : base(message)
            {
            }
        }
    }
}
