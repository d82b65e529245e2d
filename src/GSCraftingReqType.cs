using System;

[Serializable]
public class GSCraftingReqType : GSStaticData<GSCraftingReqType>
{
	public string name;		//name
	/// <summary>
	/// Throws if the id is not numeric.
	/// </summary>
	public int ID { get { return Int32.Parse(id); } } //converts our string id to int id
}
