/*
 * Collects the string and character constants that name actions, events, option keys and
 * sub-actions, plus a few static helpers. Three char constants act as separators: '~' for the main
 * action, ':' for sub-actions and ',' for parameters. MethodStringValue is the entry point for
 * parameter text. It passes anything containing "date(" to DateMethod, which replaces it with a
 * date counted back from now. decodeCommen restores colons and commas from their encoded forms,
 * IsMandatoryFieldsCompleted checks a dynamic page's form and alerts the user about missing
 * answers, and the two path helpers place files in the app's personal folder.
 */
using System;
using System.Text.RegularExpressions;
using LandeTec.Database;
using LandeTec.Ui.Dynamic;
using Xamarin.Forms;

namespace LandeTec
{
	/// <summary>
	/// Every member is const, static readonly or a static method, so nothing here needs an instance
	/// and nothing changes at runtime.
	/// </summary>
	public class Actions
	{
		// Action
		public const string ALT_TEST = "!alt";
		/// <summary>
		/// Members declared static readonly rather than const hold equal strings at runtime. Only
		/// const members can be used as switch case labels or attribute arguments, and const values
		/// are copied into calling assemblies at compile time.
		/// </summary>
		public static readonly string GET_APPS = "getApps";
		public static readonly string GET_APP = "getApp";
		public static readonly string REFRESH_SCREEN = "refreshScreen";
		public static readonly string LOAD_SETTINGS = "loadSettings";
		public static readonly string LOGIN_PAGE = "loginPage";
		public const string DOWNLOAD_APP = "downloadapp";
        public static readonly string DOWNLOAD_METADATA = "downloadMetaData";
		public static readonly string SAVE_METADATA = "downloadMetaData";
		public static readonly string ONLOAD_RESPONSE = "onLoadResponse";
		public const string INIT_APPS = "initapps";
		public const string SAVE_TEMPLATES = "savetemplates";
		public const string SAVE_TEMPLATES_METADATA = "savetemplatesmetadata";
		public const string UPDATE_CLIENT_DATA = "updateclientdata";
		public const string UPDATE_APPS = "updateapps";
		public const string UPDATE_METADATA = "updatemetadata";
		public const string UPDATE_TEMPLATES = "updatetemplates";
		public const string UPDATE_TEMPLATES_META = "updatetemplatemeta";
        public const string UPDATE_IMAGES = "updateimages";
        public const string UPDATE_HTML = "updatehtml";

		public static readonly string DOWNLOAD_ASSEST = "downloadAssest";

		public static readonly string NO_ACTION = "noAction";

		public const string SYSTEM = "system";

		public const string TIME_STAMP = "timestamp";

		public const string APP_ID = "appId";

		public const string UPDATE_CLIENT = "updateClientData";

		public const string NODE_NAME = "nodename";

		public const string CSS = "css";

		public const string QUICK_MODES = "quickmodes";

		public const string MOD = "mod";

		public const string GET_LAST_ERROR_TIME = "getlasterrortime";

		public const string DEBUG_INFO = "debug";

		// Method Syntax

		//Main
		public const char MAIN_ACTION = '~';

		// Keys

		//Closing Action
		public const string IS_SWIP_LOGIC = "isSwiplogic";

		//ON
		public const string ONCLICK = "onClick";
		public const string ONCHANGE = "onChange";
		public const string CONFIG = "config";
		public const string ONLOAD = "onLoad";
		public const string META = "meta";
		public const string PAGINATION = "pagination";
		public const string ONSELECTION = "onSelection";
		public const string LISTVIEWBIND = "ListViewBind";
		public const string INIT = "init";
		public const string POPUPMENU = "popupmenu";
		public const string ONHIDE = "onHide";

		// types
		public const string DATABASE = "database";
		public const string SEND_CONFIG = "sendconfig";
		public const string LISTVIEW_CONFIG = "listviewconfig";
		public const string PICKER_CONFIG = "pickerconfig";

		//options for condig
		public const string CODE_TO_STRING = "codetostring";
		public const string OFF_LINE = "offline";
		public const string LIST_DATA = "listData";

		//data sources
		public const string ADD_VALUE = "addValue";
		public const string GET_VALUE = "getValue";
		public const string ADD = "add";
		public const string HOT_LIST = "hotList";
		public const string SAVE_XML = "saveXML";

