/*
 * Shows the notification image whenever a mail update reports any mail and hides it for an empty
 * list, listening only while enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MailCheckImage : MonoBehaviour
{	
	[SerializeField]
	private Image imgNotification;
	
	// Event Registration
	void OnEnable()
	{
		MailManager.onMailUpdated += MailUpdated;
	}
	
	// Event Unregistration
	void OnDisable()
	{
		MailManager.onMailUpdated -= MailUpdated;
	}
	
	// On Mail Update Event
	void MailUpdated(List<Mail> updatedMail)
	{
		imgNotification.gameObject.SetActive(updatedMail.Count > 0);
	}
}
