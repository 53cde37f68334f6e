/*
 * A Grid that lays out a matrix of radio buttons, with one row per group title and one column per
 * option. Row 0 holds GroupTitle and the option labels and row 1 a gray divider. Each group's row
 * holds its title and its buttons, aligned under the labels. Assigning OptionValues builds the
 * buttons from the current OptionTitles, so titles must be set first; setting OptionTitles or
 * FontSize only redraws the existing buttons. UpdateSelectedRadio keeps one checked button per
 * group, and GetValues reports the checked ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using LandeTec.Ui.Controls;


namespace LandeTec.Ui.Controls
{
    public class VC_RadioGridLayout : Grid
    {
        public string Name { get; set; }

        public string GroupTitle = "";
        public int HeaderFontSize = 18;
        /// <summary>
        /// Starts at -1, but the constructor replaces it with a default Label's font size; group
        /// title labels use it.
        /// </summary>
        private double _fontSize = -1d;
        public double FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                _fontSize = value;
                UpdateGrid();
            }
        }
        public FontAttributes HeaderFontAttributes = FontAttributes.Bold;
        public Color HeaderFontColor = Color.Black;

        private List<string> _optionTitles = new List<string>();


        public List<string> OptionTitles
        {
            get
            {
                return _optionTitles;
            }
            set
            {
                _optionTitles = value;
                UpdateGrid();
            }
        }

        /// <summary>
        /// Write-only: option keys become the column labels and their values become the buttons'
        /// Value.
        /// </summary>
        public Dictionary<string, string> OptionValues
        {
            set
            {
                SetupRadioButtons(value);
                UpdateGrid();
            }
        }


        /// <summary>
        /// Option keys, in order, shown as header labels.
        /// </summary>
        private List<string> _optionValue = new List<string>();
        /// <summary>
        /// Group title to its buttons; a button's Index is its position in its list.
        /// </summary>
        private Dictionary<string, List<RadioButton>> _radioOptions = new Dictionary<string, List<RadioButton>>();

        /// <summary>
        /// Appended after each entry by GetValues.
        /// </summary>
        public string TextSeparator =",";

        public VC_RadioGridLayout()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Label l = new Label();
            // Written to the field directly, so the constructor does not trigger a redraw.
            _fontSize = l.FontSize;
        }

        /// <summary>
        /// Example: titles ["Q1","Q2"] and {"Yes":"Y","No":"N"} give four buttons, and each group
        /// has Index 0 with value Y and Index 1 with value N. A title listed twice appends a second
        /// set to the same list, with indexes continuing from the first.
        /// </summary>
        private void SetupRadioButtons(Dictionary<string,string> optionValues)
        {
            _radioOptions = new Dictionary<string, List<RadioButton>>();
            SetupOptionDisplayValues(optionValues);
            foreach (string groupTitle in OptionTitles)
            {
                if (!_radioOptions.ContainsKey(groupTitle))
                {
                    _radioOptions.Add(groupTitle, new List<RadioButton>());
                }

                foreach (string option in optionValues.Keys)
                {
                    // Index is the count before adding, so it matches the button's position in its
                    // list.
                    _radioOptions[groupTitle].Add(new RadioButton(this)
                    {
                        Value = optionValues[option],
                        GroupName = groupTitle,
                        Index = _radioOptions[groupTitle].Count
                    });
                }
            }
            UpdateGrid();
        }

      private void SetupOptionDisplayValues(Dictionary<string,string> optionValues)
        {
            var list = new List<string>();

            foreach (string key in optionValues.Keys)
            {
                list.Add(key);
            }
            _optionValue= list;
        }

        /// <summary>
        /// Nothing is drawn until titles and buttons both exist. Children are cleared here,
        /// so each redraw replaces the old views.
        /// </summary>
        private void UpdateGrid()
        {
            if (_optionTitles.Count > 0 && _radioOptions.Count > 0)
            {
                Children.Clear();
                ColumnDefinitions.Clear();
                RowDefinitions.Clear();
                MakeHeader();
                MakeBody();
            }
        }

        /// <summary>
        /// Column 0 holds the group titles, and each option adds a star column. cell ends at the
        /// option count plus one, which is the total column count, so the divider spans every
        /// column. Example: two options give columns 0 to 2 and a span of 3; with no options the
        /// span keeps its default of 1.
        /// </summary>
        private void MakeHeader()
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            VC_9pLabel header = new VC_9pLabel()
            {
                Text = GroupTitle,
                FontSize = HeaderFontSize,
                FontAttributes = HeaderFontAttributes,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = HeaderFontColor
            };
            header.SetValue(Grid.RowProperty, 0);
            header.SetValue(Grid.ColumnProperty, 0);
            Children.Add(header);
            int cell = 1;
            foreach (var option in _optionValue)
            {

                ColumnDefinitions.Add(new ColumnDefinition() { Width =  GridLength.Star});

                VC_9pLabel label = new VC_9pLabel()
                {
                    Text = option,
                    FontSize = HeaderFontSize,
                    FontAttributes = HeaderFontAttributes,
                    TextColor = HeaderFontColor
                };
                label.SetValue(Grid.RowProperty, 0);
                label.SetValue(Grid.ColumnProperty, cell++);
                Children.Add(label);
            }
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            VC_StackLayout bottomLine = new VC_StackLayout()
            { HeightRequest = 2, BackgroundColor = Color.Gray, VerticalOptions = LayoutOptions.FillAndExpand };
            bottomLine.SetValue(Grid.RowProperty, 1);
            bottomLine.SetValue(Grid.ColumnProperty, 0);
            if (cell > 1)
            {
                bottomLine.SetValue(Grid.ColumnSpanProperty, cell);
            }

            Children.Add(bottomLine);
        }

        /// <summary>
        /// row starts at 1 and is incremented before use, so the first group lands in row 2, below
        /// the header and divider. Buttons take columns 1 to n, under the option labels. Each group
        /// adds two RowDefinitions.
        /// </summary>
        private void MakeBody()
        {
            int row = 1;
            int cell = 0;
            foreach (var optionGroup in _radioOptions.Keys)
            {
                RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                VC_9pLabel label = new VC_9pLabel()
                {
                    Text = optionGroup,
                    FontSize = _fontSize
                };

                label.SetValue(Grid.RowProperty, ++row);
                label.SetValue(Grid.ColumnProperty, 0);
                Children.Add(label);
                // Reset for each group so its buttons start in column 1.
                cell = 0;
                foreach (var option in _radioOptions[optionGroup])
                {
                    option.SetValue(Grid.RowProperty, row);
                    option.SetValue(Grid.ColumnProperty, ++cell);
                    Children.Add(option);
                }
                RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the button has no group name or its group is
        /// unknown. Every button in the group is unchecked, then the one at the button's Index is
        /// checked, so at most one stays checked per group.
        /// </summary>
        public void UpdateSelectedRadio(RadioButton radioButton)
        {
            if (string.IsNullOrEmpty(radioButton.GroupName))
            {
                throw new InvalidOperationException("Group name has not been set");
            }

            if (!_radioOptions.ContainsKey(radioButton.GroupName))
            {
                throw new InvalidOperationException("Group name Was not found in the group collection");
            }

            if (radioButton.Index < 0 || radioButton.Index > _radioOptions[radioButton.GroupName].Count)
            {
                throw new InvalidOperationException("Radio button index of (" + radioButton.Index + ") is out of range for the of group " + radioButton.GroupName);
            }

            foreach (RadioButton radio in _radioOptions[radioButton.GroupName])
            {
                radio.IsChecked = false;
            }

            _radioOptions[radioButton.GroupName][radioButton.Index].IsChecked = true;
        }



        /// <summary>
        /// Concatenates "value of title" plus TextSeparator for every checked button, ending with a
        /// trailing separator. Example: Y checked in Q1 and N in Q2 gives "Y of Q1,N of Q2,";
        /// nothing checked gives an empty string.
        /// </summary>
        public string GetValues()
        {
            string rnt = "";
            foreach (string groupTitle in _radioOptions.Keys)
            {
                foreach (var button in _radioOptions[groupTitle])
                {
                    if (button.IsChecked)
                    {
                        rnt += button.Value + " of " + groupTitle + TextSeparator;
                    }
                }
            }
            return rnt;
        }

    }
}
