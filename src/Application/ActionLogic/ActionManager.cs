/*
 * Builds ActionList objects from ActionSetup data and caches them in a static dictionary keyed by
 * page name and meta tag. Repeat requests for the same page and tag return the same instance until
 * ClearAll empties the cache.
 */
using System;
using System.Collections.Generic;
using LandeTec.GarneLorMods;

namespace LandeTec.Application.ActionLogic
{
    public class ActionManager
    {
        public static ActionList SetupActionList(ActionSetup actionSetup)
        {
            if (actionSetup == null || !actionSetup.IsValidData)
            {
                throw new InvalidOperationException("no data is set");
            }

            ActionList actionList = null;

            // PageName home and MetaTag main give the key home~main. MetaData is not part of the
            // key, so a later call with the same page and tag gets the cached list even if its
            // MetaData differs.
            string pageActionKey = actionSetup.PageName + SEPARATOR + actionSetup.MetaTag;

            if (_CachedActionList.ContainsKey(pageActionKey))
            {
                return _CachedActionList[pageActionKey];
            }

            actionList = new ActionList(actionSetup.MetaData);

            _CachedActionList.Add(pageActionKey, actionList);

            return actionList;
        }

        public static void ClearAll()
        {
            _CachedActionList = new Dictionary<string, ActionList>();
        }

        private static Dictionary<string, ActionList> _CachedActionList = new Dictionary<string, ActionList>();
        public static string SEPARATOR = "~";
    }

    public class ActionSetup
    {
        public string PageName;
        public string MetaTag;
        public string MetaData;
        public bool IsValidData { get { return _IsValidData(); } }

        private bool _IsValidData()
        {
            if (string.IsNullOrEmpty(PageName)) return false;

            if (string.IsNullOrEmpty(MetaTag)) return false;

            if (string.IsNullOrEmpty(MetaData)) return false;

            return true;
        }
    }
}
