// Stand-in for what Forms' Android renderers put on the display: the page in front as numbered text (alerts, popups,
// flyout over it), taps and typing, Appearing/Disappearing, web views loading, and the head's page/cell renderers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Host;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Internals;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>A dialog over the app: alert, action sheet or picker list, answered by number (back cancels).</summary>
    sealed class Dialog
    {
        public Element Owner;
        public string Head, Message;
        public List<string> Answers = new List<string>();
        public Action<int> Answer; // index, or -1 when cancelled
    }

    static class Dialogs
    {
        static readonly object sKey = new object();
        public static readonly List<Dialog> Open = new List<Dialog>();

        /// <summary>Forms sends DisplayAlert/DisplayActionSheet through MessagingCenter; the platform shows them.</summary>
        public static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(sKey, "Xamarin.SendAlert", (page, a) =>
            {
                var d = new Dialog { Owner = page, Head = "alert: " + a.Title, Message = a.Message };
                if (a.Accept != null) d.Answers.Add(a.Accept);
                if (a.Cancel != null) d.Answers.Add(a.Cancel);
                d.Answer = i => a.SetResult(i == 0 && a.Accept != null);
                Show(d);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(sKey, "Xamarin.ShowActionSheet", (page, a) =>
            {
                var d = new Dialog { Owner = page, Head = "choose: " + a.Title };
                d.Answers.AddRange(a.Buttons?.Where(b => b != null) ?? new string[0]);
                if (a.Destruction != null) d.Answers.Add(a.Destruction);
                if (a.Cancel != null) d.Answers.Add(a.Cancel);
                d.Answer = i => a.SetResult(i < 0 ? null : d.Answers[i]);
                Show(d);
            });
        }

        public static void Show(Dialog d) { lock (Open) Open.Add(d); }
        public static void Clear() { lock (Open) Open.Clear(); }

        public static Dialog Top(Application app)
        {
            lock (Open) return Open.LastOrDefault(d => AppOf(d.Owner) == app || AppOf(d.Owner) == null);
        }

        public static void Close(Dialog d, int answer)
        {
            lock (Open) if (!Open.Remove(d)) return;
            d.Answer(answer);
        }

        public static Application AppOf(Element e)
        {
            while (e != null && !(e is Application)) e = e.Parent;
            return (Application)e;
        }
    }

    sealed class TextScreen : IScreen
    {
        sealed class Item
        {
            public string Text;
            public Action Tap;
            public Action<string> Type;
        }

        sealed class Web
        {
            public string Key, State;
        }

        static readonly HttpClient sHttp = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly global::Android.App.Activity mActivity;
        readonly Application mApp;
        readonly ConditionalWeakTable<Page, PageRenderer> mPageRenderers = new ConditionalWeakTable<Page, PageRenderer>();
        readonly ConditionalWeakTable<Cell, object> mCells = new ConditionalWeakTable<Cell, object>();
        readonly ConditionalWeakTable<WebView, Web> mWebs = new ConditionalWeakTable<WebView, Web>();
        List<Page> mShown = new List<Page>();
        List<Item> mItems = new List<Item>();
        StringBuilder mText;
        List<Page> mAttachedPages = new List<Page>();
        bool mAttached, mVisible = true;

        public TextScreen(global::Android.App.Activity activity, Application app) { mActivity = activity; mApp = app; }

        // ---- lifecycle of the window --------------------------------------------------------------

        public void Attach() { mAttached = true; Sync(); }

        public void Detach()
        {
            mAttached = false;
            Sync();
        }

        /// <summary>The activity's window shows or hides: every attached page view hears of it.</summary>
        public void WindowVisible(bool visible)
        {
            mVisible = visible;
            foreach (var p in mAttachedPages)
                if (mPageRenderers.TryGetValue(p, out var r)) r.SetWindowVisibility(visible ? ViewStates.Visible : ViewStates.Gone);
        }

        static Page Leaf(Page p)
        {
            while (true)
            {
                var next = p is FlyoutPage f ? f.Detail : p is IPageContainer<Page> c ? c.CurrentPage : null;
                if (next == null) return p;
                p = next;
            }
        }

        Page Root()
        {
            var main = mApp.MainPage;
            if (main == null) return null;
            var modals = main.Navigation.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : main;
        }

        /// <summary>Pages that are on the display (the flyout's too, as its drawer is laid out with the detail).</summary>
        List<Page> Visible()
        {
            var list = new List<Page>();
            void Add(Page p)
            {
                if (p == null) return;
                list.Add(p);
                if (p is FlyoutPage f) { Add(f.Flyout); Add(f.Detail); }
                else if (p is IPageContainer<Page> c) Add(c.CurrentPage);
            }
            if (mAttached) Add(Root());
            return list;
        }

        /// <summary>Appearing/Disappearing as pages come to the front and leave it; the head's page renderers.</summary>
        void Sync()
        {
            var now = Visible();
            var gone = mShown.Where(p => !now.Contains(p)).Reverse().ToList();
            mShown = now;
            foreach (var p in gone)
            {
                p.SendDisappearing();
                if (Dialogs.AppOf(p) != mApp) SetPlatformEnabled(p, false);
            }
            foreach (var p in now)
            {
                SetPlatformEnabled(p, true);
                p.SendAppearing();
            }
            // Page views stay attached while their page is in the displayed tree (stacked pages and pages under a
            // modal too); a view gets window visibility when attached and GONE when detached, as Android does.
            var attached = new List<Page>();
            void Attach(Page p)
            {
                if (p == null) return;
                attached.Add(p);
                if (p is NavigationPage n) foreach (var q in n.Navigation.NavigationStack) Attach(q);
                else if (p is FlyoutPage f) { Attach(f.Flyout); Attach(f.Detail); }
                else if (p is IPageContainer<Page> c) Attach(c.CurrentPage);
            }
            if (mAttached && mApp.MainPage != null)
            {
                Attach(mApp.MainPage);
                foreach (var m in mApp.MainPage.Navigation.ModalStack) Attach(m);
            }
            foreach (var p in mAttachedPages.Where(p => !attached.Contains(p)))
                if (mPageRenderers.TryGetValue(p, out var r)) r.SetWindowVisibility(ViewStates.Gone);
            foreach (var p in attached.Where(p => !mAttachedPages.Contains(p)))
            {
                if (!mPageRenderers.TryGetValue(p, out var r))
                {
                    var type = Registrar.Registered.GetHandlerType(p.GetType());
                    if (type == null || !typeof(PageRenderer).IsAssignableFrom(type)) continue;
                    r = (PageRenderer)Activator.CreateInstance(type, mActivity);
                    mPageRenderers.Add(p, r);
                    r.SetElement(p);
                }
                if (mVisible) r.SetWindowVisibility(ViewStates.Visible);
            }
            mAttachedPages = attached;
        }

        /// <summary>A page with a renderer is platform-enabled: only then does Forms send its alerts and action sheets.</summary>
        static void SetPlatformEnabled(Page page, bool on)
        {
            if (page.IsPlatformEnabled != on) typeof(VisualElement).GetProperty(nameof(VisualElement.IsPlatformEnabled)).SetValue(page, on);
        }

        // ---- drawing ------------------------------------------------------------------------------

        public string Render()
        {
            Sync();
            mItems = new List<Item>();
            mText = new StringBuilder();
            var root = Root();
            if (root == null) return "== (no page) ==";
            var leaf = Leaf(root);
            string prefix = "";
            var nav = leaf.Parent as NavigationPage;
            bool bar = nav != null && NavigationPage.GetHasNavigationBar(leaf);
            if (bar)
                prefix = nav.Navigation.NavigationStack.Count > 1 ? "< " : nav.Parent is FlyoutPage ? "≡ " : "";
            mText.Append("== ").Append(prefix).Append(string.IsNullOrEmpty(leaf.Title) ? "(" + leaf.GetType().Name + ")" : Clean(leaf.Title))
                 .Append(leaf.IsBusy ? " (busy)" : "").Append(" ==\n");

            var dialog = Dialogs.Top(mApp);
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault(p => Dialogs.AppOf(p) == mApp || p.Parent == null);
            var flyout = Chain(root).OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            if (dialog != null)
            {
                mText.Append("-- ").Append(Clean(dialog.Head)).Append(" --\n");
                if (!string.IsNullOrEmpty(dialog.Message)) mText.Append(Clean(dialog.Message)).Append('\n');
                for (int i = 0; i < dialog.Answers.Count; i++)
                {
                    int answer = i;
                    Add(dialog.Answers[i], () => Dialogs.Close(dialog, answer));
                }
            }
            else if (popup != null)
            {
                SetPlatformEnabled(popup, true);
                mText.Append("-- popup --\n");
                Walk(popup);
            }
            else if (flyout != null)
            {
                mText.Append("-- menu --\n");
                Walk(flyout.Flyout);
            }
            else
            {
                // Toolbar items live in the navigation bar: none without one.
                if (bar) foreach (var page in Chain(root).Reverse())
                    foreach (var t in page.ToolbarItems)
                        Add("toolbar: " + (string.IsNullOrEmpty(t.Text) ? Icon(t.IconImageSource) : Clean(t.Text)) + (t.IsEnabled ? "" : " (disabled)"),
                            () => { if (t.IsEnabled) ((IMenuItemController)t).Activate(); });
                Walk(leaf);
            }
            return mText.ToString().TrimEnd('\n');
        }

        static IEnumerable<Page> Chain(Page root)
        {
            for (var p = root; p != null; p = p is FlyoutPage f ? f.Detail : (p as IPageContainer<Page>)?.CurrentPage) yield return p;
        }

        void Add(string text, Action tap = null, Action<string> type = null)
        {
            mItems.Add(new Item { Text = text, Tap = tap, Type = type });
            mText.Append(mItems.Count).Append(". ").Append(text).Append('\n');
        }

        /// <summary>Readable text: one line, icon-font glyphs as {F0415}.</summary>
        static string Clean(string s)
        {
            if (s == null) return "";
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                int cp = char.IsSurrogatePair(s, i) ? char.ConvertToUtf32(s, i++) : s[i];
                if (cp >= 0xD800 && cp <= 0xDFFF) continue;
                if (cp >= 0xE000 && cp <= 0xF8FF || cp >= 0xF0000) sb.Append('{').Append(cp.ToString("X")).Append('}');
                else if (cp == '\n') sb.Append(" / ");
                else if (cp != '\r') sb.Append(char.ConvertFromUtf32(cp));
            }
            return sb.ToString().Trim();
        }

        static string Icon(ImageSource source) => source switch
        {
            FontImageSource f => Clean(f.Glyph),
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.Segments.LastOrDefault(),
            null => "(icon)",
            _ => "(image)",
        };

        static string LabelText(Label l)
        {
            string s = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(sp => sp.Text)) : l.Text;
            if (l.TextType == TextType.Html && s != null) s = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(s, "<br\\s*/?>|</p>", "\n"), "<[^>]*>", ""));
            return Clean(s);
        }

        static bool Shown(Element e) => !(e is VisualElement v) || v.IsVisible;

        static bool Enabled(Element e)
        {
            for (; e != null; e = e.Parent) if (e is VisualElement v && !v.IsEnabled) return false;
            return true;
        }

        static string Off(Element e) => Enabled(e) ? "" : " (disabled)";

        static List<TapGestureRecognizer> Taps(Element e) =>
            e is View v ? v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() : new List<TapGestureRecognizer>();

        static IEnumerable<Element> Children(Element e) => ((IElementController)e).LogicalChildren;

        static bool Interactive(Element e) => e is Button || e is ImageButton || e is InputView || e is Switch || e is CheckBox
            || e is Picker || e is WebView || e is ListView || e is TableView || Taps(e).Count > 0;

        /// <summary>The visible texts inside an element (a row, a tappable area), joined.</summary>
        static string Texts(Element e)
        {
            var parts = new List<string>();
            void Collect(Element x)
            {
                if (!Shown(x)) return;
                string t = x switch
                {
                    Label l => LabelText(l),
                    Button b => "[" + Clean(b.Text) + "]",
                    Entry en => "\"" + en.Text + "\"",
                    Switch sw => sw.IsToggled ? "on" : "off",
                    _ => null,
                };
                if (!string.IsNullOrEmpty(t)) parts.Add(t);
                else foreach (var c in Children(x)) Collect(c);
            }
            Collect(e);
            return string.Join(" | ", parts);
        }

        void Walk(Element e)
        {
            if (!Shown(e)) return;
            var taps = Taps(e);
            if (taps.Count > 0)
            {
                string text = Texts(e);
                var view = (View)e;
                var image = e.GetType().GetProperty("Source")?.GetValue(e) as ImageSource;
                string name = image != null ? Icon(image) : null;
                Add((text.Length > 0 ? text : image == null ? "(area)" : string.IsNullOrEmpty(name) ? "(image)" : "(image " + name + ")") + " (tap)" + Off(e),
                    () => { if (Enabled(e)) foreach (var t in taps) t.SendTapped(view); });
                WalkInteractive(e);
                return;
            }
            switch (e)
            {
                case Label l:
                    string lt = LabelText(l);
                    if (lt.Length > 0) Add(lt);
                    return;
                case Button b:
                    Add("[" + Clean(b.Text) + "]" + Off(b), () => { if (Enabled(b)) b.SendClicked(); });
                    return;
                case ImageButton ib:
                    Add("[" + Icon(ib.Source) + "]" + Off(ib), () => { if (Enabled(ib)) ib.SendClicked(); });
                    return;
                case Entry en:
                    Add("entry: \"" + (en.IsPassword ? new string('•', en.Text?.Length ?? 0) : en.Text) + "\"" + (string.IsNullOrEmpty(en.Text) && !string.IsNullOrEmpty(en.Placeholder) ? " (" + Clean(en.Placeholder) + ")" : "") + Off(en),
                        null, t => { if (Enabled(en)) { en.Text = t; en.SendCompleted(); } });
                    return;
                case Editor ed:
                    // Completed is raised each time text is typed in here, whereas Forms on
                    // Android raises an Editor's Completed when the editor loses focus.
                    Add("editor: \"" + Clean(ed.Text) + "\"" + (string.IsNullOrEmpty(ed.Text) && !string.IsNullOrEmpty(ed.Placeholder) ? " (" + Clean(ed.Placeholder) + ")" : "") + Off(ed),
                        null, t => { if (Enabled(ed)) { ed.Text = t; ed.SendCompleted(); } });
                    return;
                case Switch sw:
                    Add("switch: " + (sw.IsToggled ? "on" : "off") + Off(sw), () => { if (Enabled(sw)) sw.IsToggled = !sw.IsToggled; });
                    return;
                case CheckBox cb:
                    Add("checkbox: " + (cb.IsChecked ? "on" : "off") + Off(cb), () => { if (Enabled(cb)) cb.IsChecked = !cb.IsChecked; });
                    return;
                case Picker pk:
                    var items = pk.Items.ToList();
                    Add("picker " + Clean(pk.Title) + ": " + (pk.SelectedIndex >= 0 && pk.SelectedIndex < items.Count ? items[pk.SelectedIndex] : "-") + Off(pk), () =>
                    {
                        if (!Enabled(pk)) return;
                        var d = new Dialog { Owner = pk, Head = "choose: " + pk.Title, Answers = items };
                        d.Answer = i => { if (i >= 0) pk.SelectedIndex = i; };
                        Dialogs.Show(d);
                    });
                    return;
                case WebView wv:
                    Add("web: " + Load(wv));
                    return;
                case ListView lv:
                    List(lv);
                    return;
                case TableView tv:
                    Table(tv);
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning) Add("(loading...)");
                    return;
                case ProgressBar pb:
                    Add("progress: " + Math.Round(pb.Progress * 100) + "%");
                    return;
            }
            switch (e.GetType().Name)
            {
                case "ZXingScannerView": Add("camera: " + (Prop(e, "IsScanning") == true ? "scanning" : "off")); return;
                case "VideoView": Add("(video)"); return;
            }
            foreach (var c in Children(e)) Walk(c);
        }

        static bool? Prop(object o, string name) => o.GetType().GetProperty(name)?.GetValue(o) as bool?;

        /// <summary>Inside a row or tappable area: only what takes input of its own gets an item.</summary>
        void WalkInteractive(Element e)
        {
            foreach (var c in Children(e))
                if (Shown(c)) { if (Interactive(c)) Walk(c); else WalkInteractive(c); }
        }

        void Row(Element owner, Cell cell, Action tap)
        {
            if (!mCells.TryGetValue(cell, out _))
            {
                var type = Registrar.Registered.GetHandlerType(cell.GetType());
                object renderer = type != null && typeof(CellRenderer).IsAssignableFrom(type) ? Activator.CreateInstance(type) : new object();
                mCells.Add(cell, renderer);
                (renderer as CellRenderer)?.GetCell(cell, null, new ViewGroup(mActivity), mActivity);
                cell.SendAppearing();
            }
            if (!cell.IsEnabled) tap = null;
            string text;
            Element cover = null;
            Action<string> type2 = null;
            switch (cell)
            {
                case ViewCell vc:
                    if (vc.View == null || !vc.View.IsVisible) return;
                    text = Texts(vc.View);
                    // A tap gesture on the view that fills the row takes the row's tap.
                    cover = vc.View;
                    while (Taps(cover).Count == 0 && Children(cover).Count(Shown) == 1) cover = Children(cover).First(Shown);
                    var taps = Taps(cover);
                    var area = (View)cover;
                    if (taps.Count > 0) tap = () => { if (Enabled(area)) foreach (var t in taps) t.SendTapped(area); };
                    else cover = vc.View;
                    break;
                case SwitchCell sc: text = Clean(sc.Text) + ": " + (sc.On ? "on" : "off"); tap = () => sc.On = !sc.On; break;
                case EntryCell ec: text = Clean(ec.Label) + ": \"" + ec.Text + "\""; type2 = t => { ec.Text = t; ec.SendCompleted(); }; break;
                case TextCell tc: text = Clean(tc.Text) + (string.IsNullOrEmpty(tc.Detail) ? "" : " | " + Clean(tc.Detail)); break;
                default: text = cell.GetType().Name; break;
            }
            if (owner is ListView lv && lv.SelectedItem != null && Equals(lv.SelectedItem, cell.BindingContext)) text += " (selected)";
            Add(text.Length > 0 ? text : "(row)", tap, type2);
            if (cover != null) WalkInteractive(cover);
        }

        void List(ListView lv)
        {
            var ctl = (IListViewController)lv;
            if (ctl.HeaderElement != null) Walk(ctl.HeaderElement);
            if (lv.IsPullToRefreshEnabled)
                Add(lv.IsRefreshing ? "(refreshing...)" : "(pull to refresh)", () => { if (!lv.IsRefreshing && lv.IsEnabled) lv.BeginRefresh(); });
            var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            if (lv.IsGroupingEnabled)
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    if (group.HeaderContent != null) Row(lv, group.HeaderContent, null);
                    for (int i = 0; i < group.Count; i++)
                    {
                        int gi = g, ii = i;
                        var cell = group[i];
                        Row(lv, cell, () => lv.NotifyRowTapped(gi, ii, cell));
                    }
                }
            else
                for (int i = 0; i < items.Count; i++)
                {
                    int ii = i;
                    var cell = items[i];
                    Row(lv, cell, () => lv.NotifyRowTapped(ii, cell));
                }
            if (ctl.FooterElement != null) Walk(ctl.FooterElement);
        }

        void Table(TableView tv)
        {
            var model = ((ITableViewController)tv).Model;
            for (int s = 0; s < model.GetSectionCount(); s++)
            {
                string title = model.GetSectionTitle(s);
                if (!string.IsNullOrEmpty(title)) Add("-- " + Clean(title) + " --");
                for (int r = 0; r < model.GetRowCount(s); r++)
                {
                    int ss = s, rr = r;
                    Row(tv, model.GetCell(s, r), () => model.RowSelected(ss, rr));
                }
            }
        }

        /// <summary>A web view loads its source when it is on screen: Navigating, then Navigated with the result.</summary>
        string Load(WebView wv)
        {
            string url = wv.Source is UrlWebViewSource u ? u.Url : wv.Source is HtmlWebViewSource h ? "(html) " + h.BaseUrl : null;
            if (url == null) return "(blank)";
            if (mWebs.TryGetValue(wv, out var web) && web.Key == url) return url + " (" + web.State + ")";
            web = new Web { Key = url, State = "loading" };
            mWebs.AddOrUpdate(wv, web);
            var source = wv.Source;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            wv.SendNavigating(navigating);
            if (navigating.Cancel) { web.State = "cancelled"; return url + " (cancelled)"; }
            var main = new Handler(Looper.MainLooper);
            Task.Run(async () =>
            {
                var (result, state) = await Fetch(source is UrlWebViewSource ? url : null);
                main.Post(() =>
                {
                    if (!mWebs.TryGetValue(wv, out var w) || w != web) return;
                    web.State = state;
                    wv.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
                });
            });
            return url + " (loading)";
        }

        static async Task<(WebNavigationResult, string)> Fetch(string url)
        {
            // An HTML source arrives here as a null url and counts as loaded at once, with its
            // markup neither rendered nor run as Android's WebView would.
            if (url == null) return (WebNavigationResult.Success, "loaded");
            const string asset = "file:///android_asset/";
            if (url.StartsWith(asset))
            {
                // Asset links are looked up in an Assets folder beside the app's file, while
                // Android's WebView reads them from the package's assets.
                string path = Path.Combine(Path.GetDirectoryName(Phone.Current.App.Location), "Assets", Uri.UnescapeDataString(url.Substring(asset.Length)).Split('?', '#')[0]);
                return File.Exists(path) ? (WebNavigationResult.Success, "loaded") : (WebNavigationResult.Failure, "not found");
            }
            try
            {
                // Only the response status is used: the page is not parsed, so nothing it links to
                // or runs is requested as a WebView would.
                using var res = await sHttp.GetAsync(url);
                // As Android's WebView: any HTTP answer is a page that loaded; only no answer is a failure.
                return (WebNavigationResult.Success, res.IsSuccessStatusCode ? "loaded" : "loaded, HTTP " + (int)res.StatusCode);
            }
            catch (TaskCanceledException) { return (WebNavigationResult.Timeout, "timed out"); }
            catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is NotSupportedException)
            {
                return (WebNavigationResult.Failure, "failed: " + e.Message);
            }
        }

        // ---- commands -----------------------------------------------------------------------------

        public bool Command(string line)
        {
            var m = Regex.Match(line, @"^(\d+)(?:\s+(.*))?$");
            if (m.Success)
            {
                int n = int.Parse(m.Groups[1].Value);
                if (n < 1 || n > mItems.Count) { Phone.Print("? no item " + n); return true; }
                var item = mItems[n - 1];
                if (m.Groups[2].Success)
                {
                    if (item.Type == null) Phone.Print("? item " + n + " takes no text");
                    else item.Type(m.Groups[2].Value);
                }
                else if (item.Tap == null) Phone.Print("? item " + n + " does nothing when tapped");
                else item.Tap();
                return true;
            }
            if (line == "menu")
            {
                var root = Root();
                var f = root == null ? null : Chain(root).OfType<FlyoutPage>().FirstOrDefault();
                if (f == null || Dialogs.Top(mApp) != null || PopupNavigation.Instance.PopupStack.Count > 0) Phone.Print("? no menu on this screen");
                else f.IsPresented = true;
                return true;
            }
            if (line.StartsWith("scan "))
            {
                Scan(line.Substring(5).Trim());
                return true;
            }
            return false;
        }

        /// <summary>Back as Forms' Android platform takes it: dialog, popup, drawer, modal page, then the page.</summary>
        public bool Back()
        {
            var dialog = Dialogs.Top(mApp);
            if (dialog != null) { Dialogs.Close(dialog, -1); return true; }
            if (PopupNavigation.Instance.PopupStack.Count > 0) { PopupNavigation.Instance.PopAsync(); return true; }
            var root = Root();
            if (root == null) return false;
            var flyout = Chain(root).OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            if (flyout != null) { flyout.IsPresented = false; return true; }
            if (root != mApp.MainPage)
            {
                if (!root.SendBackButtonPressed()) mApp.MainPage.Navigation.PopModalAsync();
                return true;
            }
            return root.SendBackButtonPressed();
        }

        /// <summary>A camera frame (PGM/PPM image) in front of the scanner on the page: its luminance goes to the scanner.</summary>
        void Scan(string file)
        {
            var root = Root();
            Element scanner = null;
            void Find(Element e)
            {
                if (scanner != null || !Shown(e)) return;
                if (e.GetType().Name == "ZXingScannerView") scanner = e;
                else foreach (var c in Children(e)) Find(c);
            }
            if (root != null) Find(Leaf(root));
            var process = scanner?.GetType().GetMethod("ProcessFrame", new[] { typeof(byte[]), typeof(int), typeof(int) });
            if (process == null) { Phone.Print("? no camera on this screen"); return; }
            byte[] lum;
            int w, h;
            try { (lum, w, h) = ReadImage(file); }
            catch (Exception e) when (e is IOException || e is FormatException || e is IndexOutOfRangeException || e is UnauthorizedAccessException)
            {
                Phone.Print("? cannot read " + file + ": " + e.Message);
                return;
            }
            Task.Run(() =>
            {
                try { process.Invoke(scanner, new object[] { lum, w, h }); }
                catch (Exception e) { Phone.Print("FATAL EXCEPTION: camera\n" + (e.InnerException ?? e)); }
            });
        }

        /// <summary>Netpbm P2/P5 (gray) or P3/P6 (RGB) to 8-bit luminance.</summary>
        static (byte[], int, int) ReadImage(string file)
        {
            var b = File.ReadAllBytes(file);
            int pos = 0;
            string Token()
            {
                while (true)
                {
                    while (pos < b.Length && char.IsWhiteSpace((char)b[pos])) pos++;
                    if (pos < b.Length && b[pos] == '#') { while (pos < b.Length && b[pos] != '\n') pos++; continue; }
                    int start = pos;
                    while (pos < b.Length && !char.IsWhiteSpace((char)b[pos])) pos++;
                    return Encoding.ASCII.GetString(b, start, pos - start);
                }
            }
            string magic = Token();
            if (magic != "P2" && magic != "P3" && magic != "P5" && magic != "P6") throw new InvalidDataException(file + ": not a PGM/PPM image");
            int w = int.Parse(Token()), h = int.Parse(Token()), max = int.Parse(Token());
            pos++;
            bool rgb = magic == "P3" || magic == "P6", binary = magic == "P5" || magic == "P6";
            int Sample()
            {
                if (!binary) return int.Parse(Token());
                int v = max > 255 ? b[pos] << 8 | b[pos + 1] : b[pos];
                pos += max > 255 ? 2 : 1;
                return v;
            }
            var lum = new byte[w * h];
            for (int i = 0; i < lum.Length; i++)
            {
                int v = rgb ? (Sample() * 299 + Sample() * 587 + Sample() * 114) / 1000 : Sample();
                lum[i] = (byte)(v * 255 / max);
            }
            return (lum, w, h);
        }
    }
}
