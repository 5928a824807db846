// Stand-in for the Android device and MAUI's platform layer (part of stubs/Host): instead of
// drawing, the visible screen as text. The top page (the modal stack's top, else the window's
// page, down through navigation pages) and the top popup are walked; every element a person can
// see or use becomes one numbered line, which the commands then act on. Lists and carousels
// make no item views without a platform, so their rows are made here from ItemsSource and
// ItemTemplate, as a platform does. The platform's own part of a new screen (handlers for
// navigation pages, a carousel's first current item) is done by PlatformPass.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Maps;
using Mopups.Pages;
using Mopups.Services;
using SkiaSharp.Extended.UI.Controls;
using MauiCheckBox = Microsoft.Maui.Controls.CheckBox;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace FenvaTix.Host;

/// <summary>One numbered line of the screen and what the commands can do with it.</summary>
sealed class ScreenItem
{
    public int Number;
    public string Kind;
    public string Text;
    public string Line;
    public Element Element;
    public bool Enabled = true;
    public bool InPopup;
    public Action Tap;
    public Action<string> Type;
    public Action Enter;
}

sealed class Screen
{
    public readonly List<ScreenItem> Items = new();
    public readonly StringBuilder Text = new();
    public readonly List<Element> Visible = new();
    public Page Page;
    public PopupPage Popup;
}

