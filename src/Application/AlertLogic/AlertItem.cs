/*
 * Shows an icon and a label side by side as a tappable alert row. Tapping either child runs
 * OnClick, which opens a dialog only after ActionData has been given an informationMessage entry.
 * The dialog's title, button text and body are read from AlertData under node names that the
 * informationMessage options can change, with built-in fallbacks.
 */
using System;
using System.Collections.Generic;
using LandeTec.Application.ActionLogic;
using LandeTec.Ui.Controls;
using Xamarin.Forms;

namespace LandeTec.Application.AlertLogic
{
    public class AlertItem : VC_StackLayout
    {
        public const string INFORMATION_MESSAGE = "informationMessage";

        public VC_Image Icon { get; } = new VC_Image() { HeightRequest = 25, WidthRequest = 25 };
        public VC_Label Description { get; } = new VC_Label() { VerticalOptions = LayoutOptions.Center };
        /// <summary>
        /// Holds the dialog text that OnClick reads; it stays an empty dictionary when the
        /// constructor gets null.
        /// </summary>
        public Dictionary<string, string> AlertData { get; protected set; } = new Dictionary<string, string>();

        public string PhotoNodeName { get; protected set; } = "photo";
        public string CachePhotoNodeName { get; protected set; } = "vOID";
        public string DescriptionNodeName { get; protected set; }
            = "description";

        /// <summary>
        /// UpdateActions sets this to true when ActionData holds informationMessage, and nothing
        /// here sets it back to false.
        /// </summary>
        private bool _hasInformationMessage;

        private string Title = "Help Information";
        private string TitleNode = "title";
        private string descriptionNode = "description";
        private string actionNode = "";
        private string okmessage = "OK";
        private string okmessageNode = "OK";

        public Dictionary<string, string> _actionData = new Dictionary<string, string>();
        /// <summary>
        /// Assigning ActionData re-parses its options at once through UpdateActions; changing the
        /// dictionary's contents afterwards does not.
        /// </summary>
        public Dictionary<string, string> ActionData
        { get { return _actionData; } set { _actionData = value; UpdateActions(); } }


        public AlertItem(Dictionary<string, string> alertData
            , string photoNodeName, string cachePhotoNodeName
            , string descriptionNodeName)
        {
            PhotoNodeName = photoNodeName;
            CachePhotoNodeName = cachePhotoNodeName;
            DescriptionNodeName = descriptionNodeName;

            if (alertData != null)
            {
                AlertData = alertData;
            }

            Setup();
        }

        private void Setup()
        {
            Orientation = StackOrientation.Horizontal;
            Padding = new Thickness(3, 3, 3, 3);
            // Assigns 25 to HeightRequest and then the same value to MinimumHeightRequest,
            // matching the 25-unit icon.
            MinimumHeightRequest = HeightRequest = 25;

            UpdatePanel();
            SetupOnClickEvent();
        }

        private void SetupOnClickEvent()
        {
            // One recognizer is shared by the label and the icon, so a tap on either raises the
            // same Tapped handler.
            var tapped = new TapGestureRecognizer {  };
            tapped.Tapped += OnClick;


            Description.GestureRecognizers.Add(tapped);
            Icon.GestureRecognizers.Add(tapped);
            Icon.SingleTap += OnClick;
        }

        private void UpdateActions()
        {
            if (ActionData.ContainsKey(INFORMATION_MESSAGE))
            {
                string[] actions = ActionRoute.GetPrams(ActionData[INFORMATION_MESSAGE]);
                _hasInformationMessage = true;

                // Options come as name/value pairs. Each name consumes the next element with ++i,
                // so a name at the very end with no value is ignored, and unknown names are skipped.
                for (int i = 0; i < actions.Length; i++)
                {
                    if (i + 1 >= actions.Length) break;
                    // Names match without regard to case, so Title and title both work. An unknown
                    // name does not consume its value, so that value is examined next as a name:
                    // for color, red, title, Help the loop skips color and red and then sets Title
                    // to Help.
                    switch (actions[i].ToLower())
                    {
                        case "title":
                            Title = actions[++i];
                            break;
                        case "titlenode":
                            TitleNode = actions[++i];
                            break;
                        case "descriptionnode":
                            descriptionNode = actions[++i];
                            break;
                        case "actionnode":
                            actionNode = actions[++i];
                            break;
                    }
                }
            }
        }

        public delegate void AlertClickedHandler();

        public void OnClick(object sender, EventArgs e)
        {
            if (_hasInformationMessage)
            {
                //display ok box
                var page = GarnelorXamarinApplication.Instance.getCurrentPage();

                if (page != null)
                {
                    var title = AlertData.ContainsKey(TitleNode)
                        ? AlertData[TitleNode] : Title;

                    // A present but empty title falls back to Title, the same as a missing node.
                    if (string.IsNullOrEmpty(title)) title = Title;

                    var okmessage = AlertData.ContainsKey(okmessageNode)
                        ? AlertData[okmessageNode] : this.okmessage;

                    if (string.IsNullOrEmpty(okmessage)) okmessage = this.okmessage;

                    // The body is read under descriptionNode, which the descriptionnode option
                    // sets, not under the DescriptionNodeName property given to the constructor.
                    var content = AlertData.ContainsKey(descriptionNode)
                        ? AlertData[descriptionNode] : "";

                    // With no body text, no dialog is shown at all.
                    if (!string.IsNullOrEmpty(content))
                    {
                        page.DisplayAlert(title, content, okmessage);
                    }
                }
            }
        }

        private void UpdatePanel()
        {
            // Clearing first keeps the icon and label from being added twice if the panel is
            // rebuilt.
            Children.Clear();
            Children.Add(Icon);
            Children.Add(Description);
        }
    }
}
