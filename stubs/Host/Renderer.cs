// Stand-in for the Xamarin.Forms Android renderers and Rg.Plugins.Popup's platform part: pages
// and popups are "attached" (platform enabled, laid out on the phone's screen, Appearing and
// Disappearing sent), alerts and action sheets are taken from MessagingCenter and wait for an
// answer, and the whole is drawn as text by Screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeTec.Host
{
    public sealed class Renderer
    {
        private readonly Xamarin.Forms.Application _app;
        private readonly MainLoop _loop;
        private readonly Size _screen;
        private readonly object _lock = new object();
        private readonly List<object> _dialogs = new List<object>();
        private readonly List<string> _notices = new List<string>();
        private readonly ConditionalWeakTable<Cell, object> _appearedCells = new ConditionalWeakTable<Cell, object>();
        private Page _shownMain;
        private List<PopupPage> _shownPopups = new List<PopupPage>();

        public Renderer(Xamarin.Forms.Application app, MainLoop loop, Size screen)
        {
            _app = app;
            _loop = loop;
            _screen = screen;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (sender, args) => AddDialog(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (sender, args) => AddDialog(args));
            PopupNavigation.Instance.StackChanged += (sender, args) => _loop.Wake();
        }

        /// <summary>The document the viewer shows (MainActivity.OpenDocument), until it is closed.</summary>
        public string Document { get; set; }

        public bool HasDialog
        {
            get { lock (_lock) { return _dialogs.Count > 0; } }
        }

        private void AddDialog(object args)
        {
            lock (_lock)
            {
                _dialogs.Add(args);
            }
            _loop.Wake();
        }

        /// <summary>A passing event shown on the screen until the next command (an opened URI).</summary>
        public void Notice(string text)
        {
            lock (_lock)
            {
                _notices.Add(text);
            }
            _loop.Wake();
        }

        public void ClearNotices()
        {
            lock (_lock)
            {
                _notices.Clear();
            }
        }

        /// <summary>
        /// What the platform does after the main thread's work: attach a new MainPage and new
        /// popups, detach the ones that went, give new views a platform, show the list rows.
        /// </summary>
        public void Sync()
        {
            Page main = _app.MainPage;
            if (main != _shownMain)
            {
                Page old = _shownMain;
                _shownMain = main;
                old?.SendDisappearing();
                if (main != null)
                {
                    Attach(main);
                    main.SendAppearing();
                }
            }

            var popups = PopupNavigation.Instance.PopupStack.ToList();
            foreach (var gone in _shownPopups.Where(p => !popups.Contains(p)).ToList())
                gone.SendDisappearing();
            var added = popups.Where(p => !_shownPopups.Contains(p)).ToList();
            _shownPopups = popups;
            foreach (var popup in added)
            {
                Attach(popup);
                popup.SendAppearing();
            }

            if (_shownMain != null)
                Refresh(_shownMain);
            foreach (var popup in _shownPopups)
                Refresh(popup);
        }

        private void Attach(Page page)
        {
            EnablePlatform(page);
            page.Layout(new Rectangle(0, 0, _screen.Width, _screen.Height));
        }

        /// <summary>Views added since the last look get their platform part; a page that got new views is laid out again.</summary>
        private void Refresh(Page page)
        {
            if (EnablePlatform(page))
                page.ForceLayout();
            ShowRows(page);
        }

        private static bool EnablePlatform(Element element)
        {
            bool changed = false;
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
                changed = true;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                changed |= EnablePlatform(child);
            return changed;
        }

        /// <summary>Every row the screen shows has appeared (ListView.ItemAppearing), once.</summary>
        private void ShowRows(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is ListView list)
            {
                var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                var cells = new List<Cell>();
                if (list.IsGroupingEnabled)
                {
                    for (int g = 0; g < templated.Count; g++)
                    {
                        var group = templated.GetGroup(g);
                        cells.AddRange(group);
                    }
                }
                else
                {
                    cells.AddRange(templated);
                }
                // Each templated cell of a shown list gets ItemAppearing here only once for as
                // long as the cell lives, whether or not it would fit on the screen, where
                // Xamarin.Forms on Android raises ItemAppearing as rows are realized while
                // scrolling, so only for rows in view and again when a row scrolls back into view.
                foreach (var cell in cells)
                {
                    if (cell == null || _appearedCells.TryGetValue(cell, out _))
                        continue;
                    _appearedCells.Add(cell, null);
                    list.SendCellAppearing(cell);
                }
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                ShowRows(child);
        }

        /// <summary>The views one can reach: the top popup's first, then lower popups', then the page's.</summary>
        public List<ScreenItem> Reachable()
        {
            var items = new List<ScreenItem>();
            foreach (var popup in _shownPopups.AsEnumerable().Reverse())
                if (popup.IsVisible)
                    items.AddRange(Screen.Collect(popup));
            if (_shownMain != null)
                items.AddRange(Screen.Collect(_shownMain));
            return items;
        }

        /// <summary>The screen as text: the page, the popups over it, then open alerts and events.</summary>
        public string Draw()
        {
            var sb = new StringBuilder();
            if (_shownMain == null)
            {
                sb.AppendLine("=== no page ===");
            }
            else
            {
                sb.AppendLine(Screen.Header("page", _shownMain));
                AppendItems(sb, Screen.Collect(_shownMain));
            }
            foreach (var popup in _shownPopups)
            {
                if (!popup.IsVisible)
                    continue;
                sb.AppendLine(Screen.Header("popup", popup));
                AppendItems(sb, Screen.Collect(popup));
            }
            lock (_lock)
            {
                foreach (var dialog in _dialogs)
                    sb.AppendLine(DialogLine(dialog));
                foreach (var notice in _notices)
                    sb.AppendLine(notice);
            }
            if (Document != null)
                sb.AppendLine(Document);
            if (!CrossConnectivity.Current.IsConnected)
                sb.AppendLine("network offline");
            sb.AppendLine(Screen.EndLine);
            return sb.ToString();
        }

        private static void AppendItems(StringBuilder sb, List<ScreenItem> items)
        {
            foreach (var item in items)
            {
                sb.AppendLine(item.Line);
                foreach (var row in item.Rows)
                    sb.AppendLine(row);
            }
        }

        private static string DialogLine(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    {
                        string line = $"alert {Screen.Quote(alert.Title)} {Screen.Quote(alert.Message)}";
                        if (alert.Accept != null)
                            line += $" [{alert.Accept}]";
                        if (alert.Cancel != null)
                            line += $" [{alert.Cancel}]";
                        return line;
                    }
                case ActionSheetArguments sheet:
                    {
                        string line = $"sheet {Screen.Quote(sheet.Title)}";
                        if (sheet.Destruction != null)
                            line += $" [{sheet.Destruction}]";
                        foreach (var button in sheet.Buttons ?? Enumerable.Empty<string>())
                            if (button != null)
                                line += $" [{button}]";
                        if (sheet.Cancel != null)
                            line += $" [{sheet.Cancel}]";
                        return line;
                    }
                default:
                    return "dialog";
            }
        }

        /// <summary>Answers the oldest open alert or action sheet with one of its buttons.</summary>
        public string Answer(string text)
        {
            object dialog;
            lock (_lock)
            {
                dialog = _dialogs.FirstOrDefault();
            }
            if (dialog == null)
                return "no alert is open";

            // A button is picked by matching its text, trimmed and ignoring case, where an Android
            // dialog is answered by a tap on the button itself.
            bool Is(string button) => button != null && string.Equals(button.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);

            switch (dialog)
            {
                case AlertArguments alert:
                    if (Is(alert.Accept))
                        Close(dialog, () => alert.SetResult(true));
                    else if (Is(alert.Cancel))
                        Close(dialog, () => alert.SetResult(false));
                    else
                        return $"the alert has no button {Screen.Quote(text)}";
                    return null;
                case ActionSheetArguments sheet:
                    {
                        string chosen = new[] { sheet.Destruction, sheet.Cancel }.Concat(sheet.Buttons ?? Enumerable.Empty<string>())
                            .FirstOrDefault(Is);
                        if (chosen == null)
                            return $"the action sheet has no button {Screen.Quote(text)}";
                        Close(dialog, () => sheet.SetResult(chosen));
                        return null;
                    }
            }
            return "unknown dialog";
        }

        private void Close(object dialog, Action setResult)
        {
            lock (_lock)
            {
                _dialogs.Remove(dialog);
            }
            setResult();
        }
    }
}
