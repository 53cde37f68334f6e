   /*
    * Keeps an in-memory cache of SOAP method responses and of images pulled out of SOAP XML, plus
    * a small harness that loads stored application data and records test results. Callers register
    * a method name with the CachedServerData singleton, then store responses under that method and
    * a string key built from the call parameters. Reads succeed only for registered methods whose
    * entry was updated within the last day. Background downloads parse a flat key/value string
    * array, register the method, call Soap.Net.ExecuteSoapMethod, and then either cache the reply
    * or extract images from it. In the testing namespace, DataLoad reads client URLs and per-app
    * data from the local databases and reports each failure through ApplicationTest.AddResult into
    * one shared static result list.
    */
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Xml.Linq;
   using LandeTec.Application.ActionLogic;
   using LandeTec.Application.FormFactory;
   using LandeTec.Database;
   using LandeTec.Utilities;
   using LandeTec.GarneLorMods;
   using Xamarin.Forms;

   namespace LandeTec.Application
   {
       /// <summary>
       /// Bundles a method name with its form and parameters; Prams starts empty, while Details
       /// stays null until a caller assigns it.
       /// </summary>
       public class AssessmentMethodPrams
       {
           public string Method;
           public VC_FormFactory Form;
           public Dictionary<string, string> Prams = new Dictionary<string, string>();
           public Dictionary<string, string> Details;
       }

       /// <summary>
       /// Per-method response cache, reached through the lazily created Instance. A method must be
       /// registered through AddMethodToCache before any store or lookup for it succeeds.
       /// </summary>
       public class CachedServerData
       {
           /// <summary>
           /// Whitelist of method names; CacheData and HasCacheData ignore any method not listed
           /// here.
           /// </summary>
           private List<string> _methodsToCache = new List<string>();
           /// <summary>
           /// One CachedData per method name, each holding that method's responses keyed by
           /// parameter string.
           /// </summary>
           private Dictionary<string, CachedData> _cachedData = new Dictionary<string, CachedData>();

           private static CachedServerData _cachedServerData;

           /// <summary>
           /// Images keyed by the value of the configured name element; SaveImages only adds keys,
           /// so the first image stored for a key is kept.
           /// </summary>
           public static Dictionary<string, ImageSource> CachedImage { get; protected set; } = new Dictionary<string, ImageSource>();

           public static CachedServerData Instance
           {
               get
               {
                   // Created on first access and shared by every caller, including the background
                   // workers below.
                   if (_cachedServerData == null)
                   {
                       _cachedServerData = new CachedServerData();
                   }

                   return _cachedServerData;
               }
           }

           public void AddMethodToCache(string methodName)
           {
               if (!_methodsToCache.Contains(methodName))
               {
                   _methodsToCache.Add(methodName);
               }
           }

           /// <summary>
           /// Fetches the response from the SOAP service first and then stores it; the fetch
           /// happens even when the method is not registered, in which case the result is dropped
           /// and false is returned.
           /// </summary>
           public bool CacheData(string method, Dictionary<string, string> parameters) => CacheData(method, parameters, Soap.Net.ExecuteSoapMethod(method, parameters));

           public void BackGroundDownload(string[] parametersArray)
           {
               var bw = new System.ComponentModel.BackgroundWorker();
               // The handler belongs to Instance rather than this object, and no
               // RunWorkerCompleted handler is attached, so the caller gets no result or exception
               // back.
               bw.DoWork += Instance.DownloadInTheBackground;
               bw.RunWorkerAsync(parametersArray);
           }

           /// <summary>
           /// Expects a dictionary with "cache" and "images" entries, as read by
           /// DownloadImagesInTheBackground.
           /// </summary>
           public void BackGroundDownload(Dictionary<string, string> parametersArray)
           {
               var bw = new System.ComponentModel.BackgroundWorker();
               bw.DoWork += Instance.DownloadImagesInTheBackground;
               bw.RunWorkerAsync(parametersArray);
           }

           /// <summary>
           /// parametersArray is a flat list of key/value pairs in which the pair whose key is
           /// "method" names the method, e.g. ["method","GetList","id","7"] gives method "GetList"
           /// with parameters {id:7}. The array must have an even length, because each key reads
           /// the following element as its value. Unlike DownloadInTheBackground, this overload
           /// does not register the method.
           /// </summary>
           public bool CacheData(string[] parametersArray, string dataToSave = null)
           {
               var method = "";
               var perams = new Dictionary<string, string>();
               for (var i = 0; i < parametersArray.Length; i++)
               {
                   var key = parametersArray[i];
                   if (key == "method")
                   {
                       method = parametersArray[++i];
                       continue;
                   }

                   perams.Add(parametersArray[i], parametersArray[++i]);
               }

               var returnValue = false;
               // With no data supplied, the response is fetched from the SOAP service; otherwise
               // the supplied text is cached as is.
               if (string.IsNullOrEmpty(dataToSave))
               {
                   returnValue = CacheData(method, perams);
               }
               else
               {
                   returnValue = CacheData(method, perams, dataToSave);
               }

               return returnValue;
           }

           public bool CacheData(string method, Dictionary<string, string> parameters, string data)
           {
               // Returns false without storing anything for unregistered or empty method names.
               if (!_methodsToCache.Contains(method) || string.IsNullOrEmpty(method)) return false;
               if (_cachedData.ContainsKey(method))
               {
                   // Existing entry: replaces or adds the value for this parameter key and also
                   // refreshes that method's timestamp.
                   return _cachedData[method].CacheData(parameters, data);
               }

               _cachedData.Add(method, new CachedData(parameters, data));
               // New entry: the constructor stores nothing for blank data, so this reports false
               // in that case.
               return _cachedData[method].HasData(parameters);
           }

           public bool HasCacheData(string method, Dictionary<string, string> parameters)
           {
               var hasData = false;
               // An unregistered method always reports no data, even if an entry for it still
               // exists.
               if (_methodsToCache.Contains(method))
               {
                   try
                   {
                       if (!string.IsNullOrEmpty(method) && _cachedData.ContainsKey(method))
                       {
                           // HasData returns false once the method's entry is more than a day old.
                           hasData = _cachedData[method].HasData(parameters);
                       }
                   }
                   catch (Exception ex)
                   {
                       var stacktrace = ex.Message;
                       var stackMessage = ex.Source;
                       hasData = false;
                   }
               }

               return hasData;
           }

           public string GetCacheData(string method, Dictionary<string, string> parameters)
           {
               string returnData = null;
               // Returns null on a miss or an expired entry, so callers must fall back to
               // fetching.
               if (!string.IsNullOrEmpty(method) && HasCacheData(method, parameters))
               {
                   returnData = _cachedData[method].GetCachedData(parameters);
               }

               return returnData;
           }

           public void ClearCacheData()
           {
               // Drops all cached responses; registered method names in _methodsToCache are kept.
               _cachedData = new Dictionary<string, CachedData>();
           }

           public bool ClearCacheData(string method)
           {
               var hasRemoved = false;
               if (!string.IsNullOrEmpty(method) && _cachedData.ContainsKey(method))
               {
                   hasRemoved = true;
                   // Keeps the key but resets it to an empty entry; returns true only when the
                   // method had an entry to reset.
                   _cachedData[method] = new CachedData();
               }

               return hasRemoved;
           }

           #region Private Methods

           /// <summary>
           /// Runs on a worker thread. It parses the same key/value array format as
           /// CacheData(string[]) but registers the method before storing, so the whitelist check
           /// in CacheData passes.
           /// </summary>
           public void DownloadInTheBackground(object sender, System.ComponentModel.DoWorkEventArgs e)
           {
               var paramsArry = (string[])e.Argument;
               if (paramsArry == null)
               {
                   return;
               }

               var method = "";
               var perams = new Dictionary<string, string>();
               for (var i = 0; i < paramsArry.Length; i++)
               {
                   var key = paramsArry[i];
                   if (key == "method")
                   {
                       method = paramsArry[++i];
                       Instance.AddMethodToCache(method);
                       continue;
                   }

                   perams.Add(paramsArry[i], paramsArry[++i]);
               }

               // Calls the overload that fetches from the SOAP service, so the download itself
               // happens on this worker thread.
               CacheData(method, perams);
           }

           public void DownloadImagesInTheBackground(object sender, System.ComponentModel.DoWorkEventArgs e)
           {
               var prams = (Dictionary<string, string>)e.Argument;
               if (prams == null)
               {
                   return;
               }

               // Both entries must exist, because the dictionary indexer throws for a missing key;
               // each one is split by ActionRoute.GetPrams into a key/value array.
               var cache = ActionRoute.GetPrams(prams["cache"]);
               var imagePrams = ActionRoute.GetPrams(prams["images"]);
               var method = "";
               var perams = new Dictionary<string, string>();
               for (var i = 0; i < cache.Length; i++)
               {
                   var key = cache[i];
                   if (key == "method")
                   {
                       method = cache[++i];
                       Instance.AddMethodToCache(method);
                       continue;
                   }

                   perams.Add(cache[i], cache[++i]);
               }

               // The reply is not stored in the response cache; it is only mined for images.
               var data = Soap.Net.ExecuteSoapMethod(method, perams);
               SaveImages(imagePrams, data);
           }

           private void SaveImages(string[] imageConfig, string data)
           {
               // Empty or null replies are ignored, and no images are added.
               if (string.IsNullOrEmpty(data)) return;
               GarneLorMods.Utilities.LoadNode(data);
               // Default element names, which imageConfig can override with pairs such as
               // ["node","item","key","name"]. Entries other than node, key or data
               // (case-insensitive) are skipped one element at a time.
               var nameNode = "key";
               var imageNode = "data";
               var nodeName = "node";
               for (var i = 0; i < imageConfig.Length; i++)
               {
                   switch (imageConfig[i].ToLower())
                   {
                       case "node":
                           nodeName = imageConfig[++i];
                           continue;
                       case "key":
                           nameNode = imageConfig[++i];
                           continue;
                       case "data":
                           imageNode = imageConfig[++i];
                           continue;
                   }

               }

               // Each record maps its child element names to their text; a record becomes an image
               // only if it has both the name element and the data element.
               var nodeDetails = MakeNodes(data, new Dictionary<int, Dictionary<string, string>>(), nodeName);
               foreach (var nodeDetail in nodeDetails.Values)
               {
                   try
                   {
                       if (nodeDetail.ContainsKey(nameNode) && nodeDetail.ContainsKey(imageNode))
                       {
                           var key = nodeDetail[nameNode];
                           if (!CachedImage.ContainsKey(key))
                           {
                               // ImageTransform.GetImageSource converts the data text; a failure
                               // here is logged and the loop moves on to the next record.
                               CachedImage.Add(key, ImageTransform.GetImageSource(nodeDetail[imageNode]));
                           }
                       }
                   }
                   catch (Exception e)
                   {
                       GarneLorMods.Utilities.Log(e, "");
                   }
               }
           }

           /// <summary>
           /// Appends one dictionary per matching element to nodes, keyed by position (0, 1, 2, …),
           /// and returns the same instance that was passed in.
           /// </summary>
           private static Dictionary<int, Dictionary<string, string>>
               MakeNodes(string xml, Dictionary<int, Dictionary<string, string>> nodes, string nodeName)
           {
               var doc = XDocument.Parse(xml);
               // Tries the element name in the document's namespace first, as reported by
               // Soap.GetNameSpace.
               var nodeDetails = doc.Root.Descendants(Soap.GetNameSpace(doc) + nodeName)
                   .Select(r => r.Elements()).ToList();

               // if not found check without namespace
               if (nodeDetails.Count < 1)
               {
                   nodeDetails = doc.Root.Descendants(nodeName)
                       .Select(r => r.Elements()).ToList();
               }

               foreach (var xElements in nodeDetails)
               {
                   try
                   {
                       var dataCollected = new Dictionary<string, string>();
                       foreach (var node in xElements)
                       {
                           // When a record repeats a child name, only its first value is kept.
                           if (!dataCollected.ContainsKey(node.Name.LocalName))
                           {
                               // XName.ToString gives "{namespace}local" for namespaced names,
                               // e.g. "{urn:x}key" becomes "key" after everything up to the last
                               // '}' is cut off; names without a namespace pass through unchanged.
                               var nodeName2 = node.Name.ToString();
                               nodeName2 = nodeName2.Substring(
                                   nodeName2.LastIndexOf('}') + 1,
                                   nodeName2.Length - (nodeName2.LastIndexOf('}') + 1));
                               dataCollected.Add(nodeName2, node.Value);
                           }
                       }

                       // Using the current count as the key keeps records in document order
                       // without gaps.
                       var nodePosition = nodes.Count;
                       nodes.Add(nodePosition, dataCollected);
                   }
                   catch (Exception e)
                   {
                       // A record that fails is logged and skipped; the records already collected
                       // remain.
                       GarneLorMods.Utilities.Log(
                           "Failed to create VCXML for Node: " + nodeName + " " + e.ToString());
                   }
               }

               return nodes;
           }


           #endregion
       }

       /// <summary>
       /// Cached responses for one method, keyed by parameter string, sharing one timestamp that is
       /// refreshed on every successful store.
       /// </summary>
       public class CachedData
       {
           public const string NO_PRAMS = "no prams";
           private Dictionary<string, string> _data = new Dictionary<string, string>();
           /// <summary>
           /// Every key shares this one timestamp, so storing any key extends the lifetime of all
           /// the others.
           /// </summary>
           private DateTime LastUpdated = DateTime.Now;

           public CachedData()
           {
               LastUpdated = DateTime.Now;
           }

           public CachedData(Dictionary<string, string> parameters, string Data)
           {
               // A null or empty parameter set is stored under NO_PRAMS, which matches the key
               // PramsToKey builds for an empty dictionary.
               if (parameters == null || parameters.Count == 0)
               {
                   // then cache it as no prams
                   CacheData(Data);
                   return;
               }

               var key = PramsToKey(parameters);
               CacheData(key, Data);
           }

           public bool HasData(Dictionary<string, string> parameters)
           {
               // Entries older than one day count as missing, although the data is still held and
               // can still be read by GetCachedData.
               if (LastUpdated < DateTime.Now.AddDays(-1))
                   return false;

               var key = PramsToKey(parameters);
               return _data.ContainsKey(key);
           }

           /// <summary>
           /// Checks only for the parameterless entry and does not apply the one-day age check.
           /// </summary>
           public bool HasData()
           {
               return _data.ContainsKey(NO_PRAMS);
           }

           public bool CacheData(Dictionary<string, string> parameters, string Data)
           {
               return CacheData(PramsToKey(parameters), Data);
           }

           public bool CacheData(string Data)
           {
               return CacheData(NO_PRAMS, Data);
           }

           public string GetCachedData(Dictionary<string, string> parameters)
           {
               var key = PramsToKey(parameters);
               return GetCachedData(key);
           }

           public string GetCachedData(string key)
           {
               // Returns null for an unknown key.
               string dataRequested = null;
               if (_data.ContainsKey(key))
               {
                   dataRequested = _data[key];
               }

               return dataRequested;
           }

           private bool CacheData(string key, string Data)
           {
               // Whitespace-only data is rejected and leaves the timestamp unchanged; Data must
               // not be null, since Trim is called on it.
               if (string.IsNullOrEmpty(Data.Trim()))
               {
                   return false;
               }

               LastUpdated = DateTime.Now;
               if (_data.ContainsKey(key))
               {
                   _data[key] = Data;
               }
               else
               {
                   _data.Add(key, Data);
               }

               return true;
           }

           /// <summary>
           /// Concatenates each key and value followed by dots, e.g. {id:7, type:a} gives
           /// "id.7.type.a." and an empty dictionary gives "no prams". Keys are taken in the
           /// dictionary's enumeration order, so the same pairs added in a different order can
           /// produce a different key.
           /// </summary>
           private string PramsToKey(Dictionary<string, string> parameters)
           {
               var key = (parameters.Count > 0) ? "" : NO_PRAMS;
               foreach (var keyOP in parameters.Keys)
               {
                   key += keyOP + "." + parameters[keyOP] + ".";
               }

               return key;
           }
       }
   }

   #region -----------TEST

   namespace LandeTec.Application.TestingFramework
   {
       using System.Diagnostics;
       using Database.Models;

       /// <summary>
       /// Everything DataLoad gathers for one application on one client URL.
       /// </summary>
       public class ApplicationData
       {
           public string AppId;
           public string AppName;
           public string URL_Name;
           public string URL;
           public Dictionary<string, string> HTML_data = new Dictionary<string, string>();
           public Dictionary<string, TemplateData> FormPages = new Dictionary<string, TemplateData>();
           public List<FormTemplatesMetadataTable> FormMetaData = new List<FormTemplatesMetadataTable>();
           public Dictionary<string, AppsTable> Pages = new Dictionary<string, AppsTable>();
           public Dictionary<string, Dictionary<string, string>> MetaData = new Dictionary<string, Dictionary<string, string>>();
           public List<string> Methods = new List<string>();
           public Dictionary<string, string> Images = new Dictionary<string, string>();
       }

       public class TemplateData
       {
           public string Name;
           public string Page;
           public string Template;
       }

       /// <summary>
       /// Static test runner whose results accumulate in _results, keyed by insertion order.
       /// </summary>
       public class ApplicationTest
       {
           public static string HTML_Results;
           private static Dictionary<int, ResultsData> _results = new Dictionary<int, ResultsData>();

           public static bool HasErrors
           {
               get
               {
                   var hasErrors = false;
                   // True as soon as any recorded result has at least one error.
                   foreach (var theResult in _results.Values)
                   {
                       if (!theResult.HasPassed)
                       {
                           hasErrors = true;
                       }
                   }

                   return hasErrors;
               }
           }

           public const string WEB_METHODS_XML_REQUEST = "&wsdl=wsdl";

           public static bool RunTests()
           {
               // Results are reset before DataLoad runs, so errors reported while loading are kept
               // in this run's results; the method returns false regardless of the outcome.
               _results = new Dictionary<int, ResultsData>();
               _dataToTest = new DataLoad();
               TestJadeMethod();
               return false;
           }

           private static void TestJadeMethod()
           {
               foreach (var theData in _dataToTest.LoadedData)
               {

               }
           }

           private static void ConnectionTest()
           {
               // The result carries no errors, so it counts as passed.
               AddResult(new ResultsData() { TestName = "Internet Conncetion" });
           }

           public static void AddResult(ResultsData result)
           {
               // Recreates the list if it is null, so errors can be recorded even before RunTests
               // has run.
               if (_results == null) _results = new Dictionary<int, ResultsData>();
               _results.Add(_results.Count, result);
           }

           private static DataLoad _dataToTest;
       }

       public class DataLoad
       {
           /// <summary>
           /// Queries the client database on every access, so Setup reads it once for the null
           /// check and again for the loop.
           /// </summary>
           public List<ClientURLTable> ClientURLs => ClientDatabaseHelper.Instance.GetAllClientUrls();

           public List<ApplicationData> LoadedData { get; protected set; } = new List<ApplicationData>();

           /// <summary>
           /// The constructor does all the loading, and failures are recorded as results instead of
           /// being thrown.
           /// </summary>
           public DataLoad()
           {
               Setup();
           }

           private void Setup()
           {
               if (ClientURLs == null)
               {
                   AddOneError("Loading URL(s)", "Faild to get Client URLs from local database");
                   return;
               }

               // First pass creates one ApplicationData for each application id under each client
               // URL.
               foreach (var theURL in ClientURLs)
               {
                   var appNames = ClientDatabaseHelper.Instance.GetApplicationIds(theURL.Name, Settings.APP_CODE);
                   foreach (var appName in appNames)
                   {
                       var newData = new ApplicationData();
                       newData.URL = theURL.URL;
                       newData.URL_Name = theURL.Name;
                       newData.AppId = appName;
                       newData.AppName = DatabaseHelper.Instance.GetApplicationName(appName);
                       LoadedData.Add(newData);
                   }
               }

               // Second pass fills each application from the local database; Pages is looked up by
               // AppName, while the other tables use AppId.
               foreach (var theData in LoadedData)
               {
                   try
                   {
                       theData.FormPages = DatabaseHelper.Instance.GetAllFromTemplate(theData.AppId);
                       theData.FormMetaData = DatabaseHelper.Instance.GetAllFromTemplateMetadata(theData.AppId);
                       theData.HTML_data = DatabaseHelper.Instance.GetAllHTMLData();
                       theData.Images = DatabaseHelper.Instance.GetAllImagesForApp(theData.AppId);
                       theData.Pages = DatabaseHelper.Instance.GetAllPagesForApp(theData.AppName);
                       foreach (var page in theData.Pages.Values)
                       {
                           var metaData = DatabaseHelper.Instance.GetAllMetaDataForApp(page.Name, page.PageName);
                           foreach (var key in metaData.Keys)
                           {
                               try
                               {
                                   // A metadata key already added from another page makes Add
                                   // throw; that error is recorded and the remaining keys are
                                   // still read.
                                   theData.MetaData.Add(key, metaData[key]);
                               }
                               catch (Exception ex)
                               {
                                   AddOneError("Error with " + theData.AppName,
                                       "mutiable Page:" + key + " was found " + ex.Message);
                               }
                           }
                       }
                   }
                   catch (Exception ex)
                   {
                       AddOneError("Error with " + theData.AppName,
                           ex.Message + " ~ stackTrace:" + ex.StackTrace);
                   }
               }
           }

           private ResultsData MakeResult(string name, string errorMessage)
           {
               var result = new ResultsData() { TestName = name };
               result.AddError(errorMessage);
               return result;
           }

           private void AddOneError(string name, string errorMessage)
           {
               ApplicationTest.AddResult(MakeResult(name, errorMessage));
           }
       }

       /// <summary>
       /// A named test outcome that passes only while it has no errors; errors are keyed 0, 1, 2, …
       /// in the order they are added.
       /// </summary>
       public class ResultsData
       {
           public string TestName;
           public Dictionary<int, string> _errorList = new Dictionary<int, string>();

           public bool HasPassed => _errorList.Count == 0;

           public Dictionary<int, string> ErrorList => _errorList;

           public void AddError(string error)
           {
               _errorList.Add(_errorList.Count, error);
           }
       }
   }

   #endregion
