/*
 * Turns localization term keys into display text for the rest of the game. Four Get overloads pass
 * a key and formatting options to LocalizationManager.GetTermTranslation. When the result counts
 * as empty under Core.Str.IsEmpty, they log the key through LocUtil.LogLocalizationFailure and
 * return Core.Str.EMPTY instead. Each named property below is a one-line getter that passes its
 * own key string to the one-argument Get, so it follows the manager's current right-to-left
 * setting, passes 0 as the line length and passes false for ignoreNumbers. The class holds no
 * state, so each property read is a fresh lookup and nothing in it has to be called first.
 */
using UnityEngine;
using I2.Loc;

namespace I2.Loc
{
	/// <summary>
	/// Static, so there is no instance to create and every caller shares the same members. A
	/// property name only proves at compile time that the property exists. Whether its term exists
	/// in the loaded language data is found out at run time, when a failed lookup returns
	/// Core.Str.EMPTY and writes the key to the failure log.
	/// </summary>
	public static class ScriptLocalization
	{
		/// <summary>
		/// Default path, used by every property in this class. Right-to-left fixing follows
		/// LocalizationManager.IsRight2Left as it is at the moment of the call. Worked example:
		/// Get("TXT_UI_Generic_Yes") reads IsRight2Left, calls GetTermTranslation with that key,
		/// that flag, 0 and false, and then returns the text unless it is empty.
		/// </summary>
		public static string Get(string Term)
		{
			// IsRight2Left is read on every call and not stored in this class, so a language
			// switch that happens between two calls is seen by the second call.
			string translation = LocalizationManager.GetTermTranslation(Term,LocalizationManager.IsRight2Left,0,false);
			// Core.Str.IsEmpty decides what counts as a missing result, not a check written here.
			// A change to that helper therefore changes, for all four overloads at once, which
			// results are treated as failures.
			if (Core.Str.IsEmpty(translation))
			{
				// The term key is logged, not the empty result, so the log shows which key to add
				// or correct in the language data. The log call runs on every failing call: a
				// property read once per frame for a missing term writes one entry per frame.
				LocUtil.LogLocalizationFailure(Term);
				// Every missing term gives callers this same value, whatever the manager itself
				// returned. Code that must tell a failure apart from real text has to compare
				// against Core.Str.EMPTY or rely on the log, since no flag or exception reports
				// it.
				return Core.Str.EMPTY;
			}
			// Non-empty text is returned exactly as the manager produced it. This class adds no
			// formatting, trimming or caching of its own.
			return translation;
		}
		/// <summary>
		/// Same as the one-argument form, except the caller chooses whether right-to-left fixing is
		/// applied instead of following IsRight2Left. Passing true forces it even when the active
		/// language is not right-to-left, and passing false skips it even when it is.
		/// </summary>
		public static string Get(string Term, bool FixForRTL)
		{
			// Line length 0 and ignoreNumbers false match what the one-argument overload passes,
			// so the only difference between the two is where the FixForRTL value comes from.
			string translation = LocalizationManager.GetTermTranslation(Term,FixForRTL,0,false);
			if (Core.Str.IsEmpty(translation))
			{
				LocUtil.LogLocalizationFailure(Term);
				return Core.Str.EMPTY;
			}
			return translation;
		}
		/// <summary>
		/// Adds the line length the manager receives for right-to-left handling. The value is not
		/// checked or adjusted here. Calling this overload with 0 gives exactly the same call the
		/// shorter overloads make for the same FixForRTL value.
		/// </summary>
		public static string Get(string Term, bool FixForRTL, int maxLineLengthForRTL)
		{
			// Zero or negative lengths go to the manager as given; any limit on their range is
			// left to GetTermTranslation.
			string translation = LocalizationManager.GetTermTranslation(Term,FixForRTL,maxLineLengthForRTL,false);
			if (Core.Str.IsEmpty(translation))
			{
				LocUtil.LogLocalizationFailure(Term);
				return Core.Str.EMPTY;
			}
			return translation;
		}
		/// <summary>
		/// Exposes all four arguments; the other three overloads are this same call with fixed
		/// defaults filled in. The empty-result handling is written out separately in each of the
		/// four bodies, so a change to how failures are logged or returned has to be made in all
		/// four.
		/// </summary>
		public static string Get(string Term, bool FixForRTL, int maxLineLengthForRTL, bool ignoreNumbers)
		{
			// ignoreNumbers can only be set through this overload; the shorter three always pass
			// false.
			string translation = LocalizationManager.GetTermTranslation(Term,FixForRTL,maxLineLengthForRTL,ignoreNumbers);
			if (Core.Str.IsEmpty(translation))
			{
				LocUtil.LogLocalizationFailure(Term);
				return Core.Str.EMPTY;
			}
			return translation;
		}
		
