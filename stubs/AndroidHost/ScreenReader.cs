// Part of the phone host (no phone here): reads what the phone's screen shows, as text, and finds an element on it
// by the text a user sees. No app logic: everything it reads comes from the app's own pages and views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenneDex.Controls;
using RenneDex.Controls.ViewModels;
using RenneDex.Models.DB;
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
            // What a finger can tap but shows no text (pictures, shapes, switches without a label) is found by its number: #1, #2, ...
            var number = 0;
            for (var i = 0; i < items.Count; i++)
            {
                if (items[i].Text == null && items[i].Element is VisualElement && (items[i].TapAction ?? TapOf(items[i].Element)) is Action tap)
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
            var children = ((IElementController)element).LogicalChildren.ToList();
            // A grid whose cells are all filled (a game's board) is read as it stands on the screen, row by row, each cell with its place.
            var cells = element is Grid ? children.Select(c => (Row: Grid.GetRow(c), Column: Grid.GetColumn(c))).Distinct().ToList() : new List<(int Row, int Column)>();
            var board = cells.Select(c => c.Row).Distinct().Count() is var rows && rows > 1 && cells.Select(c => c.Column).Distinct().Count() is var columns && columns > 1 && cells.Count == rows * columns;
            foreach (var child in board ? children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).ToList() : children)
            {
                var start = items.Count;
                Walk(child, depth + (item == null ? 0 : 1), items);
                for (var i = start; board && i < items.Count; i++)
                {
                    items[i] = new ScreenItem(items[i].Depth, items[i].Line + $" at row {Grid.GetRow(child) + 1}, column {Grid.GetColumn(child) + 1}", items[i].Text, items[i].Element, items[i].TapAction);
                }
            }
        }

        private static ScreenItem Describe(Element element, int depth)
        {
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    return string.IsNullOrWhiteSpace(text) ? null : new ScreenItem(depth, text.Trim() + ColourOf(label, Label.TextColorProperty), text.Trim(), label);
                case Button button:
                    return new ScreenItem(depth, $"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)") + ColourOf(button, Button.TextColorProperty), string.IsNullOrEmpty(button.Text) ? null : button.Text, button,
                        () => ((IButtonController)button).SendClicked());
                case ImageButton imageButton:
                    return new ScreenItem(depth, $"[image {imageButton.AutomationId ?? imageButton.StyleId}]", imageButton.AutomationId ?? imageButton.StyleId, imageButton,
                        () => ((IButtonController)imageButton).SendClicked());
                case Entry entry:
                    return new ScreenItem(depth, $"<entry {entry.Placeholder}: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text)}>" + ColourOf(entry, VisualElement.BackgroundColorProperty), entry.Placeholder, entry);
                case Editor editor:
                    return new ScreenItem(depth, $"<editor {editor.Placeholder}: {editor.Text}>", editor.Placeholder, editor);
                case Picker picker:
                    return new ScreenItem(depth, $"<picker {picker.Title}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}> options: {string.Join(" | ", picker.Items)}", picker.Title, picker);
                case DatePicker datePicker:
                    return new ScreenItem(depth, $"<date {datePicker.Date:yyyy-MM-dd}>", null, datePicker);
                case TimePicker timePicker:
                    return new ScreenItem(depth, $"<time {timePicker.Time:hh\\:mm}>", null, timePicker);
                case Switch toggle:
                    return new ScreenItem(depth, $"<switch {(toggle.IsToggled ? "on" : "off")}> {LabelBeside(toggle)}".TrimEnd(), LabelBeside(toggle), toggle, () => toggle.IsToggled = !toggle.IsToggled);
                case CheckBox check:
                    return new ScreenItem(depth, $"<check {(check.IsChecked ? "x" : " ")}> {LabelBeside(check)}".TrimEnd(), LabelBeside(check), check, () => check.IsChecked = !check.IsChecked);
                case Image image when TapOf(image) == null && PictureName(image) is string name:
                    return new ScreenItem(depth, $"picture {name} (not tappable)", null, image);
                case Slider slider:
                    return new ScreenItem(depth, $"<slider {slider.Value:0.##} of {slider.Minimum:0.##}-{slider.Maximum:0.##}>", null, slider);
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
                return string.IsNullOrWhiteSpace(shown) ? new ScreenItem(depth, "picture" + PictureIn(view), null, element) : new ScreenItem(depth, $"[{shown}]", shown, element);
            }
            return null;
        }

        private static readonly System.Reflection.FieldInfo Contexts = typeof(BindableObject).GetField("_properties",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>The colour of an element the app colours from its data (one of its colours is bound: Stroop's words, the
        /// sign-in field's server), by name.</summary>
        private static string ColourOf(BindableObject element, BindableProperty property)
        {
            var bound = ((IDictionary)Contexts.GetValue(element)).Values.Cast<object>().Any(context => context.GetType().GetField("Binding").GetValue(context) != null
                && ((BindableProperty)context.GetType().GetField("Property").GetValue(context)).ReturnType == typeof(Color));
            return bound ? $" ({ColourName((Color)element.GetValue(property))})" : "";
        }

        private static readonly Dictionary<Color, string> ColourNames = typeof(Color).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
            .Where(f => f.FieldType == typeof(Color)).GroupBy(f => (Color)f.GetValue(null)).ToDictionary(g => g.Key, g => g.First().Name);

        /// <summary>A colour's name in Forms, else its key in the app's resources, else its hex.</summary>
        public static string ColourName(Color colour)
            => ColourNames.TryGetValue(colour, out var name) ? name
                : Application.Current?.Resources.FirstOrDefault(r => r.Value is Color c && c == colour).Key ?? colour.ToHex();

        /// <summary>What a tappable view shows without text: the picture in it or the control it is part of (an image's
        /// file, an SVG's resource or the shape its path draws, and its colour), and the colour of the frame around it.</summary>
        private static string PictureIn(View view)
        {
            var name = PictureName(view.Parent as SVGControl) ?? PictureName(view)
                ?? view.LogicalChildren.OfType<VisualElement>().Where(c => c.IsVisible).Select(c => PictureName(c)).FirstOrDefault(n => n != null);
            var frame = view.Parent?.Parent as Frame ?? view.Parent as Frame;
            return (name == null ? "" : $" {name}") + (frame == null || frame.BackgroundColor.IsDefault || frame.BackgroundColor == Color.Transparent ? "" : $" on {ColourName(frame.BackgroundColor)}");
        }

        private static readonly System.Reflection.FieldInfo SvgModel = typeof(SVGControl).GetField("viewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static Dictionary<string, CognitiveSVGs> shapes;

        private static string PictureName(Element element)
        {
            switch (element)
            {
                case Image { Source: FileImageSource file }:
                    return file.File;
                case Image { Source: UriImageSource uri }:
                    return uri.Uri?.ToString();
                case Image { Source: StreamImageSource { Stream: { Target: { } opens } } }:
                    // An embedded resource's picture: the name its stream is opened by.
                    return opens.GetType().GetFields().Select(f => f.GetValue(opens)).OfType<string>().FirstOrDefault();
                case SVGControl svg when !string.IsNullOrEmpty(svg.SvgImageSource):
                    return svg.SvgImageSource;
                case SVGControl svg when SvgModel.GetValue(svg) is SVGControlViewModel model && (SvgDataType)Private(model, "SvgDataType") == SvgDataType.SvgPath
                                         && (Private(model, "DataPaths") as List<string>)?.FirstOrDefault() is string path:
                    // The shape a path draws, as the app's shape table names it (and the way it faces, turned when the
                    // picture is mirrored), else the app's resource file that holds the path.
                    if (shapes == null || shapes.Count == 0)
                    {
                        using var db = new SQLite.SQLiteConnection(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Branelin.db"), SQLite.SQLiteOpenFlags.ReadOnly);
                        shapes = db.Table<CognitiveSVGs>().ToList().Where(s => s.SVGPath != null).GroupBy(s => s.SVGPath).ToDictionary(g => g.Key, g => g.First());
                        var app = typeof(SVGControl).Assembly;
                        foreach (var resource in app.GetManifestResourceNames().Where(r => r.StartsWith("RenneDex.Graphics.") && r.EndsWith(".txt")))
                        {
                            using var text = new System.IO.StreamReader(app.GetManifestResourceStream(resource));
                            shapes.TryAdd(text.ReadToEnd(), new CognitiveSVGs { Shape = resource });
                        }
                    }
                    var facing = shapes.TryGetValue(path, out var shape) && !string.IsNullOrEmpty(shape.Direction)
                        ? $", facing {(svg.ScaleX < 0 ? (shape.Direction == "left" ? "right" : "left") : shape.Direction)}" : "";
                    return (shape?.Shape ?? "shape") + $" {ColourName((Color)Private(model, "_colorToUse"))}" + facing;
            }
            return null;
        }

        private static object Private(SVGControlViewModel model, string field)
            => typeof(SVGControlViewModel).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(model);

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
                    // The group's header (a date, a category) stands above its rows; a tap on it selects nothing.
                    switch (group.HeaderContent)
                    {
                        case ViewCell header:
                            Walk(header.View, depth, items);
                            break;
                        case TextCell header:
                            items.Add(new ScreenItem(depth, header.Text, header.Text, header));
                            break;
                    }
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

        /// <summary>The tap a user's finger makes on the element: the first touch effect, or the tap gestures, on it or around it.</summary>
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
                    // Android hands a tap to every tap recognizer of the view, in the order they were added.
                    var gestures = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (gestures.Count > 0)
                    {
                        return () => gestures.ForEach(gesture => SendTapped.Invoke(gesture, new object[] { view }));
                    }
                }
            }
            return null;
        }

        /// <summary>Finds what a user means by a text: an exact match first, then one that starts with it, then one
        /// that holds it (case ignored); of equal matches the first on the screen (or the nth).</summary>
        public static ScreenItem Find(IEnumerable<ScreenItem> items, string text, Func<ScreenItem, bool> where = null, int nth = 1)
        {
            var candidates = items.Where(i => !string.IsNullOrEmpty(i.Text) && (where == null || where(i))).ToList();
            return new Func<ScreenItem, bool>[]
                {
                    i => string.Equals(i.Text.Trim(), text, StringComparison.OrdinalIgnoreCase),
                    i => i.Text.Trim().StartsWith(text, StringComparison.OrdinalIgnoreCase),
                    i => i.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0,
                }.Select(match => candidates.Where(match).ToList()).FirstOrDefault(found => found.Count > 0)?.ElementAtOrDefault(nth - 1);
        }

        public static string Print(IEnumerable<ScreenItem> items)
            => string.Join(Environment.NewLine, items.Select(i => new string(' ', i.Depth * 2) + i.Line));
    }
}
