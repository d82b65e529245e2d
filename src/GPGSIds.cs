/// <summary>
/// Holds compile-time string constants that name one leaderboard and many achievements; each value
/// is its member name upper-cased with an _ID suffix. Because they are const, each value is copied
/// into referencing code when that code compiles, so changing one requires rebuilding those
/// callers. Most achievement names form families of a plain entry plus _hard and _eclipse variants.
/// Members follow no sorted order, so find them by name rather than by position.
/// </summary>
public static class GPGSIds
{
    /// <summary>
    /// Begins the king_of_the_crows family; its eclipse and plain entries sit elsewhere in the
    /// class, as with the other tiered families.
    /// </summary>
    public const string achievement_king_of_the_crows_hard = "ACHIEVEMENT_KING_OF_THE_CROWS_HARD_ID";
    /// <summary>
    /// The class's only leaderboard constant; every other member names an achievement.
    /// </summary>
    public const string leaderboard_best_brawlers = "LEADERBOARD_BEST_BRAWLERS_ID";
    /// <summary>
    /// One of four potions constants; master, champion and collector appear further down.
    /// </summary>
    public const string achievement_potions_legend = "ACHIEVEMENT_POTIONS_LEGEND_ID";
    /// <summary>
    /// One of four pet constants, with champion, legend and collector elsewhere in the class.
    /// </summary>
    public const string achievement_pet_master = "ACHIEVEMENT_PET_MASTER_ID";
    public const string achievement_king_of_the_crows = "ACHIEVEMENT_KING_OF_THE_CROWS_ID";
    public const string achievement_pet_champion = "ACHIEVEMENT_PET_CHAMPION_ID";
    /// <summary>
    /// Joins the tier word straight onto guardian with no underscore, in both the name and the
    /// value, unlike the _hard and _eclipse entries elsewhere.
    /// </summary>
    public const string achievement_wyld_guardianeclipse = "ACHIEVEMENT_WYLD_GUARDIANECLIPSE_ID";
    public const string achievement_the_priest_of_flame_hard = "ACHIEVEMENT_THE_PRIEST_OF_FLAME_HARD_ID";
    public const string achievement_mother_of_runes_hard = "ACHIEVEMENT_MOTHER_OF_RUNES_HARD_ID";
    public const string achievement_put_down_the_hounds = "ACHIEVEMENT_PUT_DOWN_THE_HOUNDS_ID";
    public const string achievement_shard_of_stone = "ACHIEVEMENT_SHARD_OF_STONE_ID";
    public const string achievement_cleave_the_reaver = "ACHIEVEMENT_CLEAVE_THE_REAVER_ID";
    /// <summary>
    /// One of six vaultkeeper constants; the others end in epic, in_training, common, legendary and
    /// very_rare.
    /// </summary>
    public const string achievement_vaultkeeper_rare = "ACHIEVEMENT_VAULTKEEPER_RARE_ID";
    public const string achievement_wings_of_shadow = "ACHIEVEMENT_WINGS_OF_SHADOW_ID";
    /// <summary>
    /// One of five arena constants, with novice, hero, champion and master spread through the
    /// class.
    /// </summary>
    public const string achievement_arena_legend = "ACHIEVEMENT_ARENA_LEGEND_ID";
    public const string achievement_wings_of_shadow_hard = "ACHIEVEMENT_WINGS_OF_SHADOW_HARD_ID";
    public const string achievement_arena_novice = "ACHIEVEMENT_ARENA_NOVICE_ID";
    public const string achievement_the_final_battle_hard = "ACHIEVEMENT_THE_FINAL_BATTLE_HARD_ID";
    public const string achievement_vaultkeeper_epic = "ACHIEVEMENT_VAULTKEEPER_EPIC_ID";
    public const string achievement_mother_of_runes_eclipse = "ACHIEVEMENT_MOTHER_OF_RUNES_ECLIPSE_ID";
    public const string achievement_the_immortal_queen_hard = "ACHIEVEMENT_THE_IMMORTAL_QUEEN_HARD_ID";
    public const string achievement_pet_legend = "ACHIEVEMENT_PET_LEGEND_ID";
    public const string achievement_cleave_the_reaver_hard = "ACHIEVEMENT_CLEAVE_THE_REAVER_HARD_ID";
    public const string achievement_vaultkeeper_in_training = "ACHIEVEMENT_VAULTKEEPER_IN_TRAINING_ID";
    public const string achievement_king_of_the_sewers_hard = "ACHIEVEMENT_KING_OF_THE_SEWERS_HARD_ID";
    public const string achievement_the_priest_of_flame = "ACHIEVEMENT_THE_PRIEST_OF_FLAME_ID";
    /// <summary>
    /// Paired with brawl_finalist further down.
    /// </summary>
    public const string achievement_brawl_champion = "ACHIEVEMENT_BRAWL_CHAMPION_ID";
    public const string achievement_arena_hero = "ACHIEVEMENT_ARENA_HERO_ID";
    public const string achievement_put_down_the_hounds_eclipse = "ACHIEVEMENT_PUT_DOWN_THE_HOUNDS_ECLIPSE_ID";
    public const string achievement_pet_collector = "ACHIEVEMENT_PET_COLLECTOR_ID";
    public const string achievement_mother_of_runes = "ACHIEVEMENT_MOTHER_OF_RUNES_ID";
    public const string achievement_shard_of_stone_hard = "ACHIEVEMENT_SHARD_OF_STONE_HARD_ID";
    public const string achievement_cleave_the_reaver_eclipse = "ACHIEVEMENT_CLEAVE_THE_REAVER_ECLIPSE_ID";
    public const string achievement_potions_master = "ACHIEVEMENT_POTIONS_MASTER_ID";
    public const string achievement_wyld_guardian = "ACHIEVEMENT_WYLD_GUARDIAN_ID";
    public const string achievement_vaultkeeper_common = "ACHIEVEMENT_VAULTKEEPER_COMMON_ID";
    public const string achievement_king_of_the_sewers_eclipse = "ACHIEVEMENT_KING_OF_THE_SEWERS_ECLIPSE_ID";
    public const string achievement_potions_champion = "ACHIEVEMENT_POTIONS_CHAMPION_ID";
    public const string achievement_shard_of_stone_eclipse = "ACHIEVEMENT_SHARD_OF_STONE_ECLIPSE_ID";
    public const string achievement_arena_champion = "ACHIEVEMENT_ARENA_CHAMPION_ID";
    public const string achievement_brawl_finalist = "ACHIEVEMENT_BRAWL_FINALIST_ID";
    public const string achievement_put_down_the_hounds_hard = "ACHIEVEMENT_PUT_DOWN_THE_HOUNDS_HARD_ID";
    public const string achievement_the_immortal_queen = "ACHIEVEMENT_THE_IMMORTAL_QUEEN_ID";
    public const string achievement_the_final_battle_eclipse = "ACHIEVEMENT_THE_FINAL_BATTLE_ECLIPSE_ID";
    public const string achievement_the_priest_of_flame_eclipse = "ACHIEVEMENT_THE_PRIEST_OF_FLAME_ECLIPSE_ID";
    public const string achievement_king_of_the_crows_eclipse = "ACHIEVEMENT_KING_OF_THE_CROWS_ECLIPSE_ID";
    public const string achievement_the_immortal_queen_eclipse = "ACHIEVEMENT_THE_IMMORTAL_QUEEN_ECLIPSE_ID";
    public const string achievement_vaultkeeper_legendary = "ACHIEVEMENT_VAULTKEEPER_LEGENDARY_ID";
    public const string achievement_arena_master = "ACHIEVEMENT_ARENA_MASTER_ID";
    public const string achievement_potions_collector = "ACHIEVEMENT_POTIONS_COLLECTOR_ID";
    /// <summary>
    /// Uses the same joined spelling as wyld_guardianeclipse, so look these up by their exact name.
    /// </summary>
    public const string achievement_wyld_guardianhard = "ACHIEVEMENT_WYLD_GUARDIANHARD_ID";
    public const string achievement_vaultkeeper_very_rare = "ACHIEVEMENT_VAULTKEEPER_VERY_RARE_ID";
    public const string achievement_wings_of_shadow_eclipse = "ACHIEVEMENT_WINGS_OF_SHADOW_ECLIPSE_ID";
    public const string achievement_king_of_the_sewers = "ACHIEVEMENT_KING_OF_THE_SEWERS_ID";
    public const string achievement_the_final_battle = "ACHIEVEMENT_THE_FINAL_BATTLE_ID";
}