		//Action Syntax
		public const string REFRESH = "refresh";
		public const string SetDefaultNodes = "SetDefaultNodes";
		public const string NO_BEACON = "noBeacon";
		public const string SET_EXTRALNODE = "setNode";
		public const string HIDE_NO_NODES = "hideNoNodes";

		public const string CLICK_ALERT = "onClickAlert";
		public const string UPDATE_VIEW_ONCE = "updateViewOnce";

		public const string UPDATE_PAGE = "updatePage";
		public const string OPEN_BROWSER = "openBrowser";
		public const string CUSTOM_NODE = "customNode";

		//Sub action
		public const char SUB_ACTION = ':';
		public const string ADD_TO = "addTo";
		public const string SKIP_UPDATE = "skipUpdate";
		public const string APPEND = "append";
		public const string CACHE = "cache";
		public const string PREVIOUS = "previous";
		public const string NEXT = "next";
		public const string CACHE_TIME = "bust";
		public const string GET = "get";
		public const string COPY = "copy";
		public const string COPY_TO = "copyTo";
		public const string GETEX = "getex";
		public const string GET_PHOTO_LIST = "getphotolist";

		public const string LOAD_CODE = "LoadCode";

		public const string CONFIG_SETUP = "setup";

		public const string SEND = "send";
		public const string SEND_EXTRENAL = "sendex";
		public const string ACTION = "action";

		public const string CLEAR_DATABASE = "clearDB";
		public const string LOAD_HOME_PAGE = "loadHomePage";

		public const string METHOD = "method";

		public const string PRELOAD = "preLoad";
		public const string UPDATE = "update";
		public const string TAG = "tag";
		public const string ONUPDATE = "onUpdate";

		public const string SETPAGE = "setPage";
		public const string QUICKSETPAGE = "quickSetPage";
		public const string SET_CLEAN_PAGE = "setCleanPage";
		public const string CLEAN_PAGE = "cleanPage";
		public const string CLEAN_PAGES = "cleanPages";

		public const string SETPAGEFORM = "setPageForm";
		public const string SET_CLEAN_PAGE_FORM = "setCleanPageForm";

		public const string STORE = "store";
		public const string SEND_TO = "sendTo";

		public const string DISPLAY_RESPONSE = "DisplayResponse";
		public const string BUTTON_NODE_NAME = "buttonNode";
		public const string LOAD_RESPONSE = "LoadResponse";
		public const string LOAD_RESPONSE_NODE = "loadResponseNode";
		public const string LOAD_RESPONSE_NODE_ONCE = "loadResponseNodeOnce";
		public const string LOAD_RESPONSE_RADIO_BUTTON = "loadRadioButton";
		public const string LOAD_RESPONSE_CHECK = "loadCheckbox";

		public const string UPDATE_PAGINATION = "updatePagination";


		public const string DISPLAY_QUESTONS = "DisplayQuestions";

		public const string DISPLAY_BUTTONS = "DisplayButtons";

		public const string DISPLAY_GRATH = "displaygrath";
		public const string DISPLAY_METHOD = "displaymethod";

		public const string BIND = "bind";
		public const string FAIL = "fail";
		public const string SUCCESS = "success";
		public const string GROUPBY = "groupBy";

		public const string FILTER = "filter";

		public const string CLEAR = "clear";

		public const string ONCLEAR = "onClear";

		public const string LOADEX = "loadEx";

		public const string PAGE = "page";
		public const string OPTIONS = "options";
		public const string TITLE = "title";

		public const string UPDATEVIEW = "updateView";


		public const string CLICKUPDATEVIEW = "clickUpdateView";

		public const string POPUPMENUCLICK = "popupmenuclick";
		public const string ONCLICKUPDATE = "onclickupdate";

		public const string POPUP = "popup";
		//Syntax Ends

		public const string SET_TEMPLATE_TEMPLATE = "stt";
		public const string SET_TEMPLATE_PAGE = "stp";
		public const string TEMPLATE = "template";
		public const string MATCH_CRITERIA = "matchCriteria";

		public const string SUBMITE_FORM = "submiteform";

		public const string SUBMITE_INCOMPLET_FORM = "submiteIncompletform";
		public const string SAVE_FORM = "saveform";
		public const string DETAILS = "details";
		public const string SAVE = "save";
		public const string SAVE_KEY = "saveKey";
		public const string SAVE_NODE_KEY = "saveNodeKey";
		public const string LOAD = "load";
		public const string PREFIX = "prefix";
		public const string ERRORMESSAGE = "errormessage";