/// <summary>Reads the screen. Runs on the UI thread.</summary>
sealed class ScreenReader
{
    static readonly FieldInfo TappedField = typeof(TapGestureRecognizer).GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly MethodInfo SendTappedMethod = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)
        ?? throw new MissingMethodException("TapGestureRecognizer.SendTapped");
    static readonly ConditionalWeakTable<Element, Dictionary<object, BindableObject>> ItemViews = new();

    readonly Screen _screen = new();
    readonly HashSet<Element> _consumed = new();
    bool _inPopup;

    public static Screen Read(Window window)
    {
        var reader = new ScreenReader();
        var screen = reader._screen;
        var page = TopPage(window);
        screen.Page = page;
        if (page != null)
        {
            var title = ShowsTitle(page) ? $" \"{Clean(page.Title)}\"" : "";
            var rtl = ((IVisualElementController)page).EffectiveFlowDirection.HasFlag(EffectiveFlowDirection.RightToLeft) ? " (right-to-left)" : "";
            reader.Header($"== {page.GetType().Name}{title}{rtl} ==");
            foreach (var toolbarItem in page.ToolbarItems)
            {
                var item = toolbarItem;
                reader.Add("ToolbarItem", item.Text, item, item.IsEnabled, () => ((IMenuItemController)item).Activate());
            }
            reader.Visit(page, absorbed: false);
        }
        else
            reader.Header("== (no page) ==");
        var popups = MopupService.Instance.PopupStack;
        if (popups.Count > 0)
        {
            var popup = popups[popups.Count - 1];
            screen.Popup = popup;
            reader._inPopup = true;
            reader.Header($"== popup {popup.GetType().Name} ==");
            reader.Visit(popup, absorbed: false);
        }
        return screen;
    }

    /// <summary>The page the user sees: the modal stack's top, else the window's page.</summary>
    public static Page TopPage(Window window)
    {
        if (window == null)
            return null;
        var modal = window.Navigation.ModalStack;
        return Innermost(modal.Count > 0 ? modal[modal.Count - 1] : window.Page);
    }

    static Page Innermost(Page page) => page switch
    {
        NavigationPage nav => Innermost(nav.CurrentPage),
        TabbedPage tabs => Innermost(tabs.CurrentPage),
        FlyoutPage flyout => Innermost(flyout.IsPresented ? flyout.Flyout : flyout.Detail),
        Shell shell => Innermost(shell.CurrentPage),
        _ => page,
    };

    static bool ShowsTitle(Page page) =>
        page.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(page) && !string.IsNullOrWhiteSpace(page.Title);

    void Header(string text) => _screen.Text.Append(text).Append('\n');

    ScreenItem Add(string kind, string text, Element element, bool enabled = true, Action tap = null, string state = null)
    {
        var item = new ScreenItem
        {
            Number = _screen.Items.Count + 1,
            Kind = kind,
            Text = Clean(text),
            Element = element,
            Enabled = enabled,
            InPopup = _inPopup,
            Tap = tap,
        };
        var line = new StringBuilder($"[{item.Number}] {kind}");
        if (text != null)
            line.Append(" \"").Append(item.Text).Append('"');
        if (state != null)
            line.Append(' ').Append(state);
        if (!enabled)
            line.Append(" (disabled)");
        item.Line = line.ToString();
        _screen.Items.Add(item);
        _screen.Text.Append(item.Line).Append('\n');
        return item;
    }

    void Visit(Element element, bool absorbed)
    {
        // Only IsVisible hides an element here: an element with zero opacity, zero size, clipped
        // away or scrolled out of view still gets its lines, though on a device a person could not
        // see it.
        if (element is VisualElement { IsVisible: false })
            return;
        _screen.Visible.Add(element);
        var taps = ActiveTaps(element);
        switch (element)
        {
            case Label label:
                if (taps.Count > 0)
                    Add("Tap", LabelText(label), label, label.IsEnabled, () => Fire(label, taps));
                else if (!absorbed && !string.IsNullOrWhiteSpace(LabelText(label)))
                    Add("Label", LabelText(label), label);
                return;
            case Button button:
                Add("Button", button.Text ?? ImageName(button.ImageSource, glyphs: true) ?? "", button, button.IsEnabled, button.SendClicked);
                return;
            case ImageButton imageButton:
                Add("ImageButton", ImageName(imageButton.Source, glyphs: true) ?? "", imageButton, imageButton.IsEnabled, imageButton.SendClicked);
                return;
            case Entry entry:
                AddInput("Entry", entry, entry.IsPassword, () => ((IEntryController)entry).SendCompleted());
                return;
            case Editor editor:
                AddInput("Editor", editor, false, () => ((IEditorController)editor).SendCompleted());
                return;
            case SearchBar searchBar:
                AddInput("SearchBar", searchBar, false, searchBar.OnSearchButtonPressed);
                return;
            case Switch toggle:
                Add("Switch", null, toggle, toggle.IsEnabled, () => toggle.IsToggled = !toggle.IsToggled, toggle.IsToggled ? "(on)" : "(off)");
                return;
            case MauiCheckBox check:
                Add("CheckBox", null, check, check.IsEnabled, () => check.IsChecked = !check.IsChecked, check.IsChecked ? "(on)" : "(off)");
                return;
            case RadioButton radio:
                Add("RadioButton", radio.Content?.ToString() ?? "", radio, radio.IsEnabled, () => radio.IsChecked = true, radio.IsChecked ? "(on)" : "(off)");
                return;
            case Picker picker:
                // A Picker's line has no tap action, so no choice can be made by tapping it,
                // unlike on Android, where tapping a picker opens a list of its items to choose
                // from.
                Add("Picker", picker.Title ?? "", picker, picker.IsEnabled, null, $"= \"{Clean(picker.SelectedItem?.ToString())}\"");
                return;
            case Image image:
                if (taps.Count > 0)
                    Add("Tap", ImageName(image.Source, glyphs: true) ?? "", image, image.IsEnabled, () => Fire(image, taps));
                else if (!absorbed && ImageName(image.Source, glyphs: false) is string name)
                    Add("Image", name, image);
                return;
            case ActivityIndicator indicator:
                if (indicator.IsRunning)
                    Add("Busy", null, indicator);
                return;
            case ProgressBar progress:
                Add("Progress", null, progress, state: $"{Math.Round(progress.Progress * 100)}%");
                return;
            case WebView web:
                // A WebView gives a single line naming its address; the page is neither loaded nor
                // read here, whereas a device renders the page and shows its content.
                Add("WebView", (web.Source as UrlWebViewSource)?.Url is string url ? StableUri(url) : "", web);
                return;
            case ListView list:
                VisitListView(list);
                return;
            case CarouselView carousel:
                VisitCarousel(carousel);
                return;
            case ItemsView items:
                VisitItemsView(items);
                return;
            case Map map:
                // A map is reduced to a count of pins and one line per pin; no map tiles are
                // drawn, and tapping a pin line raises the marker click directly instead of by a
                // touch on the drawn map.
                Add("Map", null, map, state: $"({map.Pins.Count} pins)");
                foreach (var pin in map.Pins.ToList())
                {
                    var at = pin.Location == null ? "" : FormattableString.Invariant($"{pin.Location.Latitude:0.#####}, {pin.Location.Longitude:0.#####}");
                    if (string.IsNullOrWhiteSpace(pin.Label))
                        Add("Pin", at, map, map.IsEnabled, () => pin.SendMarkerClick());
                    else
                        Add("Pin", pin.Label, map, map.IsEnabled, () => pin.SendMarkerClick(), $"({at})");
                }
                return;
            case MediaElement media:
                // Only the media's source and reported state are shown; nothing is played or
                // drawn, so the state changes only when something sets it, not as playback would
                // move it on a device.
                Add("Video", media.Source?.Uri is Uri uri ? StableUri(uri.ToString()) : "", media,
                    state: $"({media.CurrentState.ToString().ToLowerInvariant()})");
                return;
            case SKLottieView lottie:
                Add("Lottie", (lottie.Source as SKFileLottieImageSource)?.File ?? "", lottie);
                return;
            case RefreshView refresh when refresh.IsRefreshing:
                Add("Refreshing", null, refresh);
                break;
        }

        if (IsCheckBoxControl(element, out var isChecked))
        {
            // Its first tappable part (the box) is what the line's tap does; other tappable
            // parts (a caption's link) keep lines of their own.
            var box = FirstTappableElement(element);
            if (box != null)
                _consumed.Add(box);
            Add("CheckBox", Texts(element, all: true), element, IsEnabled(element),
                box == null ? null : () => Fire((View)box, ActiveTaps(box)), isChecked ? "(on)" : "(off)");
            VisitChildren(element, absorbed: true);
            return;
        }
        if (taps.Count > 0 && _consumed.Contains(element))
        {
            VisitChildren(element, absorbed: true);
            return;
        }
        if (taps.Count > 0)
        {
            var texts = Texts(element);
            if (string.IsNullOrEmpty(texts))
                texts = ImageNames(element);
            var selected = SelectedState(element) ? "(selected)" : null;
            if (string.IsNullOrEmpty(texts)) // nothing to read: named after the app's control, not matched by "tap TEXT"
                Add("Tap", null, element, IsEnabled(element), () => Fire((View)element, taps), $"({ControlName(element)})" + (selected == null ? "" : " " + selected));
            else
                Add("Tap", texts, element, IsEnabled(element), () => Fire((View)element, taps), selected);
            VisitChildren(element, absorbed: true);
            return;
        }
        if (element is ContentView && element.GetType().Name.EndsWith("LoadingIndicator", StringComparison.Ordinal))
        {
            Add("Loading", null, element);
            return;
        }
        VisitChildren(element, absorbed);
    }

    void VisitChildren(Element element, bool absorbed)
    {
        foreach (var child in Children(element))
            Visit(child, absorbed);
    }

    static IEnumerable<Element> Children(Element element)
    {
        if (element is Label or ItemsView or ListView or Map)
            return Array.Empty<Element>();
        return ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().ToList();
    }

    void AddInput(string kind, InputView input, bool password, Action enter)
    {
        var text = input.Text ?? "";
        if (password)
            text = new string('*', text.Length);
        var state = $"= \"{Clean(text)}\"" + (password ? " (password)" : "") + (input.IsReadOnly ? " (read-only)" : "");
        var item = Add(kind, input.Placeholder ?? "", input, input.IsEnabled, null, state);
        // As a keyboard would: no more characters than MaxLength.
        item.Type = value => input.Text = input.MaxLength >= 0 && value.Length > input.MaxLength ? value[..input.MaxLength] : value;
        item.Enter = enter;
    }

    void VisitListView(ListView list)
    {
        VisitHeader(list.Header, list.HeaderTemplate);
        var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
        if (list.IsGroupingEnabled)
        {
            for (var g = 0; g < templated.Count; g++)
            {
                var group = templated.GetGroup(g);
                var header = group.HeaderContent;
                if (header != null)
                    Add("Group", CellText(header), header);
                var items = group.ListProxy;
                for (var i = 0; i < items.Count; i++)
                    VisitRow(list, group, g, i, items[i]);
            }
        }
        else
        {
            var items = templated.ListProxy;
            for (var i = 0; i < items.Count; i++)
                VisitRow(list, templated, 0, i, items[i]);
        }
        VisitHeader(list.Footer, list.FooterTemplate);
    }

    void VisitRow(ListView list, ITemplatedItemsList<Cell> templated, int group, int index, object item)
    {
        var cell = (Cell)ItemView(list, item, () =>
        {
            var made = list.CachingStrategy == ListViewCachingStrategy.RetainElement ? templated[index] : templated.ActivateContent(index, item);
            made.SendAppearing();
            return made;
        });
        var view = (cell as ViewCell)?.View;
        if (view is { IsVisible: false })
            return;
        var enabled = list.IsEnabled && cell.IsEnabled;
        if (view != null && ActiveTaps(view).Count > 0)
        {
            Visit(view, absorbed: false);
            return;
        }
        var selected = list.SelectionMode != ListViewSelectionMode.None && list.SelectedItem != null && Equals(list.SelectedItem, item);
        Add("Row", CellText(cell), cell, enabled, () => list.NotifyRowTapped(group, index, cell), selected ? "(selected)" : null);
        if (cell is SwitchCell switchCell)
            Add("Switch", null, cell, enabled, () => switchCell.On = !switchCell.On, switchCell.On ? "(on)" : "(off)");
        if (view != null)
            VisitChildren(view, absorbed: true);
    }

    static string CellText(Cell cell) => cell switch
    {
        ViewCell viewCell => viewCell.View == null ? "" : Texts(viewCell.View, all: true),
        TextCell textCell => Join(textCell.Text, textCell.Detail),
        SwitchCell switchCell => switchCell.Text,
        EntryCell entryCell => Join(entryCell.Label, entryCell.Text),
        _ => cell.ToString(),
    };

    void VisitHeader(object header, DataTemplate template)
    {
        if (header is View view)
            Visit(view, absorbed: false);
        else if (header is string text && !string.IsNullOrWhiteSpace(text))
            Add("Label", text, null);
    }

    /// <summary>CollectionView and the like: every item made from the template, tap = select.</summary>
    void VisitItemsView(ItemsView itemsView)
    {
        if (itemsView is StructuredItemsView structured)
            VisitHeader(structured.Header, structured.HeaderTemplate);
        var items = ItemsOf(itemsView.ItemsSource);
        if (items.Count == 0)
            VisitEmptyView(itemsView);
        var selectable = itemsView as SelectableItemsView;
        // Every item in ItemsSource gets a view and its lines, whatever the scroll position,
        // whereas an Android CollectionView realizes views only for the rows scrolled into view.
        foreach (var item in items)
        {
            var view = (View)ItemView(itemsView, item, () => MakeItemView(itemsView, item));
            if (!view.IsVisible)
                continue;
            if (selectable == null || selectable.SelectionMode == SelectionMode.None || ActiveTaps(view).Count > 0)
            {
                Visit(view, absorbed: false);
                continue;
            }
            var selected = selectable.SelectionMode == SelectionMode.Single
                ? Equals(selectable.SelectedItem, item)
                : selectable.SelectedItems?.Contains(item) == true;
            Add("Row", Texts(view, all: true), view, itemsView.IsEnabled, () =>
            {
                if (selectable.SelectionMode == SelectionMode.Single)
                    selectable.SelectedItem = item;
                else if (selectable.SelectedItems.Contains(item))
                    selectable.SelectedItems.Remove(item);
                else
                    selectable.SelectedItems.Add(item);
            }, selected ? "(selected)" : null);
            VisitChildren(view, absorbed: true);
        }
        if (itemsView is StructuredItemsView structuredFooter)
            VisitHeader(structuredFooter.Footer, structuredFooter.FooterTemplate);
    }

    void VisitEmptyView(ItemsView itemsView)
    {
        if (itemsView.EmptyView is View emptyView)
            Visit(emptyView, absorbed: false);
        else if (itemsView.EmptyView is string text)
            Add("Label", text, itemsView);
    }

    /// <summary>
    /// A carousel shows its current item; the others are one line each, tapped to scroll to them.
    /// </summary>
    void VisitCarousel(CarouselView carousel)
    {
        var items = ItemsOf(carousel.ItemsSource);
        if (items.Count == 0)
        {
            VisitEmptyView(carousel);
            return;
        }
        // A Position outside the items is clamped for display, e.g. Position 7 with 3 items shows
        // item 3 as current; only that item's inner controls are listed, and the other items are
        // one line each rather than partly peeking views.
        var current = Math.Clamp(carousel.Position, 0, items.Count - 1);
        for (var i = 0; i < items.Count; i++)
        {
            var index = i;
            var item = items[i];
            var view = (View)ItemView(carousel, item, () => MakeItemView(carousel, item));
            var position = $"({i + 1}/{items.Count}{(i == current ? ", current" : "")})";
            if (i == current)
            {
                Add("Item", Texts(view, all: true), view, carousel.IsEnabled, FirstTappable(view), position);
                VisitChildren(view, absorbed: true);
            }
            else
                Add("Item", Texts(view, all: true), view, carousel.IsEnabled, () => ScrollCarousel(carousel, index), position);
        }
    }

    public static void ScrollCarousel(CarouselView carousel, int index)
    {
        var items = ItemsOf(carousel.ItemsSource);
        if (items.Count == 0)
            return;
        // Scrolling jumps straight to the target with no animation and no intermediate positions;
        // with Loop set, -1 with 3 items wraps to index 2, otherwise it is clamped to 0.
        index = carousel.Loop ? ((index % items.Count) + items.Count) % items.Count : Math.Clamp(index, 0, items.Count - 1);
        carousel.Position = index;
        carousel.CurrentItem = items[index];
    }

    public static List<object> ItemsOf(IEnumerable source) => source == null ? new List<object>() : source.Cast<object>().ToList();

    /// <summary>The view made for an item, kept while the item stays in the list.</summary>
    static BindableObject ItemView(Element owner, object item, Func<BindableObject> make)
    {
        var views = ItemViews.GetOrCreateValue(owner);
        if (views.Count > 0)
        {
            var current = new HashSet<object>(ItemsOfOwner(owner), ReferenceEqualityComparer.Instance);
            foreach (var stale in views.Keys.Where(k => !current.Contains(k)).ToList())
            {
                // A view made for an item that is no longer in the source is detached from its
                // owner here; ListView rows are left attached because their cells come from the
                // ListView's own templated items.
                if (views[stale] is Element staleElement && staleElement.Parent == owner && owner is not ListView)
                    owner.RemoveLogicalChild(staleElement);
                views.Remove(stale);
            }
        }
        var key = item ?? NullItem;
        if (!views.TryGetValue(key, out var view))
            views[key] = view = make();
        return view;
    }

    static readonly object NullItem = new();

    static IEnumerable<object> ItemsOfOwner(Element owner) => owner switch
    {
        ListView list when list.IsGroupingEnabled => ItemsOf(list.ItemsSource).SelectMany(g => ItemsOf(g as IEnumerable)),
        ListView list => ItemsOf(list.ItemsSource),
        ItemsView items => ItemsOf(items.ItemsSource),
        _ => Array.Empty<object>(),
    };

    static View MakeItemView(ItemsView itemsView, object item)
    {
        var template = itemsView.ItemTemplate;
        if (template is DataTemplateSelector selector)
            template = selector.SelectTemplate(item, itemsView);
        var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
        view.BindingContext = item;
        itemsView.AddLogicalChild(view);
        return view;
    }

    /// <summary>
    /// The texts a person reads in an element: for a tappable element not counting the elements
    /// inside it that take taps of their own (they get lines of their own); for a row or a
    /// carousel item, all of them.
    /// </summary>
    static string Texts(Element root, bool all = false)
    {
        var texts = new List<string>();
        void Collect(Element element, bool isRoot)
        {
            if (element is VisualElement { IsVisible: false })
                return;
            if (!isRoot && !all && (IsInteractive(element) || ActiveTaps(element).Count > 0))
                return;
            switch (element)
            {
                case Label label:
                    texts.Add(LabelText(label));
                    return;
                case Button button when all:
                    texts.Add(button.Text);
                    return;
                case Image image:
                    if (ImageName(image.Source, glyphs: false) is string name)
                        texts.Add($"[{name}]");
                    return;
                case ListView or ItemsView:
                    return;
            }
            foreach (var child in Children(element))
                Collect(child, false);
        }
        Collect(root, true);
        return string.Join(" | ", texts.Select(Clean).Where(t => t.Length > 0));
    }

    static string ImageNames(Element root)
    {
        var names = new List<string>();
        void Collect(Element element)
        {
            if (element is VisualElement { IsVisible: false })
                return;
            if (element is Image image && ImageName(image.Source, glyphs: true) is string name)
                names.Add(name);
            foreach (var child in Children(element))
                Collect(child);
        }
        Collect(root);
        return string.Join(" | ", names);
    }

    /// <summary>A tappable element without text or image: the app's control it belongs to.</summary>
    static string ControlName(Element element)
    {
        for (var e = element; e != null && e is not Page; e = e.Parent)
            if (!IsMauiType(e))
                return e.GetType().Name;
        return element.GetType().Name;
    }

    static bool IsInteractive(Element element) =>
        element is Button or ImageButton or InputView or Switch or MauiCheckBox or RadioButton or Picker
            or ListView or ItemsView or Map or MediaElement || IsCheckBoxControl(element, out _);

    /// <summary>A control of the app's own with an IsChecked switch (e.g. its CheckBox).</summary>
    static bool IsCheckBoxControl(Element element, out bool isChecked)
    {
        isChecked = false;
        if (element is not ContentView || IsMauiType(element))
            return false;
        if (element.GetType().GetProperty("IsChecked") is { PropertyType: var type } property && type == typeof(bool))
        {
            isChecked = (bool)property.GetValue(element);
            return true;
        }
        return false;
    }

    static bool IsMauiType(object o) => o.GetType().Assembly == typeof(View).Assembly;

    /// <summary>
    /// Whether a tappable element shows as selected: the element, its item (a row's or tab's
    /// binding context) or the control of the app's own around it has Selected/IsSelected set.
    /// </summary>
    static bool SelectedState(Element element)
    {
        for (var e = element; e != null && e is not Page; e = e.Parent)
        {
            if (!IsMauiType(e) && BoolProperty(e, out var own))
                return own;
            if (e.BindingContext != null && e.BindingContext != e.Parent?.BindingContext && BoolProperty(e.BindingContext, out var item))
                return item;
            if (e is ContentView && !IsMauiType(e))
                break;
        }
        return false;
    }

    static bool BoolProperty(object o, out bool value)
    {
        value = false;
        var property = o.GetType().GetProperty("Selected") ?? o.GetType().GetProperty("IsSelected");
        if (property?.PropertyType != typeof(bool) || property.GetIndexParameters().Length > 0)
            return false;
        value = (bool)property.GetValue(o);
        return true;
    }

    static bool IsEnabled(Element element) => element is not VisualElement visual || visual.IsEnabled;

    /// <summary>Tap recognizers that do something: a command or a Tapped handler.</summary>
    static List<TapGestureRecognizer> ActiveTaps(Element element)
    {
        if (element is not View view || view.GestureRecognizers.Count == 0)
            return new List<TapGestureRecognizer>();
        var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>()
            .Where(t => t.Command != null || TappedField?.GetValue(t) != null)
            .ToList();
        var single = taps.Where(t => t.NumberOfTapsRequired <= 1).ToList();
        return single.Count > 0 ? single : taps;
    }

    static void Fire(View view, List<TapGestureRecognizer> taps)
    {
        // Each recognizer is fired through its non-public SendTapped method with no touch
        // position, so handlers that read the tap point get none, unlike a real touch on a device.
        foreach (var tap in taps)
            SendTappedMethod.Invoke(tap, new object[] { view, null });
    }

    /// <summary>The first element in a subtree that takes a tap, as a tap action; null if none.</summary>
    static Action FirstTappable(Element root) =>
        FirstTappableElement(root) is Element element ? () => Fire((View)element, ActiveTaps(element)) : null;

    static Element FirstTappableElement(Element root)
    {
        if (root is VisualElement { IsVisible: false })
            return null;
        if (ActiveTaps(root).Count > 0)
            return root;
        foreach (var child in Children(root))
            if (FirstTappableElement(child) is Element element)
                return element;
        return null;
    }

    static string LabelText(Label label)
    {
        var text = label.FormattedText is FormattedString formatted
            ? string.Concat(formatted.Spans.Select(s => s.Text))
            : label.Text;
        if (label.TextType == TextType.Html && text != null)
            text = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(text, @"<br\s*/?>|</p>", " "), "<[^>]+>", ""));
        return text ?? "";
    }

    static readonly Dictionary<string, string> Glyphs = new()
    {
        ["\uf00d"] = "close", ["\uf00c"] = "check", ["\uf023"] = "lock", ["\uf141"] = "more",
        ["\uf0e0"] = "envelope", ["\uf061"] = "arrow-right", ["\uf060"] = "arrow-left",
        ["\uf007"] = "user", ["\uf144"] = "play",
    };

    /// <summary>An image's name: its file (without folders), or for an icon font glyph a word.</summary>
    static string ImageName(ImageSource source, bool glyphs) => source switch
    {
        FileImageSource file when !string.IsNullOrEmpty(file.File) => Path.GetFileName(file.File),
        UriImageSource uri when uri.Uri != null => Path.GetFileName(uri.Uri.AbsolutePath),
        FontImageSource font when glyphs && font.Glyph != null =>
            Glyphs.TryGetValue(font.Glyph.ToLowerInvariant(), out var word) ? word : "icon-" + string.Concat(font.Glyph.Select(c => ((int)c).ToString("x4"))),
        StreamImageSource => "(image)",
        _ => null,
    };

    /// <summary>Loopback addresses carry a port that changes from run to run: only the path is shown.</summary>
    static string StableUri(string text)
    {
        if (Uri.TryCreate(text, UriKind.Absolute, out var uri) && uri.IsLoopback && uri.Scheme.StartsWith("http"))
            return uri.PathAndQuery;
        return text;
    }

    static string Join(params string[] parts) => string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));

    static string Clean(string text) => text == null ? "" : Regex.Replace(text, @"\s+", " ").Trim();

    /// <summary>
    /// What a platform does for a screen it shows: a navigation page gets its handler (so its
    /// pushes and pops raise the pages' lifecycle events), and a carousel starts at its first
    /// item (position and current item). True when something changed.
    /// </summary>
    public static bool PlatformPass(AppHost host)
    {
        var changed = false;
        var window = host.Window;
        if (window == null)
            return false;
        var roots = new List<Element>();
        if (window.Page != null)
            roots.Add(window.Page);
        roots.AddRange(window.Navigation.ModalStack);
        roots.AddRange(MopupService.Instance.PopupStack);
        void Walk(Element element)
        {
            switch (element)
            {
                case NavigationPage nav:
                    // The handler is attached only when this pass runs, so pushes and pops raise
                    // lifecycle events only after a pass has seen the navigation page, not from
                    // the moment it is shown as a platform would.
                    changed |= host.Attach(nav);
                    if (nav.CurrentPage != null)
                        Walk(nav.CurrentPage);
                    return;
                case TabbedPage tabs:
                    foreach (var child in tabs.Children)
                        Walk(child);
                    return;
                case FlyoutPage flyout:
                    if (flyout.Flyout != null)
                        Walk(flyout.Flyout);
                    if (flyout.Detail != null)
                        Walk(flyout.Detail);
                    return;
                case CarouselView carousel:
                    var items = ItemsOf(carousel.ItemsSource);
                    if (items.Count > 0 && (carousel.CurrentItem == null || !items.Contains(carousel.CurrentItem)))
                    {
                        // A carousel whose current item is missing or no longer in its items is
                        // set to the item at its Position, which ScrollCarousel clamps or wraps.
                        ScrollCarousel(carousel, carousel.Position);
                        changed = true;
                    }
                    return;
            }
            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().ToList())
                Walk(child);
        }
        foreach (var root in roots)
            Walk(root);
        return changed;
    }
}
