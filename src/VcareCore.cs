/*
 * Sends SOAP calls through Soap.Net.ExecuteSoapMethod and passes each reply to a form or MetaData
 * object for processing. Every call path catches exceptions and logs them with whatever context is
 * available (method name, form vOID, or sender tag and page name). Before a sign-in call, update
 * also copies credentials from the request parameters into Settings. The remaining static helpers
 * forward to ClientDatabaseHelper, DatabaseHelper or Network.Operations, or check a reply for
 * emptiness.
 */
using System;
using LandeTec.Ui.Dynamic;
using System.Collections.Generic;
using LandeTec;
using Serilog;

namespace LandeTec
{

    public class VcareCore
    {

        public static bool HasDisplayedMessage = false;

        /// <summary>
        /// Returns whatever form.LoadQuestionResponse returns for the raw reply. Any exception from
        /// the call or the parsing yields false and a log entry. A null form also ends up here,
        /// logged with the placeholder vOID.
        /// </summary>
        public bool questionResponce(string method, Dictionary<string, string> prams, LandeTec.Application.FormFactory.VC_FormFactory form)
        {

            try
            {

                string content = LandeTec.Utilities.Soap.Net.ExecuteSoapMethod(method, prams);
                return form.LoadQuestionResponse(content);
                
            }
            catch (Exception e)
            {
                string VOID = "vOID Not Found";
                if (form != null)
                {
                    VOID = form.vOID == null ? VOID : form.vOID;
                }
                LandeTec.GarneLorMods.Utilities.Log("Exception loading question response: Method " + method + " Form: " + VOID + " " + e.ToString());



                return false;
            }
        }

        /// <summary>
        /// Uses the same MetaData as both the sender, whose details appear in error logs, and the
        /// receiver of the reply.
        /// </summary>
        public bool update(string method, Dictionary<string, string> prams, MetaData md, bool bDisplayTrigger = false)
        {
            return update(method, prams, md, md, bDisplayTrigger);
        }

        /// <summary>
        /// Returns true when the reply is empty or TestForError flags it, and false for a non-empty
        /// reply with no error. A thrown exception also returns false.
        /// </summary>
        public bool update(string method, Dictionary<string, string> prams, MetaData sentFrom, MetaData sentTo, bool bDisplayTrigger = false)
        {

            // Parameter keys are matched by substring, so "UserName" matches "User". When several
            // keys match, the last one enumerated wins. The values are stored before the call, so
            // they stay set even if sign-in fails.
            if (GarnelorXamarinApplication.strEq(method, "signIn", true) || method.Contains("signInFromApp"))
            {
                foreach (string key in prams.Keys)
                {
                    if (key.Contains("User"))
                    {
                        Settings.USER = prams[key];
                    }
                    if (key.Contains("Password"))
                    {
                        Settings.PASSWORD = prams[key];
                    }
                }
            }

            try
            {
                GarnelorXamarinApplication.Instance.getCurrentPage();
                string response = LandeTec.Utilities.Soap.Net.ExecuteSoapMethod(method, prams);

                // onUpdate receives every reply, including empty and error replies, before the
                // error test runs.
                sentTo.onUpdate(response);
                if (bDisplayTrigger)
                {
                    sentTo.QuestionSubmitResults(response);
                }
                // No reply at all counts as an error.
                return string.IsNullOrEmpty(response) || LandeTec.Utilities.Soap.Net.TestForError(response);
            }
            catch (Exception e)
            {
                string Tag = "Tag Not Found";

                string Page = "Page not set";

                // With a null sender the log uses placeholder text. A null sentTo throws inside
                // the try and is logged with the sender's details.
                if(sentFrom != null)
                {
                    Tag = sentFrom.Tag != null ? sentFrom.Tag : Tag;

                    Page = sentFrom.page != null ? sentFrom.page.Name : Page;                }
                LandeTec.GarneLorMods.Utilities.Log("Exception processing Question Submission Method: " + method + " TAG: " + Tag + " Page: " + Page + " " + e.ToString());
                return false;
            }
        }


        /// <summary>
        /// Returns nothing; a failed call or a failed setPreAnswers is only logged, so callers
        /// cannot detect it.
        /// </summary>
        public static void FormAnswers(string method, Dictionary<string, string> prams, LandeTec.Application.FormFactory.VC_FormFactory form, Dictionary<string,string> Details)
        {
            try
            {
                string data = LandeTec.Utilities.Soap.Net.ExecuteSoapMethod(method, prams);

                form.setPreAnswers(data,Details);
            }
            catch (Exception e)
            {
                string VOID = "vOID Not Found";
                if (form != null)
                {
                    VOID = form.vOID == null ? VOID : form.vOID;
                }
                LandeTec.GarneLorMods.Utilities.Log("Exception sending Form Answers Method: " + method + " " + e.ToString());
            }
        }

        /// <summary>
        /// The IDs are scoped to the server currently named in Settings.URLName.
        /// </summary>
        public static List<string> GetApplicationIdsForClient(string code)
        {
            return LandeTec.Database.ClientDatabaseHelper.Instance.GetApplicationIds(Settings.URLName, code);
        }




        /// <summary>
        /// An empty reply triggers an alert on the current page. The data comes back unchanged
        /// either way.
        /// </summary>
        private static string OldDataTest(string data)
        {
            if (data.Length < 1)
            { //We are offline
                GarnelorXamarinApplication.Instance.getCurrentPage().DisplayAlert("Request failed", "Your request could not be completed in off-line mode.", "Ok");
            }
            return data;
        }

        [Obsolete("Do not belive this code is used any where as it was used with the key of preLoad and that key does not seem to exist in the metadata database")]
		public static void VCareServerPoplate(string method, Dictionary<string, string> prams, MetaData metaData)
        {

            // The raw reply goes to LoadResponse without the empty or error tests used by update.
            metaData.LoadResponse(LandeTec.Utilities.Soap.Net.ExecuteSoapMethod(method, prams));
        }

        internal static void UpdateFrameworkVersion()
        {
            
                // Stores the version reported by the platform service under SAVED_VERSION_KEY.
                LandeTec.Database.DatabaseHelper.Instance.SaveSettings(Settings.SAVED_VERSION_KEY, Settings.FRAMEWORK_VERSION);
           
        }

        internal static void SendDeviceInfo(string url, Dictionary<string, string> prams)
        {
            // Forwards unchanged to Network.Operations.PostRequest.
            LandeTec.Network.Operations.PostRequest(url, prams);
        }
    }
}
