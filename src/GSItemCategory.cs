/*
 * Item category rows, each holding only an id and a name.
 */
using System;
using System.Collections.Generic;using System.Linq;using System.Text;

using Newtonsoft.Json;

///
/// {"id":1,
/// "name":"resource"}
[Serializable]
public class GSItemCategory : GSStaticData<GSItemCategory>
{
    public string name;
}
