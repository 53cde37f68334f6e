/*
 * Holds the data for one list row: a header, twenty-one text fields (str plus str1 to str20),
 * twenty image slots and a header icon, a per-row checkbox and switch, and a raw key/value store.
 * IsSelected swaps the image in select and raises PropertyChanged under the name of select, so
 * bound views can refresh. strData builds a fresh snapshot dictionary of the text fields on every
 * read. Only the constructor sets tag and pageName, and it starts the row with the same image that
 * IsSelected uses for the deselected state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LandeTec.Ui.Controls;
using LandeTec.Utilities;
using Xamarin.Forms;

namespace LandeTec.nodes
{
    /// <summary>
    /// This is cell item that is presented on SubCategoryPage listView.
    /// </summary>

    public class ListViewData : INotifyPropertyChanged
    {
        /// <summary>
        /// Only the IsSelected setter raises this event, and only with the name of select; no other
        /// property here raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        //--------------------------------
        //
        // Here are variables that has been changed to public...
        // These are stringData and "specialized raw data" only for "specialized controls" such as switch...
        //
        //--------------------------------
        //
        
        public Dictionary<string, string> raw = new Dictionary<string, string>();
        /// <summary>
        /// Inserts or overwrites the value for Key in raw, so a repeated key replaces the earlier
        /// value instead of throwing as Dictionary.Add would.
        /// </summary>
        void addRaw(string Key, string value)
        {
            if (raw.ContainsKey(Key))
                raw[Key] = value;
            else
                raw.Add(Key, value);
        }
        /// <summary>
        /// Defaults to -1 until a caller assigns a node number.
        /// </summary>
        public int XMLNodeNum = -1;

        public bool IsCheckList = false;
        /// <summary>
        /// Starts false, so the first assignment of true counts as a change and the first
        /// assignment of false does nothing.
        /// </summary>
        bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Skips all work when the value is unchanged, so repeated assignments neither
                // reload the image nor raise a notification.
                if(_isSelected != value)
                {
                    _isSelected = value;

                    // True picks the selected image and false the deselected one; the false string
                    // is the same one the constructor uses, so a new row and a deselected row look
                    // alike.
                    if(value)
                        select = ImageTransform.GetImageSource("iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAYAAAAeP4ixAAAABmJLR0QA/wD/AP+gvaeTAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAAB3RJTUUH4QQRFxERLOlCqgAAAy1JREFUaN7tmD1IK0EQx/+7d41XaGEjKCmEFNp6lV2emEaxiRYiBizSpAkiiCDxFXn6TApFUMTGzlIlVwVBsBI7Oy2ukBMOLWxNce7tvEI8EhFe7vLx1LcDwzV7u/vb2ZmdGUZE+A7C8U1EgSgQBaJAFIgCaUb0MIOJCIwxWJZFx8fHsG0bQojoi+s64vE4UqkUpqam2Nv8UYSFTVFWVlbo/PwcAGAYBnRdjwwihEC1WgUAjI2NYXNzk0WejIga1nK5TKZpUjKZJMdxqBXiOA4lk0kyTZPK5TKF2U+thhqcTqfJNE1yHIeEECSlDK2+79d9hRDkOA6ZpknpdDoySChnt20bhmEgFouBcw7GWCgFAMYYDg8P8fT0BMYYOOeIxWIwDAO2bXcmagkhmvIJxhh2dnZwcHCAiYkJWGUrANR1vanA0bHwK6XE7e0tjo6O4Ps+OOco/CrA9/2v845IKQEA2Ww2sICUEtlsFpqmfR0QzjmKxSKen58DawwMDGBhYSGA7OiDGDW8X19f4+TkBFLKIEjs7+9DShn5AewoiJQSRIRcLle34Vwuh76+vgD0U4F8lF5wzpHP5+F5Hnzfh6ZpGBwcxNzcHJpJR9riI5ZlYXFxEVLKuvtORLi8vESlUoEQApy/LrW3t9dyiKZAGGM4PT1FoVDA1dUVpqenQUQB0MvLC5aWluo2vLy8jN7e3pZDNG2Rjd8b0DUOz/Pw+PiImZmZ13SBc6yurkJKCd/3oesahoaGAthPV48UiyUI/zUSeZ6Hh4cHzM7OolKp4OLiIrhSRITd3d2WRqmWgRARfiQSKJVKgWN7noe7uzvk8/k6f1lb+4nu7u7ATz5lhZh4B1Pr9LquY2RkBJOTk2h3a7YlR/Qe5u1LRNja2mrrlWp5ilIL85Yhr6+vo6urq61XKhLI31LtRCKB7e1t9PT0YH5+HuPj4w1botkSIdSf8XgcNzc3uL+/R39//4cnPTo6irOzs4bTDyklXNdFtVrF8PBwZyySSqUAAJlMBq7rflgF1sI1UjW6rotMJlM3/3/dRQkF8q36WqplqkAUiAJRIApEgSgQBaJAFMi/lj9j+LDDXLSI+AAAAABJRU5ErkJggg==");
                    else
                        select = ImageTransform.GetImageSource("iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAYAAAAeP4ixAAAABmJLR0QA/wD/AP+gvaeTAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAAB3RJTUUH4QQRFxEyjo4z2AAAAWdJREFUaN7tmLGNwyAUhn8IFUO4YwM2iOTWhXt3nsEzZJgUDJBJqLDkFagw76pIySW6kx3HubPfJz1R2IA+83jCAAzDMAzDbAcxp5Nzjs7nM7z3SCnNnlwpBWMM6rpGVVViVZGu6+hyuQAAtNZQSs2ePKWEGCMA4Hg84nQ6iVWWzzlH1loqy5JCCLQEIQQqy5KsteSco1VEmqYhay2FECilRDnnyTGO412bUqIQAllrqWma2SKT8sJ7D601iqIAEUGI6Zlw7XNtpZQoigJaa3jvZ39kOTWnX9kTP4kppV4qHPLTZXMcx0XG+bjI4XDYhkjOeRsicwrGnxRZChbZjMhSuc0rwiLfIKJ9rsi7xVcTeXdx2OceefWo/c5fhEkixhjEGNH3PXLOIKKHuD0EPnv+7P2+7xFjhDFmHZG6rgEAbdtiGAYIIR5CSnm3L36LYRjQtu3d+Lu+RdnMvRbDMAzDMAzDMP+OL+KTT/t5dy01AAAAAElFTkSuQmCC");
                    // select has a plain auto-property setter that raises nothing, so this
                    // explicit notification is what lets a bound image update; IsSelected itself
                    // is never announced.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(select)));
                }
            }
        }

        /// <summary>
        /// Each row creates its own checkbox and switch; strData reads checkbox.value under the key
        /// "checkbox".
        /// </summary>
        public VC_CheckBox checkbox = new VC_CheckBox();
        public Switch mainSwitch = new Switch();

        /// <summary>
        /// Starts true, but the checkbox's IsEnabled and IsVisible are not touched until selectable
        /// is assigned.
        /// </summary>
        bool _selectable { get; set; } = true;
        public bool selectable
        {
            get => _selectable;
            set
            {
                // Enabled and visible are set together, so a row that is not selectable hides its
                // checkbox entirely.
                checkbox.IsEnabled = value;
                checkbox.IsVisible = value;
                _selectable = value;
            }
        }
         public FontAttributes myFontAttributes { get; set; }
        /// <summary>
        /// Replaced on every read of strData, so it only ever holds the latest snapshot.
        /// </summary>
        Dictionary<string, string> _strData = new Dictionary<string, string>();
        public Dictionary<string, string> strData
        {
            get
            {
                // A new dictionary is built on each read, so the result is a snapshot and changes
                // to the returned dictionary do not reach the str fields or later reads.
                _strData = new Dictionary<string, string>();
                _strData.Add("header", header);
                _strData.Add("str", str);
                _strData.Add("str1", str1);
                _strData.Add("str2", str2);
                _strData.Add("str3", str3);
                _strData.Add("str4", str4);
                _strData.Add("str5", str5);
                _strData.Add("str6", str6);
                _strData.Add("str7", str7);
                _strData.Add("str8", str8);
                _strData.Add("str9", str9);
                _strData.Add("str10", str10);
                _strData.Add("str11", str11);
                _strData.Add("str12", str12);
                _strData.Add("str13", str13);
                _strData.Add("str14", str14);
                _strData.Add("str15", str15);
                _strData.Add("str16", str16);
                _strData.Add("str17", str17);
                _strData.Add("str18", str18);
                _strData.Add("str19", str19);
                _strData.Add("str20", str20);
                
                // The snapshot ends with 23 entries: header, str, str1 to str20, and the checkbox
                // value; every key is distinct, so Add never throws on a duplicate here.
                _strData.Add("checkbox", checkbox.value);

                return _strData;
            }
        }

        void addData(string Key, string value)
        {
            if (strData.ContainsKey(Key))
                strData[Key] = value;
            else
                strData.Add(Key, value);
        }
        //
        //--------------------------------

        internal string pageName { get; private set; }
        /// <summary>
        /// The private setter means only the constructor assigns tag after creation.
        /// </summary>
        public string tag { get; private set; }
        public int id { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null, so grouping code gets a value even when
        /// none is set.
        /// </summary>
        public string GroupByValue { get; set; } = "";
        /// <summary>
        /// Font size defaults to 16 unless the caller overrides it.
        /// </summary>
        public int iFontSize { get; set; } = 16;

        public string str { get; set; }
        public string str1 { get; set; }
        public string str2 { get; set; }
        public string str3 { get; set; }
        public string str4 { get; set; }
        public string str5 { get; set; }
        /// <summary>
        /// This is a Label control and is separate from the string property str1.
        /// </summary>
        public Label _str1 = new Label();
        public string str6 { get; set; }
        public string str7 { get; set; }
        public string str8 { get; set; }
        public string str9 { get; set; }
        public string str10 { get; set; }
        public string str11 { get; set; }
        public string str12 { get; set; }
        public string str13 { get; set; }
        public string str14 { get; set; }
        public string str15 { get; set; }
        public string str16 { get; set; }
        public string str17 { get; set; }
        public string str18 { get; set; }
        public string str19 { get; set; }
        public string str20 { get; set; }

        public string filter { get; set; }
        public string setPage { get; set; }

        public string header {get;set;}

        public ImageSource img1{get;set;}
        public ImageSource img2 { get; set; }
        public ImageSource img3 { get; set; }
        public ImageSource img4 { get; set; }
        public ImageSource img5 { get; set; }
        public ImageSource img6 { get; set; }
        public ImageSource img7 { get; set; }
        public ImageSource img8 { get; set; }
        public ImageSource img9 { get; set; }
        public ImageSource img10 { get; set; }
        public ImageSource img11 { get; set; }
        public ImageSource img12 { get; set; }
        public ImageSource img13 { get; set; }
        public ImageSource img14 { get; set; }
        public ImageSource img15 { get; set; }
        public ImageSource img16 { get; set; }
        public ImageSource img17 { get; set; }
        public ImageSource img18 { get; set; }
        public ImageSource img19 { get; set; }
        public ImageSource img20 { get; set; }
        public ImageSource headerIcon { get; set; }

        /// <summary>
        /// Holds the image for the current selection state; assigning it directly does not raise
        /// PropertyChanged, unlike going through IsSelected.
        /// </summary>
        public ImageSource select { get; set; }

        /// <summary>
        /// Each row gets its own new StackLayout and label; SelectDisplay is typed as Label but
        /// starts as a VC_Label.
        /// </summary>
        public StackLayout alert { get; set; } = new StackLayout();
        public Label SelectDisplay { get; set; } = new VC_Label();
        public string vOID { get; set; }
        /// <summary>
        /// Background colour is a hex string that defaults to "#ffffff".
        /// </summary>
        public string bgcolor { get; set; } = "#ffffff";
        public ListViewData(string str, string tag, string pageName)
        {
            this.pageName = pageName;
            this.tag = tag;
            this.str = str;
            // Starts with the deselected image while _isSelected stays false, so assigning
            // IsSelected = false afterwards is a no-op and keeps this image.
            select = ImageTransform.GetImageSource("iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAYAAAAeP4ixAAAABmJLR0QA/wD/AP+gvaeTAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAAB3RJTUUH4QQRFxEyjo4z2AAAAWdJREFUaN7tmLGNwyAUhn8IFUO4YwM2iOTWhXt3nsEzZJgUDJBJqLDkFagw76pIySW6kx3HubPfJz1R2IA+83jCAAzDMAzDbAcxp5Nzjs7nM7z3SCnNnlwpBWMM6rpGVVViVZGu6+hyuQAAtNZQSs2ePKWEGCMA4Hg84nQ6iVWWzzlH1loqy5JCCLQEIQQqy5KsteSco1VEmqYhay2FECilRDnnyTGO412bUqIQAllrqWma2SKT8sJ7D601iqIAEUGI6Zlw7XNtpZQoigJaa3jvZ39kOTWnX9kTP4kppV4qHPLTZXMcx0XG+bjI4XDYhkjOeRsicwrGnxRZChbZjMhSuc0rwiLfIKJ9rsi7xVcTeXdx2OceefWo/c5fhEkixhjEGNH3PXLOIKKHuD0EPnv+7P2+7xFjhDFmHZG6rgEAbdtiGAYIIR5CSnm3L36LYRjQtu3d+Lu+RdnMvRbDMAzDMAzDMP+OL+KTT/t5dy01AAAAAElFTkSuQmCC");
        }
    }
}
