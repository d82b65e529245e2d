/// <summary>
/// The level-up screen's texts: the title with the level reached, the hero's name and class.
/// </summary>
public partial class submenu_LevelUp
{
	private void SetTextValues(Character character)
	{
		title.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + character.level;
		heroNameText.text = character.localizedDisplayName.ToUpper();
		heroClassText.text = character.localizedName.ToUpper();
	}
}
