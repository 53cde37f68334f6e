/*
 * Popup dialog page that shows a title, a message and a row of buttons built from a dictionary.
 * Assigning Buttons rebuilds the row: each key becomes a button's text and its value becomes the
 * button's name. Buttons with a non-empty name also send clicks to the current page's handler, and
 * every button closes the popup. Close removes the popup, unfocuses it and runs the callback given
 * to the constructor. Handle_OnFinish unsubscribes Close from the application's resume event and
 * runs the same callback.
 */
using System;
using System.Collections.Generic;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Dynamic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace LandeTec.Ui.Pages
{
    public partial  class DialogView : PopupPage
    {
        /// <summary>
        /// Assigning this rebuilds the buttons at once, so ButtonsOriention must be set before it
        /// to take effect.
        /// </summary>
        public Dictionary<string, string> Buttons
        {
            get { return _buttons; }
            set
            {
                _buttons = value;
                SetupButtons();
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                // Raises change notification so bindings refresh the shown text; the parameterless
                // constructor makes this page its own binding context.
                OnPropertyChanged("Message");
            }
        }

        public string AlertTitle
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("AlertTitle");
            }
        }

        /// <summary>
        /// Null when the parameterless constructor is used, in which case closing invokes nothing.
        /// </summary>
        readonly Action _callback;
        private string _message = "";
        private string _title ="";
        private Dictionary<string,string> _buttons = new Dictionary<string, string>();
        public StackOrientation ButtonsOriention = StackOrientation.Horizontal;
        public DialogView()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this page's
            // properties.
            BindingContext = this;
            CloseWhenBackgroundIsClicked = true;
            InitializeComponent();
        }

        public DialogView(Action callback, bool cancellable = false)
        {
            InitializeComponent();
            _callback = callback;
            CloseWhenBackgroundIsClicked = true;
        }

        private void Handle_OnFinish(object sender, EventArgs e)
        {
            GarnelorXamarinApplication.ApplicationOnResume -= Close;
            _callback?.Invoke();
        }

        private void SetupButtons()
        {
            StackLayout buttonsPanel = (StackLayout) FindByName("ButtonsPanel");
            List<VC_Button> btns = new List<VC_Button>();
            // A "Cancel" entry with an empty name is added when missing, so it only closes the
            // popup; the entry goes into the assigned dictionary itself.
            if (!_buttons.ContainsKey("Cancel"))
            {
                _buttons.Add("Cancel","");
            }
            if (buttonsPanel != null)
            {
                LandeTec.Ui.Dynamic.Page currentPage = GarnelorXamarinApplication.Instance.getCurrentPage();
                // Example: {"OK":"save"} yields OK (name "save", notifies the page, closes) and
                // then Cancel (closes only).
                foreach (string buttonKey in _buttons.Keys)
                {
                    var btn = new VC_Button()
                    {
                        name = _buttons[buttonKey],
                        Text = buttonKey ,
                        TextColor = LayoutFactory.getColor("vcarebluelight"),
                        BackgroundColor = Color.White
                    };
                    // When executed, the command only copies the name into CommandParameter.
                    btn.Command = new Command(tag =>
                    {
                        btn.CommandParameter = btn.name;
                    });
                    if (!string.IsNullOrEmpty(btn.name))
                    {
                        btn.Clicked += currentPage.OnButtonClicked;
                    }
                    btn.Clicked += Close;
                    btns.Add(btn);
                }
                // Clearing first means a repeated assignment replaces the grid instead of
                // appending a second one.
                buttonsPanel.Children.Clear();
                buttonsPanel.Orientation = ButtonsOriention;
                buttonsPanel.WidthRequest = 550;
            }
            Grid grid = new Grid() { HorizontalOptions= LayoutOptions.StartAndExpand };
            grid.WidthRequest = 550;
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60) });
            // Each button gets an equal star column in one 60-unit row, so two buttons each take
            // half of the 550 width.
            for (int i = 0; i < btns.Count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid.Children.Add(btns[i], i,0);
            }
            
            buttonsPanel.Children.Add(grid);
        }

        void Close(object sender, EventArgs e)
        {
            // Removal is started but not awaited, so the callback can run before the close
            // animation finishes.
            PopupNavigation.RemovePageAsync(this, true);
            Unfocus();
            if (_callback != null)
            {
                _callback?.Invoke();
            }
        }
    }
}
