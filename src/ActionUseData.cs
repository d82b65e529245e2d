/// <summary>
/// Bundles an action's actor, primary target, skill and charged flag into public, mutable fields
/// filled by the constructor.
/// </summary>
public class ActionUseData
{
    /// <summary>
    /// Omitting chargedSkill records the action as uncharged.
    /// </summary>
    public ActionUseData(BattleCharacter battleCharacter, BattleCharacter primaryTarget, Skill skill,
        bool chargedSkill = false)
    {
        this.battleCharacter = battleCharacter;
        this.primaryTarget = primaryTarget;
        this.skill = skill;
        this.chargedSkill = chargedSkill;
    }

    public BattleCharacter battleCharacter;
    public BattleCharacter primaryTarget;
    public Skill skill;
    public bool chargedSkill;
}
