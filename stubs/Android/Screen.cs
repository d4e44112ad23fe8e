// Stand-in for the phone's display and touch: prints the visible page (popup over modal over
// page, or the flyout menu when open) one numbered line per element a person sees or touches,
// lays the page out so SizeChanged handlers run, and turns typed commands into touches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Stub
{
    public class ScreenLine
    {
        public string Text;
        public Element Element;
        public Action Tap;
        public object Item;
        public int Index;
        public override string ToString() => Text;
    }

    public class Screen
    {
        /// <summary>
        /// The display is always 360 by 640, whereas on a real device pages are laid out at the
        /// device's own screen size.
        /// </summary>
        public const double Width = 360, Height = 640;
        readonly Phone phone;
        Page shown;
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> realised = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        Timer watcher;
        string lastText;
        public List<ScreenLine> Lines { get; private set; } = new List<ScreenLine>();
        public event Action<string> Redrawn;

        public Screen(Phone phone)
        {
            this.phone = phone;
            watcher = new Timer(_ => Changed(), null, 250, 250);
        }

        /// <summary>Redraws on the main thread; prints when what is shown has changed.</summary>
        public void Changed() => phone.Loop.Invoke(() =>
        {
            if (phone.AppClosed) return;
            Lines = Render();
            var text = string.Join("\n", Lines.Select((l, i) => $"{i + 1,3}  {l.Text}"));
            if (text != lastText)
            {
                lastText = text;
                Redrawn?.Invoke(text);
            }
        });

        public string Text => lastText ?? "";

        /// <summary>
        /// Sizes come from a fixed rule, not from fonts or images, unlike the platform's renderers,
        /// which measure the drawn content. Each character counts 8 units and each row 20. For
        /// example, a 30-character label in a space 100 wide gets width min(100, max(40, 240)) =
        /// 100 and ceil(240 / 100) = 3 rows, so it is 60 high. Images and image buttons are always
        /// 48 by 48.
        /// </summary>
        public static SizeRequest Measure(VisualElement view, double widthConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Entry)?.Placeholder;
            double width = Math.Min(double.IsInfinity(widthConstraint) ? Width : widthConstraint, Math.Max(40, (text?.Length ?? 4) * 8));
            int rows = text == null ? 1 : Math.Max(1, (int)Math.Ceiling(text.Length * 8 / Math.Max(width, 1)));
            if (view is Image || view is ImageButton) return new SizeRequest(new Size(48, 48));
            return new SizeRequest(new Size(width, 20 * rows));
        }

        /// <summary>The page a person sees: the top popup, else the top modal, else the main page
        /// (the flyout menu when it is open).</summary>
        Page Visible()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0) return popups[popups.Count - 1];
            var main = phone.App?.MainPage;
            if (main == null) return null;
            var modal = main.Navigation.ModalStack;
            return Inner(modal.Count > 0 ? modal[modal.Count - 1] : main);
        }

        static Page Inner(Page page)
        {
            while (true)
            {
                if (page is MasterDetailPage md) page = md.IsPresented ? md.Master : md.Detail;
                else if (page is NavigationPage nav) page = nav.CurrentPage;
                else return page;
            }
        }

        List<ScreenLine> Render()
        {
            var lines = new List<ScreenLine>();
            void Add(string text, Element element = null, Action tap = null) => lines.Add(new ScreenLine { Text = text, Element = element, Tap = tap });

            if (phone.SystemScreen == "wifi")
            {
                Add("== Android: configurações de Wi-Fi ==  (wifi <rede> <senha> | desconectar | voltar)");
                foreach (var n in phone.Networks)
                    Add($"rede {n.Ssid} ({n.Level} dBm){(n.Ssid == phone.JoinedSsid ? "  conectado" : "")}");
                return lines;
            }
            if (phone.SystemScreen == "location")
            {
                Add("== Android: localização ==  (voltar)");
                Add(phone.LocationOn ? "[Desativar localização]" : "[Ativar localização]", null, () => phone.LocationOn = !phone.LocationOn);
                return lines;
            }
            if (phone.SystemScreen != null)
            {
                Add(phone.SystemScreen == "browser" ? "== Android: navegador ==  (voltar)" : "== Android: compartilhar ==  (voltar)");
                foreach (var l in phone.SystemScreenText.Split('\n')) Add(l);
                return lines;
            }
            if (phone.PermissionPrompt != null)
            {
                Add("== Permitir que o aplicativo acesse a localização deste dispositivo? ==");
                Add("[Permitir]", null, () => phone.AnswerPermission(true));
                Add("[Negar]", null, () => phone.AnswerPermission(false));
                return lines;
            }
            if (phone.Alert != null)
            {
                var a = phone.Alert;
                Add($"== {a.Title} ==");
                Add(a.Message);
                if (a.Accept != null) Add($"[{a.Accept}]", null, () => phone.AnswerAlert(true));
                if (a.Cancel != null) Add($"[{a.Cancel}]", null, () => phone.AnswerAlert(false));
                return lines;
            }

            // As the platform's renderers do, every element on the screen is marked platform-enabled,
            // which lets it measure itself and send its pending alerts.
            if (phone.App?.MainPage != null)
            {
                Enable(phone.App.MainPage);
                foreach (var modal in phone.App.MainPage.Navigation.ModalStack) Enable(modal);
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack) Enable(popup);

            var page = Visible();
            if (page != shown)
            {
                var old = shown;
                shown = page;
                if (old != null && !(old is PopupPage)) old.SendDisappearing();
                if (page != null && !(page is PopupPage)) page.SendAppearing();
            }
            if (page == null) return lines;
            if (page.Bounds.Width != Width) page.Layout(new Rectangle(0, 0, Width, Height));

            Add(page is PopupPage ? "== janela ==  (fora: tocar fora da janela)" : $"== {page.GetType().Name} ==  (menu | voltar)");
            var title = NavigationPage.GetTitleView(page);
            if (title != null && page.Parent is NavigationPage) Walk(title, lines);
            if (page is ContentPage content && content.Content != null) Walk(content.Content, lines);
            lock (phone.Toasts)
            {
                phone.Toasts.RemoveAll(t => t.Until <= DateTime.UtcNow);
                // Every toast that has not yet expired stays listed, and the last two are shown
                // together, unlike Android, which queues toasts and shows one at a time.
                foreach (var t in phone.Toasts.Skip(Math.Max(0, phone.Toasts.Count - 2))) Add("(toast) " + t.Text);
            }
            return lines;
        }

        void Walk(View view, List<ScreenLine> lines)
        {
            if (view == null || !view.IsVisible) return;
            void Add(string text, Action tap = null) => lines.Add(new ScreenLine { Text = text, Element = view, Tap = tap });
            switch (view)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrWhiteSpace(text)) Add(text.Trim());
                    return;
                case Button button:
                    var caption = button.Text;
                    if (string.IsNullOrEmpty(caption) && button.Parent is Grid grid)
                        caption = grid.Children.OfType<Label>().FirstOrDefault(l => Grid.GetRow(l) == Grid.GetRow(button) && Grid.GetColumn(l) == Grid.GetColumn(button))?.Text;
                    if (string.IsNullOrEmpty(caption)) caption = "imagem " + (button.ImageSource as FileImageSource)?.File;
                    Add($"[{caption}]{(button.Rotation != 0 ? " (girando)" : "")}{(button.IsEnabled ? "" : " (desativado)")}", button.IsEnabled ? () => button.SendClicked() : (Action)null);
                    return;
                case ImageButton imageButton:
                    Add($"[imagem {(imageButton.Source as FileImageSource)?.File}]", () => imageButton.SendClicked());
                    return;
                case Image image:
                    Add($"<imagem {(image.Source as FileImageSource)?.File}>");
                    return;
                case Entry entry:
                    Add($"campo: {(string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.Text)}{(entry.IsEnabled ? "" : " (desativado)")}");
                    return;
                case CheckBox box:
                    Add(box.IsChecked ? "[x] caixa" : "[ ] caixa", () => box.IsChecked = !box.IsChecked);
                    return;
                case Switch sw:
                    Add(sw.IsToggled ? "(ligado) chave" : "(desligado) chave", () => sw.IsToggled = !sw.IsToggled);
                    return;
                case Slider slider:
                    Add($"deslizante: {slider.Value:0} ({slider.Minimum:0}–{slider.Maximum:0})");
                    return;
                case Picker picker:
                    Add($"lista: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : picker.Title)}");
                    return;
                case TimePicker time:
                    Add($"hora: {time.Time:hh\\:mm}");
                    return;
                case ProgressBar bar:
                    Add($"progresso: {bar.Progress * 100:0}%");
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning) Add("(carregando...)");
                    return;
                case ListView list:
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var cell = cells[i];
                        int index = i;
                        int first = lines.Count;
                        if (cell is ViewCell viewCell) { Lay(viewCell.View); Walk(viewCell.View, lines); }
                        else if (cell is TextCell textCell) lines.Add(new ScreenLine { Text = textCell.Text });
                        if (lines.Count == first) lines.Add(new ScreenLine { Text = "" });
                        lines[first].Text = $"item {i + 1}: " + lines[first].Text;
                        for (int j = first; j < lines.Count; j++)
                            if (lines[j].Tap == null) { lines[j].Tap = () => list.NotifyRowTapped(index, cell); lines[j].Item = cell.BindingContext; }
                    }
                    return;
                case ItemsView items:
                    Items(items, lines);
                    return;
                case ScrollView scroll:
                    Walk(scroll.Content, lines);
                    return;
                case ContentView contentView:
                    Walk(contentView.Content, lines);
                    return;
                case Layout<View> layout:
                    foreach (var child in layout.Children.ToList()) Walk(child, lines);
                    return;
            }
        }

        /// <summary>Realises list and carousel items from their templates, each once per item; a
        /// carousel shows the item at its position.</summary>
        void Items(ItemsView items, List<ScreenLine> lines)
        {
            // Every item in ItemsSource gets its own view. That view is kept as long as the
            // ItemsView lives and is never reused for another item, unlike Android's RecyclerView,
            // which realises only the items near the screen and recycles their views. Because the
            // views are keyed by the item itself, items that compare equal share one view.
            if (!realised.TryGetValue(items, out var views))
            {
                views = new Dictionary<object, View>();
                realised.Add(items, views);
                // A scroll request jumps straight to the item and raises one Scrolled event, with
                // that index as the first, centre and last visible item. A real animated scroll
                // raises the event several times as the list moves.
                items.ScrollToRequested += (s, e) =>
                {
                    if (items is CarouselView c) c.Position = e.Index;
                    items.SendScrolled(new ItemsViewScrolledEventArgs { CenterItemIndex = e.Index, FirstVisibleItemIndex = e.Index, LastVisibleItemIndex = e.Index });
                };
            }
            var source = (items.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            var carousel = items as CarouselView;
            for (int i = 0; i < source.Count; i++)
            {
                var item = source[i];
                if (!views.TryGetValue(item, out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                    view = (View)template.CreateContent();
                    view.BindingContext = item;
                    views[item] = view;
                }
                // A carousel keeps its other cards realised but shows only the current one.
                Lay(view);
                if (carousel != null && i != Math.Max(0, Math.Min(carousel.Position, source.Count - 1))) continue;
                int first = lines.Count;
                Walk(view, lines);
                if (lines.Count == first) lines.Add(new ScreenLine { Text = "" });
                lines[first].Text = $"{(carousel != null ? $"cartão {i + 1}/{source.Count}" : $"item {i + 1}")}: " + lines[first].Text;
                for (int j = first; j < lines.Count; j++) { lines[j].Item = item; lines[j].Index = i; }
            }
        }

        static readonly System.Reflection.PropertyInfo platformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        static void Enable(Element element)
        {
            if (element is VisualElement visual && !(bool)platformEnabled.GetValue(visual)) platformEnabled.SetValue(visual, true);
            if (element is Page page && NavigationPage.GetTitleView(page) is View title) Enable(title);
            foreach (var child in ((IElementController)element).LogicalChildren) Enable(child);
        }

        /// <summary>
        /// Item views are measured with unlimited height and laid out at the full screen width,
        /// whatever the items layout is, whereas a real grid layout with two spans, for instance,
        /// gives each item half the width.
        /// </summary>
        static void Lay(View view)
        {
            if (view != null) Enable(view);
            if (view == null || view.Bounds.Width == Width) return;
            var size = view.Measure(Width, double.PositiveInfinity, MeasureFlags.IncludeMargins);
            view.Layout(new Rectangle(0, 0, Width, Math.Max(size.Request.Height, 1)));
        }

        // ---- Touches: each runs on the main thread. ----

        public ScreenLine Line(int number) => number >= 1 && number <= Lines.Count ? Lines[number - 1] : null;

        public ScreenLine Find(string text) => Lines.FirstOrDefault(l => l.Text.Contains(text));

        public string Do(string command)
        {
            var parts = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            string error = null;
            phone.OnMain(() => error = Run(parts));
            Changed();
            return error;
        }

        string Run(string[] p)
        {
            // A line is named by its number, or by a word it shows (the first line holding it that
            // can take the touch).
            ScreenLine Target()
            {
                if (p.Length < 2) return null;
                if (int.TryParse(p[1], out var n)) return Line(n);
                // "palavra#2" names the second such line.
                var word = p[1].Replace('_', ' ');
                int k = 1, hash = word.LastIndexOf('#');
                if (hash > 0 && int.TryParse(word.Substring(hash + 1), out k)) word = word.Substring(0, hash); else k = 1;
                var found = Lines.Where(l => l.Text.Contains(word, StringComparison.OrdinalIgnoreCase) || l.Text.Contains(p[1].Split('#')[0], StringComparison.OrdinalIgnoreCase)).ToList();
                var touchable = found.Where(l => p[0] == "tocar" ? l.Tap != null : l.Element != null && !(l.Element is Label)).ToList();
                var list = touchable.Count > 0 ? touchable : found;
                return k >= 1 && k <= list.Count ? list[k - 1] : null;
            }
            string Rest() => p.Length > 2 ? p[2] : "";
            var line = Target();
            switch (p[0])
            {
                case "tocar":
                    if (line?.Tap == null) return "nada para tocar nessa linha";
                    line.Tap();
                    return null;
                case "digitar":
                    if (!(line?.Element is Entry entry)) return "essa linha não é um campo";
                    entry.Text = Rest();
                    return null;
                case "escolher":
                    if (!(line?.Element is Picker picker) || !int.TryParse(Rest(), out var index)) return "use: escolher <linha> <número da opção, de 1>";
                    picker.SelectedIndex = index - 1;
                    return null;
                case "hora":
                    if (!(line?.Element is TimePicker time) || !TimeSpan.TryParse(Rest(), out var t)) return "use: hora <linha> HH:mm";
                    time.Time = t;
                    // The picker's width follows the time it shows, so it is laid out anew.
                    var bounds = time.Bounds;
                    time.Layout(new Rectangle(bounds.X, bounds.Y, bounds.Width + 1, bounds.Height));
                    time.Layout(bounds);
                    return null;
                case "deslizar":
                    if (!(line?.Element is Slider slider) || !double.TryParse(Rest(), out var v)) return "use: deslizar <linha> <valor>";
                    slider.Value = v;
                    return null;
                case "cartao":
                    var carousel = Lines.Select(l => l.Element).OfType<View>().Select(FindCarousel).FirstOrDefault(c => c != null);
                    if (carousel == null || p.Length < 2 || !int.TryParse(p[1], out var card)) return "use: cartao <número do cartão>";
                    carousel.Position = card - 1;
                    carousel.SendScrolled(new ItemsViewScrolledEventArgs { CenterItemIndex = card - 1, FirstVisibleItemIndex = card - 1, LastVisibleItemIndex = card - 1 });
                    return null;
                case "fora":
                    if (PopupNavigation.Instance.PopupStack.LastOrDefault() is PopupPage popup) popup.SendBackgroundClick();
                    return null;
                case "menu":
                    if (phone.App?.MainPage is MasterDetailPage md) md.IsPresented = !md.IsPresented;
                    return null;
                case "voltar":
                    Back();
                    return null;
                case "wifi":
                    if (phone.SystemScreen != "wifi") return "abra as configurações de Wi-Fi primeiro";
                    if (p.Length < 2 || !phone.Join(p[1], Rest())) phone.Print("Wi-Fi: não foi possível conectar (senha incorreta ou rede fora de alcance)");
                    return null;
                case "desconectar":
                    phone.Leave();
                    return null;
                case "localizacao":
                    phone.LocationOn = p.Length > 1 && p[1] == "on";
                    return null;
                case "fundo":
                    phone.SendToBackground();
                    return null;
                case "abrir":
                    phone.BringToFront();
                    return null;
                default:
                    return "comando desconhecido";
            }
        }

        CarouselView FindCarousel(View view)
        {
            for (Element e = view; e != null; e = e.Parent) if (e is CarouselView c) return c;
            foreach (var pair in EnumerateRealised()) if (pair.Value.Contains(view)) return pair.Key as CarouselView;
            return null;
        }

        IEnumerable<KeyValuePair<ItemsView, List<View>>> EnumerateRealised()
        {
            foreach (var pair in realised)
            {
                var all = new List<View>();
                foreach (var root in pair.Value.Values) Collect(root, all);
                yield return new KeyValuePair<ItemsView, List<View>>(pair.Key, all);
            }
        }

        static void Collect(Element element, List<View> all)
        {
            if (element is View v) all.Add(v);
            foreach (var child in ((IElementController)element).LogicalChildren) Collect(child, all);
        }

        /// <summary>Android's back key.</summary>
        void Back()
        {
            if (phone.SystemScreen != null) { phone.CloseSystemScreen(); return; }
            if (phone.PermissionPrompt != null) { phone.AnswerPermission(false); return; }
            if (phone.Alert != null) { phone.AnswerAlert(false); return; }
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed()) _ = PopupNavigation.Instance.PopAsync();
                return;
            }
            var main = phone.App?.MainPage;
            if (main == null) return;
            if (main is MasterDetailPage md && md.IsPresented) { md.IsPresented = false; return; }
            var modal = main.Navigation.ModalStack;
            if (modal.Count > 0)
            {
                if (!modal[modal.Count - 1].SendBackButtonPressed()) _ = main.Navigation.PopModalAsync();
                return;
            }
            // A back press that the app does not handle only sends the app to the background,
            // unlike Android 9, which finishes the activity.
            if (!main.SendBackButtonPressed()) phone.SendToBackground();
        }
    }
}
