/*
 * Once at Start, fills this object's Text with textID's string for the current language; it does
 * not refresh later.
 */
using UnityEngine;
using UnityEngine.UI;
using DB;

public class LocalizedText : MonoBehaviour 
{
	public string textID;
	
	private Text txt;
		
	// Use this for initialization
	void Start () 
	{
		txt = GetComponent<Text> ();
		setText ();	
	}
	
	private void setText () 
	{
		string s = LocTextDB.getLocText (textID, Settings.language);
		
		if (txt != null) 
		{
			txt.text = s;
		}
	}
}
