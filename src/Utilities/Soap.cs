/*
 * Builds SOAP requests for the JADE web service at Settings.GARNELOR_SERVER_URL, posts them,
 * checks the replies and keeps local copies of some replies. ExecuteSoapMethod first asks
 * CachedServerData for a reply. Otherwise it encodes the parameters, wraps them in an envelope
 * that carries Settings.SESSION, posts synchronously through PostXmlTransactionWinAsync and passes
 * the reply to the three-argument TestForError. That check logs the user out when the reply's
 * session id differs from a non-empty current one, shows any WebError messages, and saves clean
 * replies of StoredMethods through DatabaseHelper. When posting throws, the saved replies are read
 * back; transport failures become WebError XML that the same check reports.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.Database;
using LandeTec.Ui.Dynamic;
using LandeTec.GarneLorMods;

namespace LandeTec.Utilities
{
    public class Soap
    {
        /// <summary>
        /// Shared instance, created on the first read of Net.
        /// </summary>
        private static Soap _soap = null;
        public static Soap Net
        {
            get
            {
                if (_soap == null)
                    _soap = new Soap();
                return _soap;
            }
        }
        public static bool HasLoggedIn = false;

        /// <summary>
        /// Error-free replies of these methods are saved locally, keyed by AppID, the serialized
        /// parameters and the method, and are replayed when a request for them throws.
        /// </summary>
        private static readonly List<string> StoredMethods = new List<string> { "getClientListPhotoSearch", "getClientExtended", "getSummaryPage", "signIn", "signInFromApp", "signInFromAppV3" };

        /// <summary>
        /// Returns the reply XML. A WebError reply is returned as it is, after its message is
        /// shown. The result is an empty string when the method is empty, when the session check
        /// blanks the reply, or when any step fails.
        /// </summary>
        public string ExecuteSoapMethod(string method, Dictionary<string, string> parameters)
        {
            // Values are HTML-encoded so characters such as & or < cannot break the XML built
            // below; keys are inserted without encoding.
            Dictionary<string, string> strEncodedParams = StrEncode(parameters);

            string rntTxt = null;

            //If we've cached this method call, don't bother executing it.
            if (CachedServerData.Instance.HasCacheData(method, parameters))
            {
                // The cache is looked up with the raw, unencoded parameters, and the cached text
                // skips the session and error checks.
                return CachedServerData.Instance.GetCacheData(method, parameters);
            }

            try
            {
                if (!string.IsNullOrEmpty(method))
                {
                    // Example: signIn with {user:"a"} builds <s1:signIn
                    // xsi:type='signIn'><s1:user>a</s1:user
                    // ><s1:psApplicationName>…</s1:psApplicationName></s1:signIn>.
                    String XML = "<s1:" + method + " xsi:type='" + method + "'>";
                    foreach (string key in strEncodedParams.Keys)
                    {
                        XML += "<s1:" + key + ">" + strEncodedParams[key] + "</s1:" + key + " >";
                    }
                    XML += "<s1:psApplicationName>" + GetJadeApplicationPramName() + "</s1:psApplicationName>";
                    XML += "</s1:" + method + ">";

                    XML = addHeaderFooter(XML);
                    XmlDocument doc = new XmlDocument();
                    // Malformed markup, such as a key that is not a valid element name, throws
                    // here and is only logged by the outer catch.
                    doc.LoadXml(XML);

                    try
                    {
                        // Blocks on .Result until the reply arrives. An HTTP 503 surfaces here as
                        // an exception wrapped by the task and reaches the catch below.
                        XmlDocument myOut = PostXmlTransactionWinAsync(Settings.GARNELOR_SERVER_URL, doc).Result;
                        // Matches signIn, signInFromApp and signInFromAppV3. An empty sign-in
                        // reply is replaced by a WebError document so the user sees a failure
                        // message.
                        if (method.Contains("signIn") && string.IsNullOrEmpty(myOut.InnerXml))
                        {
                            return TestForError(method, ConvertStringArrayToString(strEncodedParams), createXMLForError("Sign in Failed ", "Failed to get a response from the server please contact support"));
                        }
                        rntTxt = TestForError(method, ConvertStringArrayToString(strEncodedParams), myOut.InnerXml);
                    }
                    catch (Exception x)
                    {
                        GarneLorMods.Utilities.Log("Exception executing SOAP request: " + x.StackTrace);
                        string oError = "Failed to get a response from the server please contact support ";
                        if(Settings.IsGarneLorDev)
                        {
                            oError += " -exception:" + x.Message + " doc:" + XML;
                        } 
                        GarneLorMods.Utilities.DisplayMessage("Exception executing SOAP request", oError);
                        if (StoredMethods.Contains(method))
                        {
                            // Offline fallback: the last reply that TestForError saved for the
                            // same application, parameter string and method.
                            rntTxt = DatabaseHelper.Instance.getStored("" + Settings.AppID, ConvertStringArrayToString(strEncodedParams), method) ?? "";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                GarneLorMods.Utilities.Log("Exception executing Soap Method: " + method + " " + ex.ToString());
            }
            return rntTxt ?? "";
        }

        /// <summary>
        /// Takes the application name sent with each request from the registered application that
        /// matches Settings.APP_NAME. It falls back to Observation when none is registered or the
        /// lookup throws.
        /// </summary>
        private String GetJadeApplicationPramName()
        {
            String psApplicationName = "Observation";
            try
            {
                if (GarnelorXamarinApplication.GarnelorApplications.ContainsKey(Settings.APP_NAME))
                {
                    psApplicationName = GarnelorXamarinApplication.GarnelorApplications[Settings.APP_NAME].PsApplicationName;
                }
            }
            catch (Exception ex)
            {
                GarneLorMods.Utilities.Log(ex.ToString());
                psApplicationName = "Observation";
            }
            return psApplicationName;
        }

        /// <summary>
        /// Never awaits. It blocks on the completion source handed to
        /// Network.Operations.PostXmlRequest, then parses a success body, throws for 503, and
        /// returns a WebError document for any other failure status.
        /// </summary>
        private async Task<XmlDocument> PostXmlTransactionWinAsync(String url, XmlDocument soapDocument)
        {
            XmlDocument ret = new XmlDocument();
            // Clearing the resolver stops external entities in the reply from being fetched.
            ret.XmlResolver = null;
            var taskCompletionSource = new TaskCompletionSource<HttpResponseMessage>();

            Network.Operations.PostXmlRequest(url, soapDocument, taskCompletionSource);
            HttpResponseMessage myResponse = taskCompletionSource.Task.Result;
            

            if (myResponse.IsSuccessStatusCode)
            {
                string htmlOuput = myResponse.Content.ReadAsStringAsync().Result;
                // A success body that is not XML throws, and the exception reaches the caller's
                // catch.
                ret.LoadXml(htmlOuput);
            }
            else
            {
                if ((int)myResponse.StatusCode == 503)
                {
                    throw new WebException("JADE WebServices Unavailable");
                }
                else
                {
                    string oError = "Error communicating with GarneLor, Please contact your System Administrator.";
                    if (Settings.IsGarneLorDev)
                    {
                        oError += "response.code:" + myResponse.StatusCode + " doc:" + soapDocument.InnerXml + " -URL:" + url;
                    }
                    // Returning error XML instead of throwing lets TestForError display the
                    // message, so the caller uses no stored fallback in this case.
                    ret.LoadXml(createXMLForError("Communication Error", oError));

                }

            }
            return ret;
        }

        /// <summary>
        /// Null passes through unchanged.
        /// </summary>
        public static string StrEncode(string data)
        {
            if (data != null)
                data = WebUtility.HtmlEncode(data);

            return data;
        }

        /// <summary>
        /// A null dictionary yields an empty one, so callers can always enumerate the result.
        /// </summary>
        public static Dictionary<string, string> StrEncode(Dictionary<string, string> data)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            if (data != null)
            {
                foreach (string key in data.Keys)
                {
                    ret.Add(key, StrEncode(data[key]));
                }
            }
            return ret;
        }

        /// <summary>
        /// Wraps a body element in a SOAP envelope whose JadeSessionHeader carries the current
        /// Settings.SESSION. The s1 prefix used by the body is declared here.
        /// </summary>
        private static string addHeaderFooter(string xmlPram)
        {
            return "<?xml version='1.0' encoding='utf-8'?><soap:Envelope xmlns:xsi = 'http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/' xmlns:tns='http://tempuri.org/' xmlns:s1='http://tempuri.org/'>" +
                   "<soap:Header><JadeSessionHeader xmlns='urn:JADEWebServices/s1/'><sessionId>" + Settings.SESSION + "</sessionId ></JadeSessionHeader></soap:Header>" +
                   "<soap:Body>" + xmlPram + "</soap:Body></soap:Envelope>";
        }

        /// <summary>
        /// Produces a reply-shaped document with the current session and a WebError, which both
        /// TestForError overloads detect.
        /// </summary>
        private static string createXMLForError(string code, string sError)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><XMLResponse xmlns=\"urn:JadeWebServices/GarneLorWebService/\">" +
                                "<JadeSessionHeader xmlns = \"urn:JadeWebServices/GarneLorWebService/\"> <sessionId> " + Settings.SESSION + " </sessionId> </JadeSessionHeader> <WebError><code>" + code + " </code><message>" + sError + "</message></WebError></XMLResponse>";
        }

        /// <summary>
        /// Serializes pairs as key,value,… with commas inside values escaped, and this text keys
        /// stored replies. Example: {a:"1,2", b:null} builds a,1&amp;comma;2,b, and trimming the
        /// final comma gives a,1&amp;comma;2,b. An empty dictionary gives an empty string; a null
        /// one throws.
        /// </summary>
        public static string ConvertStringArrayToString(Dictionary<string, string> array)
        {
            if (array.Count == 0)
            {
                return "";
            }

            StringBuilder builder = new StringBuilder();
            try
            {
                foreach (string key in array.Keys)
                {
                    string val = array[key] ?? "";

                    builder.Append(key + "," + val.Replace(",", "&comma;") + ",");
                }


            }
            catch (Exception ex)
            {
                GarneLorMods.Utilities.Log("Exception converting Dictionary to String... " + ex.ToString());
            }
            string temp = builder.ToString();
            return temp.Remove(temp.Length - 1);

        }

        /// <summary>
        /// Reads the entries from ActionRoute.GetPrams as key, value pairs and restores &amp;comma;
        /// to a comma. An odd entry count or a duplicate key throws; this is logged, and the pairs
        /// read so far are returned.
        /// </summary>
        public static Dictionary<string, string> ConvertStringToArrayString(string data)
        {

            Dictionary<string, string> array = new Dictionary<string, string>();
            try
            {
                String[] datA = ActionRoute.GetPrams(data);
                for (int i = 0; i < datA.Length; i = i + 2)
                {
                    array.Add(datA[i], datA[i + 1].Replace("&comma;", ","));
                }


            }
            catch (Exception ex)
            {
                GarneLorMods.Utilities.Log("Exception converting String to Dictionary: " + ex.ToString());
            }
            return array;
        }

        /// <summary>
        /// True when the text parses and holds at least one WebError element, looked up first in
        /// the namespace from GetNameSpace and then without one. Empty or unparseable text gives
        /// false.
        /// </summary>
        public bool TestForError(string rntTxt)
        {
            bool HasError = false;
            try
            {

                if (!string.IsNullOrEmpty(rntTxt))
                {
                    XDocument myXML = XDocument.Parse(rntTxt);

                    var myError = (from r in myXML.Root.Descendants(GetNameSpace(myXML) + "WebError")
                                   select r.Elements()).ToList();


                    if (myError.Count < 1)
                    {
                        myError = (from r in myXML.Root.Descendants("WebError")
                                   select r.Elements()).ToList();
                    }
                    HasError = myError.Count > 0;
                }
            }
            catch (Exception ex)
            {
                GarneLorMods.Utilities.Log("Exception testing for Error: " + ex.ToString());
            }
            return HasError;
        }

        /// <summary>
        /// Returns the reply unchanged, or an empty string when the session check logs the user
        /// out.
        /// </summary>
        public string TestForError(string method, string strPram, string rntTxt)
        {
            string oError = "";
            DatabaseHelper storeEdMethods = DatabaseHelper.Instance;

            if (string.IsNullOrEmpty(rntTxt))
            {
                return "";
            }
            try
            {
                XDocument myXML = XDocument.Parse(rntTxt);



                var mySession = (from r in myXML.Root.Descendants(GetNameSpace(myXML) + "JadeSessionHeader")
                                 select r.Elements()).ToList();
                if (mySession.Count < 1)
                {
                    mySession = (from r in myXML.Root.Descendants("JadeSessionHeader")
                                 select r.Elements()).ToList();
                }
                foreach (IEnumerable<XElement> session in mySession)
                {
                    foreach (XElement oE in session)
                    {
                        if (GarnelorXamarinApplication.strEq(oE.Name.LocalName, "sessionId", true))
                        {
                            // If we are currently logged in, and the session id doesn't match, we don't reset the page. (logged out in different place)
                            // If the session was just set to blank, do not restart the page.  (Already logged out)
                            if (Settings.SESSION.Length > 1 && !GarnelorXamarinApplication.strEq(oE.Value, Settings.SESSION, true))
                            {
                                Page cPage = GarnelorXamarinApplication.Instance.getCurrentPage();
                                // Clearing the session makes the Length test fail afterwards, so
                                // later sessionId elements and later replies do not repeat the
                                // logout.
                                Settings.SESSION = "";
                                cPage.ContentApplication.setLoginPage();
                                cPage.ContentApplication.RefreshPage(true);
                                rntTxt = "";

                            }
                        }
                    }
                }

                XNamespace ns = GetNameSpace(myXML);
                var myError = (from r in myXML.Root.Descendants(ns + "WebError")
                               select r.Elements(ns + "message")).ToList();

                // Falls back to unqualified names for replies whose header declares no namespace.
                if (myError.Count < 1)
                {
                    myError = (from r in myXML.Root.Descendants("WebError")
                               select r.Elements("message")).ToList();
                }

                foreach (IEnumerable<XElement> me in myError)
                {
                    foreach (XElement oE in me)
                        oError += "\n" + oE.Value + "\n";
                }

                // Each message adds a newline on both sides, so even one empty message gives a
                // length of 2 and shows the box.
                if (oError.Length > 1)
                {
                    GarneLorMods.Utilities.DisplayMessage("Error:", "Message:" + oError);

                }
                else if (!string.IsNullOrEmpty(rntTxt))
                {
                    // Storing Method.
                    if (StoredMethods.Contains(method))
                    {
                        // Only error-free replies are saved here, so the offline fallback does not
                        // replay a WebError reply.
                        storeEdMethods.saveStored("" + Settings.AppID, strPram, method, rntTxt);
                    }
                }

            }
            catch (Exception ex)
            {
                GarneLorMods.Utilities.Log("Exception testing for error: " + ex.ToString());
            }
            return rntTxt;
        }



        /// <summary>
        /// Returns the default namespace declared on the last JadeSessionHeader found, or the empty
        /// namespace when there is none, in which case ns + name matches unqualified names.
        /// </summary>
        public static XNamespace GetNameSpace(XDocument xdoc)
        {
            XNamespace output = "";
            var my = (from p in xdoc.Descendants()
                      where p.Name.LocalName == "JadeSessionHeader"
                      select p.Attribute("xmlns")).ToList();

            foreach (XAttribute att in my)
            {
                output = att.Value;
            }
            return output;
        }

        public bool GarneLorQuestionsResponse(string method, Dictionary<string, string> prams, MetaData md)
        {

            // A cached reply skips ExecuteSoapMethod's session and error handling, but
            // TestForError below still finds any WebError in it.
            string rntTxt = ExecuteSoapMethod(method, prams);

            // Results are passed on only when the reply is non-empty and has no WebError; the return
            // value is true when an error was found or no reply came back.
            bool HadErrors = string.IsNullOrEmpty(rntTxt) || TestForError(rntTxt);

            //If there were not errors.  Return the results.

            if (!HadErrors)
            {
                md.QuestionSubmitResults(rntTxt);
            }


            return HadErrors;
        }



    }
}
