/*
 * Parses one action's data into named sub-actions, each holding a parameter array. SetupList gets
 * raw key/value pairs from ActionRoute.GetSubActions, keeps them in Raw and splits each value with
 * ActionRoute.GetPrams. SubAction tests whether a name exists, and GetSubAction returns that
 * name's parameters.
 */
using System;
using System.Collections.Generic;
using LandeTec.Ui.Dynamic;

namespace LandeTec.Application.ActionLogic
{
    public class SubActionList
    {
        public Dictionary<string, string> Raw { get; private set; } = new Dictionary<string, string>();
        Dictionary<string, string[]> _subActionList = new Dictionary<string, string[]>();

        public SubActionList(string data = null)
        {
            // Null data leaves both dictionaries empty, which is the empty list ActionList hands
            // back for unknown keys.
            if (data == null)
            { return; }

            SetupList(data);
        }

        public void SetupList(string subActionsData)
        {
            _subActionList = new Dictionary<string, string[]>();
            Raw = ActionRoute.GetSubActions(subActionsData);

            foreach (var key in Raw.Keys)
            {
                if (!_subActionList.ContainsKey(key))
                {
                    _subActionList.Add(key, ActionRoute.GetPrams(Raw[key]));
                }
                else
                {
                    GarneLorMods.Utilities.Log("There is a double up of the key " + key + " with data :" + Raw[key]);
                }
            }
        }

        public bool SubAction(string key)
        {
            return _subActionList.ContainsKey(key);
        }

        public string[] GetSubAction(string key)
        {
            if (_subActionList.ContainsKey(key))
            {
                return _subActionList[key];
            }

            // A missing key throws rather than returning null, so callers check SubAction first.
            throw new InvalidOperationException("No Data found for key:" + key);
        }
    }
}
