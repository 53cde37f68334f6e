/*
 * A Picker that shows the values of a key-to-text dictionary and maps the chosen row back to its
 * key. Assigning DataSet rebuilds two indexes, one by row position and one by key, and fills
 * ItemsSource with the display texts in key order. The getters read SelectedIndex against these
 * indexes, and SetIndexOfData selects a row from a key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using LandeTec.nodes;

namespace LandeTec.Ui.Controls
{
    public  class VC_Picker : Picker
    {
        public string name { get; set; }

        public Dictionary<string, string> DataSet
        {
            get
            {
                return _DataSet;
            }
            set
            {
                _DataSet = value;
                SetupDropDown();
            }
        }
        /// <summary>
        /// Row position to entry; positions run 0, 1, 2 in DataSet enumeration order.
        /// </summary>
        Dictionary<int, IndexData> _intIndexDataSet = new Dictionary<int, IndexData>();

        /// <summary>
        /// Key to entry, used by SetIndexOfData.
        /// </summary>
        Dictionary<string, IndexData> _dataIndexDataSet = new Dictionary<string, IndexData>();
        private void SetupDropDown()
        {

             _intIndexDataSet = new Dictionary<int, IndexData>();
             _dataIndexDataSet = new Dictionary<string, IndexData>();
            var list = new List<string>();
             foreach( string key in _DataSet.Keys)
            {
                // Index is the count before insertion, so it equals the entry's row in the list
                // handed to ItemsSource.
                var id = new IndexData() { Data = _DataSet[key], Key = key , Index = _intIndexDataSet.Count};
                _intIndexDataSet.Add(id.Index, id);
                if(!_dataIndexDataSet.ContainsKey(id.Key))
                _dataIndexDataSet.Add(id.Key, id);

                list.Add(_DataSet[key]);
            }

            ItemsSource = list;
        }

        /// <summary>
        /// If the selected row's stored text equals the displayed text, the result first becomes
        /// that row's key. That result is then looked up among DataSet's values. If found, the
        /// first key holding that value is returned; otherwise the displayed text is returned.
        /// </summary>
        public string GetKeyValue
        {
            get
            {
                var rnt = GetDisplayValue;
                if (SelectedIndex > -1 && _intIndexDataSet.ContainsKey(SelectedIndex) && string.Compare(_intIndexDataSet[SelectedIndex].Data, rnt) == 0)
                {
                    rnt = _intIndexDataSet[SelectedIndex].Key;
                }
                if (DataSet.ContainsValue(rnt))
                {

                    rnt = DataSet.FirstOrDefault(x => x.Value == rnt).Key;
                }
                else
                {
                    rnt = GetDisplayValue;
                }
                return rnt;
            }
        }

        /// <summary>
        /// Same first step as GetKeyValue, but the result is kept when it is not one of DataSet's
        /// values. Example: DataSet {"1":"Red","2":"Blue"} with Blue selected gives row 1. Its
        /// stored text "Blue" equals the display, so "2" is returned.
        /// </summary>
        public string GetKeyOnlyValue
        {
            get
            {
                var rnt = GetDisplayValue;
                if (SelectedIndex > -1 && _intIndexDataSet.ContainsKey(SelectedIndex) && string.Compare(_intIndexDataSet[SelectedIndex].Data, rnt) == 0)
                {
                    rnt = _intIndexDataSet[SelectedIndex].Key;
                }
                if (DataSet.ContainsValue(rnt))
                {
                    
                    rnt = DataSet.FirstOrDefault(x => x.Value == rnt).Key;
                }
                return rnt;
            }
        }

        /// <summary>
        /// Text of the selected row, or empty when nothing is selected (SelectedIndex -1).
        /// </summary>
        public string GetDisplayValue
        {
            get
            {
                string rnt = "";
                if (SelectedIndex > -1)
                {
                    rnt = Items[SelectedIndex];
                }
                return rnt;
            }
        }

        /// <summary>
        /// Matches data against DataSet keys, not display texts. Returns false for null data or an
        /// empty DataSet, and rebuilds the indexes if they are empty. When the key is found, its
        /// row is selected and true is returned; otherwise the selection is left unchanged and
        /// false is returned.
        /// </summary>
        public bool SetIndexOfData(string data)
        {
            if (data == null || _DataSet.Count == 0)
                return false;

            if(_dataIndexDataSet.Count == 0)
            {
                SetupDropDown();
            }

            var rnt = _dataIndexDataSet.ContainsKey(data);
            if (_dataIndexDataSet.ContainsKey(data))
                this.SelectedIndex = _dataIndexDataSet[data].Index;

            return rnt;
        }
        private Dictionary<string,string> _DataSet = new Dictionary<string, string>();

        public VC_Picker()
        {
        }

        class IndexData
        {
            public int Index;
            public string Key;
            public string Data;
        }
    }
}