		public const string GET_HTML = "getHTML";
		public const string SEND_BLANK = "sendblank";

		public const string ADD_NODE = "addnode";
		public const string OPTION = "option";

		public const string DEFAULT = "default";

		public const string LOAD_ANSWERS = "loadAwswers";
		public const string HOTSPOT_ANSWERS = "hotspots";
		public const string ASSESSMENT_ANSWERS = "assessment";
		public const string HOTSPOT_NODE = "hotspotChild";
		public const string COMBINED = "combined";
		public const string HAS_SECTIONS = "hasSections";
		public const string GET_FORM_NODES = "getFormNodes";
		public const string GET_FORM_VOID = "getFormVoid";
		public const string GET_PAGE = "getPage";
		public const string GET_POPUPVALE = "getPopUpValue";
		public const string SET_PICKER_INDEX = "pickerIndex";
		public const string NODE_PAGE = "nodePage";
		public const string LOAD_STORED = "loadStored";
		public const string MESSAGE = "message";

		public const string DATE_METHOD = "dateMethod";
		public const string TIME_METHOD = "timeMethod";
		public const string GET_DATA = "getData";
		public const string SAVE_LOCAL = "saveLocal";

		public const string APP_NAME = "applicationname";
		public const string PS_APLLICATION_NAME = "psapplicationname";
		public const string APLLICATION_HEADER_COLOR = "headercolor";

		public const string PICKER_POPUP = "pickerindexpopup";
		public const string GET_SAVED_DISPAY = "getSaveDispay";
		public const string GET_SAVED = "getSave";

		public const string LIMIT_NODE = "limitNode";
		public const string LIMIT_ATTRIBUTE = "limitAttribute";

		public const string LOCAL_PAGE = "localPage";
		public const string HAS_VALUE = "hasValue";

		public const string FORM = "form";
		public const string LEAF_NODE = "leaf";
		public const string COMBINE_LIST = "combineList";
		public const string DELETE = "delete";

		public const string KEY = "key";

		public const string IS_IMAGE = "isImage";
		public const string IS_TEXT = "isText";
		public const string IS_Label = "isLabel";

		public const string SET_ON_CLICK = "setOnClick";
		public const string SET_ON_CURRENTPAGE = "setOnCurrentPage";
		public const string SET_VALUE = "setValue";
		public const string NODE_LVL = "nodeLvl";
		public const string SET_ONCE = "setOnce";
		public const string LAST_PAGE = "lastPage";
		public const string SHOW_HIDE = "ShowHide";
		public const string SET_FOCUS = "setFocus";

		public const string REMOVE_KEY = "removeKey";
		public const string REMOVE = "remove";

		public const string COPY_KEY = "copyKey";

		public const string LOAD_IMAGE = "loadImage";

		public const string COMBINE = "combine";

		public const string PRAMA_NAME = "pramname";
		public const string CLEAR_PAGE_DATA = "clearPageData";

		public const string HIDE_ON_SET = "hideOnSet";

		public const string HIDE_VIEW = "hideView";
		public const string SHOW_VIEW = "showView";

		public const string DATE_FORMAT = "dateFormat";

		public const string ON_PAGE = "onPage";
		public const string All_NODE_VALUE = "valueForAll";

		public const string NO_RESET = "noReset";

		public const string CLEAR_CONTROL = "clearControl";

		public const string IF_CONDITION = "if";

		public const string CHANGED_TAG = "changedtag";
		public const string COPY_FROM_TO = "copyfromto";

		public const string SAVE_DATA_DISPLAY = "saveDataDisplay";
		public const string CLEAR_KEY = "clearKey";
		public const string NODE_TAG = "nodetag";
		public const string TO_KEY = "tokey";
		public const string IS_GROUP = "isGroup";

		public const string VC_XML = "garnelorXML";
		public const string VC_XML_PATH = "xmlNodePath";
		public const string VC_XML_PATH_DISPLAY = "xmlNodePathDisplay";
		public const string XML_TO_KEY = "xmlToKey";
		public const string USER_OPTION_NODE = "userOptionNode";
		public const string KEY_VALUE_PAIRS = "keyValuePairs";
		public const string USER_OPTION_XML = "userOptionXML";
		public const string USER_OPTION = "userOption";
		public const string GET_USER_OPTION = "getUserOption";
		public const string SET_WITH_USEROPTION = "setWithUserOption";

		public const string GET_XMLVALUE = "getXMLValue";

