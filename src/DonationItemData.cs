/*
 * description: this class holds the data passed to the scroll box list items
 */
public class DonationItemData : ScrollBox2DataSource {

  /// <summary>
  /// Stores the four values handed to each donation row; Setup later passes them to the row's Init.
  /// </summary>
  public DonationItemData(
   GSCharacter staticCharacter,
   DonationsPopup controller,
   Character characterInstance,
   bool bonus)
   : base() {

    StaticCharacter = staticCharacter;
    Controller = controller;
    CharacterInstance = characterInstance;
    Bonus = bonus;
  }

  public GSCharacter StaticCharacter { get; private set; }
  public DonationsPopup Controller { get; private set; }
  public Character CharacterInstance { get; private set; }
  public bool Bonus { get; private set; }
  /// <summary>
  /// Falls back to rank 1 when no owned character instance was given, matching
  /// DonationListItem.Rank.
  /// </summary>
  public int Rank { get { return (CharacterInstance != null ? CharacterInstance.rank : 1); } }
  /// <summary>
  /// Lets the scroll box find which row component to show this data.
  /// </summary>
  public System.Type ListItemType() { return typeof(DonationListItem); }
}
