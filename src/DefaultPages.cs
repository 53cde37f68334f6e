/*
 * Builds the markup for a few fixed pages and the HTML for a settings screen shown in a web view.
 * getSettingsHtml reads device details from a caller-supplied dictionary and app-wide values from
 * Settings, then joins them with the caller's CSS into one HTML document. Partway through, it
 * calls GetLastUpdated, which lists applications from the shared DatabaseHelper and looks up each
 * one's version in ClientDatabaseHelper for the current Settings.URLName. GetApplicationName picks
 * each application's display name from its config string, falling back to the stored name.
 * IsGrater compares two timestamp strings in which "0" stands for an unset value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Globalization;

using Xamarin.Forms;
using LandeTec.Utilities;
using LandeTec.Application.FormFactory;
using LandeTec.Database;
using static LandeTec.Database.DatabaseHelper;
using LandeTec.Application;
using LandeTec.Ui.Dynamic;
using LandeTec.Application.ActionLogic;
using System.Net.NetworkInformation;
using Xamarin.Forms.Xaml;
using LandeTec.Database.Models;

namespace LandeTec
{
    static class DefaultPages
    {


        /// <summary>
        /// Captured once, when the class is first used, and shared by every static method here.
        /// GetLastUpdated reads the application list through it, while versions come from the
        /// separate ClientDatabaseHelper singleton.
        /// </summary>
        static DatabaseHelper database = DatabaseHelper.Instance;

        /// <summary>
        /// Page markup laid out as a three-row grid (Auto, star, Auto) in one column. Row 0 holds a
        /// horizontal strip with a label, a text box named codeDownload and a button named
        /// Download. The logo image fills the star row, and row 2 is left empty.
        /// </summary>
        public static string installxml = "<Page xmlns = \"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x = \"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns:mc = \"http://schemas.openxmlformats.org/markup-compatibility/2006\" mc:Ignorable = \"d\"> <Grid><Grid.RowDefinitions ><RowDefinition Height = \"Auto\"/><RowDefinition Height = \"*\"/><RowDefinition Height = \"Auto\"/></Grid.RowDefinitions><Grid.ColumnDefinitions><ColumnDefinition Width = \"*\"/></Grid.ColumnDefinitions > <!-- <Image Source = 'logo.png'  Grid.Row=\"1\" Grid.Column = \"1\" Aspect=\"AspectFill\"></Image> --><Image Source = 'logo.png'  Grid.Column = \"0\" Grid.Row= \"1\" VerticalOptions= \"FillAndExpand\" HorizontalAlignment = \"FillAndExpand\" Margin = \"10,10,10,10\" /><StackLayout Padding=\"10,10,10,10\" BackgroundColor=\"White\" Orientation=\"Horizontal\" Grid.Row=\"0\" Grid.Column = \"0\" HorizontalAlignment = \"FillAndExpand\"><Label Text=\"Client Key:\" HorizontalAlignment = \"Right\"  TextColor=\"VCareBlueDark\" FontSize=\"28\" Padding=\"10,10,10,10\" /><TextBox  x:Name = \"codeDownload\" HorizontalAlignment = \"FillAndExpand\" Margin = \"5,5,5,5\" TextWrapping = \"Wrap\" Text = \"\"/> <Button BackgroundColor=\"Blue\" x:Name = \"Download\" Content = \"Button\" Margin = \"5,5,5,5\"  VerticalOptions=\"FillAndExpand\" Text = \"    Load    \"/> </StackLayout></Grid></Page> ";
        /// <summary>
        /// Same three-row grid as installxml: a title label in row 0 and an empty horizontal
        /// StackLayout named HomeDisplay stretched over row 1. The markup itself puts no children
        /// in HomeDisplay.
        /// </summary>
        public static string HomePage = "<Page xmlns = \"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x = \"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns:mc = \"http://schemas.openxmlformats.org/markup-compatibility/2006\" mc:Ignorable = \"d\"> <Grid><Grid.RowDefinitions ><RowDefinition Height = \"Auto\"/><RowDefinition Height = \"*\"/><RowDefinition Height = \"Auto\"/></Grid.RowDefinitions><Grid.ColumnDefinitions><ColumnDefinition Width = \"*\"/></Grid.ColumnDefinitions > <Label Grid.Row=\"0\" Grid.Column = \"0\" BackgroundColor=\"Black\" Text=\"VCare Anywear\" HorizontalAlignment = \"FillAndExpand\"  TextColor=\"VCareBlueDark\" FontSize=\"28\" Padding=\"10,10,10,10\" /><StackLayout x:Name = \"HomeDisplay\" BackgroundColor=\"Black\" Orientation=\"Horizontal\" Grid.Row=\"1\" Grid.Column = \"0\" HorizontalAlignment = \"FillAndExpand\" VerticalOptions=\"FillAndExpand\"/></Grid></Page> ";
        /// <summary>
        /// Grid with star, Auto and star rows, holding one label in row 0 and no interactive
        /// elements.
        /// </summary>
        public static string Error = "<Page xmlns = \"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x = \"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns:mc = \"http://schemas.openxmlformats.org/markup-compatibility/2006\" mc:Ignorable = \"d\"> <Grid><Grid.RowDefinitions ><RowDefinition Height = \"*\"/><RowDefinition Height = \"Auto\"/><RowDefinition Height = \"*\"/></Grid.RowDefinitions><Grid.ColumnDefinitions><ColumnDefinition Width = \"*\"/></Grid.ColumnDefinitions > <Label Grid.Row=\"0\" Grid.Column = \"0\" BackgroundColor=\"Black\" Text=\"Eorro 404: Sorry there is and error with this page \" HorizontalAlignment = \"FillAndExpand\"  TextColor=\"VCareBlueDark\" FontSize=\"28\" Padding=\"10,10,10,10\" /></Grid></Page> ";



        /// <summary>
        /// The css string is placed verbatim between head tags, so the caller must pass complete
        /// markup such as a style or link element, not bare rules. toDisplay may lack any of the
        /// six keys it reads, and each missing key shows placeholder text instead of throwing. The
        /// page is rebuilt on every call, so it reflects Settings, the databases and the platform
        /// version service at call time.
        /// </summary>
        public static HtmlWebViewSource getSettingsHtml(string css, Dictionary<string, string> toDisplay)
        {
            // ContainsKey guards every lookup, so a missing entry never raises
            // KeyNotFoundException. For example, a dictionary with only "phoneID" and "model"
            // shows real values in the ID and Model rows and fallback text in the Platform,
            // Version, app version and loaded code rows. A key present with a null value
            // concatenates as an empty string.
            string phoneId = toDisplay.ContainsKey("phoneID") ? toDisplay["phoneID"] : "ID Not Found";
            string phoneModel = toDisplay.ContainsKey("model") ? toDisplay["model"] : "Model Unknowen";
            string phonePlatform = toDisplay.ContainsKey("platform") ? toDisplay["platform"] : "Platform Not Found";
            string phoneVersion = toDisplay.ContainsKey("version") ? toDisplay["version"] : "Version Not Found";
            string appVersion = toDisplay.ContainsKey("appVersion") ? toDisplay["appVersion"] : " Not Found";
            // Read from the dictionary under "APP_CODE" rather than from Settings.APP_CODE, so the
            // Loaded Code row shows whatever the caller passed.
            string appCode = toDisplay.ContainsKey("APP_CODE") ? toDisplay["APP_CODE"] : " Not Found";

            // Any configuration above ESTIMOTE_NONE counts as enabled. EstimoteConfig 1, 2 or 3
            // gives "True"; 0, or a negative value, gives "False".
            string ShowBeacon = Settings.EstimoteConfig > Settings.ESTIMOTE_NONE ? "True" : "False";

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            // Emits three tables in order: Application (loaded code, framework version, the
            // per-application rows from GetLastUpdated, beacon flag, support contact), Web Service
            // (URLName in the heading, GARNELOR_SERVER_URL and JadeServerVersion), and Device (ID,
            // model, platform, OS version). Building the string calls GetLastUpdated, which
            // queries both databases, and reads FRAMEWORK_VERSION, which asks DependencyService. A
            // failure in either propagates out of this method. A null GARNELOR_SERVER_URL, its
            // value before LoadSettings runs, concatenates as empty text.
            htmlSource.Html = "<html><head>" + css + "</head><body><div data-role=\"view\" data-show=\"positionSettingsElements\" data-model=\"APP.models.settings\" data-layout=\"settingsLayout\">" +

            "    <div id=\"myoutercontainer\">" +
            "        <div id=\"settingsContent\" class=\"helper\">" +
            "            <div class=\"myinnercontainer\">" +


  /*Applicaton Section*/  "                <table style=\"width:100%;margin-left:auto;margin-right:auto;margin-bottom:20px;\" class=\"MainTable\" cellspacing=\"5\" cellpadding=\"0\">" +
   "                    <colgroup>" +
                        "                        <col width=\"10px\">" +
                        "                        <col width=\"*px\">" +
                        "                        <col width=\"200px\">" +
                    "                    </colgroup>" +
                    "                    <tr valign=\"top\">" +
                        "                        <td colspan=3>" +
                            "                            <font size=\"3pt\">Application</font>" +
                        "                        </td>" +
                    "                    </tr>" +
                    "                    <td colspan=\"3\">" +
                        "                        <table cellspacing=\"1\" cellpadding=\"1\" width=\"100%\" class=\"VCTable\">" +
                        "                            <colgroup>" +
                                "                                <col width=\"80%\">" +
                                "                                <col width=\"1%\">" +
                                "                                <col width=\"10%\">" +
                            "                            </colgroup>"+

                                /*Loded Application*/"                            <tr>" +
                                "                                <td>" +
                                    "                                    <label class=\"question\" style=\"font-size:1em;\">Loaded Code</label>" +
                                "                                </td>" +
                                "                                <td>&nbsp;</td>" +
                                "                                <td>" +
                                    "                                    <label class=\"right_column_single_client\" style=\"font-size:1em;\">" + appCode + "</label>" +
                                "                                </td>" +
                            "                            </tr>" +  
                                                  
                                      /*Frame work version*/    "                            <tr >" +
                                      
                                "                                 <td>" +
                                    "                                    <label class=\"question\" style=\"font-size:1em;\">Framework version</label>" +
                                "                                </td>" +
                                "                                <td>&nbsp;</td>" +
                                "                                <td>" +
                                "                                    <label class=\"right_column_single_client\" style=\"font-size:1em;\">"+Settings.FRAMEWORK_VERSION+"</label>" +
                                "                                </td>" +
                                "                            </tr>" +
                            
                            GetLastUpdated() +
                        
     /*Beacon*/                  "                            <tr>" +
                                "                                <td>" +
                                    "                                    <label class=\"question\" style=\"font-size:1em;\">Beacons Enabled</label>" +
                                "                                </td>" +
                                "                                <td>&nbsp;</td>" +
                                "                                <td>" +
                                    "                                    <label class=\"right_column_single_client\" style=\"font-size:1em;float:left;\">" + ShowBeacon + "</label>" +
                                "                                </td>" +
                            "                            </tr>" +
                            "                            <tr>" +
                                "                                <td>" +
                                    "                                    <label class=\"question\" style=\"font-size:1em;\">Support</label>" +
                                "                                </td>" +
                                "                                <td>&nbsp;</td>" +
                                "                                <td>" +
                                    "                                    <label class=\"right_column_single_client\" style=\"font-size:1em;float:right;\">helpdesk@support.example</label>" +
                                "                                </td>" +
                            "                            </tr>" +
                        "                        </table>" +
                    "                    </td>" +
                "                </table>" +
    /*Webservice*/   "                <table style=\"width:100%;margin-left:auto;margin-right:auto;margin-bottom:20px;\" class=\"MainTable\" cellspacing=\"5\" cellpadding=\"0\">" +
                "                    <colgroup>" +
                    "                        <col width=\"10px\">" +
                    "                        <col width=\"*px\">" +
                    "                        <col width=\"150px\">" +
                "                    </colgroup>" +
                "                    <tr valign=\"top\">" +
                    "                        <td colspan=\"3\">" +
                        "                            <font size=\"3pt\">Web Service:"+Settings.URLName+"</font>" +
                    "                        </td>" +
                "                    </tr>" +
                "                    <tr>" +
                    "                        <td colspan=\"3\">" +
                        "                            <table cellspacing=\"1\" cellpadding=\"1\" width=\"100%\" class=\"VCTable\">" +
                            "                                <colgroup>" +
                                "                                    <col width=\"49%\">" +
                                "                                    <col width=\"1%\">" +
                                "                                    <col width=\"49%\">" +
                            "                                </colgroup>" +

                                "                                <tr>" +
                                    "                                    <td colspan=\"3\">" +
                                        "                                        <ul data-role=\"listview\" class=\"km-widget km-listview km-list\" style=\"width:100%\">" +
                                        "                                            <li id=\"inputList\">" +
                                        "                                                <label class=\"km-listview-label\" style=\"height: 2.7em; width:100%;\">" +
                         "                               <label class=\"right_column_single_client\" style=\"font-size:1em;float:right;\">" + Settings.GARNELOR_SERVER_URL+"</label>" +
                                        "                                                </label>" +
                                        "                                            </li>" +
                                        "                                        </ul>" +
                                    "                                    </td>" +
                                "                                </tr>"+
                                /*Jade Version*/   "                                <tr>" +
                                "                                <td>" +
                                    "                                    <label class=\"question\" style=\"font-size:1em;\">Jade Server Version</label>" +
                                "                                </td>" +
                                "                                <td>&nbsp;</td>" +
                                "                                <td>" +
                                    "                                    <label class=\"right_column_single_client\" style=\"font-size:1em;float:right;\">" + Settings.JadeServerVersion+"</label>" +
                                "                                </td>" +
                            "                            </tr>" +

                        "                            </table>" +
                    "                        </td>" +
                "                    </tr>" +
            "                </table>" +

     /*Device */   "                <table style=\"width:100%;margin-left:auto;margin-right:auto;margin-bottom:20px;\" class=\"MainTable\" cellspacing=\"5\" cellpadding=\"0\">" +
                 "                    <colgroup>" +
                     "                        <col width=\"10px\">" +
                     "                        <col width=\"*px\">" +
                     "                        <col width=\"150px\">" +
                 "                    </colgroup>" +
                 "                    <tr valign=\"top\">" +
                     "                        <td colspan=3>" +
                         "                            <font size=\"3pt\">Device</font>" +
                     "                        </td>" +
                 "                    </tr>" +
                 "                    <tr>" +
                     "                        <td colspan=\"3\">" +
                         "                            <table cellspacing=\"1\" cellpadding=\"1\" width=\"100%\" class=\"VCTable\">" +
                             "                                <colgroup>" +
                                 "                                    <col width=\"49%\">" +
                                 "                                    <col width=\"1%\">" +
                                 "                                    <col width=\"49%\">" +
                             "                                </colgroup>" +

                             "                                <tr>" +
                                 "                                    <td valign=\"top\">" +
                                     "                                        <label class=\"question\" style=\"font-size:1em;\">ID</label>" +
                                 "                                    </td>" +
                                 "                                    <td>&nbsp;</td>" +
                                 "                                    <td>" +
                                 "                                        <label class=\"right_column_single_client\"" +
                                 " style=\" word-break: break-all;font-size:1em;float:right;\"" +
                                 "id=\"deviceUUID\">" + phoneId + "</label>" +
                                 "                                    </td>" +
                             "                                </tr>" +

                             "                                <tr>" +
                                 "                                    <td>" +
                                     "                                        <label class=\"question\" style=\"font-size:1em;\">Model</label>" +
                                 "                                    </td>" +
                                 "                                    <td>&nbsp;</td>" +
                                 "                                    <td>" +
                                 "                                        <label class=\"right_column_single_client\" style=\"font-size:1em;float:right;\"" +
                                 "id=\"deviceModel\">" + phoneModel + "</label>" +
                                 "                                    </td>" +
                             "                                </tr>" +

                             "                                <tr>" +
                                 "                                    <td>" +
                                     "                                        <label class=\"question\" style=\"font-size:1em;\">Platform</label>" +
                                 "                                    </td>" +
                                 "                                    <td>&nbsp;</td>" +
                                 "                                    <td>" +
                                 "                                        <label class=\"right_column_single_client\" style=\"font-size:1em;float:right;\"" +
                                 " id=\"devicePlatform\">" + phonePlatform + "</label>" +
                                 "                                    </td>" +
                             "                                </tr>" +

                             "                                <tr>" +
                                 "                                    <td>" +
                                     "                                        <label class=\"question\" style=\"font-size:1em;\">Version</label>" +
                                 "                                    </td>" +
                                 "                                    <td>&nbsp;</td>" +
                                 "                                    <td>" +
                                 "                                        <label class=\"right_column_single_client\" style=\"font-size:1em;float:right;\"" +
                                 "id=\"deviceVersion\">" + phoneVersion + "</label>" +
                                 "                                    </td>" +
                             "                                </tr>" +
                         "                            </table>" +
                     "                        </td>" +
                 "                    </tr>" +
             "                </table>" +

            "            </div>" +
            "        </div>" +
            "    </div>" +

            "</div></body></html>";
            // Nothing is cached; callers receive a new HtmlWebViewSource each time.
            return htmlSource;

        }


        /// <summary>
        /// Returns a fragment of tr elements meant to sit inside the Application section's inner
        /// table. It has a bold header row, one row per application with its display name and
        /// client version, and a trailing spacer row. With no applications, only the header and
        /// spacer are returned.
        /// </summary>
        private static string GetLastUpdated()
        {
            ClientDatabaseHelper helper = ClientDatabaseHelper.Instance;


            string toReturn = "<tr>" +
                    "                    <td>" +
                    "                        <label class=\"question\" style=\"font-size:1em;\"><b>Application and version(s)</b></label>" +
                    "                   </td>" +
                        "                        <td>&nbsp;</td>" +

              "              </tr>";

            
            // Every application in this list gets a row, named by GetApplicationName and versioned
            // through ClientDatabaseHelper.
            List< AppsTable> appsOnClient = database.GetAppNamesId();

            // Keyed by display name. Dictionary.Add throws ArgumentException if two applications
            // resolve to the same name, and since nothing here catches it, getSettingsHtml fails
            // as a whole.
            Dictionary<string, string> namesToVersion = new Dictionary<string, string>();

            foreach (AppsTable data in appsOnClient)
            {
                // The version is looked up by the application's APP_APPID and scoped to the server
                // currently named in Settings.URLName, so switching servers changes the versions
                // shown.
                namesToVersion.Add(GetApplicationName(data), helper.GetClientApplicationVersion(data.APP_APPID,Settings.URLName));
            }

            // The Dictionary contract does not guarantee enumeration order, so row order is not
            // formally tied to the order GetAppNamesId returned.
            foreach (string key in namesToVersion.Keys)
            {
                // Each application row puts the name with a trailing colon in the first column and
                // the version in the third, with a blank middle cell matching the three-column
                // colgroup.
                toReturn += "     <tr>" +
                    "                    <td>" +
                        "                        <label class=\"question\" style=\"font-size:1em;\">" + key + ":</label>" +
                    "                   </td>" +
                        "                        <td>&nbsp;</td>" +

                   "                   <td>" +
                        "                         <label class=\"right_column_single_client\" style=\"font-size:1em;float:left;\"" +
                        "id=\"deviceVersion\">" + namesToVersion[key] + "</label>" +
                    "                    </td>" +

              "              </tr>";
            }
            // Spacer row separating the application list from the Beacons Enabled row that follows
            // in getSettingsHtml.
            toReturn += "     <tr> <td>&nbsp;</td></tr>";

            return toReturn;
        }


        /// <summary>
        /// Returns data.Name unless the config string yields an ApplicationName parameter in the
        /// setup sub-action of its config action. In that case the parameter's value replaces the
        /// stored name.
        /// </summary>
        public static string GetApplicationName(AppsTable data)
        {
            string toReturn = data.Name;
            string config = data.Config;


            // A case-sensitive substring check that skips all parsing for configs that never
            // mention ApplicationName. It can still pass when the word appears elsewhere, in which
            // case the dictionary checks below decide.
            if (config.Contains("ApplicationName"))
            {
                // Only the "config" entry of the parsed action list is consulted; other actions
                // are ignored.
                Dictionary<string, string> actionCalls = ActionRoute.GetActionList(config);


                if (actionCalls.ContainsKey("config"))
                {
                    // The "setup" key is read with the indexer, not a guarded lookup, so a config
                    // action without a setup sub-action throws KeyNotFoundException out of this
                    // method.
                    Dictionary<string, string> scriptSubActions = ActionRoute.GetSubActions(actionCalls["config"]);

                    // The returned array is read as flat name/value pairs: even indexes hold names
                    // and odd indexes hold values.
                    string[] prams = ActionRoute.GetPrams(scriptSubActions["setup"]);

                    // Worked trace with prams ["Theme","Dark","ApplicationName","Rounds"]: at i=0
                    // "Theme" takes the else branch, so i becomes 1, then the loop makes it 2. At
                    // i=2 the name matches, toReturn becomes prams[3] "Rounds", and the loop then
                    // ends at 4. If the name appears twice, the later value wins.
                    for (int i = 0; i < prams.Length; i++)
                    {
                        string param = prams[i];

                        if (param == "ApplicationName")
                        {
                            // The pre-increment both reads the value and moves past it, so the
                            // value is never examined as a name. An ApplicationName sitting in the
                            // last slot has no value after it and throws IndexOutOfRangeException.
                            toReturn = prams[++i];
                        }
                        else
                        {
                            // Skips the value slot, so a value that happens to equal
                            // "ApplicationName" is never mistaken for a name.
                            i++;
                        }
                    }

                }




            }


            return toReturn;
        }

        /// <summary>
        /// Returns true only when NewDateTime is strictly later than OldDateTime, with "0" standing
        /// for an unset timestamp on either side.
        /// </summary>
        private static bool IsGrater(string OldDateTime, string NewDateTime)
        {
            /*Sorry for this being so damn horid, im not proud of it*/


            if (GarnelorXamarinApplication.strEq(OldDateTime, "0", true))
            {
                // Old value is "0": any new string containing a dash counts as newer without being
                // parsed, and anything else, including "0", counts as not newer.
                if (!NewDateTime.Contains("-"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            // Reached only when the old value is set. A new value of "0" is never treated as newer
            // than a real timestamp.
            if (GarnelorXamarinApplication.strEq(NewDateTime, "0", true))
            {
                return false;
            }

            // Both strings must match "yyyy-MM-dd HH:mm:ss" exactly under the invariant culture.
            // Otherwise ParseExact throws FormatException, which nothing here catches.
            DateTime First = DateTime.ParseExact(OldDateTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            DateTime Second = DateTime.ParseExact(NewDateTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            int comparision = DateTime.Compare(First, Second);
            // Compare returns zero for equal times and a positive number when the old time is
            // later, and both cases give false. Only an old time strictly earlier than the new one
            // gives true.
            if (comparision >= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }











    }
}