		public const string SET_PICKER = "setPicker";

		public const string SEND_VALUE = "sendValue";

		public const string FAIL_VALIDATION = "failValidation";
		public const string SUCCESS_VALIDATION = "successValidation";

		public const string SETPAGE_CONDITION = "setPageCondition";
		public const string IF = "if";
		public const string ELSE = "else";
		public const string GO = "go";

		public const string DISPLAYTRIGGER = "displayTrigger";
		public const string CHANGE_ON_SET = "ChangeOnSet";
		public const string SHOW = "show";

		public const string SAVEXML_TO_PAGE = "saveXMLToPage";
		public const string XML_GET = "getXML";
		public const string XML_SHOW = "showXML";
		public const string SUMMARY_HTML = "summaryHTML";
		public const string DEFAULT_CODE = "defaultCode";
		public const string XML_UPDATE = "updateXML";
		public const string GET_NODES = "getNodes";
		public const string OPTION_NODES = "optionNode";

		public const string DEFAULT_ANSWER_INFO = "defaultAnswerInfo";

		public const string XML_BUILDER = "xmlBuilder";
		public const string SET_DISABLE = "setDisable";

		public const string SAVE_VALUE_TO = "saveValueTo";
		public const string FIXED_URL = "fixedURL";
		public const string SET_URL = "setURL";
		public const string SOURCE = "source";

		public const string SWIP_UP = "swipUp";
		public const string SWIP_DOWN = "swipDown";
		public const string SWIP_LEFT = "swipLeft";
		public const string SWIP_RIGHT = "swipRight";

		public const string CONTROL = "control";
		public const string DECIMALS = "decimals";
		public const string DUAL_MEASUREMENT = "dualMeasurement";
		public const string MANDATORY = "mandatory";

		/// <summary>
		/// ',' divides parameters; decodeCommen turns "&amp;Comma" back into this character, just
		/// as it turns "&amp;colon" into the ':' of SUB_ACTION.
		/// </summary>
		public const char PARAMETERS = ',';

		// Methods

		public static string MethodStringValue(string pram)
		{
			// A null parameter becomes an empty string, so callers never receive null and
			// DateMethod, which calls ToLower on its argument, is not reached with null from here.
			if (pram == null)
			{
				return "";
			}
			// The check is case-sensitive, so "Date(" is returned unchanged even though DateMethod
			// itself lowercases. When it matches, the whole parameter is replaced by the date, not
			// just the date(...) part: "date(7)" yields the date seven days before now.
			if (pram.Contains("date("))
			{
				pram = DateMethod(pram);
			}
			return pram;
		}

		public const string DESCRIPTION = "dis";
		public const string DATA = "data";
		public const string TYPE = "type";
		public const string NODE = "node";
		public const string ROOT_NODE = "rootnode";
		public const string QUESTION_NODE = "questionnode";

		public const string RESPONSE = "response";
		public const string EXTRAL = "extral";

		public const string TOGGLE = "toggle";
		public const string TOGGLE_CYCLE = "toggleCycle";
		public const string DISPLAY = "display";
		public const string SET = "set";
		public const string SET_ON_CYCLE = "setOnCycle";
		public const string ON_PROPERTY = "onProperty";
		public const string SET_ON_PROPERTY = "setOnProperty";
		public const string VALUE = "value";
		public const string CODE = "code";
		public const string FADE = "fade";
		public const string HIDE = "hide";
		public const string DISABLE = "disable";
		public const string ENABLE = "enable";
		public const string LOGIC = "logic";
		public const string GET_ASSESSMENTS = "getAssessments";

		public const string LOAD_DB = "loadDB";
		public const string TRUE = "true";
		public const string FALSE = "false";

		public const string MAIN_NODE = "main";
		public const string CHILD_NODE = "child";
		public const string ANSWER_NODE = "answer";
		public const string CODE_NODE = "code";
		public const string SEPARATOR = "separator";

		public const string APP_HOME = "home";
		public const string APP_LOGIN = "login";

		public const string LOGIN = "Login";

		public const string TO_UPDATE = "toUpdate";

		public const string GET_APP_NUMS = "getAppNumbs";

		// defining constants
		private const int MINI_STRING_LENGTH = 1;

