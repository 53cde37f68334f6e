/*
 * Keeps in-memory collections of camera photos, grouped by a collection key, and drives them from
 * action parameter strings. Action reads the "photo" sub-action and hands off to TakePhoto,
 * AddLastPhotoToListAsync, DeleteNode, UpdateNode and UpdateListEntry, and each of these parses
 * its own entry with ActionRoute.GetPrams as name/value token pairs. TakePhoto captures a picture
 * into the shared static _photoEntry and LastPhotoStr64. Later calls consume that state:
 * AddLastPhotoToListAsync files the pending entry into a collection and clears it, and UpdateNode
 * copies the base64 text into a page node. PhotoListToNode flattens a collection into row
 * dictionaries, and SendPhotos passes each photo of a collection to a SOAP method.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LandeTec.Application.ActionLogic;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Dynamic;
using LandeTec.GarneLorMods;
using Xamarin.Forms;
using Page = LandeTec.Ui.Dynamic.Page;

namespace LandeTec.Utilities
{
    public class PhotoManager
    {
        /// <summary>
        /// Collection key used when no attid is given, or when the given one is blank after
        /// trimming.
        /// </summary>
        public const string DEFAULT = "default";
        public const string PHOTO_PRAM_NAME = "&photo";
        /// <summary>
        /// Read again on every access, so it always refers to the page the application shows at
        /// that moment, not the page that was current when the manager was created.
        /// </summary>
        private Page _page => GarnelorXamarinApplication.Instance.getCurrentPage();
        private static PhotoManager _instance;
        /// <summary>
        /// Created on first access. ClearAll, Clear and Action work through Instance.Photos, so
        /// they change this shared object even when they are called on another PhotoManager built
        /// with the public constructor.
        /// </summary>
        public static PhotoManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PhotoManager();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Maps a collection key (attid) to its PhotoList. Inside a PhotoList each photo has an int
        /// key. PhotoListToNode writes that key into the IdNode field, and DeleteNode and
        /// UpdateListEntry parse it back to remove the photo.
        /// </summary>
        public Dictionary<string, PhotoList> Photos { get; protected set; }
        /// <summary>
        /// Base64 of the last captured photo. It is static, so every instance shares it. TakePhoto
        /// resets it to null at the start and sets it only when the photo is shown in an image
        /// view. ClearAll and Clear also reset it, and UpdateNode does nothing while it is null.
        /// </summary>
        public static string LastPhotoStr64 { get; protected set; }
        /// <summary>
        /// The photo taken by the last TakePhoto. It stays pending until AddLastPhotoToListAsync
        /// stores it and sets this back to null.
        /// </summary>
        private static PhotoEntry _photoEntry;
        public string KeyCode { get; protected set; } = "oid";
        /// <summary>
        /// Field names used in the rows built by PhotoListToNode. PhotoListToNode can overwrite
        /// PhotoNode, NameNode, DateNode and IdNode from its config, and the new names stay in
        /// force for every later call on this instance.
        /// </summary>
        public string PhotoNode { get; protected set; } = "photo";
        public string DateNode { get; protected set; } = "date";
        public string IdNode { get; protected set; } = "localId";
        public string NameNode { get; protected set; } = "name";
        /// <summary>
        /// Name of the row field that holds the collection key. DeleteNode and UpdateListEntry read
        /// it to find which collection a row's photo belongs to.
        /// </summary>
        public string AttID { get; protected set; } = "attid";
        /// <summary>
        /// Set by the "isdatetime" option of PhotoListToNode and kept for later calls. It chooses
        /// whether row dates include the time.
        /// </summary>
        private bool isDateTime;

        public PhotoManager()
        {
            Photos = new Dictionary<string, PhotoList>();
        }
        /// <summary>
        /// Replaces the dictionary rather than emptying it, so any reference already taken to the
        /// old dictionary keeps its contents. It also drops the pending photo and its base64 text.
        /// </summary>
        public void ClearAll()
        {
            Instance.Photos = new Dictionary<string, PhotoList>();
            LastPhotoStr64 = null;
            _photoEntry = null;
        }
        /// <summary>
        /// Leaves the named collection present and empty, creating it if it was missing. It also
        /// discards the pending photo, so a following AddLastPhotoToListAsync has nothing to save.
        /// </summary>
        public void Clear(string PhotoCollectionID)
        {
            if (Instance.Photos.ContainsKey(PhotoCollectionID))
            {
                Instance.Photos[PhotoCollectionID] = new PhotoList();
            }
            else
            {
                Instance.Photos.Add(PhotoCollectionID, new PhotoList());
            }
            LastPhotoStr64 = null;
            _photoEntry = null;
        }
        /// <value>
        ///     clear - the viewable to set the souce of  to null should not work if its not VC_image
        ///     showMessage - to show the message box default true
        ///     attID - the PhotoCollctionID default "default"
        ///     message - the message that is displaed in the mesaage box default "Your photo has been added"
        ///     nameTag - if not set it will use the defaulting naming witch uses day time and custom name if there is one
        ///     page - page to look for the nametag
        /// </value>
        public async Task AddLastPhotoToListAsync(Dictionary<string, string> config)
        {
            // Defaults used when the "config" entry does not override them: the default
            // collection, a confirmation alert shown with this text, and no view to clear.
            string viewId = "";
            string id = DEFAULT;
            string message = "Your photo has been added";
            bool showMessage = true;

            // With no pending photo, the whole call does nothing: config is not parsed, no alert
            // is shown and viewId stays empty.
            if (_photoEntry != null)
            {
                if (config.ContainsKey("config"))
                {
                    // Tokens are name/value pairs, and each case takes its value with ++i. Order
                    // matters, because "nametag" reads from whichever page was chosen before it.
                    // For example "page P2 nametag txtName attid site" takes the name from view
                    // txtName on P2 and stores the photo in collection "site".
                    string[] progs = ActionRoute.GetPrams(config["config"]);
                    Page pge = _page;

                    for (int i = 0; i < progs.Length; i++)
                    {
                        switch (progs[i].ToLower())
                        {
                            case "attid":
                                id = progs[++i].Trim();
                                if (string.IsNullOrEmpty(id))
                                {
                                    id = DEFAULT;
                                }
                                break;
                            case "showmessage":
                                // Case-insensitive match against "true". Any other value, "yes"
                                // included, turns the confirmation alert off.
                                showMessage = string.Compare(progs[++i], "true", true) == 0;
                                break;
                            case "message":
                                message = progs[++i];
                                break;
                            case "page":
                                // A page name that cannot be found falls back to the current page.
                                pge = GarnelorXamarinApplication.Instance.getCurrentPage().ContentApplication.getPageL(progs[++i]);
                                if (pge == null)
                                {
                                    pge = GarnelorXamarinApplication.Instance.getCurrentPage();
                                }
                                break;
                            case "nametag":
                                // The name from the view replaces the camera file name given by
                                // SetupOptions.
                                _photoEntry.Name = pge.getValueForTag(progs[++i]);
                                // A blank name shows an alert and returns before the entry is
                                // stored and before _photoEntry is cleared. The photo therefore
                                // stays pending, and a later call can store it once a name has
                                // been entered.
                                if (string.IsNullOrEmpty(_photoEntry.Name.Trim()))
                                {
                                    await GarnelorXamarinApplication.Instance.getCurrentPage().DisplayAlert("Error:", "Please provide a Name for this correspondent", "Ok");
                                    return;
                                }
                                break;
                            case "clear":
                                viewId = progs[++i];
                                break;
                            default:
                                ++i;
                                break;
                        }
                    }
                }
                // The collection is created the first time a photo is saved under its key.
                if (!Photos.ContainsKey(id))
                {
                    Photos.Add(id, new PhotoList());
                }
                Photos[id].AddPhoto = _photoEntry;
            }

            // The alert appears only when an entry was saved. It is not awaited, so the method
            // goes on without waiting for the user to close it.
            if (_photoEntry != null & showMessage)
            {
                GarnelorXamarinApplication.Instance.getCurrentPage().DisplayAlert("Photo", message, "Ok");
            }
            // Cleared so that a second call cannot save the same photo twice.
            _photoEntry = null;

            // The "clear" view is looked up on the current page, not on the page chosen with
            // "page". It is only acted on when its type is exactly VC_Image; subclasses fail the
            // GetType comparison.
            if (!string.IsNullOrEmpty(viewId))
            {
                if (GarnelorXamarinApplication.Instance.getCurrentPage().viewlist.ContainsKey(viewId))
                {
                    View view = GarnelorXamarinApplication.Instance.getCurrentPage().viewlist[viewId];

                    if (view.GetType() == typeof(VC_Image))
                    {
                        ((VC_Image)view).Source = null;
                    }
                }
            }
        }
        /// <summary>
        /// Only the "photo" entry is read here. Each command takes no value of its own, and the
        /// called method reads its parameters from another key of the same dictionary: "delete",
        /// "updateNode", "updatelist", or "config" and "photo" again. An unknown word also skips
        /// the token after it.
        /// </summary>
        public void Action(Dictionary<string, string> subActions)
        {
            if (subActions.ContainsKey("photo"))
            {
                string[] progs = ActionRoute.GetPrams(subActions["photo"]);
                for (int i = 0; i < progs.Length; i++)
                {
                    string name = progs[i].ToLower();

                    switch (name)
                    {
                        // Empties a collection that already exists. Unlike Clear, it does not
                        // create a missing collection and it leaves the pending photo alone.
                        case "clearphoto":
                            string clearTopic = progs[++i];
                            if (Instance.Photos.ContainsKey(clearTopic))
                            {
                                Instance.Photos[clearTopic] = new PhotoList();
                            }
                            break;
                        case "delete":
                            DeleteNode(subActions);
                            break;
                        case "updatenode":
                            UpdateNode(subActions);
                            break;
                        case "updatelist":
                            UpdateListEntry(subActions);
                            break;
                        case "savetolist":
                            // Neither AddLastPhotoToListAsync nor TakePhoto is awaited. Each runs
                            // until its first incomplete await, and then the loop continues, so
                            // commands later in the same string run before the camera or the alert
                            // has returned.
                            AddLastPhotoToListAsync(subActions);
                            break;
                        case "takephoto":
                            TakePhoto(subActions);
                            break;
                        default:
                            ++i;
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// Reads "updatelist" pairs, matched case-sensitively, unlike the lowered names in Action.
        /// "page" and "tag" must come before "key", because the row is looked up as soon as "key"
        /// is read. For example "tag photoList key localId" reads localId "3" from the current row
        /// of photoList and removes photo 3 from that row's collection.
        /// </summary>
        private void UpdateListEntry(Dictionary<string, string> subActions)
        {
            if (subActions.ContainsKey("updatelist"))
            {
                string[] progs = ActionRoute.GetPrams(subActions["updatelist"]);
                Page pge = GarnelorXamarinApplication.Instance.getCurrentPage();
                var tag = "";
                var key = "";

                for (int i = 0; i < progs.Length; i++)
                {
                    var name = progs[i];
                    switch (name)
                    {
                        case "page":
                            pge = _page.ContentApplication.getPageL(progs[++i]);

                            if (pge == null)
                            {
                                pge = _page;
                            }
                            break;
                        case "tag":
                            tag = progs[++i];
                            break;
                        case "key":
                            key = progs[++i];

                            var index = -1;
                            // A tag missing from the page, or a key missing from the row, is
                            // skipped without any message.
                            if (pge != null && pge.PageLogic.ContainsKey(tag))
                            {
                                var node = pge.PageLogic[tag].getNode();

                                if (node.ContainsKey(key))
                                {
                                    if (int.TryParse(node[key], out index))
                                    {
                                        // The node value is the photo's key in the list's
                                        // collection (the node's AttID, else the default), as
                                        // written by PhotoListToNode. Non-numeric values are
                                        // ignored.
                                        RemovePhoto(index, node.ContainsKey(AttID) ? node[AttID] : DEFAULT);
                                    }
                                }
                            }
                            break;
                        default:
                            ++i;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the "delete" entry and handles it the same way as UpdateListEntry, except that the
        /// starting page comes from _page. For example "page Gallery tag list key localId" removes
        /// the photo whose key is stored in localId of the current row of list on page Gallery.
        /// </summary>
        private void DeleteNode(Dictionary<string, string> subActions)
        {
            if (subActions.ContainsKey("delete"))
            {
                string[] progs = ActionRoute.GetPrams(subActions["delete"]);
                Page pge = _page;
                var tag = "";
                var key = "";

                for (int i = 0; i < progs.Length; i++)
                {
                    var name = progs[i];
                    switch (name)
                    {
                        case "page":
                            pge = _page.ContentApplication.getPageL(progs[++i]);

                            if (pge == null)
                            {
                                pge = _page;
                            }
                            break;
                        case "tag":
                            tag = progs[++i];
                            break;
                        case "key":
                            key = progs[++i];

                            var index = -1;
                            if (pge != null && pge.PageLogic.ContainsKey(tag))
                            {
                                var node = pge.PageLogic[tag].getNode();

                                if (node.ContainsKey(key))
                                {
                                    if (int.TryParse(node[key], out index))
                                    {
                                        // Looks up the collection from the row's AttID field, or
                                        // DEFAULT if the row has none. A non-numeric key value
                                        // removes nothing.
                                        RemovePhoto(index, node.ContainsKey(AttID) ? node[AttID] : DEFAULT);
                                    }
                                }
                            }
                            break;
                        default:
                            ++i;
                            break;
                    }
                }
            }
        }

        private void UpdateNode(Dictionary<string, string> subActions)
        {
            // With no base64 photo available (no capture yet, a capture that was never shown in a
            // view, or a Clear), there is nothing to write.
            if (LastPhotoStr64 == null)
            {
                return;
            }
            // The dictionary key "updateNode" is matched exactly, with a capital N.
            if (subActions.ContainsKey("updateNode"))
            {
                string[] progs = ActionRoute.GetPrams(subActions["updateNode"]);
                Page pge = _page;
                var tag = "";
                var key = "";

                for (int i = 0; i < progs.Length; i++)
                {
                    var name = progs[i];
                    switch (name)
                    {
                        case "page":
                            pge = _page.ContentApplication.getPageL(progs[++i]);

                            if (pge == null)
                            {
                                pge = _page;
                            }
                            break;
                        case "tag":
                            tag = progs[++i];
                            break;
                        case "key":
                            key = progs[++i];
                            try
                            {
                                // First tries the current node (nodes at NodeID) of the tagged
                                // logic, and the key must already exist there. Otherwise it falls
                                // back to the page's external node, and only that branch calls
                                // updateAll to refresh the page.
                                if (pge.PageLogic.ContainsKey(tag) && pge.PageLogic[tag].nodes[pge.PageLogic[tag].NodeID].ContainsKey(key))
                                {
                                    pge.PageLogic[tag].nodes[pge.PageLogic[tag].NodeID][key] = LastPhotoStr64;
                                }
                                else if (pge.getExtranalNode().ContainsKey(key))
                                {
                                    pge.getExtranalNode()[key] = LastPhotoStr64;
                                    pge.updateAll();
                                }
                            }
                            catch (Exception ex)
                            {
                                var msg = ex.Message;
                            }
                            break;
                        default:
                            ++i;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Defaults: Medium size, the "Sample" directory, a name built from UTC time in
        /// yyyyMMddHHmmss form plus ".jpg", and cropping allowed. "config" pairs can then override
        /// them, and when an option is repeated the last one wins.
        /// </summary>
        private StoreCameraMediaOptions SetupOptions(Dictionary<string, string> config)
        {
            StoreCameraMediaOptions mediaOptions = new StoreCameraMediaOptions
            {
                PhotoSize = PhotoSize.Medium,
                Directory = "Sample",
                Name = $"{DateTime.UtcNow:yyyyMMddHHmmss}.jpg",
                AllowCropping = true
            };

            if (config.ContainsKey("config"))
            {
                string[] progs = ActionRoute.GetPrams(config["config"]);
                Page pge = _page;

                for (int i = 0; i < progs.Length; i++)
                {
                    string name = progs[i].ToLower();
                    switch (name)
                    {
                        case "page":
                            pge = _page.ContentApplication.getPageL(progs[++i]);

                            if (pge == null)
                            {
                                pge = _page;
                            }
                            break;
                        case "nametag":
                            // The value of the tagged view becomes the file name exactly as it is,
                            // with no ".jpg" added. TakePhoto also uses it as the entry's name.
                            mediaOptions.Name = pge.getValueForTag(progs[++i]);
                            break;
                        case "width":
                        // Both "width" and "height" set the single MaxWidthHeight limit and switch
                        // the size mode. For example "width 800" gives MaxWidthHeight 800. A
                        // non-numeric value still switches the mode but leaves the limit unset.
                        case "height":
                            int height = -1;
                            mediaOptions.PhotoSize = PhotoSize.MaxWidthHeight;
                            if (int.TryParse(progs[++i], out height))
                            {
                                mediaOptions.MaxWidthHeight = height;
                            }
                            break;
                        case "photosize":
                            string option = progs[++i];
                            // Each line changes the size only when its own word matches, ignoring
                            // case. An unknown word leaves the size as it was.
                            mediaOptions.PhotoSize = string.Compare(option, "small", true) == 0 ? PhotoSize.Small : mediaOptions.PhotoSize;
                            mediaOptions.PhotoSize = string.Compare(option, "medium", true) == 0 ? PhotoSize.Medium : mediaOptions.PhotoSize;
                            mediaOptions.PhotoSize = string.Compare(option, "large", true) == 0 ? PhotoSize.Large : mediaOptions.PhotoSize;
                            mediaOptions.PhotoSize = string.Compare(option, "maxwidthheight", true) == 0 ? PhotoSize.MaxWidthHeight : mediaOptions.PhotoSize;
                            mediaOptions.PhotoSize = string.Compare(option, "full", true) == 0 ? PhotoSize.Full : mediaOptions.PhotoSize;
                            mediaOptions.PhotoSize = string.Compare(option, "custom", true) == 0 ? PhotoSize.Custom : mediaOptions.PhotoSize;
                            break;
                        default:
                            ++i;
                            break;
                    }
                }
            }
            return mediaOptions;
        }
        /// <summary>
        /// async void, so callers cannot await it, and any exception is caught and logged here
        /// rather than passed back to them.
        /// </summary>
        public async void TakePhoto(Dictionary<string, string> config)
        {
            // Reset first, so a cancelled or failed capture does not leave an older photo's base64
            // for UpdateNode to use.
            LastPhotoStr64 = null;
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await _page.DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");

                    return;
                }

                if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                {
                    StoreCameraMediaOptions mediaOptions = SetupOptions(config);

                    MediaFile photo = await CrossMedia.Current.TakePhotoAsync(mediaOptions);

                    // No file was returned, for example because the user cancelled. The earlier
                    // pending entry, if any, is kept.
                    if (photo == null)
                    {
                        return;
                    }

                    // The buffer is sized to the stream length now, but it is filled only in the
                    // image-view branch below.
                    byte[] raw_data = new byte[photo.GetStream().Length];

                    // The new entry replaces any earlier pending one. String64 stays null unless
                    // the photo is shown in an image view.
                    _photoEntry = new PhotoEntry()
                    {
                        PhotoFile = photo,
                        Name = mediaOptions.Name,
                        String64 = null
                    };
                    // Reads "photo" pairs. "save" takes no value: it stores the entry in the
                    // collection chosen so far, so "attid" must come before "save".
                    if (config.ContainsKey("photo"))
                    {
                        string id = DEFAULT;
                        string viewId = "";
                        var path = "";
                        string tag = "", nodePageName = "";

                        string[] progs = ActionRoute.GetPrams(config["photo"]);

                        for (int i = 0; i < progs.Length; i++)
                        {
                            switch (progs[i].ToLower())
                            {
                                case "attid":
                                    id = progs[++i].Trim();
                                    if (string.IsNullOrEmpty(id))
                                    {
                                        id = DEFAULT;
                                    }
                                    break;
                                case "update":
                                    viewId = progs[++i];
                                    break;
                                case "phototag":
                                    path = progs[++i];
                                    break;
                                case "nodetag":
                                    tag = progs[++i];
                                    break;
                                case "nodepagename":
                                    nodePageName = progs[++i];
                                    break;
                                case "save":
                                    if (!Photos.ContainsKey(id))
                                    {
                                        Photos.Add(id, new PhotoList());
                                    }
                                    Photos[id].AddPhoto = _photoEntry;
                                    break;
                                default:
                                    ++i;
                                    break;
                            }
                        }

                        // Only when "update" names a view on the current page that is exactly a
                        // VC_Image is the photo shown, encoded to base64 and copied into a node.
                        // In every other case LastPhotoStr64 stays null.
                        if (_page.viewlist.ContainsKey(viewId))
                        {
                            View view = _page.viewlist[viewId];
                            if (view.GetType() == typeof(VC_Image))
                            {
                                VC_Image render = (VC_Image)view;
                                if (photo != null)
                                {
                                    // The factory asks the MediaFile for a stream each time the
                                    // image source loads.
                                    render.Source = ImageSource.FromStream(() =>
                                    {
                                        return photo.GetStream();
                                    });

                                    photo.GetStream().Read(raw_data, 0, Convert.ToInt32(photo.GetStream().Length));

                                    LastPhotoStr64 = Convert.ToBase64String(raw_data);
                                    _photoEntry.String64 = LastPhotoStr64;

                                    // "nodetag" and "nodepagename" must both be given. The base64
                                    // text is written to the field named by "phototag" in the
                                    // current node of that logic.
                                    if (!string.IsNullOrEmpty(tag) && !string.IsNullOrEmpty(nodePageName))
                                    {
                                        var pge = _page.ContentApplication.getPageL(nodePageName);
                                        if (pge != null && pge.PageLogic.ContainsKey(tag))
                                        {
                                            try
                                            {
                                                pge.PageLogic[tag].nodes[pge.PageLogic[tag].NodeID][path] = LastPhotoStr64;
                                            }
                                            catch
                                            {
                                                // The alert is not awaited, and the capture still
                                                // counts as done.
                                                _page.DisplayAlert("Error:", "Faild to update local image", "ok");
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                GarneLorMods.Utilities.Log(ex, "");
            }

        }
        /// <summary>
        /// Options are parsed only when the array holds at least two tokens. Each photo becomes a
        /// row with "~local" set to "true" and fields for collection key, base64, date, photo key
        /// and name. Rows are numbered 0, 1, … in enumeration order. For example, photos keyed 4
        /// and 7 become rows 0 and 1 with localId "4" and "7".
        /// </summary>
        public Dictionary<int, Dictionary<string, string>> PhotoListToNode(string[] config = null)
        {
            string id = DEFAULT;

            if (config != null && config.Length > 1)
            {
                for (int i = 0; i < config.Length; i++)
                {
                    string name = config[i].ToLower();
                    switch (name)
                    {
                        case "attid":
                            id = config[++i].Trim();
                            if (string.IsNullOrEmpty(id))
                            {
                                id = DEFAULT;
                            }
                            break;
                        case "photonode":
                            PhotoNode = config[++i];
                            break;
                        case "namenode":
                            NameNode = config[++i];
                            break;
                        case "datenode":
                            DateNode = config[++i];
                            break;
                        case "codenode":
                            IdNode = config[++i];
                            break;
                        case "isdatetime":
                            isDateTime = string.Compare(config[++i], "true", true) == 0;
                            break;
                        default:
                            ++i;
                            break;
                    }
                }
            }

            Dictionary<int, Dictionary<string, string>> table = new Dictionary<int, Dictionary<string, string>>();

            // A collection that does not exist gives an empty table.
            if (Photos.ContainsKey(id))
            {
                foreach (int keys in Photos[id].Photos.Keys)
                {
                    Dictionary<string, string> entry = new Dictionary<string, string>();
                    // The date is written as day/month/year, with hours and minutes added when
                    // isDateTime is set. The "/" is replaced by the current culture's date
                    // separator.
                    var date = isDateTime ? Photos[id].Photos[keys].Date.ToString("dd/MM/yyyy HH:mm") : Photos[id].Photos[keys].Date.ToString("dd/MM/yyyy");
                    entry.Add("~local", "true");
                    entry.Add(AttID, id);
                    entry.Add(PhotoNode, Photos[id].Photos[keys].String64);
                    entry.Add(DateNode, date);
                    entry.Add(IdNode, keys.ToString());
                    entry.Add(NameNode, Photos[id].Photos[keys].Name);

                    table.Add(table.Count, entry);
                }
            }
            return table;

        }
        /// <summary>
        /// The collection comes from the "attID" key (case-sensitive), trimmed, and falls back to
        /// DEFAULT when blank. "getex" names the page whose data supplies parameter values. Without
        /// a "sendex" entry nothing is sent.
        /// </summary>
        public void SendPhotos(Dictionary<string, string> sendPhotosPrm)
        {
            _page.ContentApplication.getPage();
            string nowPage = _page.Name;
            string attID = DEFAULT;
            if (sendPhotosPrm.ContainsKey("attID") && !string.IsNullOrEmpty(sendPhotosPrm["attID"].Trim()))
            {
                attID = sendPhotosPrm["attID"].Trim();
            }

            if (sendPhotosPrm.ContainsKey("photoPage") && string.Compare(sendPhotosPrm["photoPage"], _page.Name, true) != 0)
            {
                _page.ContentApplication.getPageL(sendPhotosPrm["photoPage"]);
                nowPage = _page.Name;
            }

            // Each parameter name may appear only once, because Dictionary.Add throws on a
            // repeated name.
            string[] webServiceProg = sendPhotosPrm.ContainsKey("sendex") ? ActionRoute.GetPrams(sendPhotosPrm["sendex"]) : null;
            string photosPage = sendPhotosPrm.ContainsKey("getex") ? sendPhotosPrm["getex"] : null;
            if (webServiceProg != null)
            {
                string method = "";
                Dictionary<string, string> StextoPass = new Dictionary<string, string>();
                string pName = "", nName = "", dName = "";
                Page pg = _page;
                if (photosPage != null)
                {
                    pg = _page.ContentApplication.getPageL(photosPage) ?? _page;
                }
                // webServiceProg is read as pairs of parameter name and source token. The
                // exception is "method", which is followed by the SOAP method name. When the
                // source is "photonode", "namenode" or "datenode", that parameter is refilled for
                // each photo below (until then it holds the token itself). For example
                // "method M p photonode n namenode" sends each photo with p set
                // to its base64 and n to its name.
                for (int i = 0; i < webServiceProg.Length; i++)
                {
                    // "method" is matched case-sensitively, while the photonode, namenode and
                    // datenode sources are matched ignoring case.
                    if (webServiceProg[i].Equals("method"))
                    {
                        method = webServiceProg[++i];// method is always stored as +1 of the method
                    }
                    else if (string.Compare(webServiceProg[1 + i], "photonode", true) == 0)
                    {
                        pName = webServiceProg[i];
                        StextoPass.Add(webServiceProg[i], webServiceProg[++i]);
                    }
                    else if (string.Compare(webServiceProg[1 + i], "namenode", true) == 0)
                    {
                        nName = webServiceProg[i];
                        StextoPass.Add(webServiceProg[i], webServiceProg[++i]);
                    }
                    else if (string.Compare(webServiceProg[1 + i], "datenode", true) == 0)
                    {
                        dName = webServiceProg[i];
                        StextoPass.Add(webServiceProg[i], webServiceProg[++i]);
                    }
                    else
                    {
                        // A source token is resolved in order: saved data, external node and view
                        // value on the "getex" page, then the same three on the current page. A
                        // token found nowhere drops the whole pair.
                        if (pg.SavedData.ContainsKey(webServiceProg[1 + i]))// if its a saved data
                        {
                            StextoPass.Add(webServiceProg[i], pg.SavedData[webServiceProg[++i]]);
                        }
                        else if (pg.getExtranalNode().ContainsKey(webServiceProg[1 + i]))
                        {
                            StextoPass.Add(webServiceProg[i], pg.getExtranalNode()[webServiceProg[++i]]);
                        }
                        else if (pg.viewlist.ContainsKey(webServiceProg[1 + i]))
                        {
                            StextoPass.Add(webServiceProg[i], pg.getValueForTag(webServiceProg[++i]));
                        }
                        else if (_page.getExtranalNode().ContainsKey(webServiceProg[1 + i]))
                        {
                            StextoPass.Add(webServiceProg[i], _page.getExtranalNode()[webServiceProg[++i]]);
                        }
                        else if (_page.SavedData.ContainsKey(webServiceProg[1 + i]))
                        {
                            StextoPass.Add(webServiceProg[i], _page.SavedData[webServiceProg[++i]]);
                        }
                        else if (_page.viewlist.ContainsKey(webServiceProg[1 + i]))
                        {
                            StextoPass.Add(webServiceProg[i], _page.getValueForTag(webServiceProg[++i]));
                        }
                        else
                        {
                            ++i;
                        }
                    }
                }
                // One SOAP call is made per photo, reusing the same dictionary, with the photo's
                // base64, name and date written over the per-photo parameters each time. A missing
                // collection sends nothing.
                if (Photos.ContainsKey(attID))
                {
                    foreach (int id in Photos[attID].Photos.Keys)
                    {
                        if (!string.IsNullOrEmpty(pName))
                        {
                            StextoPass[pName] = Photos[attID].Photos[id].String64;
                        }

                        if (!string.IsNullOrEmpty(nName))
                        {
                            StextoPass[nName] = Photos[attID].Photos[id].Name;
                        }
                        if (!string.IsNullOrEmpty(dName))
                        {
                            // DateTime.ToString() with no format, so the text follows the current
                            // culture.
                            StextoPass[dName] = Photos[attID].Photos[id].Date.ToString();
                        }

                        var photoStr = Soap.Net.ExecuteSoapMethod(method, StextoPass);
                    }
                }
            }

        }
        /// <summary>
        /// Returns false when the collection does not exist; otherwise it returns whatever
        /// PhotoList.RemovePhoto reports.
        /// </summary>
        public bool RemovePhoto(int id, string attId = DEFAULT)
        {
            bool removed = false;
            if (Photos.ContainsKey(attId))
            {
                removed = Photos[attId].RemovePhoto(id);
            }
            return removed;
        }



    }
}
