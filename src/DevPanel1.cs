/*
 * Parses the typed unit ID and logs it when the add-unit handler runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevPanel1 : MonoBehaviour
{	
	public InputField unitIDInput;
	public Button addUnitBtn;

	public  void addUnitBtnPressed()
	{
		int unitID = System.Convert.ToInt32(unitIDInput.text);

		Debug.Log("attempting to add unit " + unitID);
	}
}
