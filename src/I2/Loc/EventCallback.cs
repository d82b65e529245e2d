/*
 * Serializable target-and-method pair; Execute sends MethodName with Sender to Target's
 * GameObject, only in play mode, ignoring a missing receiver.
 */
using UnityEngine;

namespace I2.Loc
{
    [System.Serializable]
	public class EventCallback
	{
		public MonoBehaviour Target;
		public string MethodName = string.Empty;
		
		public void Execute (Object Sender =null)
		{
			if (HasCallback () && Application.isPlaying)
				Target.gameObject.SendMessage( MethodName, Sender, SendMessageOptions.DontRequireReceiver );
		}        
		
		public bool HasCallback()		
		{ 
			return Target!=null && !string.IsNullOrEmpty(MethodName); 
		}
	}
}
