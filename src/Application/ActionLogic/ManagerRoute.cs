/*
 * Routes manager commands from page metadata to the AssessmentManager singleton. ManagerControl
 * resolves sub-actions through ActionRoute. For an assessmentmanager key, matched
 * case-insensitively, it walks the comma-separated parameters as a stream of commands such as
 * clear, clearcontrol, assessmentcompleted and removeassessment. ManagerCheck and SaveMethodPrams
 * hand a method's parameters to the assessment manager when the metadata names it, unless the
 * current page is returning to a form.
 */
using System;
using System.Collections.Generic;
using LandeTec.Application.FormFactory;
using LandeTec.Ui.Dynamic;

namespace LandeTec.Application.ActionLogic
{
	public class ManagerRoute
	{

		/// <summary>
		/// These values are compared with lower-cased input, so they must stay lower case.
		/// </summary>
		public const string ASSESSMENT_MANAGER = "assessmentmanager";
		public const string NEW_ASSESSMENT = "newassessment";
		public const string REMOVE_ASSESSMENT = "removeassessment";
		public const string ASSESSMENT_COMPLETED = "assessmentcompleted";
		public const string ASSESSMENT_CLEAR_CONTROL = "clearcontrol";
		public const string ASSESSMENT_CLEAR = "clear";

		public static void ManagerControl(Dictionary<string, string> Acion, string subAcionStr)
		{
			ManagerControl(ActionRoute.GetSubActions(Acion, subAcionStr));
		}

		public static void ManagerControl(string subAcionStr)
		{
			ManagerControl(ActionRoute.GetSubActions(subAcionStr));
		}
		/// <summary>
		/// Acts only when the list has a manager action whose resolved sub-actions include
		/// SaveMethodPrams, whose value names the manager class; otherwise nothing happens.
		/// </summary>
		public static void ManagerCheck(Dictionary<string,string> actionList,string method,Dictionary<string, string> sendprams)
		{
			if (actionList.ContainsKey("manager"))
			{
				var actinosubAction = ActionRoute.GetSubActions(actionList, "manager");
				if (actinosubAction.ContainsKey("SaveMethodPrams"))
				{
					SaveMethodPrams(actinosubAction["SaveMethodPrams"], method, sendprams);
				}
			}

		}
		/// <summary>
		/// Only assessmentmanager, in any letter case, is accepted; any other name throws. Saving
		/// is skipped when no page is current or the current page is marked as returning to a form.
		/// </summary>
		public static void SaveMethodPrams(string managerClassName,string method,Dictionary<string, string> prams,VC_FormFactory Form=null,Dictionary<string, string> Details=null)
		{

			string managerClassString = managerClassName.ToLower(); 
			if(managerClassString==ASSESSMENT_MANAGER)
			{
				Page curPage = GarnelorXamarinApplication.Instance.getCurrentPage();
				if(curPage !=null && !curPage.IsReturningForm)
				{
					AssessmentManager.Instance.SaveMethodPrams(method, prams, Form, Details);

				}
				return;
			}

			throw new InvalidOperationException("No Case for [" + managerClassName + "] stack class ManagerRoute->SaveMethodPrams");
		}

		public static void ManagerControl(Dictionary<string, string> subAcion)
		{
			// Keys other than assessmentmanager are ignored without error.
			foreach (string controler in subAcion.Keys)
			{
				string con = controler.ToLower();
				switch (con)
				{
					case ASSESSMENT_MANAGER:
						AssessmentmanagerRout(subAcion, ActionRoute.GetPrams(subAcion[controler]));
						break;
					default:
						break;
				}
			}
		}



		/// <summary>
		/// Some commands take the next element as their argument. For
		/// ["newassessment","x","clear"], newassessment has no case, so the default skips "x" and
		/// clear then empties the manager.
		/// </summary>
		private static void AssessmentmanagerRout(Dictionary<string, string> subAcion, string[] prams)
		{
			for (int i = 0; i < prams.Length; i++)
			{
				string control = prams[i].ToLower();
				switch (control)
				{
					case ASSESSMENT_CLEAR: // assessment Manager clear assessment
						AssessmentManager.Instance.Clear();
						break;
					case ASSESSMENT_CLEAR_CONTROL: // Clear controler for made the assessment start again.
						if(AssessmentManager.Instance.HasAssessmentData)
						{
							AssessmentData data = AssessmentManager.Instance.GetLastData();
							data.ControlerCode = "~";
							// The last record is kept with ControlerCode set to "~", and both its
							// MethodPrams and the record are saved back.
							AssessmentManager.Instance.SaveMethodPrams(data.MethodPrams);
							AssessmentManager.Instance.SaveData(data);
						}
						break;
					case ASSESSMENT_COMPLETED:
						AssessmentManager.Instance.Clear();
						// Skips the element after the command, treating it as an unread argument.
						i++;
						break;
					case REMOVE_ASSESSMENT:

						// The next element is the argument and is split again. A single value
						// names the target page; otherwise the second value is used.
						string[] assarray = ActionRoute.GetPrams(prams[++i]);
						string removetoPage = "";
						if ((assarray!=null) && (assarray.Length == 1))
						{
							removetoPage = assarray[0];
						}
						else
						{
							removetoPage = assarray[1];
						}
						// lastPage and assessmentPage, in any case, are aliases for the
						// application's previous page and the assessment's last page. The second
						// resolves only when assessment data exists.
						if (string.Compare(removetoPage,"lastPage",true)==0)
						{
							removetoPage = GarnelorXamarinApplication.GarnelorApplications[Settings.APP_NAME].LastPage.Name;
						}
						if (string.Compare(removetoPage, "assessmentPage", true) == 0 && AssessmentManager.Instance.HasAssessmentData)
						{
							removetoPage = AssessmentManager.LastPageName;
						}
						if (AssessmentManager.Instance.HasAssessmentData)
						{	
							Page resetPage = GarnelorXamarinApplication.GarnelorApplications[Settings.APP_NAME].getPageL(removetoPage);
							AssessmentData h = AssessmentManager.Instance.GetLastData();

							// Flags the page as returning only when it is the page of the last
							// assessment record, compared case-sensitively. That flag makes
							// SaveMethodPrams skip saving there.
							if ((resetPage != null) && ((string.Compare(resetPage.Name, h.Page)) == 0))
							{
								resetPage.IsReturningForm = true;
							}
							AssessmentManager.Instance.SaveData(h);
						}
						else
						{
							AssessmentManager.Instance.Clear();
						}
						break;
					default:
						// Unknown commands are assumed to carry one argument, which is skipped.
						i++;
						break;
				}
			}
		}


	}
}
