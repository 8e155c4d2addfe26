// Part of the phone host (no phone here): reads what the phone's screen shows, as text, and finds an element on it
// by the text a user sees. No app logic: everything it reads comes from the app's own pages and views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenneDex.AndroidHost
{
    /// <summary>One visible element of the screen: the line printed for it, the text a user finds it by, and the
    /// element (or list item) that a tap or an entry goes to.</summary>
    public sealed class ScreenItem
    {
        public ScreenItem(int depth, string line, string text, Element element, Action tap = null)
        {
            Depth = depth;
            Line = line;
            Text = text;
            Element = element;
            TapAction = tap;
        }

        public int Depth { get; }
        public string Line { get; }
        public string Text { get; }
        public Element Element { get; }
        public Action TapAction { get; }
    }

    public static class ScreenReader
    {
        /// <summary>The page in front: the top popup, else the top modal page, else the current page of the main page
        /// (through navigation, tab and flyout pages).</summary>
        public static Page FrontPage()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                return popups[popups.Count - 1];
            }
            var app = Application.Current;
            var modal = app?.MainPage?.Navigation.ModalStack.LastOrDefault();
            return Current(modal ?? app?.MainPage);
        }

        public static Page Current(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    return Current(navigation.CurrentPage);
                case TabbedPage tabbed:
                    return tabbed;
                case FlyoutPage flyout:
                    return flyout.IsPresented ? flyout.Flyout : Current(flyout.Detail);
                default:
                    return page;
            }
        }

        /// <summary>The visible elements of the page in front, in the order they stand.</summary>
        public static List<ScreenItem> Read()
        {
            var items = new List<ScreenItem>();
            var page = FrontPage();
            if (page == null)
            {
                return items;
            }
            items.Add(new ScreenItem(0, $"== {page.GetType().Name}" + (string.IsNullOrEmpty(page.Title) ? "" : $": {page.Title}"), page.Title, page));
            if (page is TabbedPage tabbed)
            {
                foreach (var tab in tabbed.Children)
                {
                    var child = tab;
                    items.Add(new ScreenItem(1, (tab == tabbed.CurrentPage ? "[tab*] " : "[tab] ") + tab.Title, tab.Title, tab, () => tabbed.CurrentPage = child));
                }
                Walk(Current(tabbed.CurrentPage), 1, items);
            }
            else
            {
                Walk(page, 1, items);
            }
            // What a finger can tap but shows no text (pictures, shapes) is found by its number: #1, #2, ...
            var number = 0;
            for (var i = 0; i < items.Count; i++)
            {
                if (items[i].Text == null && items[i].Element is VisualElement && (items[i].TapAction ?? TapOf(items[i].Element)) is Action tap
                    && !(items[i].Element is Switch) && !(items[i].Element is CheckBox))
                {
                    var name = $"#{++number}";
                    items[i] = new ScreenItem(items[i].Depth, $"[{name}] " + items[i].Line, name, items[i].Element, tap);
                }
            }
            return items;
        }

        private static void Walk(Element element, int depth, List<ScreenItem> items)
        {
            if (element == null || element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0))
            {
                return;
            }
            var item = Describe(element, depth);
            if (item != null)
            {
                items.Add(item);
            }
            // A text's tappable parts (links in a sentence) are tapped by their own words.
            if (element is Label { FormattedText: { } formatted } label)
            {
                foreach (var span in formatted.Spans)
                {
                    var gesture = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (gesture != null && !string.IsNullOrWhiteSpace(span.Text))
                    {
                        items.Add(new ScreenItem(depth + 1, $"[{span.Text.Trim()}]", span.Text.Trim(), label, () => SendTapped.Invoke(gesture, new object[] { label })));
                    }
                }
            }
            switch (element)
            {
                case ListView list:
                    WalkList(list, depth + 1, items);
                    return;
                case ItemsView itemsView:
                    WalkItems(itemsView, depth + 1, items);
                    return;
                case Entry _:
                case Editor _:
                case Picker _:
                case Button _:
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, depth + (item == null ? 0 : 1), items);
            }
        }

        private static ScreenItem Describe(Element element, int depth)
        {
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    return string.IsNullOrWhiteSpace(text) ? null : new ScreenItem(depth, text.Trim(), text.Trim(), label);
                case Button button:
                    return new ScreenItem(depth, $"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)"), string.IsNullOrEmpty(button.Text) ? null : button.Text, button,
                        () => ((IButtonController)button).SendClicked());
                case ImageButton imageButton:
                    return new ScreenItem(depth, $"[image {imageButton.AutomationId ?? imageButton.StyleId}]", imageButton.AutomationId ?? imageButton.StyleId, imageButton,
                        () => ((IButtonController)imageButton).SendClicked());
                case Entry entry:
                    return new ScreenItem(depth, $"<entry {entry.Placeholder}: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text)}>", entry.Placeholder, entry);
                case Editor editor:
                    return new ScreenItem(depth, $"<editor {editor.Placeholder}: {editor.Text}>", editor.Placeholder, editor);
                case Picker picker:
                    return new ScreenItem(depth, $"<picker {picker.Title}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}> options: {string.Join(" | ", picker.Items)}", picker.Title, picker);
                case DatePicker datePicker:
                    return new ScreenItem(depth, $"<date {datePicker.Date:yyyy-MM-dd}>", null, datePicker);
                case TimePicker timePicker:
                    return new ScreenItem(depth, $"<time {timePicker.Time:hh\\:mm}>", null, timePicker);
                case Switch toggle:
                    return new ScreenItem(depth, $"<switch {(toggle.IsToggled ? "on" : "off")}> {LabelBeside(toggle)}", LabelBeside(toggle), toggle, () => toggle.IsToggled = !toggle.IsToggled);
                case CheckBox check:
                    return new ScreenItem(depth, $"<check {(check.IsChecked ? "x" : " ")}> {LabelBeside(check)}", LabelBeside(check), check, () => check.IsChecked = !check.IsChecked);
                case Slider slider:
                    return new ScreenItem(depth, $"<slider {slider.Value}>", null, slider);
                case WebView web:
                    return new ScreenItem(depth, $"<web page {(web.Source as UrlWebViewSource)?.Url}>", null, web);
            }
            // Other controls that show a text and a checked state (radio buttons, check boxes of control libraries).
            var type = element.GetType();
            var shown = type.GetProperty("Text")?.GetValue(element) as string;
            var isChecked = type.GetProperty("IsChecked");
            if (isChecked != null && isChecked.PropertyType == typeof(bool))
            {
                var on = (bool)isChecked.GetValue(element);
                return new ScreenItem(depth, $"<{(on ? "(*)" : "( )")} {shown}>", shown, element, TapOf(element) ?? (() => isChecked.SetValue(element, !on)));
            }
            if (element is View view && (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || view.Effects.OfType<TouchEffect>().Any()))
            {
                return string.IsNullOrWhiteSpace(shown) ? new ScreenItem(depth, "picture", null, element) : new ScreenItem(depth, $"[{shown}]", shown, element);
            }
            return null;
        }

        /// <summary>The text of the label next to a switch or check box in its layout (the one before it, else after).</summary>
        private static string LabelBeside(View view)
        {
            var siblings = (view.Parent as Layout<View>)?.Children;
            if (siblings == null)
            {
                return null;
            }
            var index = siblings.IndexOf(view);
            var label = siblings.Take(index).OfType<Label>().LastOrDefault() ?? siblings.Skip(index + 1).OfType<Label>().FirstOrDefault();
            return label?.Text;
        }

        private static void WalkList(ListView list, int depth, List<ScreenItem> items)
        {
            var rows = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < rows.Count; g++)
                {
                    var group = (TemplatedItemsList<ItemsView<Cell>, Cell>)typeof(TemplatedItemsList<ItemsView<Cell>, Cell>)
                        .GetMethod("GetGroup", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(rows, new object[] { g });
                    for (var i = 0; i < group.Count; i++)
                    {
                        var (groupIndex, index, cell) = (g, i, group[i]);
                        WalkCell(cell, depth, items, () => list.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
                return;
            }
            for (var i = 0; i < rows.Count; i++)
            {
                var (index, cell) = (i, rows[i]);
                WalkCell(cell, depth, items, () => list.NotifyRowTapped(index, cell));
            }
        }

        private static void WalkCell(Cell cell, int depth, List<ScreenItem> items, Action tap)
        {
            var start = items.Count;
            switch (cell)
            {
                case TextCell textCell:
                    items.Add(new ScreenItem(depth, $"- {textCell.Text} {textCell.Detail}".TrimEnd(), textCell.Text, cell, tap));
                    return;
                case ViewCell viewCell:
                    items.Add(new ScreenItem(depth, "-", null, cell, tap));
                    Walk(viewCell.View, depth + 1, items);
                    break;
            }
            TapsGoTo(items, start + 1, tap);
        }

        // Headless there is no native list to realise a collection's items, so each item is made from the collection's
        // template, as the phone would, and placed under the collection so that its bindings and lookups resolve.
        private static void WalkItems(ItemsView itemsView, int depth, List<ScreenItem> items)
        {
            if (!(itemsView.ItemsSource is IEnumerable source))
            {
                return;
            }
            foreach (var data in source.Cast<object>().ToList())
            {
                var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(data, itemsView) : itemsView.ItemTemplate;
                if (!(template?.CreateContent() is View view))
                {
                    items.Add(new ScreenItem(depth, $"- {data}", data?.ToString(), itemsView, () => Select(itemsView, data)));
                    continue;
                }
                view.BindingContext = data;
                view.Parent = itemsView;
                var start = items.Count;
                items.Add(new ScreenItem(depth, "-", null, view, () => Select(itemsView, data)));
                Walk(view, depth + 1, items);
                var item = data;
                TapsGoTo(items, start + 1, () => Select(itemsView, item));
            }
        }

        // An item is tapped by any text it shows, unless that text has its own tap.
        private static void TapsGoTo(List<ScreenItem> items, int start, Action tap)
        {
            for (var i = start; i < items.Count; i++)
            {
                if (items[i].TapAction == null && TapOf(items[i].Element) == null)
                {
                    items[i] = new ScreenItem(items[i].Depth, items[i].Line, items[i].Text, items[i].Element, tap);
                }
            }
        }

        private static void Select(ItemsView itemsView, object data)
        {
            if (itemsView is SelectableItemsView selectable)
            {
                selectable.SelectedItem = data;
            }
        }

        private static readonly System.Reflection.MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped",
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>The tap a user's finger makes on the element: the first touch effect or tap gesture on it or around it.</summary>
        public static Action TapOf(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is View view)
                {
                    var touch = view.Effects.OfType<TouchEffect>().FirstOrDefault();
                    if (touch != null)
                    {
                        return touch.Tap;
                    }
                    var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (gesture != null)
                    {
                        return () => SendTapped.Invoke(gesture, new object[] { view });
                    }
                }
            }
            return null;
        }

        /// <summary>Finds what a user means by a text: an exact match first, then one that starts with it, then one
        /// that holds it (case ignored); of equal matches the first on the screen.</summary>
        public static ScreenItem Find(IEnumerable<ScreenItem> items, string text, Func<ScreenItem, bool> where = null)
        {
            var candidates = items.Where(i => !string.IsNullOrEmpty(i.Text) && (where == null || where(i))).ToList();
            return candidates.FirstOrDefault(i => string.Equals(i.Text.Trim(), text, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(i => i.Text.Trim().StartsWith(text, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(i => i.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public static string Print(IEnumerable<ScreenItem> items)
            => string.Join(Environment.NewLine, items.Select(i => new string(' ', i.Depth * 2) + i.Line));
    }
}
