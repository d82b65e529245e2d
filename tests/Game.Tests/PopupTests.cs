// The yes/no popup: each answer reaches the caller once, and the popup closes.
using UnityEngine;
using Xunit;

public class PopupTests : GameTest
{
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AYesNoPopupCallsBackTheAnswerPressed(bool pressYes)
	{
		GenericPopup popup = new GameObject("GenericPopup").AddComponent<GenericPopup>();
		int calls = 0;
		// Seeded with the opposite of the expected answer, so the equality check below holds only
		// if the callback wrote it.
		bool answer = !pressYes;

		popup.Setup("Leave", "Leave the guild?");
		popup.Open(yes => { calls++; answer = yes; });
		Assert.True(popup.gameObject.activeSelf);
		Assert.Equal("Leave the guild?", popup.m_MessageText.text);

		Commands.Click(pressYes ? "m_YesButton" : "m_NoButton");

		// Counting calls catches a callback fired twice by one click, which the answer check alone
		// would miss.
		Assert.Equal(1, calls);
		Assert.Equal(pressYes, answer);
		Assert.False(popup.gameObject.activeSelf);
	}
}