		/// <summary>
		/// Turns a date(...) expression into a date counted back from the current local time. The
		/// unit comes from letters left after removing "date(" and ")", and the count comes from
		/// all digits left. For example, "date(2m)" leaves "2m", selects months, parses 2 and
		/// returns the date two months ago, while "date()" leaves "", keeps days with a count of 0,
		/// and returns today.
		/// </summary>
		public static string DateMethod(string Pram)
		{
			// Lowercasing lets "DATE(", "M" and "Y" match the lowercase literals below.
			Pram = Pram.ToLower();
			string tempvalue = "";
			// Replace removes every occurrence, not just the first, and any text around the call
			// stays in temppram and takes part in the unit and digit checks: "due date(5)" leaves
			// "due 5", which has no m or y, so it counts days.
			string temppram = Pram.Replace("date(", "");
			temppram = temppram.Replace(")", "");
			string parmtype = "d";

			// Days is the default, and the year test runs after the month test, so text holding
			// both letters, such as "1m2y", counts in years. Any m or y qualifies, even one inside
			// a surrounding word.
			if (temppram.Contains("m"))
			{
				parmtype = "m";
			}

			if (temppram.Contains("y"))
			{
				parmtype = "y";
			}

			// Every non-digit is removed and the remaining digits are joined, so "1m2y" gives 12
			// and a minus sign is dropped, which keeps the count from going negative.
			temppram = Regex.Replace(temppram, "[^\\d]", "");
			int numberofdates = 0;

			// With no digits left, the count stays 0. A digit run too long for an int makes
			// TryParse fail and set the count to 0 as well.
			if (temppram.Length >= MINI_STRING_LENGTH)
			{
				int.TryParse(temppram, out numberofdates);
			}

			// The count is subtracted, so every result lies in the past or is today. A count that
			// pushes the date below year 1, such as 99999 years, makes AddYears, AddMonths or
			// AddDays throw ArgumentOutOfRangeException.
			switch (parmtype)
			{
				case "y":
					{
						var date = DateTime.Now;
						date = date.AddYears(-numberofdates);
						// In the custom format "dd/M/yyyy", the day is padded to two digits and
						// the month is not. The '/' is the current culture's date separator, so
						// the text can differ between devices.
						tempvalue = date.ToString("dd/M/yyyy");
						break;
					}
				case "m":
					{
						var date = DateTime.Now;
						date = date.AddMonths(-numberofdates);
						tempvalue = date.ToString("dd/M/yyyy");
						break;
					}
				case "d":
					{
						var date = DateTime.Now;
						date = date.AddDays(-numberofdates);
						tempvalue = date.ToString("dd/M/yyyy");
						break;
					}
			}
			// parmtype is always one of the three cases, so the empty initial value is never
			// returned.
			return tempvalue;
		}

		/// <summary>
		/// Replaces the encoded tokens "&amp;colon" and "&amp;Comma" with ':' and ','. Matching is
		/// case-sensitive and expects no trailing ';', so "&amp;colon;" becomes ":;". A null
		/// argument throws NullReferenceException.
		/// </summary>
		public static string decodeCommen(string data)
		{
			data = data.Replace("&colon", ":");
			data = data.Replace("&Comma", ",");
			return data;
		}

		/// <summary>
		/// Returns true when the page's form reports itself valid. Otherwise it lists each missing
		/// answer on its own line starting with "* ", shows that list in an alert on the current
		/// page, and returns false.
		/// </summary>
		public static bool IsMandatoryFieldsCompleted(LandeTec.Ui.Dynamic.Page page)
		{
			bool formValid = true;
			// DisplayAlert returns a Task that is not awaited, so the method returns false as soon
			// as the alert is shown, without waiting for the user to press OK.
			if (!page.form.IsFormValid)
			{
				formValid = false;
				string missingawnsers = "";
				foreach (string key in page.form.getMissingAwnsserslist())
				{
					missingawnsers = missingawnsers + "* " + key + "\n\r";
				}
				((Xamarin.Forms.Page)GarnelorXamarinApplication.Instance.getCurrentPage()).DisplayAlert("The following mandatory fields need to be completed", missingawnsers, "OK");
			}
			return formValid;
		}

		/// <summary>
		/// Path.Combine joins the file name onto the platform's Personal special folder; if
		/// filename is already a rooted path, Combine returns it unchanged.
		/// </summary>
		public static string GetDatabaseFolderPath(string filename)
		{
			return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename);
		}

		/// <summary>
		/// Gives the same path as GetDatabaseFolderPath for the same file name.
		/// </summary>
		public static string GetFileFolderPath(string filename)
		{
			return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename);
		}
	} //Actions end
} //Name space end
