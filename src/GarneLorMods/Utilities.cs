using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using LandeTec.Database;
using LandeTec.Ui.Pages;
using Rg.Plugins.Popup.Services;
using Serilog;
using Xamarin.Forms;

namespace LandeTec.GarneLorMods
{
    /// <summary>
    /// Logging, messages and small XML and image helpers shared by the whole app.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The text is written as given, so braces in it are not read as format items.
        /// </summary>
        public static void Log(string message)
        {
            Serilog.Log.Information("{Message:l}", message);
        }

        public static void Log(Exception ex, string extra)
        {
            Serilog.Log.Error(ex, "{Extra:l}", extra);
        }

        public static void Log(string source, string message, Exception ex = null, bool flag = false, string extra = "")
        {
            Serilog.Log.Error(ex, "{Source:l}: {Message:l} {Extra:l} ({Flag})", source, message, extra, flag);
        }

        /// <summary>
        /// Shows an alert on the current page; callers may be on any thread.
        /// </summary>
        public static void DisplayMessage(string title, string message)
        {
            Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current?.MainPage?.DisplayAlert(title, message, "OK"));
        }

        /// <summary>
        /// Shows a message with one button per caption; a button's value is the tag whose action
        /// the current page runs.
        /// </summary>
        public static void DisplayMessage(string title, string message, Dictionary<string, string> buttons)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var dialog = new DialogView { AlertTitle = title, Message = message };
                dialog.Buttons = buttons;
                PopupNavigation.Instance.PushAsync(dialog);
            });
        }

        /// <summary>
        /// One row per element named nodeName, numbered 0,1,2... in document order, each row
        /// mapping the element's children's names to their text. Elements are looked for in the
        /// document's namespace first, then without one.
        /// </summary>
        public static Dictionary<int, Dictionary<string, string>> XMLtoNodes(string nodeName, string xml)
        {
            var rows = new Dictionary<int, Dictionary<string, string>>();
            if (string.IsNullOrEmpty(xml))
                return rows;

            XDocument doc = XDocument.Parse(xml);
            List<XElement> found = doc.Root.Descendants(LandeTec.Utilities.Soap.GetNameSpace(doc) + nodeName).ToList();
            if (found.Count < 1)
                found = doc.Root.Descendants(nodeName).ToList();

            foreach (XElement element in found)
            {
                var row = new Dictionary<string, string>();
                foreach (XElement child in element.Elements())
                {
                    row[child.Name.LocalName] = child.Value;
                }
                rows.Add(rows.Count, row);
            }
            return rows;
        }

        public static XmlNode LoadNode(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>
        /// Group index of a first character: A-Z give 0-25, 0-9 give 26-35, a space 36 and
        /// anything else 37.
        /// </summary>
        public static int GetAlphabetNumber(string firstChar)
        {
            if (string.IsNullOrEmpty(firstChar))
                return 37;
            char c = char.ToUpperInvariant(firstChar[0]);
            if (c >= 'A' && c <= 'Z')
                return c - 'A';
            if (c >= '0' && c <= '9')
                return 26 + (c - '0');
            if (c == ' ')
                return 36;
            return 37;
        }

        public static bool HasImage(string name)
        {
            return DatabaseHelper.Instance.hasImage(Settings.AppID, name);
        }

        public static ImageSource GetImageSorce(string name)
        {
            return LandeTec.Utilities.ImageTransform.GetImageSource(DatabaseHelper.Instance.getimage(Settings.AppID, name));
        }
    }
}
