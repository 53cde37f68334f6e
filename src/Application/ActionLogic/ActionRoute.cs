/*
 * Parses the action metadata strings attached to page elements and dispatches them. GetActionList
 * splits raw text on '~' into action-to-value pairs. GetSubActions splits each value on ':' into
 * sub-action-to-parameter pairs, and GetPrams splits each parameter on ','. Perform looks up a
 * named action on a MetaData and runs its sub-actions. The GetSubActions overload that takes a
 * sub-action name first picks an assessment-specific or client-specific variant key, then parses
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LandeTec.Ui.Dynamic;

namespace LandeTec.Application.ActionLogic
{
	public class ActionRoute : Actions
	{
		
		/// <summary>
		/// Throws when the metadata has no action under this name, so a misspelt action fails
		/// loudly instead of doing nothing.
		/// </summary>
		public static void Perform(Page page, MetaData meta, string action)
		{
			if (meta.getActionList().ContainsKey(action))
			{
				ExecuteAllSubActions(page, meta, GetSubActions(meta.getActionList()[action]));
				return;
			}
			throw new InvalidOperationException("Failed to find Action:" + action + " located on metadata:" + meta.Tag + " page:" + page.Name);
		}
		
		
		private static void ExecuteAllSubActions(Page page, MetaData meta, Dictionary<string, string> subActionList)
		{
			// Only updateSelectList is handled. Any other key throws, after the sub-actions
			// already visited have run.
			foreach (string key in subActionList.Keys)
			{
				if (key == "updateSelectList")
				{
					SubActions.SubActionLogic.UpdateSelectList(page, meta, subActionList[key]);
				}
				else
				{
					throw new InvalidOperationException("Failed to find Action:" + key + " located on metadata:" + meta.Tag + " page:" + page.Name);
				}
			}
		}

		/// <summary>
		/// Picks which key of ActionList to parse, starting from SubActionName. With assessment
		/// data present, a FORM-prefixed key wins when it exists, e.g. "manager" becomes FORM +
		/// "Manager". With UsePreferredName set, an ALT_TEST-suffixed key and its FORM form are
		/// tried. An altList entry naming the current client can then pick a numbered variant,
		/// which overrides both.
		/// </summary>
		public static Dictionary<string, string> GetSubActions(Dictionary<string, string> ActionList, string SubActionName)
		{
			string check = $"{SubActionName}";
			string checkSubActionName = FORM + FirstCharToUpper(SubActionName);
			if (AssessmentManager.Instance.HasAssessmentData && ActionList.ContainsKey(checkSubActionName))
			{
				check = checkSubActionName;
			}
			if (Settings.UsePreferredName)
			{
				if (ActionList.ContainsKey(SubActionName + ALT_TEST))
				{
					check = SubActionName + ALT_TEST;
					checkSubActionName = FORM + FirstCharToUpper(check);
					if (AssessmentManager.Instance.HasAssessmentData && ActionList.ContainsKey(checkSubActionName))
					{
						check = checkSubActionName;
					}
				}
				int indexAction = -1;

				if (ActionList.ContainsKey("altList"))
				{
					var AltCheck = GetSubActions(ActionList["altList"]);
					foreach (var key in AltCheck.Keys)
					{
						// Each altList key containing ALT_TEST holds a comma list of client IDs.
						// When ClientID is in that list, the digits of the key give the variant
						// number, and a later match replaces an earlier one.
						if ((key.Contains(ALT_TEST))
								&& (AltCheck[key].Split(',').ToList().Contains($"{Settings.ClientID}")))
						{
							// Digits are taken from anywhere in the key, so a key ending in 3
							// yields 3. With no digits, TryParse fails and sets indexAction to 0.
							int.TryParse(System.Text.RegularExpressions.Regex.Replace(key, "[^0-9]", "").Trim(), out indexAction);
						}
					}
				}

				if ((indexAction > -1) && (ActionList.ContainsKey($"{SubActionName}{ALT_TEST}{indexAction}")))
				{
					check = $"{SubActionName}{ALT_TEST}{indexAction}";
				}
			}
			// The chosen key must exist, or the dictionary indexer throws KeyNotFoundException.
			return GetSubActions(ActionList[check]);
		}
		public static string FirstCharToUpper(string s)
		{
			if (string.IsNullOrEmpty(s))
				return string.Empty;
			return char.ToUpper(s[0]) + s.Substring(1);
		}


		/// <summary>
		/// Items alternate name and value, so "a:x:b:y" gives a→x and b→y. An odd item count
		/// throws, including for an empty string, which splits into one item. A repeated name keeps
		/// its last value and is only logged.
		/// </summary>
		public static Dictionary<string, string> GetSubActions(string data)
		{
			string[] ParamList = data.Split(':');
			Dictionary<string, string> SubActionList = new Dictionary<string, string>();
			if ((ParamList.Length % 2) != 0)
			{
				throw new ArithmeticException("Metadata error: Odd number of elements found " + (ParamList.Length % 2).ToString() +" Data:" + data );
			}
			
			// index also advances inside the body, so each pass consumes one name and one value.
			for (int index = 0; index < ParamList.Length; ++index)
			{
				if (SubActionList.ContainsKey(ParamList[index].Trim()))
				{
					string actionName = ParamList[index].Trim();
					SubActionList[actionName] = ParamList[++index].Trim();
					GarneLorMods.Utilities.Log("class LayoutQuestionFactory -> getControl", "Metadata error: Duplicate action found. " + actionName, null, true, "");
				}
				else
				{
					SubActionList.Add(ParamList[index].Trim(), ParamList[++index].Trim());
				}
			}

			return SubActionList;
		}

		/// <summary>
		/// A single element such as "clear" is returned as is. Longer lists must pair up, so
		/// "page,Home" passes and "page,Home,tag" throws.
		/// </summary>
		public static string[] GetPrams(string data)
		{
			//get params
			string[] s1 = data.Split(',');

			if ((s1.Length > 1) && ((s1.Length % 2) != 0))
			{
				throw new ArithmeticException("GetPrams: Error \"data string can not have an odd number of elements\"  Data:" + data );				
			}

			return s1; 

		}

		//Root action List for pages.
		public static Dictionary<string, string> GetActionList(string data)
		{
			// Uses the same pairing as GetSubActions but with '~', e.g. "onClick~setPage:Home"
			// maps onClick to "setPage:Home". A duplicate action name makes Dictionary.Add throw.
			string[] ActionList = data.Split('~');
			Dictionary<string, string> outList = new Dictionary<string, string>();
			if ((ActionList.Length % 2) != 0)
			{
				throw new ArithmeticException("Failed to make ActionList with data:" + data);
			}
			
			for (int index = 0; index < ActionList.Length; ++index)
			{
				outList.Add(ActionList[index].Trim(), ActionList[++index].Trim());
			}
			return outList;
		}
	}

}
