/*
 * Turns detected beacons into a list of identifier strings by calling a configured SOAP method for
 * each beacon and extracting the values of one configured element from the reply. The config
 * constructor parses options into fields; both constructors then run UpdateCache, which resets the
 * shared result cache once this instance's lifetime has passed. GetGarnelorClientOids builds
 * parameters for each beacon through GenerateSoapParameters and forms a cache key from the beacon
 * code plus the Criteria parameter value. It returns cached values when present and otherwise
 * calls the SOAP method, if logged in, and parses the reply with AddCacheEntry. CacheData is
 * static while CacheTimeToLive belongs to each instance, so an expired instance empties the cache
 * for all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LandeTec.Application.ActionLogic;
using LandeTec.Models.Transfer;
using LandeTec.Ui;
using LandeTec.Ui.Dynamic;
using LandeTec.Utilities;
using LandeTec.GarneLorMods;
using Serilog;
using static LandeTec.Beacons.Estimote.BeaconManagement;

namespace LandeTec.Beacons.Estimote
{
    class EstimoteData
    {
        public const string HOURS = "hours";
        public const string MINUTES = "minutes";
        public const string DAY = "day";

        VcareCore net = new VcareCore();

        /// <summary>
        /// Moment after which UpdateCache discards CacheData; its span is CacheAddNumber units of
        /// CacheAdd, one day unless configured.
        /// </summary>
        DateTime CacheTimeToLive;
        string CacheAdd = DAY;
        int CacheAddNumber = 1;

        string Method = "";
        string Key = "";
        /// <summary>
        /// Maps each SOAP parameter name to where its value comes from: the beacon code, a page's
        /// saved data or a page tag.
        /// </summary>
        Dictionary<string, string> Prams = new Dictionary<string, string>();
        Page criteriaPage;
        /// <summary>
        /// Name of the SOAP parameter whose value is appended to the beacon code to form the cache
        /// key.
        /// </summary>
        string Criteria = "";
        /// <summary>
        /// Element name whose child elements AddCacheEntry scans in the SOAP reply.
        /// </summary>
        string Node = "";
        MetaData Meta;

        /// <summary>
        /// Shared by all instances; keyed by beacon code plus criteria value, holding the extracted
        /// strings.
        /// </summary>
        static Dictionary<string, List<string>> CacheData = new Dictionary<string, List<string>>();

        /// <summary>
        /// Sets up GetGarnelorClientOIDS method to retrieve a list of OIDs from Garnelor for the given set of beacons
        /// </summary>
        /// <param name="meta">The Metadata object for the Beacons Display</param>
        /// <param name="Config">The dictionary of configuration options to set up the Estimote Codes class</param>
        public EstimoteData(MetaData meta, Dictionary<string, string> Config)
        {
            Meta = meta;
            criteriaPage = Meta.page;
            CacheTimeToLive = DateTime.Now;
            SetupConfig(Config);
            UpdateCache();
        }

        /// <summary>
        /// Sets up GetGarnelorClientOIDS method to retrieve a list of OIDs from a given a set of beacons
        /// </summary>
        /// <param name="meta">The Metadata object for the Beacons Display</param>
        public EstimoteData(MetaData meta)
        {
            Meta = meta;
            criteriaPage = Meta.page;
            CacheTimeToLive = DateTime.Now;
            UpdateCache();
        }

        /// <summary>
        /// Gets a list of estimote codes using the setup Soap Method and passing in the list of beacons
        /// </summary>
        /// <returns>A list of Estimote OIDs form Garnelor database</returns>
        public List<string> GetGarnelorClientOids(IEnumerable<EstimoteBeacon> data)
        {
            // With no method configured the caller gets null, not an empty list.
            if (string.IsNullOrEmpty(Method))
            {
                Log.Warning("Page: {0} is configured for Beacons but no SOAP method defined.", Meta.PageName);
                return null;
            }

            List<string> codes = new List<string>();

            try
            {
                foreach (var d in data)
                {
                    // For example, Major 10 and Minor 7 give the code "107".
                    var cacheKey = string.Format("{0}{1}", d.Major, d.Minor);
                    Dictionary<string, string> Soapprams = GenerateSoapParameters(cacheKey);
                    string criteriaData = Soapprams.ContainsKey(Criteria) ? Soapprams[Criteria] : "";

                    // An empty criteria value, or a Criteria name missing from the parameters,
                    // ends the whole loop, so only codes gathered from earlier beacons are
                    // returned.
                    if (string.IsNullOrEmpty(criteriaData))
                    {
                        break;
                    }

                    // For example, code "107" with criteria value "ABC" is cached under "107ABC".
                    string cacheKeyFull = cacheKey + criteriaData;

                    if (CacheData.Keys.Contains(cacheKeyFull) && CacheData[cacheKeyFull].Count > 0)
                    {
                        foreach (var cachedData in CacheData[cacheKeyFull])
                        {
                            // Cached values of length 0 or 1 are skipped and values already
                            // collected are not repeated.
                            if (cachedData.Length > 1 && !codes.Contains(cachedData))
                            {
                                codes.Add(cachedData);
                            }
                        }

                        continue;
                    }

                    // When not logged in, the beacon adds nothing and nothing is cached for it.
                    if (Soap.HasLoggedIn)
                    {
                        string xml = Soap.Net.ExecuteSoapMethod(Method, Soapprams);
                        if (xml != null && !string.IsNullOrEmpty(xml))
                        {
                            // Only non-empty results are cached, so a beacon whose reply holds no
                            // matching values is requested again on the next call.
                            var returns = AddCacheEntry(cacheKeyFull, xml);

                            foreach (var item in returns)
                            {
                                codes.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and the codes collected so far are returned.
                GarneLorMods.Utilities.Log(e.ToString());
            }


            return codes;
        }

        /// <summary>
        /// For each configured parameter, a source that strEq matches to "code" takes the beacon
        /// code; any other source is looked up in the page's SavedData, falling back to
        /// getValueForTag when the saved value is missing or empty. The page is fetched by
        /// Meta.page's name through ContentApplication.getPageL.
        /// </summary>
        private Dictionary<string, string> GenerateSoapParameters(string code)
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            Page page = Meta.page.ContentApplication.getPageL(Meta.page.Name);
            foreach (string name in Prams.Keys)
            {
                if (GarnelorXamarinApplication.strEq(Prams[name], "code", true))
                {
                    p.Add(name, code);
                    continue;
                }

                string data = page.SavedData.ContainsKey(Prams[name]) ? page.SavedData[Prams[name]] : "";

                if (string.IsNullOrEmpty(data))
                {
                    p.Add(name, page.getValueForTag(Prams[name]));
                }
                else
                {
                    p.Add(name, data);
                }
            }
            return p;
        }

        /// <summary>
        /// Parses the reply, finds every descendant named Node in the namespace Soap.GetNameSpace
        /// gives for the document, and collects the non-empty values of their child elements whose
        /// local name strEq matches Key. For example, with Node "Client" and Key "OID", two Client
        /// elements holding OID 5 and OID 9 yield "5" and "9". A non-empty list replaces any
        /// earlier cache entry for the code; parse errors are logged and give an empty list.
        /// </summary>
        private List<string> AddCacheEntry(string code, string xml)
        {
            try
            {
                if (!string.IsNullOrEmpty(xml))
                {
                    var doc = XDocument.Parse(xml);

                    List<IEnumerable<XElement>> xquery = doc.Root?.Descendants(Soap.GetNameSpace(doc) + Node)
                        .Select(r => r.Elements()).ToList();

                    List<string> strList = new List<string>();
                    foreach (var elements in xquery)
                    {
                        foreach (var input in elements)
                        {
                            string strResult = input.Value;
                            if (GarnelorXamarinApplication.strEq(Key, input.Name.LocalName, true) && !string.IsNullOrEmpty(strResult))
                            {
                                strList.Add(strResult);
                            }
                        }
                    }

                    if (strList.Count > 0)
                    {
                        if (CacheData.ContainsKey(code))
                        {
                            CacheData[code] = strList;
                        }
                        else
                        {
                            CacheData.Add(code, strList);
                        }
                    }

                    return strList;
                }
            }
            catch (Exception e)
            {
                GarneLorMods.Utilities.Log(e.ToString());
            }

            return new List<string>();
        }

        /// <summary>
        /// Once the lifetime has passed, drops every cached answer and starts a new lifetime of
        /// CacheAddNumber units of CacheAdd.
        /// </summary>
        private void UpdateCache()
        {
            if (CacheTimeToLive < DateTime.Now)
            {
                CacheData = new Dictionary<string, List<string>>();
                // For example, CacheAdd MINUTES with CacheAddNumber 30 sets the lifetime to now
                // plus 30 minutes; any other unit counts in days.
                CacheTimeToLive = CacheAdd == MINUTES ? DateTime.Now.AddMinutes(CacheAddNumber)
                    : CacheAdd == HOURS ? DateTime.Now.AddHours(CacheAddNumber)
                    : DateTime.Now.AddDays(CacheAddNumber);
            }
        }

        /// <summary>
        /// Option names are matched case-insensitively and unknown names are ignored.
        /// </summary>
        private void SetupConfig(Dictionary<string, string> Config)
        {
            Log.Debug("Estimote Setup Config Called....");

            foreach (string key in Config.Keys)
            {
                switch (key.ToLower())
                {
                    case "node":
                        Node = Config[key].Trim();
                        break;
                    case "criteria":
                        // A single part becomes Criteria directly.
                        string[] c = ActionRoute.GetPrams(Config[key]);

                        if (c.Length == 1)
                        {
                            Criteria = c[0].Trim();
                            break;
                        }

                        // Several parts are read as pairs: "page" followed by a page name passes
                        // that name to getPageL, and any other first part makes the following part
                        // Criteria, so the last such pair wins.
                        for (int i = 0; i < c.Length; i++)
                        {
                            if (c[i] == "page")
                            {
                                Meta.page.ContentApplication.getPageL(c[++i]);
                            }
                            else
                            {
                                Criteria = c[++i];
                            }
                        }
                        break;
                    case "key":
                    case "tag":
                        Key = Config[key].Trim();
                        break;
                    case "number":
                        // A value that does not parse sets CacheAddNumber to 0, giving a lifetime
                        // that ends immediately.
                        int.TryParse(Config[key], out CacheAddNumber);
                        break;
                    case "cacheadd":
                        // "minutes" or "monutes" select minutes, "hour" or "hours" select hours,
                        // and every other value selects days.
                        switch (Config[key].ToLower())
                        {
                            case MINUTES:
                            case "monutes":
                                CacheAdd = MINUTES;
                                break;
                            case "hour":
                            case HOURS:
                                CacheAdd = HOURS;
                                break;
                            case "days":
                            case DAY:
                            default:
                                CacheAdd = DAY;
                                break;
                        }
                        break;
                    case "method":
                        Method = Config[key];
                        Log.Debug("Method Name: {0}", Method);
                        break;
                    case "prams":
                        // Parts are read as name and source pairs; a name seen twice keeps its
                        // first source, and a single part is ignored.
                        string[] p = ActionRoute.GetPrams(Config[key]);
                        if (p.Length > 1)
                        {
                            for (int i = 0; i < p.Length; i++)
                            {
                                if (!Prams.ContainsKey(p[i]))
                                    Prams.Add(p[i], p[++i]);
                            }
                        }
                        break;
                }
            }
            // The constructor set CacheTimeToLive to now before this call, so this run applies the
            // configured lifetime; the constructor's later UpdateCache call then finds it still
            // running unless CacheAddNumber is zero or less.
            UpdateCache();
        }
    }
}
