using UnityEngine;

/// <summary>
/// Encapsulates turn order data, mainly so the BattleScreenLayout has a handle
/// on the BattleCharacter.
/// 
/// Keeping it as data in a list for 2 reasons - 
/// 1. keeps responsibilities separated: BC list keeps track of BCs. 
/// This list keeps track of when (and what position) a BC is in the timeline.
/// 2. this data abstraction makes it easier to see vs the old way (BC.index + 1)
/// </summary>
public class TurnOrderData {

  #region public fields
  public int teamID;
  public int teamIndex;
  public bool isBoss;
  public BattleCharacter battleCharacter;
  #endregion

  #region public methods
  /// <summary>
  /// Team 0 is the hero team and 1 is the enemy team; the fields are copied once here and do not
  /// follow later changes to the character.
  /// </summary>
  public TurnOrderData( BattleCharacter battleCharacter )
  {
    this.teamID = battleCharacter.isHeroTeam? 0 : 1;
    this.teamIndex = battleCharacter.teamIndex;
    this.isBoss = battleCharacter.character.isBoss;
    this.battleCharacter = battleCharacter;
  }

  #endregion

}
