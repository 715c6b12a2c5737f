// The device's screen (the stand-in for Xamarin.Forms' Android renderers): keeps the shown page's elements attached and prints them as text, with open dialogs and notifications.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace HuntTagDevice
{
    /// <summary>
    /// Keeps the alerts, action sheets and prompts that pages raise through MessagingCenter in a
    /// locked list until Answer removes the newest one, and prints the shown page's element tree as
    /// indented text lines. Start subscribes only once and hooks Attach to run after each work item
    /// on Phone.Loop. Attach creates the Shell's current content, marks elements platform-enabled
    /// and hands each one a NativeViews so its effects attach. Render runs Attach on the main loop
    /// and then prints the items, the open flyout, the dialogs and the notifications. Walk is used
    /// both for attaching, with a null list, and for listing. Item views are cached per owner and
    /// item in a weak table, and views of items that have left the source are removed. Unlike the
    /// Android renderers, nothing is measured or drawn.
    /// </summary>
    public static class Screen
    {
        private static readonly object Subscriber = new object();
        private static readonly List<OpenDialog> OpenDialogs = new List<OpenDialog>();
        private static readonly ConditionalWeakTable<Element, NativeViews> Natives = new ConditionalWeakTable<Element, NativeViews>();
        private static readonly ConditionalWeakTable<BindableObject, Dictionary<object, ItemView>> ItemViews = new ConditionalWeakTable<BindableObject, Dictionary<object, ItemView>>();
        private static bool _started;

        /// <summary>The open alerts, action sheets, prompts and dialogs, the newest last.</summary>
        public static IReadOnlyList<OpenDialog> Dialogs
        {
            get
            {
                lock (OpenDialogs)
                {
                    return OpenDialogs.ToArray();
                }
            }
        }

        /// <summary>The application the top activity shows, or null.</summary>
        public static Application ShownApplication => (Phone.TopActivity as FormsAppCompatActivity)?.LoadedApplication;

        /// <summary>The page on screen: the innermost current page of the shown application's main page.</summary>
        public static Page ShownPage
        {
            get
            {
                var page = ShownApplication?.MainPage;
                while (page != null)
                {
                    if (page.Navigation.ModalStack.Count > 0 && !(page is Shell))
                    {
                        page = page.Navigation.ModalStack.Last();
                    }
                    else if (page is Shell shell)
                    {
                        // A modal page is drawn over the section; Shell.CurrentPage names the first
                        // of several plain modal pages, the device shows the last.
                        var modals = shell.CurrentItem?.CurrentItem?.Navigation.ModalStack;
                        if (modals == null || modals.Count == 0)
                        {
                            return shell.CurrentPage;
                        }
                        return modals.Last() is NavigationPage modal ? modal.CurrentPage : modals.Last();
                    }
                    else if (page is NavigationPage navigation)
                    {
                        page = navigation.CurrentPage;
                    }
                    else
                    {
                        return page;
                    }
                }
                return null;
            }
        }

        /// <summary>Shows a dialog until it is answered.</summary>
        public static void Open(OpenDialog dialog)
        {
            lock (OpenDialogs)
            {
                OpenDialogs.Add(dialog);
            }
        }

        /// <summary>Answers the newest open dialog with a button's text (or, for a prompt, the text typed), or dismisses it with null; false when it has no such answer.</summary>
        public static bool Answer(string answer)
        {
            OpenDialog dialog;
            lock (OpenDialogs)
            {
                dialog = OpenDialogs.LastOrDefault();
            }
            if (dialog == null || !dialog.Answer(answer))
            {
                return false;
            }
            lock (OpenDialogs)
            {
                OpenDialogs.Remove(dialog);
            }
            return true;
        }

        /// <summary>The screen as text. Runs on the main thread.</summary>
        public static string Render()
        {
            return Phone.Loop.Invoke(() =>
            {
                Attach();
                var text = new StringBuilder();
                var app = ShownApplication;
                if (app == null)
                {
                    text.AppendLine("[" + (Phone.TopActivity?.GetType().Name ?? "no activity") + "]");
                }
                else
                {
                    var page = ShownPage;
                    var location = (app.MainPage as Shell)?.CurrentState?.Location?.OriginalString;
                    text.AppendLine("=== " + (page == null ? "(no page)" : page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"")) + (location == null ? "" : "  at " + location) + (page?.IsBusy == true ? "  (busy)" : ""));
                    foreach (var item in Items())
                    {
                        text.Append(' ', 2 + item.Depth * 2).AppendLine(item.Line);
                    }
                    if (app.MainPage is Shell shell && shell.FlyoutIsPresented)
                    {
                        text.AppendLine("--- menu");
                        foreach (var entry in FlyoutEntries(shell))
                        {
                            text.AppendLine("  " + entry.Title);
                        }
                    }
                }
                foreach (var dialog in Dialogs)
                {
                    text.AppendLine("--- " + dialog);
                }
                var notifications = Phone.Notifications;
                for (var i = 0; i < notifications.Count; i++)
                {
                    text.AppendLine("--- notification " + (i + 1) + ": " + notifications[i].Title + ": " + notifications[i].Text + (notifications[i].Ongoing ? " (ongoing)" : ""));
                }
                return text.ToString();
            });
        }

        internal static void Start()
        {
            lock (Subscriber)
            {
                if (_started)
                {
                    return;
                }
                _started = true;
            }

            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) =>
            {
                var buttons = args.Accept == null ? new[] { args.Cancel } : new[] { args.Accept, args.Cancel };
                Open(new OpenDialog("alert", args.Title, args.Message, buttons, answer =>
                {
                    if (answer != null && answer != args.Accept && answer != args.Cancel)
                    {
                        return false;
                    }
                    args.SetResult(answer != null && answer == args.Accept);
                    return true;
                }));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToArray();
                Open(new OpenDialog("action sheet", args.Title, null, buttons, answer =>
                {
                    if (answer != null && !buttons.Contains(answer))
                    {
                        return false;
                    }
                    args.SetResult(answer ?? args.Cancel);
                    return true;
                }));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, args) =>
            {
                var message = args.Message + (string.IsNullOrEmpty(args.Placeholder) ? "" : " (placeholder \"" + args.Placeholder + "\")") + (string.IsNullOrEmpty(args.InitialValue) ? "" : " (text \"" + args.InitialValue + "\")");
                Open(new OpenDialog("prompt", args.Title, message, new[] { args.Accept, args.Cancel }, answer =>
                {
                    // The accept button keeps the initial text, the cancel button gives null, other text is typed and accepted.
                    args.SetResult(answer == null || answer == args.Cancel ? null : answer == args.Accept ? args.InitialValue : answer);
                    return true;
                }));
            });

            Phone.Loop.AfterWork += Attach;
        }

        /// <summary>What a renderer does for the shown page: creates the Shell's current content, sends Appearing and enables each shown element (so its pending alerts open and its effects attach).</summary>
        internal static void Attach()
        {
            var app = ShownApplication;
            var main = app?.MainPage;
            if (main == null)
            {
                return;
            }
            if (main is Shell shell)
            {
                var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
                if (content != null && ((IShellContentController)content).Page == null)
                {
                    ((IShellContentController)content).GetOrCreateContent();
                }
            }
            Enable(main);
            main.SendAppearing();
            var page = ShownPage;
            if (page != null)
            {
                Walk(page, 0, null, null, null);
            }
        }

        /// <summary>The shown page's visible elements in screen order (with toolbar items first). Runs on the main thread.</summary>
        internal static List<ScreenItem> Items()
        {
            var items = new List<ScreenItem>();
            var page = ShownPage;
            if (page == null)
            {
                return items;
            }
            foreach (var toolbarItem in page.ToolbarItems)
            {
                items.Add(new ScreenItem(toolbarItem, 0, "ToolbarItem", Name(toolbarItem), toolbarItem.Text, toolbarItem.IsEnabled ? "" : " (disabled)"));
            }
            Walk(page, 0, items, null, null);
            return items;
        }

        internal static IEnumerable<(string Title, Element Element)> FlyoutEntries(Shell shell)
        {
            foreach (var group in ((IShellController)shell).GenerateFlyoutGrouping())
            {
                foreach (var element in group)
                {
                    var title = element is BaseShellItem shellItem ? shellItem.Title : (element as MenuItem)?.Text;
                    yield return (title, element);
                }
            }
        }

        private static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            if (element.EffectControlProvider == null)
            {
                element.EffectControlProvider = Natives.GetValue(element, e => new NativeViews());
            }
        }

        private static void Walk(Element element, int depth, List<ScreenItem> items, ItemsView owner, object listItem)
        {
            Enable(element);
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            switch (element)
            {
                case Page page:
                    foreach (var child in ((IPageController)page).InternalChildren.ToArray())
                    {
                        Walk(child, depth, items, owner, listItem);
                    }
                    return;
                case ItemsView itemsView:
                    WalkItems(itemsView, depth, items);
                    return;
                case RadioButton radio:
                    var content = radio.Content is View view ? Texts(view) : radio.Content?.ToString();
                    Add(items, radio, depth, owner, listItem, content, radio.IsChecked ? " (checked)" : "");
                    return;
                case Layout layout:
                    var next = depth;
                    if (layout.GestureRecognizers.Count > 0 || layout is Frame && Name(layout) != null)
                    {
                        Add(items, layout, depth, owner, listItem, null, Gestures(layout));
                        next++;
                    }
                    foreach (var child in ((ILayoutController)layout).Children.ToArray())
                    {
                        Walk(child, next, items, owner, listItem);
                    }
                    return;
                default:
                    Describe(element, depth, items, owner, listItem);
                    return;
            }
        }

        private static void Describe(Element element, int depth, List<ScreenItem> items, ItemsView owner, object listItem)
        {
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrEmpty(text) || Name(label) != null || label.GestureRecognizers.Count > 0)
                    {
                        Add(items, label, depth, owner, listItem, text, Gestures(label));
                    }
                    return;
                case Button button:
                    Add(items, button, depth, owner, listItem, button.Text, string.IsNullOrEmpty(button.Text) && button.ImageSource != null ? " (image " + Describe(button.ImageSource) + ")" : "");
                    return;
                case ImageButton imageButton:
                    Add(items, imageButton, depth, owner, listItem, Describe(imageButton.Source), "");
                    return;
                case Entry entry:
                    Add(items, entry, depth, owner, listItem, entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text ?? "", Placeholder(entry.Placeholder));
                    return;
                case Editor editor:
                    Add(items, editor, depth, owner, listItem, editor.Text ?? "", Placeholder(editor.Placeholder));
                    return;
                case CheckBox check:
                    Add(items, check, depth, owner, listItem, null, check.IsChecked ? " checked" : " unchecked");
                    return;
                case Stepper stepper:
                    Add(items, stepper, depth, owner, listItem, null, " " + stepper.Value.ToString(CultureInfo.InvariantCulture));
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Add(items, indicator, depth, owner, listItem, null, " (running)");
                    }
                    return;
                case ProgressBar progress:
                    Add(items, progress, depth, owner, listItem, null, " " + progress.Progress.ToString("0.##", CultureInfo.InvariantCulture));
                    return;
                case Image image:
                    Add(items, image, depth, owner, listItem, Describe(image.Source), "");
                    return;
                case WebView web:
                    Add(items, web, depth, owner, listItem, (web.Source as UrlWebViewSource)?.Url ?? (web.Source as HtmlWebViewSource)?.Html, "");
                    return;
            }
        }

        private static void WalkItems(ItemsView view, int depth, List<ScreenItem> items)
        {
            var source = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            Add(items, view, depth, null, null, null, source.Count == 0 ? " no items" : " " + source.Count + (source.Count == 1 ? " item" : " items"));
            if (source.Count == 0)
            {
                if (view.EmptyView is View emptyView)
                {
                    if (emptyView.Parent == null)
                    {
                        view.AddLogicalChild(emptyView);
                    }
                    Walk(emptyView, depth + 1, items, null, null);
                }
                else if (view.EmptyViewTemplate != null)
                {
                    Walk(ItemViewFor(view, view.EmptyViewTemplate, view.EmptyView ?? view), depth + 1, items, null, null);
                }
                else if (view.EmptyView != null)
                {
                    items?.Add(new ScreenItem(view, depth + 1, "EmptyView", null, view.EmptyView.ToString(), ""));
                }
                return;
            }

            var cache = ItemViews.GetValue(view, v => new Dictionary<object, ItemView>());
            var number = 0;
            // A view is built from the template for every item in the source, and every item gets
            // its own line. The Android CollectionView recycles views and creates them only for
            // visible rows. A list of 500 items here gives 500 item lines and 500 cached views.
            foreach (var item in source)
            {
                number++;
                var template = view.ItemTemplate?.SelectDataTemplate(item, view);
                var line = new ScreenItem(view, depth + 1, "item " + number, null, template == null ? item?.ToString() : null, "") { Owner = view, ListItem = item };
                items?.Add(line);
                if (template != null)
                {
                    Walk(ItemViewFor(view, template, item), depth + 2, items, view, item);
                }
            }

            foreach (var stale in cache.Keys.Where(k => !source.Any(s => Equals(s, k))).ToArray())
            {
                view.RemoveLogicalChild(cache[stale].View);
                cache.Remove(stale);
            }
        }

        private static View ItemViewFor(BindableObject owner, DataTemplate template, object item)
        {
            var cache = ItemViews.GetValue(owner, v => new Dictionary<object, ItemView>());
            var key = item ?? owner;
            if (cache.TryGetValue(key, out var existing) && existing.Template == template)
            {
                return existing.View;
            }
            var content = template.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            view.BindingContext = item;
            if (owner is ItemsView itemsView)
            {
                if (existing != null)
                {
                    itemsView.RemoveLogicalChild(existing.View);
                }
                itemsView.AddLogicalChild(view);
            }
            cache[key] = new ItemView(template, view);
            return view;
        }

        private static void Add(List<ScreenItem> items, Element element, int depth, ItemsView owner, object listItem, string text, string extra)
        {
            if (items == null)
            {
                return;
            }
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                extra += " (disabled)";
            }
            items.Add(new ScreenItem(element, depth, element.GetType().Name, Name(element), text, extra) { Owner = owner, ListItem = listItem });
        }

        internal static string Name(Element element) => string.IsNullOrEmpty(element.StyleId) ? null : element.StyleId;

        internal static bool IsTappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        private static string Gestures(View view)
        {
            var swipes = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Select(s => s.Direction.ToString().ToLowerInvariant()).ToArray();
            return (IsTappable(view) ? " (tappable)" : "") + (swipes.Length == 0 ? "" : " (swipe " + string.Join(", ", swipes) + ")");
        }

        /// <summary>The texts of the labels and buttons in the element, joined by spaces.</summary>
        internal static string Texts(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.FormattedText?.ToString() ?? label.Text;
                case Button button:
                    return button.Text;
                case Layout layout:
                    return string.Join(" ", ((ILayoutController)layout).Children.Select(Texts).Where(t => !string.IsNullOrEmpty(t)));
                default:
                    return null;
            }
        }

        private static string Placeholder(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : " (placeholder \"" + placeholder + "\")";

        private static string Describe(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case FontImageSource font:
                    return "glyph " + string.Concat(font.Glyph?.Select(c => ((int)c).ToString("X4")) ?? Enumerable.Empty<string>());
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                default:
                    return source?.GetType().Name;
            }
        }

        private sealed class ItemView
        {
            public ItemView(DataTemplate template, View view)
            {
                Template = template;
                View = view;
            }

            public DataTemplate Template { get; }

            public View View { get; }
        }

        /// <summary>The native views of one element, given to its platform effects.</summary>
        private sealed class NativeViews : IEffectControlProvider
        {
            public Android.Views.ViewGroup Container { get; } = new Android.Views.ViewGroup();

            public Android.Views.View Control { get; } = new Android.Views.View();

            /// <summary>
            /// Effects receive placeholder container and control views that are created once per
            /// element, not real native views. An effect of any other generic PlatformEffect type
            /// has nothing set.
            /// </summary>
            public void RegisterEffect(Effect effect)
            {
                if (effect is PlatformEffect<Android.Views.ViewGroup, Android.Views.View> platformEffect)
                {
                    platformEffect.SetContainer(Container);
                    platformEffect.SetControl(Control);
                }
            }
        }
    }

    /// <summary>One line of the screen: a visible element (or a list item) and how it reads.</summary>
    internal sealed class ScreenItem
    {
        public ScreenItem(Element element, int depth, string kind, string name, string text, string extra)
        {
            Element = element;
            Depth = depth;
            Kind = kind;
            Name = name;
            Text = text;
            Line = kind + (name == null ? "" : " [" + name + "]") + (text == null ? "" : " \"" + text + "\"") + extra;
        }

        public Element Element { get; }

        public int Depth { get; }

        public string Kind { get; }

        public string Name { get; }

        public string Text { get; }

        public string Line { get; }

        /// <summary>The CollectionView the element shows an item of.</summary>
        public ItemsView Owner { get; set; }

        /// <summary>The list item the element shows.</summary>
        public object ListItem { get; set; }
    }

    /// <summary>An open alert, action sheet, prompt or dialog.</summary>
    public sealed class OpenDialog
    {
        private readonly Func<string, bool> _answer;

        /// <param name="answer">Takes a button's text (or a prompt's text) and says whether it answered the dialog; null dismisses it (the back key).</param>
        public OpenDialog(string kind, string title, string message, IReadOnlyList<string> buttons, Func<string, bool> answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
            _answer = answer;
        }

        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        internal bool Answer(string answer) => _answer(answer);

        public override string ToString()
        {
            var message = string.IsNullOrEmpty(Message) ? "" : ": " + Message.TrimEnd().Replace("\n", "\n    ");
            return Kind + " \"" + Title + "\"" + message + "  " + string.Join(" ", Buttons.Select(b => "[" + b + "]"));
        }
    }
}
