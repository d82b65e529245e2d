using System;
using System.Collections.Generic;using System.Linq;using System.Text;

using Newtonsoft.Json;

///
/// {"id": "1",
/// "name": "Sun Key",
/// "description": "A key that can be used to unlock mysteries in the netherworld."}]}
[Serializable]

public class GSKeys : GSStaticData<GSKeys>
{
	/// <summary>
	/// Separate from the string id held in the base class.
	/// </summary>
	public int ID;
    public string name;
    public string description;
}
