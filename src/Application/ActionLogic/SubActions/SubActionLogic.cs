/*
 * Implements the select-list sub-actions, which copy or restore selections in a list control's
 * grouped items. Both methods read comma-separated parameter pairs through ActionRoute.GetPrams
 * and default to the calling page and metadata; "page" and "tag" can name another source.
 * UpdateSelectList copies selected items from another list into this one by matching vOID.
 * UpdateSelectListSaveData selects the items whose vOIDs are stored in a page's saved data, then
 * refreshes the view.
 */
using System.Linq;
using LandeTec.Ui.Dynamic;
using LandeTec.Ui.Controls;

namespace LandeTec.Application.ActionLogic.SubActions
{
	public class SubActionLogic
	{
		public static void UpdateSelectList(Page page, MetaData meta, string parameterString)
		{
			string[] newext = ActionRoute.GetPrams(parameterString);
			Page target = page;
			MetaData targetMeta = meta;
			string targetPage = page.Name;
			string targetTag = meta.Tag;
			// Pairs may come in any order, e.g. "tag,list2,page,Summary"; unrecognised words are
			// passed over one element at a time.
			for (int i = 0; i < newext.Length; ++i)
			{
				switch (newext[i])
				{
					case "page":
						targetPage = newext[++i];
						break;
					case "tag":
						targetTag = newext[++i];
						break;
				}
			}
			target = page.ContentApplication.getPageL(targetPage);
			// If the tag is not on the target page, targetMeta stays this metadata.
			if (target.getPageLogic().ContainsKey(targetTag))
			{
				targetMeta = target.getPageLogic()[targetTag];
			}

			var sList = meta.listData;
			var tList = targetMeta.listData;
			

			if(targetMeta.GroupItems !=null)
			for (int g = 0; g < targetMeta.GroupItems.Length; g++)
			{
				for (int i = 0; i < targetMeta.GroupItems[g].Count; i++)
				{
					// Only selected target items with a vOID are copied. Each source item with an
					// equal vOID is replaced by the target's item object itself, so both lists
					// then hold the same entry.
					if ((targetMeta.GroupItems[g][i].IsSelected) && (targetMeta.GroupItems[g][i].Item.vOID != null))
					{
						for (int si = 0; si < meta.GroupItems.Length; si++)
						{
							for (int t = 0; t < meta.GroupItems[si].Count; t++)
							{
								if ((meta.GroupItems[si][t].Item.vOID != null)
										& (GarnelorXamarinApplication.strEq(meta.GroupItems[si][t].Item.vOID, targetMeta.GroupItems[g][i].Item.vOID, true)))
								{
									meta.GroupItems[si][t] = targetMeta.GroupItems[g][i];
								}
							}
						}
					}
				}
			}
		}
		public static void UpdateSelectListSaveData(Page page, MetaData meta, string parameterString)
		{
			string[] newext = ActionRoute.GetPrams(parameterString);
			Page target = page;
			// Pairs are applied in order, so "page" must precede "key" for the key to be read from
			// that page; without it, the calling page's saved data is used.
			for (int i = 0; i < newext.Length; ++i)
			{
				switch (newext[i])
				{
					case "page":
						target = page.ContentApplication.getPageL(newext[++i]);
						continue;
					case "tag":
						MetaData targetMeta = target.getPageLogic()[newext[++i]];
						continue;
					case "key":
						// The saved value joins vOIDs with '-', e.g. "12-40" selects items whose
						// vOID is 12 or 40. Matching is case-sensitive, and no item is ever
						// deselected here.
						var saveList = target.SavedData[newext[++i]].Split('-').ToList();
						if (meta.GroupItems != null)
						{
							for (int g = 0; g < meta.GroupItems.Length; g++)
							{
								for (int j = 0; j < meta.GroupItems[g].Count; j++)
								{
									foreach (var item in saveList)
									{
										if (string.Compare(meta.GroupItems[g][j].Item.vOID, item) == 0)
										{
											meta.GroupItems[g][j].Item.IsSelected = true;
											meta.GroupItems[g][j].IsSelected = true;
											meta.GroupItems[g][j].Item.checkbox.Checked = true;
										}
									}
								}
							}
						}
						// Redraws once per key pair, after all matching items are marked.
						page.updateView(meta.Tag);
						continue;
				}
			}
		}
	}
}
