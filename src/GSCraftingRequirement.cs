using System.Collections.Generic;
using System;

[Serializable]
public class GSCraftingRequirement : GSStaticData<GSCraftingRequirement>
{
	public int craftingID;		//craftingSpellID
	public int craftingReqType;	//craftingType
	public int reqKey;			//key we will need to lookup in order to find out if we have the necessary item or attribute
	public int reqVal;			//value of the item we have or the attribute we will need
								//character id [ex: fire dragon]
								//item id [ex : fire stone]
								//Item Attribute [ex: tribute stone + attribute Fire ]
	
	//this will return a list of all recipe requirements given a craftingSpell id
	public static List<GSCraftingRequirement> ByCraftingID(int craftingID) 
	{
		if(data != null) 
		{
			// Built once; each list keeps rows in data enumeration order.
			if ( s_ByCraftingID.Count <= 0)
			{
				foreach(GSCraftingRequirement temp in data.Values) 
				{
					if (s_ByCraftingID.ContainsKey(temp.craftingID))
					{
						s_ByCraftingID[temp.craftingID].Add(temp);
					}
					else
					{
						s_ByCraftingID.Add(temp.craftingID, new List<GSCraftingRequirement>());
						s_ByCraftingID[temp.craftingID].Add(temp);
					}
				}
			}

			// Unknown ids return null silently, and the shared cached list is returned to callers.
			if( s_ByCraftingID.ContainsKey( craftingID ) ) return s_ByCraftingID[ craftingID ];
		}
		
		return null;
	}

	protected override void OnClearStaticCache() { base.OnClearStaticCache(); s_ByCraftingID.Clear(); }

	static private Dictionary<int, List<GSCraftingRequirement>> s_ByCraftingID = new Dictionary<int, List<GSCraftingRequirement>>();
}
