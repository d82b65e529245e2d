/*
 * Shows a boss name and health bar; initPanel activates the panel and sets maximum before current
 * health, updatePanel changes only current health, and closePanel hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossPanelBehaviour : MonoBehaviour
{
	public HealthBarBehaviour 	mHealthBar;
	public Text 				mName;

	public void initPanel(string name,int hp, int maxHP)
	{
		gameObject.SetActive(true);
		mName.text = name;
		mHealthBar.SetMaximumHealth(maxHP);
		mHealthBar.SetCurrentHealth(hp);
	}
	public void updatePanel(int hp)
	{
		mHealthBar.SetCurrentHealth(hp);
	}
	public void closePanel()
	{
		gameObject.SetActive(false);
	}
	
	
}
