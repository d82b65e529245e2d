using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GSCraftingItem : GSStaticData<GSCraftingItem>
{
	public int craftingID;	//crafting spell id, what crafting spell this requirement belongs to
	public int itemID; 		//itemID, the result that delegates to another table and the all important if
	public int weight;		//weight, defines the change of this requirement being seleted
	public int min;			//min, minimum outcome for this requirement
	public int max;			//max, maximum outcome for this requirement,
							//requirement that should be random on the designer side 
							// if the min value is the same as the max this will be the same
	
	public override string ToString()
	{
		return $"(craftingID : {craftingID}, itemID : {itemID}, weight : {weight}, min : {min}, max : {max})";
	}
	
	
	//return us a list of all th item we can create with this crafting id
	//example: spellID 2 // returns path stone , Fire stone, Pure Fire Stone
	public static List<GSCraftingItem> ByCraftingId(int craftingId) 
	{
		// Returns null when data is absent or the crafting id is unknown; only an unknown id also
		// logs an error.
		if(data != null) 
		{
			// Grouped once by craftingID; within a group, lists keep data enumeration order.
			if (s_ByCraftingId.Count <= 0)
			{
				foreach(GSCraftingItem temp in data.Values) 
				{
					if (s_ByCraftingId.ContainsKey(temp.craftingID))
					{
						s_ByCraftingId[temp.craftingID].Add(temp);
					}
					else
					{
						s_ByCraftingId.Add(temp.craftingID, new List<GSCraftingItem>());
						s_ByCraftingId[temp.craftingID].Add(temp);
					}
				}
			} 

			// The shared cached list is returned, so changes made by callers persist until the
			// cache is cleared.
			if( s_ByCraftingId.ContainsKey( craftingId ) ) return s_ByCraftingId[ craftingId ];
			else Debug.LogError( "crafting id "+craftingId+" was not found!" );
		}
		return null;
	}

	protected override void OnClearStaticCache() { base.OnClearStaticCache(); s_ByCraftingId.Clear(); }

	static private Dictionary<int, List<GSCraftingItem>> s_ByCraftingId = new Dictionary<int, List<GSCraftingItem>>();
}