		/// <summary>
		/// From here on, each property is one line whose getter calls Get with a literal equal to
		/// its own name. The literal, not the property name, is what gets looked up. Renaming only
		/// the property keeps the old key, and editing only the literal changes the term while
		/// callers still compile. Order in this list has no effect on lookup.
		/// </summary>
		public static string TXT_SCRIPTS_EffectTooltip_Permanent { get { return Get("TXT_SCRIPTS_EffectTooltip_Permanent"); } }
		/// <summary>
		/// The time units are separate terms, and Get returns only the stored text for each. Any
		/// code that builds a duration such as a count followed by a unit does its own joining of
		/// numbers and unit words.
		/// </summary>
		public static string TXT_SCRIPTS_Time_Hour { get { return Get("TXT_SCRIPTS_Time_Hour"); } }
		public static string TXT_SCRIPTS_Time_Day { get { return Get("TXT_SCRIPTS_Time_Day"); } }
		public static string TXT_SCRIPTS_Time_Minute { get { return Get("TXT_SCRIPTS_Time_Minute"); } }
		public static string TXT_SCRIPTS_Time_Second { get { return Get("TXT_SCRIPTS_Time_Second"); } }
		/// <summary>
		/// Each read calls into the localization manager again. A caller that keeps the returned
		/// string in a field keeps that exact text after a language change. It must read the
		/// property again to get whatever the manager now returns.
		/// </summary>
		public static string TXT_SCRIPTS_OutOfStamina_FillsIn { get { return Get("TXT_SCRIPTS_OutOfStamina_FillsIn"); } }
		public static string TXT_SCRIPTS_OutOfStamina_EnergyFull { get { return Get("TXT_SCRIPTS_OutOfStamina_EnergyFull"); } }
		public static string TXT_SCRIPTS_Awakening_Upgrade { get { return Get("TXT_SCRIPTS_Awakening_Upgrade"); } }
		/// <summary>
		/// The account conflict terms are split between this line and the
		/// TXT_SCRIPTS_AccountConflict and TXT_UI_AccountConflict entries much further down. The
		/// list is not sorted, so search for keys by name rather than by position.
		/// </summary>
		public static string TXT_SCRIPTS_AccountConflict_Description { get { return Get("TXT_SCRIPTS_AccountConflict_Description"); } }
		public static string TXT_SCRIPTS_BattleUI_Wave { get { return Get("TXT_SCRIPTS_BattleUI_Wave"); } }
		/// <summary>
		/// The Brawl terms with "Ends", "EndsIn", "Ended" and "EndedDescription" are four distinct
		/// keys. Swapping one property for a similar-looking one changes which translation is
		/// shown, even if the current texts happen to read alike.
		/// </summary>
		public static string TXT_SCRIPTS_Brawl_BrawlEndedDescription { get { return Get("TXT_SCRIPTS_Brawl_BrawlEndedDescription"); } }
		public static string TXT_SCRIPTS_Brawl_BrawlEndsIn { get { return Get("TXT_SCRIPTS_Brawl_BrawlEndsIn"); } }
		public static string TXT_SCRIPTS_Brawl_NextBrawlStartsIn { get { return Get("TXT_SCRIPTS_Brawl_NextBrawlStartsIn"); } }
		public static string TXT_SCRIPTS_Damage_BonusDamage { get { return Get("TXT_SCRIPTS_Damage_BonusDamage"); } }
		/// <summary>
		/// The four feedback terms are fetched one at a time. A dialog built from several of them
		/// can show a mix of real text and Core.Str.EMPTY if only some keys exist in the active
		/// language.
		/// </summary>
		public static string TXT_SCRIPTS_Feedback_Issue { get { return Get("TXT_SCRIPTS_Feedback_Issue"); } }
		public static string TXT_SCRIPTS_Feedback_NotSent { get { return Get("TXT_SCRIPTS_Feedback_NotSent"); } }
		public static string TXT_SCRIPTS_Feedback_Sent { get { return Get("TXT_SCRIPTS_Feedback_Sent"); } }
		public static string TXT_SCRIPTS_Feedback_ThankYou { get { return Get("TXT_SCRIPTS_Feedback_ThankYou"); } }
		public static string TXT_SCRIPTS_Flee_Confirm { get { return Get("TXT_SCRIPTS_Flee_Confirm"); } }
		public static string TXT_SCRIPTS_Flee_QuitBattle { get { return Get("TXT_SCRIPTS_Flee_QuitBattle"); } }
		/// <summary>
		/// TXT_SCRIPTS_Generic_LV and TXT_UI_Generic_Level further down are different keys with
		/// independent translations. Switching a caller from one to the other can change the text
		/// shown even though both getters look the same.
		/// </summary>
		public static string TXT_SCRIPTS_Generic_Battle { get { return Get("TXT_SCRIPTS_Generic_Battle"); } }
		public static string TXT_SCRIPTS_Generic_LV { get { return Get("TXT_SCRIPTS_Generic_LV"); } }
		public static string TXT_SCRIPTS_Generic_MaxLV { get { return Get("TXT_SCRIPTS_Generic_MaxLV"); } }
		public static string TXT_SCRIPTS_Generic_New { get { return Get("TXT_SCRIPTS_Generic_New"); } }
		public static string TXT_SCRIPTS_Generic_NoGuild { get { return Get("TXT_SCRIPTS_Generic_NoGuild"); } }
		public static string TXT_SCRIPTS_Generic_Quit { get { return Get("TXT_SCRIPTS_Generic_Quit"); } }
		public static string TXT_SCRIPTS_Generic_Reward { get { return Get("TXT_SCRIPTS_Generic_Reward"); } }
		/// <summary>
		/// TXT_SCRIPTS_PlayerProfile_UnknownUser further down is a separate key from this one.
		/// Editing the translation of one leaves the other unchanged.
		/// </summary>
		public static string TXT_SCRIPTS_Generic_UnknownUser { get { return Get("TXT_SCRIPTS_Generic_UnknownUser"); } }
		public static string TXT_SCRIPTS_Generic_XP { get { return Get("TXT_SCRIPTS_Generic_XP"); } }
		/// <summary>
		/// Short label keys and full-sentence keys go through the identical Get path. This class
		/// applies no length limit, wrapping or other treatment that depends on the kind of text.
		/// </summary>
		public static string TXT_SCRIPTS_Goals_NewDailyGoals { get { return Get("TXT_SCRIPTS_Goals_NewDailyGoals"); } }
		public static string TXT_SCRIPTS_HeroGrid_NumUnlocked { get { return Get("TXT_SCRIPTS_HeroGrid_NumUnlocked"); } }
		public static string TXT_SCRIPTS_HeroPicker_UnlocksAt { get { return Get("TXT_SCRIPTS_HeroPicker_UnlocksAt"); } }
		public static string TXT_SCRIPTS_Heroes_Collected { get { return Get("TXT_SCRIPTS_Heroes_Collected"); } }
		public static string TXT_SCRIPTS_Heroes_MaxRank { get { return Get("TXT_SCRIPTS_Heroes_MaxRank"); } }
		public static string TXT_SCRIPTS_Heroes_RankUp { get { return Get("TXT_SCRIPTS_Heroes_RankUp"); } }
		public static string TXT_SCRIPTS_ItemDetails_Hero { get { return Get("TXT_SCRIPTS_ItemDetails_Hero"); } }
		public static string TXT_SCRIPTS_ItemDetails_Token { get { return Get("TXT_SCRIPTS_ItemDetails_Token"); } }
		/// <summary>
		/// The rarity names here are Common, Rare, VeryRare, Legendary and Mythic. The steal-token
		/// descriptions near the end use a different set that includes Epic and not Mythic. Code
		/// that maps a rarity value to a key has to choose from the set that actually contains it.
		/// </summary>
		public static string TXT_SCRIPTS_ItemRarities_Common { get { return Get("TXT_SCRIPTS_ItemRarities_Common"); } }
		public static string TXT_SCRIPTS_ItemRarities_Legendary { get { return Get("TXT_SCRIPTS_ItemRarities_Legendary"); } }
		public static string TXT_SCRIPTS_ItemRarities_Mythic { get { return Get("TXT_SCRIPTS_ItemRarities_Mythic"); } }
		public static string TXT_SCRIPTS_ItemRarities_Rare { get { return Get("TXT_SCRIPTS_ItemRarities_Rare"); } }
		public static string TXT_SCRIPTS_ItemRarities_VeryRare { get { return Get("TXT_SCRIPTS_ItemRarities_VeryRare"); } }
		public static string TXT_SCRIPTS_League_NoLeague { get { return Get("TXT_SCRIPTS_League_NoLeague"); } }
		public static string TXT_SCRIPTS_League_TierLeague { get { return Get("TXT_SCRIPTS_League_TierLeague"); } }
		/// <summary>
		/// Where a caller inserts numbers or names into a term, it does so after this property
		/// returns. Get only looks the text up and never substitutes values into it.
		/// </summary>
		public static string TXT_SCRIPTS_Level_LevelAndNumber { get { return Get("TXT_SCRIPTS_Level_LevelAndNumber"); } }
		public static string TXT_SCRIPTS_Mail_NewMail { get { return Get("TXT_SCRIPTS_Mail_NewMail"); } }
		public static string TXT_SCRIPTS_Mail_OldMail { get { return Get("TXT_SCRIPTS_Mail_OldMail"); } }
		public static string TXT_SCRIPTS_MapMissionPanel_Boss { get { return Get("TXT_SCRIPTS_MapMissionPanel_Boss"); } }
		public static string TXT_SCRIPTS_Map_Chapter { get { return Get("TXT_SCRIPTS_Map_Chapter"); } }
		/// <summary>
		/// Options_User and Options_Build sit further down, and the Options on/off pairs sit near
		/// the end. Related terms are spread through the list, and their position means nothing to
		/// the code.
		/// </summary>
		public static string TXT_SCRIPTS_Options_ID { get { return Get("TXT_SCRIPTS_Options_ID"); } }
		/// <summary>
		/// These out-of-currency messages are separate from the TXT_UI_Shop_Coins and
		/// TXT_UI_Shop_Crowns labels further down. A change to one of these keys does not affect
		/// the shop labels.
		/// </summary>
		public static string TXT_SCRIPTS_OutOfCurrency_CoinsMessage { get { return Get("TXT_SCRIPTS_OutOfCurrency_CoinsMessage"); } }
		public static string TXT_SCRIPTS_OutOfCurrency_CrownsMessage { get { return Get("TXT_SCRIPTS_OutOfCurrency_CrownsMessage"); } }
		public static string TXT_SCRIPTS_OutOfCurrency_KitsuneMessage { get { return Get("TXT_SCRIPTS_OutOfCurrency_KitsuneMessage"); } }
		public static string TXT_SCRIPTS_Quests_Ended { get { return Get("TXT_SCRIPTS_Quests_Ended"); } }
		public static string TXT_SCRIPTS_Quests_Ends { get { return Get("TXT_SCRIPTS_Quests_Ends"); } }
		/// <summary>
		/// Rewards_Today and Rewards_Day are two keys, so a calendar that shows the current day
		/// differently from other days reads both properties. Each one can fail on its own.
		/// </summary>
		public static string TXT_SCRIPTS_Rewards_Today { get { return Get("TXT_SCRIPTS_Rewards_Today"); } }
		public static string TXT_SCRIPTS_Rewards_Day { get { return Get("TXT_SCRIPTS_Rewards_Day"); } }
		public static string TXT_SCRIPTS_Rewards_GuildRewards { get { return Get("TXT_SCRIPTS_Rewards_GuildRewards"); } }
		public static string TXT_SCRIPTS_Rewards_PersonalRewards { get { return Get("TXT_SCRIPTS_Rewards_PersonalRewards"); } }
		public static string TXT_SCRIPTS_Rewards_GuildRank { get { return Get("TXT_SCRIPTS_Rewards_GuildRank"); } }
		public static string TXT_SCRIPTS_Rewards_YourRank { get { return Get("TXT_SCRIPTS_Rewards_YourRank"); } }
		public static string TXT_SCRIPTS_Shop_LastChance { get { return Get("TXT_SCRIPTS_Shop_LastChance"); } }
		public static string TXT_SCRIPTS_Shop_Limit { get { return Get("TXT_SCRIPTS_Shop_Limit"); } }
		public static string TXT_SCRIPTS_Shop_TimeLeft { get { return Get("TXT_SCRIPTS_Shop_TimeLeft"); } }
		/// <summary>
		/// The cooldown and duration texts are distinct terms even though both are about turns, so
		/// the two can be translated differently.
		/// </summary>
		public static string TXT_SCRIPTS_Skills_CooldownTurns { get { return Get("TXT_SCRIPTS_Skills_CooldownTurns"); } }
		public static string TXT_SCRIPTS_Skills_DurationTurns { get { return Get("TXT_SCRIPTS_Skills_DurationTurns"); } }
		public static string TXT_SCRIPTS_Skills_Passive { get { return Get("TXT_SCRIPTS_Skills_Passive"); } }
		/// <summary>
		/// The TXT_UI_ prefix is only part of the key string. These properties go through the same
		/// Get as the TXT_SCRIPTS_ ones and are handled no differently here.
		/// </summary>
		public static string TXT_UI_Generic_Loading { get { return Get("TXT_UI_Generic_Loading"); } }
		public static string TXT_UI_Loading_Screen_Progress { get { return Get("TXT_UI_Loading_Screen_Progress"); } }
		public static string TXT_UI_Downoading_Screen_Progress { get { return Get("TXT_UI_Downoading_Screen_Progress"); } }
		public static string TXT_UI_Generic_Level { get { return Get("TXT_UI_Generic_Level"); } }
		public static string TXT_UI_Generic_Required { get { return Get("TXT_UI_Generic_Required"); } }
		public static string TXT_UI_Generic_WINNER { get { return Get("TXT_UI_Generic_WINNER"); } }
		public static string TXT_UI_Battle_Defeated { get { return Get("TXT_UI_Battle_Defeated"); } }
		public static string TXT_UI_Village_Heroes { get { return Get("TXT_UI_Village_Heroes"); } }
		public static string TXT_UI_Generic_Cancel { get { return Get("TXT_UI_Generic_Cancel"); } }
		public static string TXT_UI_Map_RESETSIN { get { return Get("TXT_UI_Map_RESETSIN"); } }
		/// <summary>
		/// Pvp_ChestsClaimed and Pvp_AllChestsClaimed further down are separate terms. A caller
		/// that switches between them by state reads whichever one it needs, and each is looked up
		/// independently.
		/// </summary>
		public static string TXT_SCRIPTS_Pvp_ChestsClaimed { get { return Get("TXT_SCRIPTS_Pvp_ChestsClaimed"); } }
		public static string TXT_SCRIPTS_Options_User { get { return Get("TXT_SCRIPTS_Options_User"); } }
		public static string TXT_SCRIPTS_Options_Build { get { return Get("TXT_SCRIPTS_Options_Build"); } }
		public static string TXT_SCRIPTS_Brawl_BrawlEnds { get { return Get("TXT_SCRIPTS_Brawl_BrawlEnds"); } }
		public static string TXT_SCRIPTS_Brawl_BrawlEnded { get { return Get("TXT_SCRIPTS_Brawl_BrawlEnded"); } }
		public static string TXT_SCRIPTS_Shop_HeroTokensAvailable { get { return Get("TXT_SCRIPTS_Shop_HeroTokensAvailable"); } }
		public static string TXT_SCRIPTS_Shop_NewHeroesIn { get { return Get("TXT_SCRIPTS_Shop_NewHeroesIn"); } }
		public static string TXT_SCRIPTS_Heroes_HeroInfo { get { return Get("TXT_SCRIPTS_Heroes_HeroInfo"); } }
		/// <summary>
		/// These three battle texts share a stem and differ only in the last word. This class
		/// offers no helper that builds a key from parts, so a caller that composes keys itself
		/// calls Get(string) directly and gives up the compile-time name check.
		/// </summary>
		public static string Data_GSEffect_BattleText_Weak { get { return Get("Data_GSEffect_BattleText_Weak"); } }
		public static string Data_GSEffect_BattleText_Failed { get { return Get("Data_GSEffect_BattleText_Failed"); } }
		public static string Data_GSEffect_BattleText_Strong { get { return Get("Data_GSEffect_BattleText_Strong"); } }
		/// <summary>
		/// The rate prompt is built from several separate terms. If any one of them is missing,
		/// only that piece comes back as Core.Str.EMPTY and is logged, while the others still
		/// resolve.
		/// </summary>
		public static string TXT_SCRIPTS_RateBox_ThanksForPlaying { get { return Get("TXT_SCRIPTS_RateBox_ThanksForPlaying"); } }
		public static string TXT_SCRIPTS_RateBox_RateUs { get { return Get("TXT_SCRIPTS_RateBox_RateUs"); } }
		public static string TXT_SCRIPTS_RateBox_LevelTen { get { return Get("TXT_SCRIPTS_RateBox_LevelTen"); } }
		public static string TXT_SCRIPTS_RateBox_EpicBossAhead { get { return Get("TXT_SCRIPTS_RateBox_EpicBossAhead"); } }
		public static string TXT_SCRIPTS_RateBox_LetUsKnow { get { return Get("TXT_SCRIPTS_RateBox_LetUsKnow"); } }
		public static string TXT_SCRIPTS_RateBox_NotNow { get { return Get("TXT_SCRIPTS_RateBox_NotNow"); } }
		public static string TXT_SCRIPTS_RateBox_LikeDarkMoon { get { return Get("TXT_SCRIPTS_RateBox_LikeDarkMoon"); } }
		/// <summary>
		/// Tooltip terms come as header and info pairs, each a separate lookup. If one half is
		/// missing, that half alone returns Core.Str.EMPTY, so a tooltip can show a header with an
		/// empty body, or the reverse.
		/// </summary>
		public static string Data_GSTooltip_headerText_NeedGems { get { return Get("Data_GSTooltip_headerText_NeedGems"); } }
		public static string Data_GSTooltip_infoText_NeedGems { get { return Get("Data_GSTooltip_infoText_NeedGems"); } }
		/// <summary>
		/// Even the texts meant for lookup problems elsewhere, such as an unknown quest, are
		/// themselves terms. If one of them is missing, the same empty value and log entry result.
		/// </summary>
		public static string TXT_SCRIPTS_Quests_QuestIDNotFound { get { return Get("TXT_SCRIPTS_Quests_QuestIDNotFound"); } }
		public static string TXT_SCRIPTS_Quests_UnknownQuest { get { return Get("TXT_SCRIPTS_Quests_UnknownQuest"); } }
		public static string TXT_SCRIPTS_Shop_NotEnough { get { return Get("TXT_SCRIPTS_Shop_NotEnough"); } }
		public static string TXT_SCRIPTS_Shop_GoToShop { get { return Get("TXT_SCRIPTS_Shop_GoToShop"); } }
		public static string TXT_SCRIPTS_Shop_Description { get { return Get("TXT_SCRIPTS_Shop_Description"); } }
		public static string TXT_SCRIPTS_Shop_Buys { get { return Get("TXT_SCRIPTS_Shop_Buys"); } }
		public static string TXT_SCRIPTS_Shop_EndsIn { get { return Get("TXT_SCRIPTS_Shop_EndsIn"); } }
		public static string TXT_SCRIPTS_Shop_Max { get { return Get("TXT_SCRIPTS_Shop_Max"); } }
		public static string TXT_SCRIPTS_Skills_UpgradeRequires { get { return Get("TXT_SCRIPTS_Skills_UpgradeRequires"); } }
		public static string TXT_SCRIPTS_Skills_Collect { get { return Get("TXT_SCRIPTS_Skills_Collect"); } }
		/// <summary>
		/// Pets_AtHeroLvl and Pets_HeroLevelTooLow further down are distinct keys; each getter
		/// reads only its own term.
		/// </summary>
		public static string TXT_SCRIPTS_Pets_AtHeroLvl { get { return Get("TXT_SCRIPTS_Pets_AtHeroLvl"); } }
		public static string TXT_SCRIPTS_Pets_Maxed { get { return Get("TXT_SCRIPTS_Pets_Maxed"); } }
		public static string TXT_UI_Pvp_League { get { return Get("TXT_UI_Pvp_League"); } }
		public static string TXT_SCRIPTS_Summoner_Summon { get { return Get("TXT_SCRIPTS_Summoner_Summon"); } }
		public static string TXT_SCRIPTS_Pvp_EndOfSeason { get { return Get("TXT_SCRIPTS_Pvp_EndOfSeason"); } }
		public static string TXT_SCRIPTS_Login_CreatingNew { get { return Get("TXT_SCRIPTS_Login_CreatingNew"); } }
		public static string TXT_SCRIPTS_Pvp_AllChestsClaimed { get { return Get("TXT_SCRIPTS_Pvp_AllChestsClaimed"); } }
		public static string TXT_SCRIPTS_Pvp_NoBrawl { get { return Get("TXT_SCRIPTS_Pvp_NoBrawl"); } }
		public static string TXT_SCRIPTS_Rewards_Resources { get { return Get("TXT_SCRIPTS_Rewards_Resources"); } }
		public static string TXT_SCRIPTS_HeroCollection_Pet { get { return Get("TXT_SCRIPTS_HeroCollection_Pet"); } }
		public static string TXT_SCRIPTS_Rewards_Summoner { get { return Get("TXT_SCRIPTS_Rewards_Summoner"); } }
		public static string TXT_SCRIPTS_Rewards_XPResource { get { return Get("TXT_SCRIPTS_Rewards_XPResource"); } }
		public static string TXT_SCRIPTS_Rewards_Unlock { get { return Get("TXT_SCRIPTS_Rewards_Unlock"); } }
		public static string TXT_UI_Shop_Coins { get { return Get("TXT_UI_Shop_Coins"); } }
		public static string TXT_UI_Shop_Crowns { get { return Get("TXT_UI_Shop_Crowns"); } }
		/// <summary>
		/// Keys starting with Tutorial_ follow the same one-line getter pattern and are no
		/// different to this class.
		/// </summary>
		public static string Tutorial_GOALS_OpenTheGoalsMenu { get { return Get("Tutorial_GOALS_OpenTheGoalsMenu"); } }
		public static string Tutorial_PROPERTIES_CheckOutProperties { get { return Get("Tutorial_PROPERTIES_CheckOutProperties"); } }
		public static string TXT_SCRIPTS_AccountConflict_FoundWantToLoad { get { return Get("TXT_SCRIPTS_AccountConflict_FoundWantToLoad"); } }
		public static string TXT_SCRIPTS_AccountConflict_ReplaceAccount { get { return Get("TXT_SCRIPTS_AccountConflict_ReplaceAccount"); } }
		public static string TXT_SCRIPTS_AccountConflict_ReplaceStoredProgress { get { return Get("TXT_SCRIPTS_AccountConflict_ReplaceStoredProgress"); } }
		public static string TXT_UI_AccountConflict_AccountFound { get { return Get("TXT_UI_AccountConflict_AccountFound"); } }
		/// <summary>
		/// Yes, No, Cancel and OKAY are plain button labels. A missing one returns Core.Str.EMPTY,
		/// so the button shows whatever that value displays as, while the key is recorded in the
		/// failure log.
		/// </summary>
		public static string TXT_UI_Generic_No { get { return Get("TXT_UI_Generic_No"); } }
		public static string TXT_UI_Generic_Yes { get { return Get("TXT_UI_Generic_Yes"); } }
		/// <summary>
		/// Battle feedback words are fetched each time the property is read. A caller that reads
		/// them for every hit performs a fresh manager lookup every time, because this class caches
		/// nothing.
		/// </summary>
		public static string TXT_SCRIPTS_BattleUI_FriendshipCombo { get { return Get("TXT_SCRIPTS_BattleUI_FriendshipCombo"); } }
		public static string TXT_SCRIPTS_BattleUI_Revive { get { return Get("TXT_SCRIPTS_BattleUI_Revive"); } }
		public static string TXT_SCRIPTS_BattleUI_FreezeBroken { get { return Get("TXT_SCRIPTS_BattleUI_FreezeBroken"); } }
		public static string TXT_SCRIPTS_BattleUI_Immune { get { return Get("TXT_SCRIPTS_BattleUI_Immune"); } }
		public static string TXT_SCRIPTS_BattleUI_Miss { get { return Get("TXT_SCRIPTS_BattleUI_Miss"); } }
		public static string TXT_SCRIPTS_BattleUI_Invulnerable { get { return Get("TXT_SCRIPTS_BattleUI_Invulnerable"); } }
		public static string TXT_SCRIPTS_BattleUI_Reflected { get { return Get("TXT_SCRIPTS_BattleUI_Reflected"); } }
		public static string TXT_SCRIPTS_DefaultPlayerName { get { return Get("TXT_SCRIPTS_DefaultPlayerName"); } }
		/// <summary>
		/// The AudioManager On/Off words are separate from the Options MusicOn/MusicOff and
		/// SFXOn/SFXOff terms near the end. The two sets can hold different translations.
		/// </summary>
		public static string TXT_SCRIPTS_AudioManager_Music { get { return Get("TXT_SCRIPTS_AudioManager_Music"); } }
		public static string TXT_SCRIPTS_AudioManager_Off { get { return Get("TXT_SCRIPTS_AudioManager_Off"); } }
		public static string TXT_SCRIPTS_AudioManager_On { get { return Get("TXT_SCRIPTS_AudioManager_On"); } }
		public static string TXT_SCRIPTS_AudioManager_SFX { get { return Get("TXT_SCRIPTS_AudioManager_SFX"); } }
		/// <summary>
		/// The three role names are separate terms with no shared lookup, so adding a role means
		/// adding a new property and a matching key in the language data.
		/// </summary>
		public static string TXT_SCRIPTS_GSCharacter_RoleTank { get { return Get("TXT_SCRIPTS_GSCharacter_RoleTank"); } }
		public static string TXT_SCRIPTS_GSCharacter_RoleAttacker { get { return Get("TXT_SCRIPTS_GSCharacter_RoleAttacker"); } }
		public static string TXT_SCRIPTS_GSCharacter_RoleSupport { get { return Get("TXT_SCRIPTS_GSCharacter_RoleSupport"); } }
		public static string TXT_SCRIPTS_Tutorial_UseYourHeal { get { return Get("TXT_SCRIPTS_Tutorial_UseYourHeal"); } }
		public static string TXT_SCRIPTS_Tutorial_HealNatalia { get { return Get("TXT_SCRIPTS_Tutorial_HealNatalia"); } }
		public static string TXT_UI_SideQuests_RefreshQuests { get { return Get("TXT_UI_SideQuests_RefreshQuests"); } }
		public static string TXT_SCRIPTS_SideQuests_RefreshQuestsAreYouSure { get { return Get("TXT_SCRIPTS_SideQuests_RefreshQuestsAreYouSure"); } }
		/// <summary>
		/// Each of the seven pet stat names is its own term. A stat-to-text mapping elsewhere has
		/// to reference each property by name, since nothing here indexes them.
		/// </summary>
		public static string TXT_SCRIPTS_PetStatName_Attack { get { return Get("TXT_SCRIPTS_PetStatName_Attack"); } }
		public static string TXT_SCRIPTS_PetStatName_Crit { get { return Get("TXT_SCRIPTS_PetStatName_Crit"); } }
		public static string TXT_SCRIPTS_PetStatName_CritDamage { get { return Get("TXT_SCRIPTS_PetStatName_CritDamage"); } }
		public static string TXT_SCRIPTS_PetStatName_Defense { get { return Get("TXT_SCRIPTS_PetStatName_Defense"); } }
		public static string TXT_SCRIPTS_PetStatName_Health { get { return Get("TXT_SCRIPTS_PetStatName_Health"); } }
		public static string TXT_SCRIPTS_PetStatName_Skill { get { return Get("TXT_SCRIPTS_PetStatName_Skill"); } }
		public static string TXT_SCRIPTS_PetStatName_Speed { get { return Get("TXT_SCRIPTS_PetStatName_Speed"); } }
		public static string TXT_SCRIPTS_SellPetPopup_Title { get { return Get("TXT_SCRIPTS_SellPetPopup_Title"); } }
		public static string TXT_SCRIPTS_SellPetPopup_Description { get { return Get("TXT_SCRIPTS_SellPetPopup_Description"); } }
		public static string TXT_SCRIPTS_Pets_Sell { get { return Get("TXT_SCRIPTS_Pets_Sell"); } }
		public static string TXT_SCRIPTS_LeavingPopup_LeavingSoSoon { get { return Get("TXT_SCRIPTS_LeavingPopup_LeavingSoSoon"); } }
		public static string TXT_SCRIPTS_LeavingPopup_MinimizeTheGame { get { return Get("TXT_SCRIPTS_LeavingPopup_MinimizeTheGame"); } }
		public static string TXT_SCRIPTS_CombatInfo_MustTargetProtect { get { return Get("TXT_SCRIPTS_CombatInfo_MustTargetProtect"); } }
		public static string TXT_SCRIPTS_CombatInfo_NoPossibleTargets { get { return Get("TXT_SCRIPTS_CombatInfo_NoPossibleTargets"); } }
		public static string TXT_UI_Generic_OKAY { get { return Get("TXT_UI_Generic_OKAY"); } }
		public static string TXT_UI_GameName_DarkMoon { get { return Get("TXT_UI_GameName_DarkMoon"); } }
		/// <summary>
		/// Notification texts are read at the moment the property is accessed, with the language
		/// and right-to-left setting active then. Text captured for a notification shown later
		/// stays in the language it was read in.
		/// </summary>
		public static string TXT_SCRIPTS_LocalNotifications_ForgotToSummon { get { return Get("TXT_SCRIPTS_LocalNotifications_ForgotToSummon"); } }
		public static string TXT_SCRIPTS_LocalNotifications_DailyGoalsTimeIsAlmostUp { get { return Get("TXT_SCRIPTS_LocalNotifications_DailyGoalsTimeIsAlmostUp"); } }
		public static string TXT_SCRIPTS_LocalNotifications_ForgotToClaimDailyGoal { get { return Get("TXT_SCRIPTS_LocalNotifications_ForgotToClaimDailyGoal"); } }
		public static string TXT_SCRIPTS_LocalNotifications_FreeSummonKey { get { return Get("TXT_SCRIPTS_LocalNotifications_FreeSummonKey"); } }
		public static string TXT_SCRIPTS_LocalNotifications_EnergyIsFull { get { return Get("TXT_SCRIPTS_LocalNotifications_EnergyIsFull"); } }
		/// <summary>
		/// The NoLogin entries for specific places and NoLoginGeneric are independent keys. This
		/// class does not fall back from a missing specific term to the generic one; a missing term
		/// returns Core.Str.EMPTY like any other.
		/// </summary>
		public static string TXT_SCRIPTS_LocalNotifications_NoLoginSkein { get { return Get("TXT_SCRIPTS_LocalNotifications_NoLoginSkein"); } }
		public static string TXT_SCRIPTS_LocalNotifications_NoLoginCaerholme { get { return Get("TXT_SCRIPTS_LocalNotifications_NoLoginCaerholme"); } }
		public static string TXT_SCRIPTS_LocalNotifications_NoLoginTumbledowns { get { return Get("TXT_SCRIPTS_LocalNotifications_NoLoginTumbledowns"); } }
		public static string TXT_SCRIPTS_LocalNotifications_NoLoginStormfurBay { get { return Get("TXT_SCRIPTS_LocalNotifications_NoLoginStormfurBay"); } }
		public static string TXT_SCRIPTS_LocalNotifications_NoLoginTrelis { get { return Get("TXT_SCRIPTS_LocalNotifications_NoLoginTrelis"); } }
		public static string TXT_SCRIPTS_LocalNotifications_NoLoginFenlands { get { return Get("TXT_SCRIPTS_LocalNotifications_NoLoginFenlands"); } }
		public static string TXT_SCRIPTS_LocalNotifications_NoLoginIbrim { get { return Get("TXT_SCRIPTS_LocalNotifications_NoLoginIbrim"); } }
		public static string TXT_SCRIPTS_LocalNotifications_NoLoginGeneric { get { return Get("TXT_SCRIPTS_LocalNotifications_NoLoginGeneric"); } }
		public static string TXT_SCRIPTS_LocalNotifications_BrawlEndingSoon { get { return Get("TXT_SCRIPTS_LocalNotifications_BrawlEndingSoon"); } }
		public static string TXT_SCRIPTS_LocalNotifications_BrawlRewardsAvailable { get { return Get("TXT_SCRIPTS_LocalNotifications_BrawlRewardsAvailable"); } }
		public static string TXT_SCRIPTS_LocalNotifications_DailyRewardsAvailable { get { return Get("TXT_SCRIPTS_LocalNotifications_DailyRewardsAvailable"); } }
		public static string TXT_SCRIPTS_LocalNotifications_MysteriousLetter { get { return Get("TXT_SCRIPTS_LocalNotifications_MysteriousLetter"); } }
		public static string TXT_SCRIPTS_LocalNotifications_QuestCompleted { get { return Get("TXT_SCRIPTS_LocalNotifications_QuestCompleted"); } }
		/// <summary>
		/// The kilobytes label is only a unit word. Any size figure shown next to it is computed
		/// and formatted by the caller.
		/// </summary>
		public static string TXT_SCRIPTS_Bytes_Kilobytes { get { return Get("TXT_SCRIPTS_Bytes_Kilobytes"); } }
		public static string TXT_SCRIPTS_SideQuests_HeroesOnQuestsCantBeUsed { get { return Get("TXT_SCRIPTS_SideQuests_HeroesOnQuestsCantBeUsed"); } }
		public static string TXT_SCRIPTS_SideQuests_QuestDone { get { return Get("TXT_SCRIPTS_SideQuests_QuestDone"); } }
		public static string Data_GSTooltip_infoText_Energy { get { return Get("Data_GSTooltip_infoText_Energy"); } }
		/// <summary>
		/// Each name-validation failure has its own message term. Choosing which one to show is
		/// done by the caller; this class only returns the text for the key it is asked for.
		/// </summary>
		public static string TXT_SCRIPTS_AccountName_InvalidName { get { return Get("TXT_SCRIPTS_AccountName_InvalidName"); } }
		public static string TXT_SCRIPTS_AccountName_NameContainsProfanity { get { return Get("TXT_SCRIPTS_AccountName_NameContainsProfanity"); } }
		public static string TXT_SCRIPTS_AccountName_NameTooShort { get { return Get("TXT_SCRIPTS_AccountName_NameTooShort"); } }
		public static string TXT_SCRIPTS_AccountName_NameTooLong { get { return Get("TXT_SCRIPTS_AccountName_NameTooLong"); } }
		public static string TXT_SCRIPTS_AccountName_NameHasInvalid { get { return Get("TXT_SCRIPTS_AccountName_NameHasInvalid"); } }
		public static string TXT_SCRIPTS_AccountName_NameIsTheSame { get { return Get("TXT_SCRIPTS_AccountName_NameIsTheSame"); } }
		public static string TXT_SCRIPTS_Rewards_XPDescription { get { return Get("TXT_SCRIPTS_Rewards_XPDescription"); } }
		public static string TXT_UI_Village_Arena { get { return Get("TXT_UI_Village_Arena"); } }
		public static string TXT_SCRIPTS_HeroCollection_SkillLocked { get { return Get("TXT_SCRIPTS_HeroCollection_SkillLocked"); } }
		/// <summary>
		/// The three map difficulty names are separate lookups, with no shared base term they fall
		/// back to.
		/// </summary>
		public static string TXT_UI_Map_Easy { get { return Get("TXT_UI_Map_Easy"); } }
		public static string TXT_UI_Map_Hard { get { return Get("TXT_UI_Map_Hard"); } }
		public static string TXT_UI_Map_Doom { get { return Get("TXT_UI_Map_Doom"); } }
		public static string TXT_UI_Invasion_RotL_BattleStart_Title { get { return Get("TXT_UI_Invasion_RotL_BattleStart_Title"); } }
		/// <summary>
		/// SideQuests_EmptyQuestSlot and SideQuests_EmptySlot are different keys, as are
		/// SideQuests_Heroes and SideQuests_Hero. Each pair can carry different wording.
		/// </summary>
		public static string TXT_SCRIPTS_SideQuests_EmptyQuestSlot { get { return Get("TXT_SCRIPTS_SideQuests_EmptyQuestSlot"); } }
		public static string TXT_SCRIPTS_SideQuests_YourChoice { get { return Get("TXT_SCRIPTS_SideQuests_YourChoice"); } }
		public static string TXT_SCRIPTS_SideQuests_EmptySlot { get { return Get("TXT_SCRIPTS_SideQuests_EmptySlot"); } }
		public static string TXT_SCRIPTS_SideQuests_Heroes { get { return Get("TXT_SCRIPTS_SideQuests_Heroes"); } }
		public static string TXT_SCRIPTS_SideQuests_Hero { get { return Get("TXT_SCRIPTS_SideQuests_Hero"); } }
		public static string TXT_SCRIPTS_SideQuests_Affinity { get { return Get("TXT_SCRIPTS_SideQuests_Affinity"); } }
		public static string TXT_SCRIPTS_SideQuests_SlotAnyType { get { return Get("TXT_SCRIPTS_SideQuests_SlotAnyType"); } }
		public static string TXT_SCRIPTS_SideQuests_PutAnyType { get { return Get("TXT_SCRIPTS_SideQuests_PutAnyType"); } }
		public static string TXT_UI_MaxXP { get { return Get("TXT_UI_MaxXP"); } }
		public static string TXT_UI_Options_PurchaseIssue { get { return Get("TXT_UI_Options_PurchaseIssue"); } }
		public static string TXT_UI_Purchase_Error { get { return Get("TXT_UI_Purchase_Error"); } }
		/// <summary>
		/// Event_EventEnds and Event_EventEnded, like the Brawl and Quests terms, are separate
		/// keys. A caller shows one or the other based on its own state check.
		/// </summary>
		public static string TXT_SCRIPTS_Event_TierReward { get { return Get("TXT_SCRIPTS_Event_TierReward"); } }
		public static string TXT_SCRIPTS_Event_WorldReward { get { return Get("TXT_SCRIPTS_Event_WorldReward"); } }
		public static string TXT_SCRIPTS_Event_EventEnds { get { return Get("TXT_SCRIPTS_Event_EventEnds"); } }
		public static string TXT_SCRIPTS_Event_EventEnded { get { return Get("TXT_SCRIPTS_Event_EventEnded"); } }
		public static string TXT_SCRIPTS_Event_YourTrophies { get { return Get("TXT_SCRIPTS_Event_YourTrophies"); } }
		public static string TXT_SCRIPTS_Event_GuildTrophies { get { return Get("TXT_SCRIPTS_Event_GuildTrophies"); } }
		public static string TXT_SCRIPTS_Pets_Equip { get { return Get("TXT_SCRIPTS_Pets_Equip"); } }
		public static string TXT_SCRIPTS_Pets_HeroLevelTooLow { get { return Get("TXT_SCRIPTS_Pets_HeroLevelTooLow"); } }
		public static string Data_GSEffectType_displayName_purge { get { return Get("Data_GSEffectType_displayName_purge"); } }
		/// <summary>
		/// The connection and error texts have no built-in fallback wording in this class. If one
		/// of these terms is missing, the error dialog gets Core.Str.EMPTY, and the key shows up in
		/// the failure log.
		/// </summary>
		public static string TXT_SCRIPTS_Connection_Issue { get { return Get("TXT_SCRIPTS_Connection_Issue"); } }
		public static string TXT_SCRIPTS_Connection_CouldNotConnect { get { return Get("TXT_SCRIPTS_Connection_CouldNotConnect"); } }
		public static string TXT_SCRIPTS_Connection_Banned { get { return Get("TXT_SCRIPTS_Connection_Banned"); } }
		public static string TXT_SCRIPTS_Connection_Contact { get { return Get("TXT_SCRIPTS_Connection_Contact"); } }
		public static string TXT_SCRIPTS_Connection_NewVersion { get { return Get("TXT_SCRIPTS_Connection_NewVersion"); } }
		public static string TXT_SCRIPTS_Connection_VersionAvailable { get { return Get("TXT_SCRIPTS_Connection_VersionAvailable"); } }
		public static string TXT_SCRIPTS_Connection_Update { get { return Get("TXT_SCRIPTS_Connection_Update"); } }
		public static string TXT_SCRIPTS_Connection_UnableToDownload { get { return Get("TXT_SCRIPTS_Connection_UnableToDownload"); } }
		public static string TXT_SCRIPTS_Connection_ErrorLoadingCharacters { get { return Get("TXT_SCRIPTS_Connection_ErrorLoadingCharacters"); } }
		public static string TXT_SCRIPTS_Connection_PleaseRetryBattleLater { get { return Get("TXT_SCRIPTS_Connection_PleaseRetryBattleLater"); } }
		public static string TXT_SCRIPTS_Connection_ErrorStartingBattle { get { return Get("TXT_SCRIPTS_Connection_ErrorStartingBattle"); } }
		public static string TXT_SCRIPTS_Connection_ErrorCompletingBattle { get { return Get("TXT_SCRIPTS_Connection_ErrorCompletingBattle"); } }
		public static string TXT_SCRIPTS_Connection_IssueFinalizingBattle { get { return Get("TXT_SCRIPTS_Connection_IssueFinalizingBattle"); } }
		public static string TXT_SCRIPTS_Connection_Disconnected { get { return Get("TXT_SCRIPTS_Connection_Disconnected"); } }
		public static string TXT_SCRIPTS_Connection_YouHaveBeenDisconnected { get { return Get("TXT_SCRIPTS_Connection_YouHaveBeenDisconnected"); } }
		public static string TXT_SCRIPTS_Connection_ArenaIssue { get { return Get("TXT_SCRIPTS_Connection_ArenaIssue"); } }
		public static string TXT_SCRIPTS_Connection_NoOpponent { get { return Get("TXT_SCRIPTS_Connection_NoOpponent"); } }
		public static string TXT_SCRIPTS_Connection_FatalError { get { return Get("TXT_SCRIPTS_Connection_FatalError"); } }
		public static string TXT_SCRIPTS_Connection_FailedLoadingMenu { get { return Get("TXT_SCRIPTS_Connection_FailedLoadingMenu"); } }
		/// <summary>
		/// Gacha_Rare and ItemRarities_Rare are unrelated keys, so a rarity label shown in the
		/// summon screen can differ from the one shown elsewhere.
		/// </summary>
		public static string TXT_UI_Gacha_Left { get { return Get("TXT_UI_Gacha_Left"); } }
		public static string TXT_UI_Gacha_Rare { get { return Get("TXT_UI_Gacha_Rare"); } }
		public static string TXT_SCRIPTS_Map_Next { get { return Get("TXT_SCRIPTS_Map_Next"); } }
		public static string TXT_SCRIPTS_PlayerProfile_UnknownUser { get { return Get("TXT_SCRIPTS_PlayerProfile_UnknownUser"); } }
		public static string Data_GSTooltip_headerText_GauntletChestRequirements { get { return Get("Data_GSTooltip_headerText_GauntletChestRequirements"); } }
		public static string Data_GSTooltip_infoText_GauntletChestRequirements { get { return Get("Data_GSTooltip_infoText_GauntletChestRequirements"); } }
		public static string Data_GSTooltip_headerText_GauntletChestCollected { get { return Get("Data_GSTooltip_headerText_GauntletChestCollected"); } }
		public static string Data_GSTooltip_infoText_GauntletChestCollected { get { return Get("Data_GSTooltip_infoText_GauntletChestCollected"); } }
		public static string TXT_SCRIPTS_Pvp_GauntletProgress { get { return Get("TXT_SCRIPTS_Pvp_GauntletProgress"); } }
		/// <summary>
		/// The guild creation options are separate terms. Which one is shown depends entirely on
		/// the caller's choice of property.
		/// </summary>
		public static string TXT_SCRIPTS_Guilds_Create_AnyoneCanJoin { get { return Get("TXT_SCRIPTS_Guilds_Create_AnyoneCanJoin"); } }
		public static string TXT_SCRIPTS_Guilds_Create_Private { get { return Get("TXT_SCRIPTS_Guilds_Create_Private"); } }
		public static string TXT_SCRIPTS_Guilds_Create_Tab { get { return Get("TXT_SCRIPTS_Guilds_Create_Tab"); } }
		/// <summary>
		/// Each language name is a term translated into the current display language. Reading these
		/// properties only returns text and does not change the active language.
		/// </summary>
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_English { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_English"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_French { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_French"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_Italian { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_Italian"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_Indonesian { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_Indonesian"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_Japanese { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_Japanese"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_ChineseSimple { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_ChineseSimple"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_ChineseTraditional { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_ChineseTraditional"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_German { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_German"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_Spanish { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_Spanish"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_Russian { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_Russian"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_Korean { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_Korean"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_Turkish { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_Turkish"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_Portuguese { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_Portuguese"); } }
		public static string TXT_SCRIPTS_Guilds_Create_LanguageSelect_Arabic { get { return Get("TXT_SCRIPTS_Guilds_Create_LanguageSelect_Arabic"); } }
		/// <summary>
		/// The create, search and edit titles are three independent terms, even though they head
		/// related screens.
		/// </summary>
		public static string TXT_UI_Guilds_Create_Title { get { return Get("TXT_UI_Guilds_Create_Title"); } }
		public static string TXT_UI_Guilds_Search_Title { get { return Get("TXT_UI_Guilds_Search_Title"); } }
		public static string TXT_UI_Guilds_Edit_Title { get { return Get("TXT_UI_Guilds_Edit_Title"); } }
		public static string TXT_SCRIPTS_GuildHub_NullTitanData { get { return Get("TXT_SCRIPTS_GuildHub_NullTitanData"); } }
		public static string TXT_SCRIPTS_GuildMembers_Public { get { return Get("TXT_SCRIPTS_GuildMembers_Public"); } }
		public static string TXT_SCRIPTS_GuildMembers_Private { get { return Get("TXT_SCRIPTS_GuildMembers_Private"); } }
		/// <summary>
		/// Each guild action has a general refusal term and a HigherRank variant. Picking the right
		/// one depends on checks made by the caller; nothing here compares ranks.
		/// </summary>
		public static string TXT_SCRIPTS_GuildMembers_CannotPromote { get { return Get("TXT_SCRIPTS_GuildMembers_CannotPromote"); } }
		public static string TXT_SCRIPTS_GuildMembers_CannotPromoteHigherRank { get { return Get("TXT_SCRIPTS_GuildMembers_CannotPromoteHigherRank"); } }
		public static string TXT_SCRIPTS_GuildMembers_CannotDemote { get { return Get("TXT_SCRIPTS_GuildMembers_CannotDemote"); } }
		public static string TXT_SCRIPTS_GuildMembers_CannotDemoteHigherRank { get { return Get("TXT_SCRIPTS_GuildMembers_CannotDemoteHigherRank"); } }
		public static string TXT_SCRIPTS_GuildMembers_CannotKick { get { return Get("TXT_SCRIPTS_GuildMembers_CannotKick"); } }
		public static string TXT_SCRIPTS_GuildMembers_CannotKickHigherRank { get { return Get("TXT_SCRIPTS_GuildMembers_CannotKickHigherRank"); } }
		/// <summary>
		/// The guild role names are plain terms. Any ordering of ranks lives in other code, and the
		/// order of these lines implies none.
		/// </summary>
		public static string TXT_SCRIPTS_GuildMemberItem_LastOnline { get { return Get("TXT_SCRIPTS_GuildMemberItem_LastOnline"); } }
		public static string TXT_SCRIPTS_GuildMemberItem_GuildLeader { get { return Get("TXT_SCRIPTS_GuildMemberItem_GuildLeader"); } }
		public static string TXT_SCRIPTS_GuildMemberItem_ViceLeader { get { return Get("TXT_SCRIPTS_GuildMemberItem_ViceLeader"); } }
		public static string TXT_SCRIPTS_GuildMemberItem_Officer { get { return Get("TXT_SCRIPTS_GuildMemberItem_Officer"); } }
		public static string TXT_SCRIPTS_GuildMemberItem_KeyMaster { get { return Get("TXT_SCRIPTS_GuildMemberItem_KeyMaster"); } }
		public static string TXT_SCRIPTS_GuildMemberItem_Reaper { get { return Get("TXT_SCRIPTS_GuildMemberItem_Reaper"); } }
		public static string TXT_SCRIPTS_GuildMemberItem_Scaleguard { get { return Get("TXT_SCRIPTS_GuildMemberItem_Scaleguard"); } }
		public static string TXT_SCRIPTS_GuildMemberItem_Mercenary { get { return Get("TXT_SCRIPTS_GuildMemberItem_Mercenary"); } }
		public static string TXT_SCRIPTS_GuildMemberItem_Lancer { get { return Get("TXT_SCRIPTS_GuildMemberItem_Lancer"); } }
		public static string TXT_SCRIPTS_GuildMemberItem_Scholar { get { return Get("TXT_SCRIPTS_GuildMemberItem_Scholar"); } }
		public static string TXT_SCRIPTS_GuildMemberItem_Goblin { get { return Get("TXT_SCRIPTS_GuildMemberItem_Goblin"); } }
		public static string TXT_SCRIPTS_GuildListItem_Open { get { return Get("TXT_SCRIPTS_GuildListItem_Open"); } }
		public static string TXT_SCRIPTS_GuildListItem_Full { get { return Get("TXT_SCRIPTS_GuildListItem_Full"); } }
		/// <summary>
		/// The three reward-chance words are separate lookups. A caller mapping a chance value to a
		/// word reads one property per case.
		/// </summary>
		public static string TXT_SCRIPTS_Pvp_GauntletRewardChance_Low { get { return Get("TXT_SCRIPTS_Pvp_GauntletRewardChance_Low"); } }
		public static string TXT_SCRIPTS_Pvp_GauntletRewardChance_High { get { return Get("TXT_SCRIPTS_Pvp_GauntletRewardChance_High"); } }
		public static string TXT_SCRIPTS_Pvp_GauntletRewardChance_Always { get { return Get("TXT_SCRIPTS_Pvp_GauntletRewardChance_Always"); } }
		public static string Data_GSTooltip_infoText_UnlockGuild { get { return Get("Data_GSTooltip_infoText_UnlockGuild"); } }
		public static string Data_GSTooltip_headerText_UnlockGuild { get { return Get("Data_GSTooltip_headerText_UnlockGuild"); } }
		/// <summary>
		/// The guild hub errors come as Title and Message pairs, each looked up separately. A
		/// missing half shows Core.Str.EMPTY while the other half still resolves.
		/// </summary>
		public static string TXT_SCRIPTS_GuildHub_InvalidGuildNameTitle { get { return Get("TXT_SCRIPTS_GuildHub_InvalidGuildNameTitle"); } }
		public static string TXT_SCRIPTS_GuildHub_InvalidGuildNameMessage { get { return Get("TXT_SCRIPTS_GuildHub_InvalidGuildNameMessage"); } }
		public static string TXT_SCRIPTS_GuildHub_GuildNameAlreadyInUseTitle { get { return Get("TXT_SCRIPTS_GuildHub_GuildNameAlreadyInUseTitle"); } }
		public static string TXT_SCRIPTS_GuildHub_GuildNameAlreadyInUseMessage { get { return Get("TXT_SCRIPTS_GuildHub_GuildNameAlreadyInUseMessage"); } }
		public static string TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericTitle { get { return Get("TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericTitle"); } }
		public static string TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericMessage { get { return Get("TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericMessage"); } }
		public static string TXT_SCRIPTS_GuildHub_GuildCreateErrorTooShortTitle { get { return Get("TXT_SCRIPTS_GuildHub_GuildCreateErrorTooShortTitle"); } }
		public static string TXT_SCRIPTS_GuildHub_GuildCreateErrorTooShortMessage { get { return Get("TXT_SCRIPTS_GuildHub_GuildCreateErrorTooShortMessage"); } }
		public static string TXT_SCRIPTS_GuildHub_GuildCreateErrorTooLongTitle { get { return Get("TXT_SCRIPTS_GuildHub_GuildCreateErrorTooLongTitle"); } }
		public static string TXT_SCRIPTS_GuildHub_GuildCreateErrorTooLongMessage { get { return Get("TXT_SCRIPTS_GuildHub_GuildCreateErrorTooLongMessage"); } }
		public static string TXT_SCRIPTS_GuildMembers_LeaveGuild { get { return Get("TXT_SCRIPTS_GuildMembers_LeaveGuild"); } }
		public static string TXT_SCRIPTS_GuildMembers_SureWantToLeave { get { return Get("TXT_SCRIPTS_GuildMembers_SureWantToLeave"); } }
		/// <summary>
		/// The activity log entries are separate terms, one per kind of event. Any player or guild
		/// names in a shown entry are combined with the returned text by the caller.
		/// </summary>
		public static string TXT_SCRIPTS_GuildActivityLog_CreatedGuild { get { return Get("TXT_SCRIPTS_GuildActivityLog_CreatedGuild"); } }
		public static string TXT_SCRIPTS_GuildActivityLog_PlayerJoinedGuild { get { return Get("TXT_SCRIPTS_GuildActivityLog_PlayerJoinedGuild"); } }
		public static string TXT_SCRIPTS_GuildActivityLog_PlayerLeftGuild { get { return Get("TXT_SCRIPTS_GuildActivityLog_PlayerLeftGuild"); } }
		public static string TXT_SCRIPTS_GuildActivityLog_PromotedPlayer { get { return Get("TXT_SCRIPTS_GuildActivityLog_PromotedPlayer"); } }
		public static string TXT_SCRIPTS_GuildActivityLog_DemotedPlayer { get { return Get("TXT_SCRIPTS_GuildActivityLog_DemotedPlayer"); } }
		public static string TXT_SCRIPTS_GuildActivityLog_DonatedTokens { get { return Get("TXT_SCRIPTS_GuildActivityLog_DonatedTokens"); } }
		public static string TXT_SCRIPTS_GuildActivityLog_PlayerKicked { get { return Get("TXT_SCRIPTS_GuildActivityLog_PlayerKicked"); } }
		public static string TXT_SCRIPTS_GuildActivityLog_TitanLevelledUp { get { return Get("TXT_SCRIPTS_GuildActivityLog_TitanLevelledUp"); } }
		public static string TXT_SCRIPTS_GuildActivityLog_TitanWasChanged { get { return Get("TXT_SCRIPTS_GuildActivityLog_TitanWasChanged"); } }
		public static string TXT_SCRIPTS_GuildActivityLog_PlayerRequestToJoin { get { return Get("TXT_SCRIPTS_GuildActivityLog_PlayerRequestToJoin"); } }
		public static string TXT_SCRIPTS_GuildActivityLog_You { get { return Get("TXT_SCRIPTS_GuildActivityLog_You"); } }
		public static string TXT_SCRIPTS_GuildActivityLog_JoinRequest { get { return Get("TXT_SCRIPTS_GuildActivityLog_JoinRequest"); } }
		public static string TXT_SCRIPTS_GuildAccept_Header { get { return Get("TXT_SCRIPTS_GuildAccept_Header"); } }
		public static string TXT_SCRIPTS_GuildAccept_Description { get { return Get("TXT_SCRIPTS_GuildAccept_Description"); } }
		/// <summary>
		/// Keys with the Text_ prefix use the same one-line getter as every other term here.
		/// </summary>
		public static string Text_Facebook_Id_Conflict_Title { get { return Get("Text_Facebook_Id_Conflict_Title"); } }
		public static string Text_Facebook_Id_Conflict_Desc { get { return Get("Text_Facebook_Id_Conflict_Desc"); } }
		public static string TXT_SCRIPTS_RestartRequired_Title { get { return Get("TXT_SCRIPTS_RestartRequired_Title"); } }
		public static string TXT_SCRIPTS_RestartRequired_Description { get { return Get("TXT_SCRIPTS_RestartRequired_Description"); } }
		public static string TXT_SCRIPTS_RestartRequired_ButtonRestart { get { return Get("TXT_SCRIPTS_RestartRequired_ButtonRestart"); } }
		/// <summary>
		/// The floor and battle number labels return only the stored text. Any numbers that go with
		/// them are added by the caller.
		/// </summary>
		public static string TXT_SCRIPTS_DraftDungeon_FloorNumber { get { return Get("TXT_SCRIPTS_DraftDungeon_FloorNumber"); } }
		public static string TXT_SCRIPTS_DraftDungeon_BattleNumber { get { return Get("TXT_SCRIPTS_DraftDungeon_BattleNumber"); } }
		public static string TXT_UI_DraftDungeon_NewWeekIn { get { return Get("TXT_UI_DraftDungeon_NewWeekIn"); } }
		/// <summary>
		/// Each steal result has its own key. A caller shows one of the four after deciding which
		/// outcome happened.
		/// </summary>
		public static string TXT_SCRIPTS_BattleUI_StealToken_Success { get { return Get("TXT_SCRIPTS_BattleUI_StealToken_Success"); } }
		public static string TXT_SCRIPTS_BattleUI_StealToken_StealLimitReached { get { return Get("TXT_SCRIPTS_BattleUI_StealToken_StealLimitReached"); } }
		public static string TXT_SCRIPTS_BattleUI_StealToken_InvalidRarity { get { return Get("TXT_SCRIPTS_BattleUI_StealToken_InvalidRarity"); } }
		public static string TXT_SCRIPTS_BattleUI_StealToken_Failure { get { return Get("TXT_SCRIPTS_BattleUI_StealToken_Failure"); } }
		public static string Data_GSSkill_description_StealTokenResetsIn { get { return Get("Data_GSSkill_description_StealTokenResetsIn"); } }
		public static string Data_GSSkill_description_StealTokenStolenToday { get { return Get("Data_GSSkill_description_StealTokenStolenToday"); } }
		/// <summary>
		/// The rarity set in these descriptions is Common, Rare, VeryRare, Epic and Legendary,
		/// which differs from the ItemRarities terms near the top.
		/// </summary>
		public static string Data_GSSkill_description_StealTokenCommonStolen { get { return Get("Data_GSSkill_description_StealTokenCommonStolen"); } }
		public static string Data_GSSkill_description_StealTokenRareStolen { get { return Get("Data_GSSkill_description_StealTokenRareStolen"); } }
		public static string Data_GSSkill_description_StealTokenVeryRareStolen { get { return Get("Data_GSSkill_description_StealTokenVeryRareStolen"); } }
		public static string Data_GSSkill_description_StealTokenEpicStolen { get { return Get("Data_GSSkill_description_StealTokenEpicStolen"); } }
		public static string Data_GSSkill_description_StealTokenLegendaryStolen { get { return Get("Data_GSSkill_description_StealTokenLegendaryStolen"); } }
		public static string TXT_UI_GuildMembers_Promote { get { return Get("TXT_UI_GuildMembers_Promote"); } }
		public static string TXT_UI_GuildMembers_Demote { get { return Get("TXT_UI_GuildMembers_Demote"); } }
		/// <summary>
		/// Despite its own prefix, TXT_Info_RankLocalized goes through the same lookup as every
		/// other key.
		/// </summary>
		public static string TXT_Info_RankLocalized { get { return Get("TXT_Info_RankLocalized"); } }
		public static string TXT_UI_Summoner_NEWHERO { get { return Get("TXT_UI_Summoner_NEWHERO"); } }
		public static string Data_StoreItems_bannerTxt_LIMITEDTIME { get { return Get("Data_StoreItems_bannerTxt_LIMITEDTIME"); } }
		public static string TXT_SCRIPTS_HeroGrid_ComingSoon { get { return Get("TXT_SCRIPTS_HeroGrid_ComingSoon"); } }
		public static string TXT_SCRIPTS_ListItemCharacter_Use { get { return Get("TXT_SCRIPTS_ListItemCharacter_Use"); } }
		public static string TXT_SCRIPTS_ListItemCharacter_InKeys { get { return Get("TXT_SCRIPTS_ListItemCharacter_InKeys"); } }
		/// <summary>
		/// MassSellPetPopup_Title and Description are different keys from the single-pet
		/// SellPetPopup terms above, so the two popups can read differently.
		/// </summary>
		public static string TXT_SCRIPTS_MassSellPetPopup_Title { get { return Get("TXT_SCRIPTS_MassSellPetPopup_Title"); } }
		public static string TXT_SCRIPTS_MassSellPetPopup_Description { get { return Get("TXT_SCRIPTS_MassSellPetPopup_Description"); } }
		public static string TXT_SCRIPTS_ListItemCharacter_LimitedTime { get { return Get("TXT_SCRIPTS_ListItemCharacter_LimitedTime"); } }
		public static string TXT_UI_Village_FREE { get { return Get("TXT_UI_Village_FREE"); } }
		public static string TXT_SCRIPTS_ListItemCharacter_EventOnly { get { return Get("TXT_SCRIPTS_ListItemCharacter_EventOnly"); } }
		public static string TXT_UI_EventChallenge_EventProgress { get { return Get("TXT_UI_EventChallenge_EventProgress"); } }
		public static string TXT_UI_PlayerLevelUp { get { return Get("TXT_UI_PlayerLevelUp"); } }
		public static string TXT_UI_Rewards { get { return Get("TXT_UI_Rewards"); } }
		public static string TXT_UI_Unlocks { get { return Get("TXT_UI_Unlocks"); } }
		public static string TXT_UI_TapToClose { get { return Get("TXT_UI_TapToClose"); } }
		public static string TXT_SCRIPTS_ReviveBlocked { get { return Get("TXT_SCRIPTS_ReviveBlocked"); } }
		public static string TXT_UI_GuildMenu_Edit { get { return Get("TXT_UI_GuildMenu_Edit"); } }
		public static string TXT_UI_GuildMenu_Save { get { return Get("TXT_UI_GuildMenu_Save"); } }
		public static string TXT_UI_GuildMenu_KickMember { get { return Get("TXT_UI_GuildMenu_KickMember"); } }
		public static string TXT_UI_GuildMenu_KickMemberConfirmation { get { return Get("TXT_UI_GuildMenu_KickMemberConfirmation"); } }
		public static string TXT_UI_EventLeaderboard_MyGuild { get { return Get("TXT_UI_EventLeaderboard_MyGuild"); } }
		/// <summary>
		/// Each on and off state is a separate term rather than one label plus a shared state word.
		/// Each toggle therefore needs both of its keys present in every language, or one state
		/// shows Core.Str.EMPTY.
		/// </summary>
		public static string TXT_SCRIPTS_Options_MusicOn { get { return Get("TXT_SCRIPTS_Options_MusicOn"); } }
		public static string TXT_SCRIPTS_Options_MusicOff { get { return Get("TXT_SCRIPTS_Options_MusicOff"); } }
		public static string TXT_SCRIPTS_Options_SFXOn { get { return Get("TXT_SCRIPTS_Options_SFXOn"); } }
		public static string TXT_SCRIPTS_Options_SFXOff { get { return Get("TXT_SCRIPTS_Options_SFXOff"); } }
		public static string TXT_SCRIPTS_Options_GuildChatOn { get { return Get("TXT_SCRIPTS_Options_GuildChatOn"); } }
		public static string TXT_SCRIPTS_Options_GuildChatOff { get { return Get("TXT_SCRIPTS_Options_GuildChatOff"); } }
		/// <summary>
		/// The language change confirmation is read in the language active when the property is
		/// accessed, so showing it before a change gives the current language's text.
		/// </summary>
		public static string TXT_SCRIPTS_Options_LanguageChangeConfirm { get { return Get("TXT_SCRIPTS_Options_LanguageChangeConfirm"); } }
		public static string TXT_SCRIPTS_RewardsSequence_XPGained { get { return Get("TXT_SCRIPTS_RewardsSequence_XPGained"); } }
		public static string TXT_SCRIPTS_RaidEventHeroPicker_AllyHeroes { get { return Get("TXT_SCRIPTS_RaidEventHeroPicker_AllyHeroes"); } }
		public static string TXT_SCRIPTS_RaidEventHeroPicker_NoGuildHeroesFound { get { return Get("TXT_SCRIPTS_RaidEventHeroPicker_NoGuildHeroesFound"); } }
		public static string TXT_GuildRaid_PreHeader { get { return Get("TXT_GuildRaid_PreHeader"); } }
		/// <summary>
		/// Last entry. A new term is added by appending another line in the same pattern; nothing
		/// else in the class needs to change for it.
		/// </summary>
		public static string TXT_SCRIPTS_Generic_UnknownStatValue { get { return Get("TXT_SCRIPTS_Generic_UnknownStatValue"); } }
	}
}
