/*
 * Snapshot of one donated hero in a raid-event team: its owner, slot, unit stats, pet and keys. It
 * is read from server JSON or built locally from a Character. ToCharacter converts back the other
 * way. It prefers the current user's own unit with the same unit ID, and otherwise builds a
 * character from the class definition and the stored stats. Both entry paths rebuild the pet
 * through Pet.FromServer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using UnityEngine;

[Serializable]
public class RaidEventUnitData
{
    /// <summary>
    /// Invalid is the default before JSON fills the field. Entries built locally start as
    /// Undetermined, and Available or Unavailable only arrive from the "availability" JSON value.
    /// </summary>
    public enum UnitState
    {
        Invalid,
        Undetermined,
        Available,
        Unavailable
    }

    [JsonProperty("userID")]
    private int m_UserID = 0;
    [JsonProperty("username")]
    private string m_UserName = string.Empty;
    [JsonProperty("userLevel")]
    private int m_UserLevel = 0;
    [JsonProperty("avatarID")]
    private int m_AvatarID = 0;
    [JsonProperty("slot")]
    private int m_Slot = -1;
    [JsonProperty("unitID")]
    private int m_UnitID = 0;
    [JsonProperty("availability")]
    [JsonConverter(typeof(EnumJsonConverter<UnitState>))]
    private UnitState m_State = UnitState.Invalid;
    [JsonProperty("classID")]
    private int m_ClassID = 0;
    [JsonProperty("rank")]
    private int m_Rank = 0;
    [JsonProperty("exp")]
    private int m_Experience = 0;
    [JsonProperty("pet")]
    private Pet m_Pet = null;
    [JsonProperty("unitKeys")]
    private Dictionary<int, int> m_Keys = null;     // Values are the remaining "blocks"

    /// <summary>
    /// User name, user level and avatar are not set here, so they stay empty or 0. The keys
    /// dictionary is copied, so later changes to the character's keys do not reach this snapshot.
    /// </summary>
    public static RaidEventUnitData FromCharacter(Character character, int userID, int slot)
    {
        var data = new RaidEventUnitData()
        {
            m_UserID = userID,
            m_Slot = slot,
            m_UnitID = character.unitID,
            m_State = UnitState.Undetermined,
            m_ClassID = character.classID,
            m_Rank = character.rank,
            m_Experience = character.GetExperience(),
            m_Pet = character.activePet,
            m_Keys = new Dictionary<int, int>(character.unitKeys),
        };

        if (data.m_Pet != null) // Pet.ToServer has a bug in which the accessory items aren't updated. So create a new Pet in order to update it.
            data.m_Pet = Pet.FromServer(data.m_Pet);

        return data;
    }

    public int UserID
    {
        get { return m_UserID; }
    }

    public string UserName
    {
        get { return m_UserName; }
    }

    public int UserLevel
    {
        get { return m_UserLevel; }
    }

    public int AvatarID
    {
        get { return m_AvatarID; }
    }

    public int Slot
    {
        get { return m_Slot; }
    }

    public int UnitID
    {
        get { return m_UnitID; }
    }

    public UnitState State
    {
        get { return m_State; }
    }

    public int ClassID
    {
        get { return m_ClassID; }
    }

    public int Rank
    {
        get { return m_Rank; }
    }

    public int Experience
    {
        get { return m_Experience; }
    }

    // Do NOT LEAK THIS POINTER!
    public Pet Pet
    {
        get { return m_Pet; }
    }

    /// <summary>
    /// Requires m_Keys to be set, because the Dictionary copy constructor throws on null.
    /// </summary>
    public Dictionary<int, int> GetKeys()
    {
        return new Dictionary<int, int>(m_Keys);
    }

    /// <summary>
    /// The match is on unit ID alone. For a unit the current user owns, the live Character instance
    /// is returned, not a copy.
    /// </summary>
    public Character ToCharacter()
    {
        Character character = null;
        if (BlitzHelper.currentUser.units.TryGetValue(m_UnitID, out character))
        {
            return character;
        }

        // Need to create a character
        GSCharacter characterData = GSCharacter.ByClassID(m_ClassID);
        character = Character.FromCharacter(characterData, m_Experience, m_Rank, m_UnitID, m_Keys);
        if (m_Pet != null)
        {
            character.OverridePet(m_Pet);
        }
        return character;
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        if (m_Pet != null) // Pet.ToServer has a bug in which the accessory items aren't updated. So create a new Pet in order to update it.
            m_Pet = Pet.FromServer(m_Pet);
    }
}
