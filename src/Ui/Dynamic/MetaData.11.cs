using System;
using System.Collections.Generic;

namespace LandeTec.Ui.Dynamic
{
    public partial class MetaData
    {
        /// <summary>
        /// The item and the button settings that a list node's button handler works on.
        /// </summary>
        class di
        {
            public MetaData ph;
            public Dictionary<string, string> buttonSettings;
        }

        partial class PageChanger
        {
            public int nodeNum;
            public di pi;
        }

        const string PAGE_ENGINE = "The page engine";

        public void copyListView(MetaData source) { throw new NotImplementedException(PAGE_ENGINE); }
        public void setDropDown(string value) { throw new NotImplementedException(PAGE_ENGINE); }
        public bool setDropDownWithOption(string value, bool restrict) { throw new NotImplementedException(PAGE_ENGINE); }
        public string XmlGet(string[] prams) { throw new NotImplementedException(PAGE_ENGINE); }
        public void Toggle() { throw new NotImplementedException(PAGE_ENGINE); }
        public void onChange(string value) { throw new NotImplementedException(PAGE_ENGINE); }
        void SetOnce(Dictionary<string, string> update) { throw new NotImplementedException(PAGE_ENGINE); }
        void CountDays(Dictionary<string, string> update) { throw new NotImplementedException(PAGE_ENGINE); }
        void Clear(Dictionary<string, string> update) { throw new NotImplementedException(PAGE_ENGINE); }
        void GetSaveValue(Dictionary<string, string> update) { throw new NotImplementedException(PAGE_ENGINE); }
        void AddPhotoList(string[] prams) { throw new NotImplementedException(PAGE_ENGINE); }
        void DisplayHTMLSettings() { throw new NotImplementedException(PAGE_ENGINE); }
        void GetServerData() { throw new NotImplementedException(PAGE_ENGINE); }
        DateTime setCacheTimeToLive() { throw new NotImplementedException(PAGE_ENGINE); }
        bool UseCache(Dictionary<string, string> update, string method, Dictionary<string, string> vars) { throw new NotImplementedException(PAGE_ENGINE); }
        bool SendConfig(Dictionary<string, string> vars) { throw new NotImplementedException(PAGE_ENGINE); }
        void HideFadeView(List<string> tags, bool hide, bool fade) { throw new NotImplementedException(PAGE_ENGINE); }
        void LoadImage(Dictionary<string, string> update) { throw new NotImplementedException(PAGE_ENGINE); }
        void CombineListSetup(string[] prams) { throw new NotImplementedException(PAGE_ENGINE); }
        void getNodes(string[] prams) { throw new NotImplementedException(PAGE_ENGINE); }
        void AddCustomNode() { throw new NotImplementedException(PAGE_ENGINE); }
        VCXMLNode createVCXMLFromXML(string xml, string nodeName) { throw new NotImplementedException(PAGE_ENGINE); }
        void SetDisplay(string[] prams) { throw new NotImplementedException(PAGE_ENGINE); }
        void updateValue(string[] prams, string xml) { throw new NotImplementedException(PAGE_ENGINE); }
        void setToControl(string value, MetaData target) { throw new NotImplementedException(PAGE_ENGINE); }
        void Filter(string value) { throw new NotImplementedException(PAGE_ENGINE); }
        void UpdateCheckBox() { throw new NotImplementedException(PAGE_ENGINE); }
    }
}
