/*
 * A StackLayout that collects named input views and serializes chosen ones into an XML fragment.
 * Views indexes views for EnableView, ToXML lists the views GetXML writes, and SaveCon holds
 * checkboxes that AddToXML requires to be checked.
 */
using System.Collections.Generic;
using System.Net;
using LandeTec.Utilities;
using Xamarin.Forms;

namespace LandeTec.Ui.Controls
{
    public class VC_Panel : StackLayout
    {
        public string Name { get; set; } = "";
        public string Code { get; set; } = "";
        public string ItemNode = "TaskItem";
        public string RootNode = "TaskItem";

        public string MetadataKey;

        public Dictionary<string, View> Views = new Dictionary<string, View>();
        public Dictionary<string, View> ToXML = new Dictionary<string, View>();
        public List<VC_CheckBox> SaveCon = new List<VC_CheckBox>();
        public VC_StackLayout Panel = new VC_StackLayout();
        public string BeaconId;
        /// <summary>
        /// True only when every checkbox in SaveCon is checked; an empty SaveCon gives true.
        /// </summary>
        public bool AddToXML()
        {
            var rnt = true;

            if (SaveCon.Count > 0)
                foreach (var check in SaveCon)
                {
                    if (!check.Checked)
                        rnt = false;
                }

            return rnt;
        }

        /// <summary>
        /// Builds the fragment by string concatenation. ItemNode wraps a Name element holding Code,
        /// then one element per ToXML key whose text is that view's HTML-encoded value. Example:
        /// ItemNode "TaskItem", Name "Id", Code "7" and ToXML {"Note": editor with "a&amp;b"} give
        /// &lt;TaskItem&gt;&lt;Id&gt;7&lt;/Id&gt;&lt;Note&gt;a&amp;amp;b&lt;/Note&gt;&lt;/TaskItem&gt;.
        /// </summary>
        public string GetXML()
        {
            string rnt = "<" + ItemNode + ">";
            rnt += "<" + Name + ">" + Code + "</" + Name + ">";
            foreach (string k in ToXML.Keys)
            {
                rnt += "<" + k + ">" + WebUtility.HtmlEncode(getValue(ToXML[k])) + "</" + k + ">";
            }
            rnt += "</" + ItemNode + ">";
            return rnt;
        }

        /// <summary>
        /// Chooses by the exact runtime type name, so subclasses and any other view give an empty
        /// string.
        /// </summary>
        private string getValue(View v)
        {
            string rnt = "";
            string type = v.GetType().Name;
            switch (type)
            {
                case "VC_Editor":
                    rnt = ((VC_Editor)v).Text.RemoveEmoji();
                    break;
                case "VC_CheckBox":
                    // Writes Checked as "True" or "False".
                    rnt = ((VC_CheckBox)v).Checked.ToString();
                    break;
            }
            return rnt;
        }

        /// <summary>
        /// Unknown keys are ignored. Editors also get a white background when enabled and a light
        /// gray one when disabled.
        /// </summary>
        internal void EnableView(string value, bool IsEnable)
        {
            if (Views.ContainsKey(value))
            {
                Views[value].IsEnabled = IsEnable;
                if (Views[value].GetType() == typeof(VC_Editor))
                {
                    var v = (VC_Editor)Views[value];
                    if (IsEnable)
                    {
                        v.BackgroundColor = Color.White;
                    }
                    else
                    {
                        v.BackgroundColor = Color.LightGray;
                    }
                }
            }
        }
    }
}
