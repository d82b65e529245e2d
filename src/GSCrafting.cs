using Newtonsoft.Json;
using System;


// ================================================================================================
[Serializable]
public class GSCrafting : GSStaticData<GSCrafting> {
	public String name;						//name
	public int craftingType;				//craftingType
	/// <summary>
	/// Throws if the id is not numeric.
	/// </summary>
	public int ID { get { return Int32.Parse(id); } } //converts our string id to int id
}
