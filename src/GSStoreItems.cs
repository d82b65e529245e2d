using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// An item of the store: its tab, what it gives (a crafting recipe, or a multipurpose item by name
/// when craftingID is 0), the in-app purchase that pays for it (IAPID, 0 for none), and the keys
/// that show or hide it.
///
///   {"id":"3",
///    "name":"Data_GSStoreItems_name_3",
///    "tabID":1,
///    "craftingID":103,
///    "mpNameID":"",
///    "IAPID":0,
///    "descQuantity":5,
///    "reqKey":0,
///    "hideKey":0,
///    "hideStoreItemID":0,
///    "isVisible":true}
/// </summary>
[Serializable]
public class GSStoreItems : GSStaticData<GSStoreItems>
{
	public string name;
	public int tabID;
	public int craftingID;
	public string mpNameID;
	public int IAPID;
	/// <summary>
	/// The amount the item's description shows, e.g. the stamina a refill gives.
	/// </summary>
	public int descQuantity;
	/// <summary>
	/// A key the user must hold to see the item (0 none).
	/// </summary>
	public int reqKey;
	/// <summary>
	/// A key that hides the item once the user holds it (0 none).
	/// </summary>
	public int hideKey;
	/// <summary>
	/// Another store item that this one hides while this one shows (0 none).
	/// </summary>
	public int hideStoreItemID;
	public bool isVisible = true;

	/// <summary>
	/// The id as a number; throws for an id that is not one.
	/// </summary>
	[JsonIgnore]
	public int ID => int.Parse(id);

	/// <summary>
	/// The item that the in-app purchase pays for; null for none.
	/// </summary>
	public static GSStoreItems ByIAPId(int iapID)
	{
		if (iapID <= 0)
		{
			return null;
		}
		return data.Values.FirstOrDefault(x => x.IAPID == iapID);
	}

	/// <summary>
	/// The tab's items in id order; null for a tab with none.
	/// </summary>
	public static List<GSStoreItems> ByTabId(int tabID)
	{
		List<GSStoreItems> items = data.Values.Where(x => x.tabID == tabID).OrderBy(x => x.ID).ToList();
		return items.Count > 0 ? items : null;
	}
}
