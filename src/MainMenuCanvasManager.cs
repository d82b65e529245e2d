using UnityEngine;
using UnityEngine.UI;

public class MainMenuCanvasManager : MonoBehaviour
{
	public delegate void FindMatchEvent();
	public delegate void QuitEvent();
	public event FindMatchEvent findMatchEvent;
	public event QuitEvent quitEvent;
	
	public void findMatchPressed() 
	{
		Debug.Log ("find match pressed");
		
		// Send the event to registered objects.
		if (findMatchEvent != null) findMatchEvent();	
	}
	
	public void quitPressed()
	{
		Debug.Log ("quit pressed");
		
		// Send the event to registered objects.
		if (quitEvent != null) quitEvent();
	}
}
