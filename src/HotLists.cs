/*
 * Wraps HotListDatabase.Instance for saving and reading hot-list entries by app, list name and
 * key.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LandeTec.Database;

namespace LandeTec
{
	public class HotLists
	{
		public Task<int> saveToHotList(int appID, string ListName, string key, string data)
		{
			return HotListDatabase.Instance.SaveToHotList(appID, ListName, key, data);
		}

		/// <summary>
		/// Packs the dictionary as '~'-separated key and value pairs, so {a:1, b:2} gives
		/// "a~1~b~2". An empty dictionary returns null instead of a Task.
		/// </summary>
		public Task<int> saveToHotList(int appID, string ListName, string key, Dictionary<string, string> data)
		{
			string datastr = "";

			foreach (string k in data.Keys)
			{
				datastr = datastr + k + "~" + data[k] + "~";
			}

			if (datastr.Length > 0)
			{
				datastr = datastr.Substring(0, datastr.Length - 1);
				return saveToHotList(appID, ListName, key, datastr);
			}
			return null;
		}

		public Dictionary<int, Dictionary<string, string>> getHotList(int AppID, string ListName, string key, int limit)
		{
			return HotListDatabase.Instance.GetHotList(AppID, ListName, key, limit);
		}
	}
}
