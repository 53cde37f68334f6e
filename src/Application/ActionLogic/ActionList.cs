/*
 * Turns an actions string into a keyed set of SubActionList objects. SetupList takes raw key/value
 * text from ActionRoute.GetActionList, keeps it in Raw and builds one SubActionList per entry.
 * GetSubActions looks a key up and, while assessment data is loaded, prefers a form-prefixed
 * variant of it.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using LandeTec.Ui.Controls;
using LandeTec.Ui.Dynamic;

namespace LandeTec.Application.ActionLogic
{
    public class ActionList
    {
        public Dictionary<string, string> Raw { get; private set; } = new Dictionary<string, string>();

        Dictionary<string, SubActionList> _actionsList;
        public ActionList(string actions)
        {
            SetupList(actions);
        }

        public void SetupList(string actions)
        {
            // The dictionary is replaced on every call, so calling SetupList again discards all
            // earlier entries.
            _actionsList = new Dictionary<string, SubActionList>();

            Raw = ActionRoute.GetActionList(actions);

            foreach (var key in Raw.Keys)
            {
                if (!_actionsList.ContainsKey(key))
                {
                    _actionsList.Add(key, new SubActionList(Raw[key]));
                }
                else
                {
                    GarneLorMods.Utilities.Log("There is a double up of the key " + key);
                }
            }
        }

        public SubActionList GetSubActions(string actionKey)
        {
            if (AssessmentManager.Instance.HasAssessmentData)
            {
                // With assessment data present, the key prefixed with form and passed through
                // ActionRoute.FirstCharToUpper is tried first. The plain key is used when that
                // variant is absent.
                var key = "form" + ActionRoute.FirstCharToUpper(actionKey);

                if (_actionsList.ContainsKey(key))
                {
                    actionKey = key;
                }
            }

            // An unknown key yields a new empty SubActionList rather than null.
            SubActionList retVal = new SubActionList();

            if (_actionsList.ContainsKey(actionKey))
            {
                retVal = _actionsList[actionKey];
            }

            return retVal;
        }

        public bool HasSubAction(string subAction)
        {
            return _actionsList.ContainsKey(subAction);
        }
    }
}
