using System.Collections.Generic;
using LandeTec.Application.FormFactory;
using LandeTec.Interfaces;
using LandeTec.nodes;
using LandeTec.Ui.Controls;
using Xamarin.Forms;

namespace LandeTec.Ui.Dynamic
{
    public partial class Page : ContentPage, ISwipeCallBack
    {
        /// <summary>
        /// A page of the app, built by the caller from xml through LayoutFactory.MakePageFromString.
        /// The page's stored metadata is loaded here, one MetaData per tag, so the layout finds it.
        /// </summary>
        public Page(ContentApplication app, string name, string version, string xml, bool isHomePage = false)
        {
            ContentApplication = app;
            Name = name;
            Version = version;
            XmlPage = xml;
            this.isHomePage = isHomePage;
            data = new Dictionary<string, string>();
            toolBar = new VC_StackLayout();
            pageToXML = new PageToXML(this);
            form = new VC_FormFactory(this);
            // A tag stored twice keeps its first row.
            foreach (MetaData meta in helper.getMetaDataForPage(app.Name, name, this))
            {
                if (!PageLogic.ContainsKey(meta.Tag))
                {
                    PageLogic.Add(meta.Tag, meta);
                }
            }
            // The values saveKey kept for this page and user (SaveKeyData) come back.
            foreach (LandeTec.Database.Models.PageSaveDataTableV2 row in helper.getPageSaveData($"{Settings.AppID}", name))
            {
                setSaveData(row.Key, row.Data);
                setSaveDataDisplay(row.Key, row.Display);
            }
            SizeChanged += PageSizeChanged;
        }

        /// <summary>
        /// Adds the selected row to the list of each "tag" named in prams. "page" or "getPage"
        /// picks the page for the tags after it.
        /// </summary>
        void AddItemToMeta(string[] prams, WrappedSelection<ListViewData> selectedItem)
        {
            Page pageToAdd = this;
            for (int i = 0; i < prams.Length; i++)
            {
                switch (prams[i])
                {
                    case "page":
                    case "getPage":
                        pageToAdd = ContentApplication.getPageL(prams[++i]);
                        break;
                    case "tag":
                        if (pageToAdd.PageLogic.ContainsKey(prams[++i]))
                        {
                            pageToAdd.PageLogic[prams[i]].AddListRow(selectedItem.Item.raw);
                        }
                        break;
                }
            }
        }
    }
}
