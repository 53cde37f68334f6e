// Stand-in for the Android screen the Forms renderers draw: the visible page, its popups and any
// open alert, written as text lines, and the views found there by the app's names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Lottie.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeTec.Host
{
    /// <summary>One shown view: the name it is found by, and its line on the screen.</summary>
    public sealed class ScreenItem
    {
        public string Name;
        public Element View;
        public string Line;
        public List<string> Rows = new List<string>();
    }

    public static class Screen
    {
        public const string EndLine = "--- end of screen ---";

        /// <summary>The shown views of a page, in tree order; hidden views and their children are left out.</summary>
        public static List<ScreenItem> Collect(Page page)
        {
            var items = new List<ScreenItem>();
            var radioCounts = new Dictionary<Element, int>();
            Walk(page, items, radioCounts);
            return items;
        }

        public static string Header(string kind, Page page)
        {
            string type = TypeName(page);
            string appName = MemberString(page, "Name") ?? MemberString(page, "name");
            string name = string.IsNullOrEmpty(appName) || appName == type ? type : type + " " + appName;
            return $"=== {kind} {Quote(page.Title)} ({name}) ===";
        }

        private static void Walk(Element element, List<ScreenItem> items, Dictionary<Element, int> radioCounts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            if (!(element is Page))
            {
                var item = Describe(element, radioCounts, out bool descend);
                if (item != null)
                    items.Add(item);
                if (!descend)
                    return;
            }

            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, items, radioCounts);
        }

        private static ScreenItem Describe(Element e, Dictionary<Element, int> radioCounts, out bool descend)
        {
            descend = false;
            string name = AppName(e);
            string line;
            var item = new ScreenItem { View = e, Name = name };

            switch (e)
            {
                case Button b:
                    line = $"button {name} {Quote(b.Text)}";
                    break;
                case Entry en:
                    line = $"entry {name} {Quote(en.Text)}";
                    if (!string.IsNullOrEmpty(en.Placeholder))
                        line += " placeholder " + Quote(en.Placeholder);
                    if (en.IsPassword)
                        line += " password";
                    break;
                case Editor ed:
                    line = $"editor {name} {Quote(ed.Text)}";
                    if (!string.IsNullOrEmpty(ed.Placeholder))
                        line += " placeholder " + Quote(ed.Placeholder);
                    break;
                case SearchBar sb:
                    line = $"search {name} {Quote(sb.Text)}";
                    if (!string.IsNullOrEmpty(sb.Placeholder))
                        line += " placeholder " + Quote(sb.Placeholder);
                    break;
                case Label l:
                    line = $"label {name} {Quote(l.Text ?? l.FormattedText?.ToString())}";
                    break;
                case Picker p:
                    {
                        var texts = p.Items.ToList();
                        string chosen = p.SelectedIndex >= 0 && p.SelectedIndex < texts.Count ? Quote(texts[p.SelectedIndex]) : "none";
                        line = $"picker {name}";
                        if (!string.IsNullOrEmpty(p.Title))
                            line += " " + Quote(p.Title);
                        // Every item of the picker is listed with the chosen one after it, where
                        // the Android picker shows only the chosen item until it is tapped and its
                        // list opens.
                        line += $" [{string.Join(" | ", texts.Select(Flat))}] = {chosen}";
                        break;
                    }
                case DatePicker dp:
                    // The date is always written as yyyy-MM-dd and the picker's Format is ignored,
                    // unlike Xamarin.Forms, which shows the date in Format, the short date pattern
                    // d unless set.
                    line = $"date {name} {dp.Date:yyyy-MM-dd}";
                    break;
                case TimePicker tp:
                    // The time is always written as hh:mm and the picker's Format is ignored,
                    // unlike Xamarin.Forms, which shows the time in Format, the short time pattern
                    // t unless set.
                    line = $"time {name} {tp.Time:hh\\:mm}";
                    break;
                case XLabs.Forms.Controls.CheckBox cb:
                    {
                        string text = cb.Checked ? cb.CheckedText : cb.UncheckedText;
                        if (string.IsNullOrEmpty(text))
                            text = cb.DefaultText;
                        line = $"check {name} {(cb.Checked ? "[x]" : "[ ]")}";
                        if (!string.IsNullOrEmpty(text))
                            line += " " + Quote(text);
                        break;
                    }
                case CheckBox xcb:
                    line = $"check {name} {(xcb.IsChecked ? "[x]" : "[ ]")}";
                    break;
                case Switch sw:
                    line = $"switch {name} {(sw.IsToggled ? "[x]" : "[ ]")}";
                    break;
                case LandeTec.Ui.Controls.RadioButton rb:
                    item.Name = name = RadioName(rb, radioCounts);
                    line = $"radio {name} {(rb.IsChecked ? "(*)" : "( )")} {Quote(rb.Title)}";
                    break;
                case RadioButton xrb:
                    line = $"radio {name} {(xrb.IsChecked ? "(*)" : "( )")} {Quote(xrb.Content?.ToString())}";
                    break;
                case Image img:
                    line = $"image {name} {Source(img.Source)}";
                    break;
                case WebView wv:
                    line = $"web {name} {WebText(wv)}";
                    break;
                case ListView lv:
                    line = $"list {name}";
                    // All rows of the list are written, however many there are, where the Android
                    // screen shows only the rows that fit and the rest after scrolling.
                    ListRows(lv, item.Rows);
                    line += $" ({item.Rows.Count(r => r.StartsWith("  row"))} rows)";
                    break;
                case TableView tv:
                    line = $"table {name}";
                    TableRows(tv, item.Rows);
                    break;
                case ActivityIndicator ai:
                    if (!ai.IsRunning)
                        return null;
                    line = $"busy {name}";
                    break;
                case ProgressBar pb:
                    line = $"progress {name} {pb.Progress * 100:0}%";
                    break;
                case Xamarin.CustomControls.ProgressBarView pv:
                    line = $"progress {name} {pv.Progress:0}%";
                    break;
                case AnimationView av:
                    line = $"animation {name} {Quote(av.Animation)}";
                    break;
                default:
                    descend = true;
                    // A container or other view is shown only where a tap does something.
                    if (e is View v && Taps(v).Any())
                    {
                        line = $"panel {name}";
                        break;
                    }
                    return null;
            }

            if (e is View view && Taps(view).Any() && !(e is LandeTec.Ui.Controls.RadioButton))
                line += " (tap)";
            if (e is VisualElement ve && !ve.IsEnabled)
                line += " (disabled)";
            item.Line = line;
            return item;
        }

        public static IEnumerable<TapGestureRecognizer> Taps(View view)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1);
        }

        /// <summary>A radio option is named after its group: GROUP:N, N counting the group's options from 0.</summary>
        private static string RadioName(Element radio, Dictionary<Element, int> radioCounts)
        {
            Element group = radio.Parent;
            while (group != null && !(group is LandeTec.Ui.Controls.VC_RadioStackLayout) && !(group is LandeTec.Ui.Controls.VC_RadioGridLayout))
                group = group.Parent;
            group = group ?? radio.Parent;
            radioCounts.TryGetValue(group, out int n);
            radioCounts[group] = n + 1;
            return AppName(group) + ":" + n;
        }

        /// <summary>The rows as the list's cells show them: numbered rows, group headers between them.</summary>
        public static void ListRows(ListView lv, List<string> rows)
        {
            var templated = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            object selected = lv.SelectedItem;
            int n = 0;
            if (lv.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    rows.Add("  group " + Quote(CellText(group.HeaderContent)));
                    for (int i = 0; i < group.Count; i++)
                        rows.Add(RowLine(n++, group[i], selected));
                }
            }
            else
            {
                for (int i = 0; i < templated.Count; i++)
                    rows.Add(RowLine(n++, templated[i], selected));
            }
        }

        /// <summary>The list's cell for a printed row number (group headers are not counted).</summary>
        public static bool FindRow(ListView lv, int row, out int groupIndex, out int inGroupIndex, out Cell cell)
        {
            var templated = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            groupIndex = 0;
            inGroupIndex = row;
            cell = null;
            if (row < 0)
                return false;
            if (!lv.IsGroupingEnabled)
            {
                if (row >= templated.Count)
                    return false;
                cell = templated[row];
                return true;
            }
            for (int g = 0; g < templated.Count; g++)
            {
                var group = templated.GetGroup(g);
                if (row < group.Count)
                {
                    groupIndex = g;
                    inGroupIndex = row;
                    cell = group[row];
                    return true;
                }
                row -= group.Count;
            }
            return false;
        }

        private static string RowLine(int n, Cell cell, object selected)
        {
            bool isSelected = selected != null && cell != null && Equals(cell.BindingContext, selected);
            return $"  row {n}{(isSelected ? " *" : "")}: {CellText(cell)}";
        }

        private static void TableRows(TableView tv, List<string> rows)
        {
            int n = 0;
            foreach (TableSection section in tv.Root)
            {
                if (!string.IsNullOrEmpty(section.Title))
                    rows.Add("  section " + Quote(section.Title));
                foreach (Cell cell in section)
                    rows.Add($"  row {n++}: {CellText(cell)}");
            }
        }

        /// <summary>What a cell shows: its texts and check states, in order, joined with " | ".</summary>
        public static string CellText(Cell cell)
        {
            var parts = new List<string>();
            switch (cell)
            {
                case null:
                    break;
                case SwitchCell sc:
                    parts.Add(Quote(sc.Text));
                    parts.Add(sc.On ? "[x]" : "[ ]");
                    break;
                case EntryCell ec:
                    parts.Add(Quote(ec.Label));
                    parts.Add(Quote(ec.Text));
                    break;
                case TextCell tc:
                    parts.Add(Quote(tc.Text));
                    if (!string.IsNullOrEmpty(tc.Detail))
                        parts.Add(Quote(tc.Detail));
                    break;
                case ViewCell vc:
                    if (vc.View != null)
                        foreach (var item in Collect(vc.View))
                            parts.Add(CellPart(item));
                    break;
            }
            if (parts.Count == 0 && cell?.BindingContext != null)
                parts.Add(Quote(ItemText(cell.BindingContext)));
            return string.Join(" | ", parts);
        }

        private static List<ScreenItem> Collect(View view)
        {
            var items = new List<ScreenItem>();
            var radioCounts = new Dictionary<Element, int>();
            Walk(view, items, radioCounts);
            // Walk skips describing only pages, so the cell's own view is described too.
            return items;
        }

        /// <summary>Inside a row only the shown value counts, not the view's kind and name.</summary>
        private static string CellPart(ScreenItem item)
        {
            switch (item.View)
            {
                case Label l: return Quote(l.Text ?? l.FormattedText?.ToString());
                case Switch s: return s.IsToggled ? "[x]" : "[ ]";
                case CheckBox c: return c.IsChecked ? "[x]" : "[ ]";
                case XLabs.Forms.Controls.CheckBox xc: return xc.Checked ? "[x]" : "[ ]";
                case Image i: return "image " + Source(i.Source);
                default: return item.Line;
            }
        }

        /// <summary>An item without a template: its Name, else its text.</summary>
        private static string ItemText(object item)
        {
            return MemberString(item, "Name") ?? item.ToString();
        }

        private static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource f: return f.File ?? "(none)";
                case UriImageSource u: return u.Uri?.ToString() ?? "(none)";
                case StreamImageSource _: return "(stream)";
                case FontImageSource fi: return "glyph " + Quote(fi.Glyph);
                default: return "(" + source.GetType().Name + ")";
            }
        }

        private static string WebText(WebView web)
        {
            if (web is LandeTec.Ui.Controls.PDFWebView pdf && !string.IsNullOrEmpty(pdf.PDFString))
                return "document (" + pdf.PDFString.Length + " chars)";
            switch (web.Source)
            {
                case HtmlWebViewSource html:
                    {
                        // The HTML is only reduced to its text, with scripts and styles dropped,
                        // whitespace squeezed and the result cut at 400 characters, where an
                        // Android WebView lays out the page and runs its scripts; a URL source is
                        // written as the address alone and nothing is loaded.
                        string text = Regex.Replace(html.Html ?? "", "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                        text = Regex.Replace(text, "<[^>]*>", " ");
                        text = System.Net.WebUtility.HtmlDecode(text);
                        text = Regex.Replace(text, "\\s+", " ").Trim();
                        if (text.Length > 400)
                            text = text.Substring(0, 400) + "...";
                        return Quote(text);
                    }
                case UrlWebViewSource url:
                    return "url " + url.Url;
                default:
                    return "(empty)";
            }
        }

        /// <summary>The app's name for a view: the app controls' name/Name, else x:Name (StyleId), else its type.</summary>
        public static string AppName(Element e)
        {
            string n = MemberString(e, "name");
            if (string.IsNullOrEmpty(n))
                n = MemberString(e, "Name");
            if (string.IsNullOrEmpty(n))
                n = e.StyleId;
            if (string.IsNullOrEmpty(n))
                n = TypeName(e);
            return n;
        }

        public static string TypeName(object o)
        {
            string n = o.GetType().Name;
            int tick = n.IndexOf('`');
            return tick > 0 ? n.Substring(0, tick) : n;
        }

        private static string MemberString(object o, string member)
        {
            Type t = o.GetType();
            try
            {
                PropertyInfo p = t.GetProperty(member, BindingFlags.Public | BindingFlags.Instance);
                if (p != null && p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0)
                    return (string)p.GetValue(o);
            }
            catch (AmbiguousMatchException)
            {
            }
            FieldInfo f = t.GetField(member, BindingFlags.Public | BindingFlags.Instance);
            if (f != null && f.FieldType == typeof(string))
                return (string)f.GetValue(o);
            return null;
        }

        public static string Quote(string s)
        {
            return "\"" + Flat(s) + "\"";
        }

        private static string Flat(string s)
        {
            return (s ?? "").Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\\n");
        }
    }
}
