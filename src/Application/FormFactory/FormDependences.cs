/*
 * Applies conditional visibility rules to form questions and sections. UpdateDependences gathers
 * FormData lists per page from a config array. For each item with a dependency, it finds the
 * controlling answer view on the first page that holds it and compares that view's value with the
 * expected answer. It then shows or hides the dependent question and section on every gathered
 * page, and hides them again when the controlling section or view is hidden. Any exception stops
 * the pass and is logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandeTec.Ui.Controls;
using Xamarin.Forms;

namespace LandeTec.Application.FormFactory
{
    public class FormDependences
    {
        VC_FormFactory form;

        public FormDependences(VC_FormFactory vC_FormFactory)
        {
            form = vC_FormFactory;
        }

        public void UpdateDependences(string[] Config = null)
        {
            try
            {
                Config = Config ?? null;

                Dictionary<string, List<FormData>> FormData = GetViews(Config);

                List<string> Pages = new List<string>();

                foreach (var p in FormData.Keys)
                {
                    Pages.Add(p);
                }

                foreach (var page in FormData.Keys)
                {
                    foreach (FormData fD in FormData[page])
                    {
                        if (fD.HasDependents == true)
                        {
                            // The dependency definition's code names the controlling answer view,
                            // the item's own first-level code names the question to show or hide,
                            // and DefinitionOID names its section. A missing code becomes an empty
                            // string.
                            string LookingForViewName = fD.MyDependentDef.ContainsKey("code") ? fD.MyDependentDef["code"] : "";
                            Dictionary<string, string> TestForAnswer = fD.MyDependentAnswer;
                            string SetVisable = fD.FirstLvlNodes.ContainsKey("code") ? fD.FirstLvlNodes["code"] : "";

                            bool canDisplay = ToDisplay(Pages, LookingForViewName, TestForAnswer);

                            SetView(Pages, SetVisable, canDisplay, fD.DefinitionOID);

                            // This check runs after SetView, so a hidden controlling section or
                            // view overrides a show decided from the answer alone.
                            if (fD.MyDependentDef.ContainsKey("code"))
                            {
                                if (!SectionIsVisable(fD.MyDependentDef["code"], FormData[page]))
                                {
                                    SetView(Pages, SetVisable, false, fD.DefinitionOID);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                var stackTrace = ex.StackTrace;
                LandeTec.GarneLorMods.Utilities.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Finds entries whose ViewCode equals code exactly, with a case-sensitive ordinal compare.
        /// For a match, the stored section under its DefinitionOID decides, and if that section is
        /// visible the stored view under code decides; a missing store entry counts as visible. The
        /// loop does not stop at a match, so the last match wins, and no match at all gives true.
        /// </summary>
        private bool SectionIsVisable(string code, List<FormData> formData)
        {
            bool IsVisible = true;

            foreach (var fd in formData)
            {
                if (string.Compare(fd.ViewCode, code) == 0)
                {
                    IsVisible = form.storedSections.ContainsKey(fd.DefinitionOID) ? form.storedSections[fd.DefinitionOID].IsVisible : true;

                    if (IsVisible)
                    {
                        IsVisible = form.StoredViews.ContainsKey(code) ? form.StoredViews[code].View.IsVisible : IsVisible;
                    }
                }
            }

            return IsVisible;
        }

        private void SetView(List<string> Pages, string LookingForView, bool SetVisable, string vOID = "")
        {
            // Every gathered page's form gets the same question and section change and then the
            // parameterless HideShowSection call. The local form shadows the field and refers to
            // each page's own form.
            foreach (var page in Pages)
            {
                var form = this.form.page.ContentApplication.getPageL(page).form;
                form.HideShowQuestion(LookingForView, SetVisable);
                form.HideShowSection(vOID, SetVisable);
                form.HideShowSection();
            }
        }

        private bool ToDisplay(List<string> pages, string lookingForView, Dictionary<string, string> testForAnswer)
        {
            bool state = false;

            List<VC_FormFactory> allForms = new List<VC_FormFactory>();

            VC_FormFactory form = null;

            // Pages are searched in gathering order, and the first form whose AwnssersViews holds
            // the view decides. If no form holds it, the result is false, which SetView receives
            // as not visible.
            foreach (var page in pages)
            {
                form = this.form.page.ContentApplication.getPageL(page).form;
				{
	                if (form.AwnssersViews.ContainsKey(lookingForView))
	                {
	                    state = GetValue(form.AwnssersViews[lookingForView], testForAnswer);
	                    return state;
	                }
				}
            }

            return state;
        }

        /// <summary>
        /// Each case writes nextRetVal for its own view, so with several views the last one that
        /// writes wins. The radio case and the first checkbox test only ever set true, while the
        /// other cases can also set false. Hidden views are skipped by the date, time, editor and
        /// entry cases and never match in the radio, picker and first checkbox tests.
        /// </summary>
        private bool GetValue(List<View> views, Dictionary<string, string> testForAnswer)
        {
            bool retVal = false;
            bool nextRetVal = false;

            foreach (View view in views)
            {
                // The full type name is lowercased, so only these exact control classes match.
                // Anything else, including subclasses, reaches the default case.
                string type = view.GetType().ToString().ToLower();

                switch (type)
                {
                    case ("landetec.ui.controls.vc_radiostacklayout"):
                        {
                            VC_RadioStackLayout rsl = (VC_RadioStackLayout)view;
                            
                            string testForValue = testForAnswer.ContainsKey("answerDescription") ? testForAnswer["answerDescription"] : "";

                            if (rsl.IsVisible && (string.Compare(rsl.GetValue(), testForValue, true) == 0))
                            {
                                nextRetVal = true;
                            }

                            break;
                        }
                    case ("landetec.ui.controls.vc_checkbox"):
                        {
                            VC_CheckBox checkBox = (VC_CheckBox)view;
                            string testForValue = testForAnswer.ContainsKey("answerDescription") ? testForAnswer["answerDescription"] : "";

                            if (checkBox.IsVisible)
                            {
                                // Checked.ToString() gives True or False, so an expected answer of
                                // true matches a ticked box regardless of case.
                                if (string.Compare(checkBox.Checked.ToString(), testForValue, true) == 0)
                                {
                                    nextRetVal = true;
                                }
                            }

                            string cCode = testForAnswer.ContainsKey("code") ? testForAnswer["code"] : "";

                            // When the expected code names this checkbox, its checked state
                            // decides even if the box is hidden, replacing the result of the
                            // answer test above.
                            if (string.Compare(checkBox.code, cCode, true) == 0)
                            {
                                nextRetVal = checkBox.Checked;
                            }

                            break;
                        }
                    case ("landetec.ui.controls.vc_picker"):
                        {
                            VC_Picker picker = (VC_Picker)view;
                            string testForValue = testForAnswer.ContainsKey("answerDescription") ?
                                testForAnswer["answerDescription"] : "";

                            // A SelectedIndex of -1 means nothing is chosen and leaves the result
                            // unchanged.
                            if (picker.IsVisible && picker.SelectedIndex > -1)
                            {
                                var sel = picker.Items[picker.SelectedIndex];
                                nextRetVal = string.Compare(picker.Items[picker.SelectedIndex], testForValue, true) == 0;
                            }

                            break;
                        }
                    case ("landetec.ui.controls.vc_datepicker"):
                        {
                            VC_DatePicker testBox = (VC_DatePicker)view;
							if (testBox.IsVisible == false) break;
                            string testForvalue = testForAnswer.ContainsKey("answerDescription") ?
                                ConvertDateString(testForAnswer["answerDescription"]) : "";

                            if (TestIsTimeStamp(testForvalue))
                            {
                                string[] dateTime;
                                dateTime = testForvalue.Split(' ');
                                dateTime = dateTime.Where(w => w != dateTime[dateTime.Length - 1]).ToArray();
                                testForvalue = string.Join(" ", dateTime);
                            }

                            var compareTo = ConvertDateString(testBox.Date.Date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));

                            // Both sides go through ConvertDateString. A control date of 5 March
                            // 2021 becomes 05/03/2021, and an expected 05 Mar 2021 becomes
                            // 05/mar/2021 and then 05/03/2021. This case also sets retVal, which
                            // the time case reads.
                            nextRetVal = retVal = string.Compare(ConvertDateString(testBox.Date.Date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)), testForvalue, true) == 0;

                            break;
                        }
                    case ("landetec.ui.controls.vc_timepicker"):
                        {
                            VC_TimePicker testBox = (VC_TimePicker)view;

							if (testBox.IsVisible == false) break;

                            string testForValue = testForAnswer.ContainsKey("answerDescription") ? testForAnswer["answerDescription"] : "";

                            bool isTimeStamp = TestIsTimeStamp(testForValue);

                            // Only the last space-separated token of the expected answer is kept,
                            // so 05/03/2021 14:30 is compared as 14:30.
                            if (!string.IsNullOrEmpty(testForValue))
                            {
                                string[] SpitTime;
                                SpitTime = testForValue.Split(' ');
                                testForValue = SpitTime[SpitTime.Length - 1];
                            }

                            string[] TimeSpilt = testBox.Time.ToString().Split(':');

                            testBox.Format = "HH:mm";
                            string timeToCompare = testBox.Time.ToString();

                            // Time.ToString() gives hours, minutes and seconds, for example
                            // 14:30:00, which is cut to 14:30 to match the expected form.
                            if (TimeSpilt.Length > 2)
                            {
                                timeToCompare = string.Format("{0}:{1}", TimeSpilt[0], TimeSpilt[1]);
                            }

                            nextRetVal = string.Compare(timeToCompare, testForValue, true) == 0;

                            // For a date-and-time answer, the match also needs retVal, which only
                            // the date case sets. A date picker earlier in the list must therefore
                            // have matched too.
                            if (isTimeStamp)
                            {
                                nextRetVal = retVal && nextRetVal;
                            }

                            break;
                        }
                    case ("landetec.ui.controls.vc_editor"):
                        {
                            VC_Editor testBox = (VC_Editor)view;
                            if (testBox.IsVisible == false) break;
                            string testForValue = testForAnswer.ContainsKey("answerDescription") ? testForAnswer["answerDescription"] : "";

                            // A null Text is written back to the control as an empty string before
                            // trimming.
                            if (string.IsNullOrEmpty(testBox.Text))
                            {
                                testBox.Text = "";
                            }

                            nextRetVal = string.Compare(testBox.Text.Trim(), testForValue.Trim(), true) == 0;

                            break;
                        }
                    case ("landetec.ui.controls.vc_entry"):
                        {
                            VC_Entry testBox = (VC_Entry)view;
                            if (testBox.IsVisible == false) break;

                            // Only the entry text is trimmed here; the expected answer is compared
                            // as given, ignoring case.
                            string testBoxTrueCont = string.IsNullOrEmpty(testBox.Text) ? "" : testBox.Text;

                            string testForValue = testForAnswer.ContainsKey("answerDescription") ? testForAnswer["answerDescription"] : "";

                            nextRetVal = string.Compare(testForValue, testBoxTrueCont.Trim(), true) == 0;

                            break;
                        }
                    default:
                        // Unknown controls are written to the console and leave the result
                        // unchanged.
                        System.Console.WriteLine("      " + view.GetType());
                        break;
                }
            }
            return nextRetVal;
        }

        /// <summary>
        /// Counts space-separated tokens. Two, as in 2021-03-05 10:30, or more than three, as in 05
        /// Mar 2021 10:30, count as date plus time; three, as in 05 Mar 2021, count as a date only.
        /// Null or empty gives false.
        /// </summary>
        private static bool TestIsTimeStamp(string dateTime)
        {
            if (string.IsNullOrEmpty(dateTime)) return false;

            var SpilitEncounterStartDateForTime = dateTime.Split(' ');

            return SpilitEncounterStartDateForTime.Length == 2 || SpilitEncounterStartDateForTime.Length > 3;
        }

        public static string ConvertDateString(string DateString)
        {
            // For a date-and-time value, every token equal to the last one is dropped and the rest
            // are joined with slashes, so 05 Mar 2021 10:30 becomes 05/Mar/2021.
            if (TestIsTimeStamp(DateString))
            {
                string[] dateTime;
                dateTime = DateString.Split(' ');
                dateTime = dateTime.Where(w => w != dateTime[dateTime.Length - 1]).ToArray();
                DateString = string.Join("/", dateTime);
            }

            // Dashes and spaces become slashes. Month names then become numbers, and single-digit
            // months between slashes get a leading zero, so 5-3-2021 becomes 5/03/2021; the day is
            // not padded.
            DateString = DateString.Replace("-", "/");
            DateString = DateString.Replace(" ", "/");

            DateString = DateString.ToLower().Replace("jan", "01");
            DateString = DateString.Replace("/1/", "/01/");

            DateString = DateString.ToLower().Replace("feb", "02");
            DateString = DateString.Replace("/2/", "/02/");

            DateString = DateString.ToLower().Replace("mar", "03");
            DateString = DateString.Replace("/3/", "/03/");

            DateString = DateString.ToLower().Replace("apr", "04");
            DateString = DateString.Replace("/4/", "/04/");

            DateString = DateString.ToLower().Replace("may", "05");
            DateString = DateString.Replace("/5/", "/05/");

            DateString = DateString.ToLower().Replace("jun", "06");
            DateString = DateString.Replace("/6/", "/06/");

            DateString = DateString.ToLower().Replace("jul", "07");
            DateString = DateString.Replace("/7/", "/07/");

            DateString = DateString.ToLower().Replace("aug", "08");
            DateString = DateString.Replace("/8/", "/08/");

            // sept is replaced before sep so no stray t is left behind.
            DateString = DateString.ToLower().Replace("sept", "09");
            DateString = DateString.ToLower().Replace("sep", "09");
            DateString = DateString.Replace("/9/", "/09/");

            DateString = DateString.ToLower().Replace("oct", "10");

            DateString = DateString.ToLower().Replace("nov", "11");

            DateString = DateString.ToLower().Replace("dec", "12");

            return DateString;
        }

        /// <summary>
        /// Config is read as pairs: a marker of getPage, page or form followed by a page name,
        /// while any other token is skipped together with the token after it. For page, Home, x, y,
        /// form, Detail the keys are Home and Detail. Each key is filled from this instance's own
        /// form data, repeated names are added once, and unknown pages are logged and left out. A
        /// marker as the last token reads past the end, and the exception ends UpdateDependences.
        /// </summary>
        private Dictionary<string, List<FormData>> GetViews(string[] config = null)
        {
            config = config ?? new string[] { };

            Dictionary<string, List<FormData>> retVal = new Dictionary<string, List<FormData>>();

            if (config.Length > 0)
            {
                for (int x = 0; x < config.Length; x++)
                {
                    string pageName = config[x];

                    if (pageName == "getPage" || pageName == "page" || pageName == "form")
                    {
                        pageName = config[++x];

                        if (form.page.ContentApplication.getPageL(pageName) != null)
                        {
                            if (retVal.ContainsKey(pageName) == false)
                            {
                                retVal.Add(pageName, form.GetAllRawDataWithControlType(null));
                            }
                        }
                        else
                        {
                            GarneLorMods.Utilities.Log("Error class FormDependences", "Failed to find/load Page:" + config[x]);
                        }
                    }
                    else
                    {
                        ++x;
                    }
                }
            }
            else
            {
                // With no config, the only entry is keyed by the current page's Name.
                retVal.Add(form.page.Name, form.GetAllRawDataWithControlType(null));
            }

            return retVal;
        }
    }
}
