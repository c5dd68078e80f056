/*
 * Declares typed localization keys and the small value types that carry them. Each static field of
 * Loca wraps one string id: the Entry and EntryP fields use their own field names as ids, the
 * EntryV fields add a "_v" suffix, and the two set Icon fields use short ids of their own. The
 * four wrapper structs compare, hash and print only by that id. EntryP<T> also carries, as its
 * type argument, one of the nested enums that names its parameters, and an Entry converts
 * implicitly to EntryP<T> or EntryV. EntryV looks its id up in the private variantCounts table to
 * find how many numbered variants exist, then turns the base id into one numbered id, either at
 * random or while avoiding ids already in use.
 */
using System;
using System.Collections.Generic;

namespace Seltalia.Shared
{
/// <summary>
/// Holds the key catalogue as public static mutable fields. Any code can reassign a field, and
/// every later reader then sees the new id. The fields hold structs, so reading one copies it, and
/// changing the id on that copy leaves the catalogue unchanged.
/// </summary>
public class Loca
{
    /// <summary>
    /// Has no initializer, so it holds default(Icon) with a null id. It therefore equals
    /// Icon.Parse(null), hashes to 0 and prints as null.
    /// </summary>
    public static Icon icon_none;
    /// <summary>
    /// Icon ids are short names, not the field name. icon_skull compares equal to any other Icon
    /// whose id is exactly "skull".
    /// </summary>
    public static Icon icon_skull = new Icon {id = "skull"};
    public static Icon icon_gold = new Icon {id = "gold"};

    /// <summary>
    /// Keys with a leading underscore follow the same rule as the others: the id is the field name
    /// verbatim, underscore included. The lookup compares ids with ordinal, case-sensitive string
    /// equality, so "_audiolocale" and "audiolocale" count as different keys.
    /// </summary>
    public static Entry _audiolocale = new Entry {id = "_audiolocale"};
    public static Entry _format_date = new Entry {id = "_format_date"};
    /// <summary>
    /// The only underscore key that takes parameters. Its type argument Number has the single
    /// member Amount, so exactly one named parameter is declared for it.
    /// </summary>
    public static EntryP<Number> _format_keypad = new EntryP<Number> {id = "_format_keypad"};
    public static Entry _format_multiplicative = new Entry {id = "_format_multiplicative"};
    public static Entry _format_percent = new Entry {id = "_format_percent"};
    public static Entry _format_positive = new Entry {id = "_format_positive"};
    public static Entry _format_seconds = new Entry {id = "_format_seconds"};
    public static Entry _format_time = new Entry {id = "_format_time"};
    /// <summary>
    /// The activity keys are all plain Entry values with no parameter enum attached. Any of them
    /// can still be assigned where an EntryP&lt;T&gt; or EntryV is expected, through the implicit
    /// conversions defined on those structs.
    /// </summary>
    public static Entry activity_alarm = new Entry {id = "activity_alarm"};
    public static Entry activity_angry = new Entry {id = "activity_angry"};
    public static Entry activity_arena_relax = new Entry {id = "activity_arena_relax"};
    public static Entry activity_arena_training = new Entry {id = "activity_arena_training"};
    public static Entry activity_arena_upgrade = new Entry {id = "activity_arena_upgrade"};
    public static Entry activity_armory = new Entry {id = "activity_armory"};
    public static Entry activity_beat_worker = new Entry {id = "activity_beat_worker"};
    public static Entry activity_beer = new Entry {id = "activity_beer"};
    public static Entry activity_brew_beer = new Entry {id = "activity_brew_beer"};
    public static Entry activity_bring_loot = new Entry {id = "activity_bring_loot"};
    public static Entry activity_build_gimmick = new Entry {id = "activity_build_gimmick"};
    public static Entry activity_dead = new Entry {id = "activity_dead"};
    public static Entry activity_dig = new Entry {id = "activity_dig"};
    public static Entry activity_dig_gold = new Entry {id = "activity_dig_gold"};
    public static Entry activity_drag_monster = new Entry {id = "activity_drag_monster"};
    public static Entry activity_drink_beer = new Entry {id = "activity_drink_beer"};
    public static Entry activity_evil_hand = new Entry {id = "activity_evil_hand"};
    public static Entry activity_fight = new Entry {id = "activity_fight"};
    public static Entry activity_flee = new Entry {id = "activity_flee"};
    public static Entry activity_fortify_wall = new Entry {id = "activity_fortify_wall"};
    public static Entry activity_get_worshipped = new Entry {id = "activity_get_worshipped"};
    public static Entry activity_gold = new Entry {id = "activity_gold"};
    public static Entry activity_guardroom = new Entry {id = "activity_guardroom"};
    public static Entry activity_hospital = new Entry {id = "activity_hospital"};
    public static Entry activity_idle = new Entry {id = "activity_idle"};
    public static Entry activity_laboratory = new Entry {id = "activity_laboratory"};
    public static Entry activity_library = new Entry {id = "activity_library"};
    public static Entry activity_payday_mana = new Entry {id = "activity_payday_mana"};
    public static Entry activity_produce_armory = new Entry {id = "activity_produce_armory"};
    public static Entry activity_produce_egg = new Entry {id = "activity_produce_egg"};
    public static Entry activity_produce_motivate = new Entry {id = "activity_produce_motivate"};
    public static Entry activity_produce_pottery = new Entry {id = "activity_produce_pottery"};
    public static Entry activity_produce_torture = new Entry {id = "activity_produce_torture"};
    public static Entry activity_rally = new Entry {id = "activity_rally"};
    public static Entry activity_resting = new Entry {id = "activity_resting"};
    public static Entry activity_resurrect = new Entry {id = "activity_resurrect"};
    public static Entry activity_unknown = new Entry {id = "activity_unknown"};
    public static Entry activity_worker_build_door = new Entry {id = "activity_worker_build_door"};
    public static Entry activity_worker_build_trap = new Entry {id = "activity_worker_build_trap"};
    public static Entry activity_worker_clean_resting = new Entry {id = "activity_worker_clean_resting"};
    public static Entry activity_worker_praise = new Entry {id = "activity_worker_praise"};
    public static Entry activity_workshop = new Entry {id = "activity_workshop"};
    /// <summary>
    /// The buff keys mix plain Entry fields with EntryP&lt;Buff&gt; fields. The type tells a caller
    /// which keys declare the Buff parameter names (Property, Manipulator, Value,
    /// ValueHighPrecision, PercentSign) and which declare none.
    /// </summary>
    public static Entry buff_abstinent = new Entry {id = "buff_abstinent"};
    public static Entry buff_apllied_research = new Entry {id = "buff_apllied_research"};
    public static Entry buff_area = new Entry {id = "buff_area"};
    public static Entry buff_armor = new Entry {id = "buff_armor"};
    public static Entry buff_attack_speed = new Entry {id = "buff_attack_speed"};
    public static Entry buff_attacks_ignore_armor = new Entry {id = "buff_attacks_ignore_armor"};
    public static Entry buff_boredom = new Entry {id = "buff_boredom"};
    public static Entry buff_cooldown = new Entry {id = "buff_cooldown"};
    public static Entry buff_cooldown_seconds = new Entry {id = "buff_cooldown_seconds"};
    public static Entry buff_crit = new Entry {id = "buff_crit"};
    public static Entry buff_damage_factor = new Entry {id = "buff_damage_factor"};
    public static Entry buff_damage_per_second = new Entry {id = "buff_damage_per_second"};
    public static Entry buff_damage_stage2 = new Entry {id = "buff_damage_stage2"};
    public static Entry buff_duration = new Entry {id = "buff_duration"};
    public static Entry buff_energy = new Entry {id = "buff_energy"};
    public static Entry buff_energy_cost = new Entry {id = "buff_energy_cost"};
    public static Entry buff_energy_cost_per_second = new Entry {id = "buff_energy_cost_per_second"};
    public static Entry buff_frugal = new Entry {id = "buff_frugal"};
    /// <summary>
    /// A parametrised buff key. Its parameter names come from the Buff enum, so code that fills it
    /// can refer to them through that enum's members.
    /// </summary>
    public static EntryP<Buff> buff_generic_property_value = new EntryP<Buff> {id = "buff_generic_property_value"};
    public static Entry buff_health = new Entry {id = "buff_health"};
    public static Entry buff_ignore_armor = new Entry {id = "buff_ignore_armor"};
    public static Entry buff_ignore_armor_half = new Entry {id = "buff_ignore_armor_half"};
    /// <summary>
    /// Also typed EntryP&lt;Buff&gt;, like buff_generic_property_value. The buff keys between the
    /// two stay plain Entry.
    /// </summary>
    public static EntryP<Buff> buff_improve_room = new EntryP<Buff> {id = "buff_improve_room"};
    public static Entry buff_invisibility_effect = new Entry {id = "buff_invisibility_effect"};
    public static Entry buff_invulnerability = new Entry {id = "buff_invulnerability"};
    public static Entry buff_knockback = new Entry {id = "buff_knockback"};
    public static Entry buff_mana_cost = new Entry {id = "buff_mana_cost"};
    public static Entry buff_needs_research = new Entry {id = "buff_needs_research"};
    public static Entry buff_range = new Entry {id = "buff_range"};
    public static Entry buff_reduced_damage_ranged = new Entry {id = "buff_reduced_damage_ranged"};
    public static Entry buff_regeneration_rate = new Entry {id = "buff_regeneration_rate"};
    public static Entry buff_resistance_charm = new Entry {id = "buff_resistance_charm"};
    public static Entry buff_salary = new Entry {id = "buff_salary"};
    public static Entry buff_speed_factor = new Entry {id = "buff_speed_factor"};
    public static Entry buff_stage2 = new Entry {id = "buff_stage2"};
    public static Entry buff_summon = new Entry {id = "buff_summon"};
    public static Entry buff_thirst = new Entry {id = "buff_thirst"};
    /// <summary>
    /// buff_timed_property_value is a plain Entry, unlike buff_generic_property_value above. The
    /// two keys therefore declare different parameter sets.
    /// </summary>
    public static Entry buff_timed_property_value = new Entry {id = "buff_timed_property_value"};
    public static Entry buff_viewingdistance = new Entry {id = "buff_viewingdistance"};
    public static Entry buff_work_speed = new Entry {id = "buff_work_speed"};
    /// <summary>
    /// Most buildcost keys are EntryP&lt;Cost&gt;, whose parameters are GoldCost, WorkshopCost,
    /// ArmoryCost, ManaCost, FocusPointsCost and EvilnessCost. Those names are declared by the Cost
    /// enum, not by the key.
    /// </summary>
    public static EntryP<Cost> buildcost_armory_points = new EntryP<Cost> {id = "buildcost_armory_points"};
    public static EntryP<Cost> buildcost_evilness = new EntryP<Cost> {id = "buildcost_evilness"};
    public static EntryP<Cost> buildcost_focus_points = new EntryP<Cost> {id = "buildcost_focus_points"};
    public static EntryP<Cost> buildcost_gold = new EntryP<Cost> {id = "buildcost_gold"};
    public static EntryP<Cost> buildcost_mana = new EntryP<Cost> {id = "buildcost_mana"};
    /// <summary>
    /// buildcost_none is a plain Entry and takes no Cost parameters, unlike its parametrised
    /// neighbours.
    /// </summary>
    public static Entry buildcost_none = new Entry {id = "buildcost_none"};
    public static EntryP<Cost> buildcost_pottery = new EntryP<Cost> {id = "buildcost_pottery"};
    public static EntryP<Cost> buildcost_spidereggs = new EntryP<Cost> {id = "buildcost_spidereggs"};
    /// <summary>
    /// buildcost_used_workshop_points is also plain, even though buildcost_workshop_points below it
    /// is EntryP&lt;Cost&gt;.
    /// </summary>
    public static Entry buildcost_used_workshop_points = new Entry {id = "buildcost_used_workshop_points"};
    public static EntryP<Cost> buildcost_workshop_points = new EntryP<Cost> {id = "buildcost_workshop_points"};
    /// <summary>
    /// The builderror keys are plain Entry values. The one exception is builderror_needs_room,
    /// which is typed with the Gimmick parameter enum.
    /// </summary>
    public static Entry builderror_can_not_fill = new Entry {id = "builderror_can_not_fill"};
    public static Entry builderror_dependency_not_met = new Entry {id = "builderror_dependency_not_met"};
    public static Entry builderror_focus_points_maxed = new Entry {id = "builderror_focus_points_maxed"};
    public static Entry builderror_maxed = new Entry {id = "builderror_maxed"};
    public static Entry builderror_must_not_in_room = new Entry {id = "builderror_must_not_in_room"};
    public static Entry builderror_needs_alchemylab_interaction = new Entry {id = "builderror_needs_alchemylab_interaction"};
    public static Entry builderror_needs_armory_interaction = new Entry {id = "builderror_needs_armory_interaction"};
    public static Entry builderror_needs_corridor = new Entry {id = "builderror_needs_corridor"};
    public static Entry builderror_needs_hellforge_interaction = new Entry {id = "builderror_needs_hellforge_interaction"};
    public static Entry builderror_needs_laboratory_interaction = new Entry {id = "builderror_needs_laboratory_interaction"};
    public static Entry builderror_needs_library_interaction = new Entry {id = "builderror_needs_library_interaction"};
    public static Entry builderror_needs_manatomb_interaction = new Entry {id = "builderror_needs_manatomb_interaction"};
    public static Entry builderror_needs_research_gimmick = new Entry {id = "builderror_needs_research_gimmick"};
    /// <summary>
    /// Parametrised with Gimmick rather than Cost. Gimmick repeats four of Cost's member names and
    /// adds RoomType, but the two enums are distinct types, so an EntryP&lt;Cost&gt; and an
    /// EntryP&lt;Gimmick&gt; never compare equal, even when their ids match.
    /// </summary>
    public static EntryP<Gimmick> builderror_needs_room = new EntryP<Gimmick> {id = "builderror_needs_room"};
    public static Entry builderror_needs_shadowchamber_interaction = new Entry {id = "builderror_needs_shadowchamber_interaction"};
    public static Entry builderror_needs_spiderlair_interaction = new Entry {id = "builderror_needs_spiderlair_interaction"};
    public static Entry builderror_needs_workshop_interaction = new Entry {id = "builderror_needs_workshop_interaction"};
    public static Entry builderror_no_mana_crystal = new Entry {id = "builderror_no_mana_crystal"};
    public static Entry builderror_not_enough_evilness = new Entry {id = "builderror_not_enough_evilness"};
    public static Entry builderror_not_enough_focus_points = new Entry {id = "builderror_not_enough_focus_points"};
    public static Entry builderror_position_blocked = new Entry {id = "builderror_position_blocked"};
    public static Entry builderror_room_forbidden = new Entry {id = "builderror_room_forbidden"};
    public static Entry builderror_room_not_owned = new Entry {id = "builderror_room_not_owned"};
    public static Entry builderror_room_too_small = new Entry {id = "builderror_room_too_small"};
    public static Entry builderror_too_many_creatures = new Entry {id = "builderror_too_many_creatures"};
    /// <summary>
    /// The casterror keys are all plain Entry fields, with ids that repeat their field names.
    /// </summary>
    public static Entry casterror_invalid_target = new Entry {id = "casterror_invalid_target"};
    public static Entry casterror_invalid_time = new Entry {id = "casterror_invalid_time"};
    public static Entry casterror_no_target_found = new Entry {id = "casterror_no_target_found"};
    public static Entry casterror_not_enough_energy = new Entry {id = "casterror_not_enough_energy"};
    public static Entry casterror_not_enough_health = new Entry {id = "casterror_not_enough_health"};
    public static Entry casterror_not_enough_mana = new Entry {id = "casterror_not_enough_mana"};
    public static Entry casterror_not_learned = new Entry {id = "casterror_not_learned"};
    public static Entry casterror_on_cooldown = new Entry {id = "casterror_on_cooldown"};
    public static Entry casterror_only_home_region = new Entry {id = "casterror_only_home_region"};
    public static Entry casterror_only_owned_area = new Entry {id = "casterror_only_owned_area"};
    public static Entry casterror_out_of_range = new Entry {id = "casterror_out_of_range"};
    public static Entry casterror_prevented = new Entry {id = "casterror_prevented"};
    public static Entry casterror_target_not_reachable = new Entry {id = "casterror_target_not_reachable"};
    public static Entry casterror_target_too_close = new Entry {id = "casterror_target_too_close"};
    public static Entry casterror_too_many_summons = new Entry {id = "casterror_too_many_summons"};
    /// <summary>
    /// The trailing digit here is part of a plain Entry id. Entry never consults variantCounts, so
    /// the key is used exactly as written.
    /// </summary>
    public static Entry disabled_portal_message_1 = new Entry {id = "disabled_portal_message_1"};
    /// <summary>
    /// These three numbered dialogue keys are separate plain Entry fields. Picking one of them is
    /// up to the caller, unlike the EntryV keys that follow, where EntryV.Fixed or GetFixed appends
    /// the number.
    /// </summary>
    public static Entry dlg_general_attackthroneroom1 = new Entry {id = "dlg_general_attackthroneroom1"};
    public static Entry dlg_general_attackthroneroom2 = new Entry {id = "dlg_general_attackthroneroom2"};
    public static Entry dlg_general_attackthroneroom3 = new Entry {id = "dlg_general_attackthroneroom3"};
    /** variants: 3 */
    public static EntryV dlg_general_demon_unitspawned = new EntryV {id = "dlg_general_demon_unitspawned_v"};
    /// <summary>
    /// Another run of separately numbered plain Entry keys. If one is converted to EntryV, its id
    /// such as "dlg_general_heroesentereddungeon2" is not a variantCounts key, so Count is 0 and
    /// IsFixed is true.
    /// </summary>
    public static Entry dlg_general_heroesentereddungeon1 = new Entry {id = "dlg_general_heroesentereddungeon1"};
    public static Entry dlg_general_heroesentereddungeon2 = new Entry {id = "dlg_general_heroesentereddungeon2"};
    public static Entry dlg_general_heroesentereddungeon3 = new Entry {id = "dlg_general_heroesentereddungeon3"};
    /** variants: 3 */
    public static EntryV dlg_general_horde_unitspawned = new EntryV {id = "dlg_general_horde_unitspawned_v"};
    /// <summary>
    /// Two numbered plain Entry keys. Neither is backed by variantCounts.
    /// </summary>
    public static Entry dlg_general_payday1 = new Entry {id = "dlg_general_payday1"};
    public static Entry dlg_general_payday2 = new Entry {id = "dlg_general_payday2"};
    /** variants: 3 */
    public static EntryV dlg_general_undead_unitspawned = new EntryV {id = "dlg_general_undead_unitspawned_v"};
    /// <summary>
    /// The error keys are plain except error_unit_spawn_on_cooldown, which is typed with UnitInfo.
    /// </summary>
    public static Entry error_demo_guardroom_full = new Entry {id = "error_demo_guardroom_full"};
    public static Entry error_guardroom_full = new Entry {id = "error_guardroom_full"};
    public static Entry error_max_level_reached = new Entry {id = "error_max_level_reached"};
    public static Entry error_no_empty_evil_shrine = new Entry {id = "error_no_empty_evil_shrine"};
    public static Entry error_pentagram_already_active = new Entry {id = "error_pentagram_already_active"};
    public static Entry error_pentagram_not_active = new Entry {id = "error_pentagram_not_active"};
    public static Entry error_unit_spawn_global_cooldown = new Entry {id = "error_unit_spawn_global_cooldown"};
    /// <summary>
    /// Typed EntryP&lt;UnitInfo&gt;, whose only declared parameter name is RespawnCooldown.
    /// </summary>
    public static EntryP<UnitInfo> error_unit_spawn_on_cooldown = new EntryP<UnitInfo> {id = "error_unit_spawn_on_cooldown"};
    public static Entry error_upgrade_max_tier_reached = new Entry {id = "error_upgrade_max_tier_reached"};
    public static Entry error_upgrade_tier_reached = new Entry {id = "error_upgrade_tier_reached"};
    /// <summary>
    /// The event keys are all plain Entry values.
    /// </summary>
    public static Entry event_creature_died = new Entry {id = "event_creature_died"};
    public static Entry event_creature_got_angry = new Entry {id = "event_creature_got_angry"};
    public static Entry event_creatures_are_thirsty = new Entry {id = "event_creatures_are_thirsty"};
    public static Entry event_enemy_player_entered = new Entry {id = "event_enemy_player_entered"};
    public static Entry event_heroes_entered = new Entry {id = "event_heroes_entered"};
    public static Entry event_payday = new Entry {id = "event_payday"};
    public static Entry event_room_discovered = new Entry {id = "event_room_discovered"};
    public static Entry event_trap_cant_be_fixed = new Entry {id = "event_trap_cant_be_fixed"};
    /// <summary>
    /// Two plain Entry keys whose ids match their field names.
    /// </summary>
    public static Entry evilhand_text_fire = new Entry {id = "evilhand_text_fire"};
    public static Entry evilhand_text_hire = new Entry {id = "evilhand_text_hire"};
    /// <summary>
    /// The floating keys are mostly EntryP&lt;FloatingNumber&gt;. FloatingNumber must satisfy
    /// EntryP's struct and IConvertible constraint to compile as a type argument.
    /// </summary>
    public static EntryP<FloatingNumber> floating_combat_level = new EntryP<FloatingNumber> {id = "floating_combat_level"};
    public static EntryP<FloatingNumber> floating_evilness = new EntryP<FloatingNumber> {id = "floating_evilness"};
    public static EntryP<FloatingNumber> floating_gold = new EntryP<FloatingNumber> {id = "floating_gold"};
    public static EntryP<FloatingNumber> floating_health = new EntryP<FloatingNumber> {id = "floating_health"};
    /// <summary>
    /// floating_immune is the only plain Entry in the floating group, so it declares no
    /// FloatingNumber parameters.
    /// </summary>
    public static Entry floating_immune = new Entry {id = "floating_immune"};
    public static EntryP<FloatingNumber> floating_mana = new EntryP<FloatingNumber> {id = "floating_mana"};
    public static EntryP<FloatingNumber> floating_production_level = new EntryP<FloatingNumber> {id = "floating_production_level"};
    public static EntryP<FloatingNumber> floating_workshop_points = new EntryP<FloatingNumber> {id = "floating_workshop_points"};
    public static EntryP<FloatingNumber> floating_xp = new EntryP<FloatingNumber> {id = "floating_xp"};
    /// <summary>
    /// The game mode keys are plain Entry values.
    /// </summary>
    public static Entry game_mode_deathmatch = new Entry {id = "game_mode_deathmatch"};
    public static Entry game_mode_domination = new Entry {id = "game_mode_domination"};
    public static Entry game_mode_king_of_the_hill = new Entry {id = "game_mode_king_of_the_hill"};
    public static Entry game_mode_teamdeathmatch = new Entry {id = "game_mode_teamdeathmatch"};
    public static Entry game_mode_teamdomination = new Entry {id = "game_mode_teamdomination"};
    /// <summary>
    /// A single plain Entry key.
    /// </summary>
    public static Entry internal_error = new Entry {id = "internal_error"};
    /// <summary>
    /// The map keys are plain Entry values, with ids that repeat their field names.
    /// </summary>
    public static Entry map_dead_regionname_castlebasement = new Entry {id = "map_dead_regionname_castlebasement"};
    public static Entry map_dead_regionname_necrocave = new Entry {id = "map_dead_regionname_necrocave"};
    public static Entry map_dead_regionname_outside = new Entry {id = "map_dead_regionname_outside"};
    public static Entry map_dead_regionname_p1dungeon = new Entry {id = "map_dead_regionname_p1dungeon"};
    public static Entry map_dead_regionname_tunnel = new Entry {id = "map_dead_regionname_tunnel"};
    public static Entry map_sand02_desc = new Entry {id = "map_sand02_desc"};
    public static Entry map_sand02_title = new Entry {id = "map_sand02_title"};
    public static Entry map_sand_morningwood_desc = new Entry {id = "map_sand_morningwood_desc"};
    public static Entry map_sand_morningwood_title = new Entry {id = "map_sand_morningwood_title"};
    /// <summary>
    /// The first of three menu keys. Only menu_hotkey among them is parametrised.
    /// </summary>
    public static Entry menu_back_to_parent_title = new Entry {id = "menu_back_to_parent_title"};
    /// <summary>
    /// Typed with the Hotkey enum, whose single member is also named Hotkey.
    /// </summary>
    public static EntryP<Hotkey> menu_hotkey = new EntryP<Hotkey> {id = "menu_hotkey"};
    public static Entry menu_room_throneroom_title = new Entry {id = "menu_room_throneroom_title"};
    /// <summary>
    /// The name keys here are plain Entry fields. The randomised name keys are the EntryV fields at
    /// the end of the catalogue.
    /// </summary>
    public static Entry name_jagdunfall_goblinchief = new Entry {id = "name_jagdunfall_goblinchief"};
    public static Entry name_jagdunfall_king = new Entry {id = "name_jagdunfall_king"};
    public static Entry name_unknown = new Entry {id = "name_unknown"};
    /// <summary>
    /// The not_enough keys are plain Entry values.
    /// </summary>
    public static Entry not_enough_dungeonlevel = new Entry {id = "not_enough_dungeonlevel"};
    public static Entry not_enough_gold = new Entry {id = "not_enough_gold"};
    public static Entry not_enough_mana = new Entry {id = "not_enough_mana"};
    public static Entry not_enough_pottery = new Entry {id = "not_enough_pottery"};
    public static Entry not_enough_spidereggs = new Entry {id = "not_enough_spidereggs"};
    public static Entry not_enough_workshop_points = new Entry {id = "not_enough_workshop_points"};
    /// <summary>
    /// A single plain Entry key.
    /// </summary>
    public static Entry quip_fire = new Entry {id = "quip_fire"};
    /// <summary>
    /// The region keys are plain Entry values except region_mp_dungeon.
    /// </summary>
    public static Entry region_banish_outside = new Entry {id = "region_banish_outside"};
    public static Entry region_crystal_dungeon = new Entry {id = "region_crystal_dungeon"};
    public static Entry region_crystal_outside = new Entry {id = "region_crystal_outside"};
    public static Entry region_destruction_outside = new Entry {id = "region_destruction_outside"};
    public static Entry region_dungeon = new Entry {id = "region_dungeon"};
    public static Entry region_fall_dungeon = new Entry {id = "region_fall_dungeon"};
    public static Entry region_fall_outside = new Entry {id = "region_fall_outside"};
    public static Entry region_hope_dungeon = new Entry {id = "region_hope_dungeon"};
    public static Entry region_hope_outside = new Entry {id = "region_hope_outside"};
    public static Entry region_jagdunfall_cave2 = new Entry {id = "region_jagdunfall_cave2"};
    public static Entry region_jagdunfall_clancave = new Entry {id = "region_jagdunfall_clancave"};
    public static Entry region_jagdunfall_outside = new Entry {id = "region_jagdunfall_outside"};
    public static Entry region_jagdunfall_p1dungeon = new Entry {id = "region_jagdunfall_p1dungeon"};
    /// <summary>
    /// Typed EntryP&lt;Player&gt;, whose only declared parameter is PlayerName.
    /// </summary>
    public static EntryP<Player> region_mp_dungeon = new EntryP<Player> {id = "region_mp_dungeon"};
    public static Entry region_multi200_neutraldungeon = new Entry {id = "region_multi200_neutraldungeon"};
    public static Entry region_multi200_outside = new Entry {id = "region_multi200_outside"};
    public static Entry region_multi200_p1dungeon = new Entry {id = "region_multi200_p1dungeon"};
    public static Entry region_multi200_p2dungeon = new Entry {id = "region_multi200_p2dungeon"};
    public static Entry region_naga_outside = new Entry {id = "region_naga_outside"};
    public static Entry region_occupy_cave = new Entry {id = "region_occupy_cave"};
    public static Entry region_occupy_outside = new Entry {id = "region_occupy_outside"};
    public static Entry region_puppet_mage_cave = new Entry {id = "region_puppet_mage_cave"};
    public static Entry region_puppet_outside = new Entry {id = "region_puppet_outside"};
    public static Entry region_puppet_troll_cave = new Entry {id = "region_puppet_troll_cave"};
    public static Entry region_resurrection_dungeon = new Entry {id = "region_resurrection_dungeon"};
    public static Entry region_resurrection_outside = new Entry {id = "region_resurrection_outside"};
    public static Entry region_rise_dungeon = new Entry {id = "region_rise_dungeon"};
    public static Entry region_rise_outside = new Entry {id = "region_rise_outside"};
    public static Entry region_ritual_dungeon = new Entry {id = "region_ritual_dungeon"};
    public static Entry region_ritual_dungeon_demon = new Entry {id = "region_ritual_dungeon_demon"};
    public static Entry region_ritual_dungeon_horde = new Entry {id = "region_ritual_dungeon_horde"};
    public static Entry region_ritual_outside = new Entry {id = "region_ritual_outside"};
    public static Entry region_salvation_demon_dungeon = new Entry {id = "region_salvation_demon_dungeon"};
    public static Entry region_salvation_dungeon = new Entry {id = "region_salvation_dungeon"};
    public static Entry region_salvation_outside = new Entry {id = "region_salvation_outside"};
    public static Entry region_siege_outside = new Entry {id = "region_siege_outside"};
    public static Entry region_summoning_dungeon = new Entry {id = "region_summoning_dungeon"};
    public static Entry region_summoning_outside = new Entry {id = "region_summoning_outside"};
    public static Entry region_wedding_dungeon = new Entry {id = "region_wedding_dungeon"};
    public static Entry region_wedding_outside = new Entry {id = "region_wedding_outside"};
    /// <summary>
    /// Three research keys surround a parametrised one. Only research_dependency_not_met declares
    /// the Research parameter enum.
    /// </summary>
    public static Entry research_already_done = new Entry {id = "research_already_done"};
    /// <summary>
    /// Its parameter set is the Research enum, with the single member ResearchName.
    /// </summary>
    public static EntryP<Research> research_dependency_not_met = new EntryP<Research> {id = "research_dependency_not_met"};
    public static Entry research_not_available = new Entry {id = "research_not_available"};
    public static Entry research_progress = new Entry {id = "research_progress"};
    /// <summary>
    /// The resource keys are plain Entry values.
    /// </summary>
    public static Entry resource_beer = new Entry {id = "resource_beer"};
    public static Entry resource_gold = new Entry {id = "resource_gold"};
    public static Entry resource_mana = new Entry {id = "resource_mana"};
    public static Entry resource_toolbox = new Entry {id = "resource_toolbox"};
    /// <summary>
    /// roman_1 through roman_10 are ten independent plain Entry fields. No table maps a number to
    /// one of them, so a caller has to select the field itself.
    /// </summary>
    public static Entry roman_1 = new Entry {id = "roman_1"};
    public static Entry roman_2 = new Entry {id = "roman_2"};
    public static Entry roman_3 = new Entry {id = "roman_3"};
    public static Entry roman_4 = new Entry {id = "roman_4"};
    public static Entry roman_5 = new Entry {id = "roman_5"};
    public static Entry roman_6 = new Entry {id = "roman_6"};
    public static Entry roman_7 = new Entry {id = "roman_7"};
    public static Entry roman_8 = new Entry {id = "roman_8"};
    public static Entry roman_9 = new Entry {id = "roman_9"};
    public static Entry roman_10 = new Entry {id = "roman_10"};
    /// <summary>
    /// Shares the Research parameter set with research_dependency_not_met.
    /// </summary>
    public static EntryP<Research> start_research = new EntryP<Research> {id = "start_research"};
    /// <summary>
    /// Typed with MissionGoal, which declares Countdown, AchievedCount and RequiredCount.
    /// </summary>
    public static EntryP<MissionGoal> test_mission_goal_params = new EntryP<MissionGoal> {id = "test_mission_goal_params"};
    /// <summary>
    /// A single plain Entry key.
    /// </summary>
    public static Entry throne_room_all_creatures_off_cooldown = new Entry {id = "throne_room_all_creatures_off_cooldown"};
    /// <summary>
    /// The type keys are all plain Entry values, with ids equal to their field names.
    /// </summary>
    public static Entry type_arena = new Entry {id = "type_arena"};
    public static Entry type_armory = new Entry {id = "type_armory"};
    public static Entry type_bratling = new Entry {id = "type_bratling"};
    public static Entry type_brewery = new Entry {id = "type_brewery"};
    public static Entry type_crystalchamber = new Entry {id = "type_crystalchamber"};
    public static Entry type_demo_abysmal = new Entry {id = "type_demo_abysmal"};
    public static Entry type_demo_broodqueen = new Entry {id = "type_demo_broodqueen"};
    public static Entry type_demo_chaosweaver = new Entry {id = "type_demo_chaosweaver"};
    public static Entry type_demo_conjurationchamber = new Entry {id = "type_demo_conjurationchamber"};
    public static Entry type_demo_darkempress = new Entry {id = "type_demo_darkempress"};
    public static Entry type_demo_gargoyle = new Entry {id = "type_demo_gargoyle"};
    public static Entry type_demo_guardroom = new Entry {id = "type_demo_guardroom"};
    public static Entry type_demo_hallofadmiration = new Entry {id = "type_demo_hallofadmiration"};
    public static Entry type_demo_hellforge = new Entry {id = "type_demo_hellforge"};
    public static Entry type_demo_infernal = new Entry {id = "type_demo_infernal"};
    public static Entry type_demo_infested = new Entry {id = "type_demo_infested"};
    public static Entry type_demo_mindflayer = new Entry {id = "type_demo_mindflayer"};
    public static Entry type_demo_mistress = new Entry {id = "type_demo_mistress"};
    public static Entry type_demo_pitfiend = new Entry {id = "type_demo_pitfiend"};
    public static Entry type_demo_servant = new Entry {id = "type_demo_servant"};
    public static Entry type_demo_shadowchamber = new Entry {id = "type_demo_shadowchamber"};
    public static Entry type_demo_shadowlurker = new Entry {id = "type_demo_shadowlurker"};
    public static Entry type_demo_spiderlair = new Entry {id = "type_demo_spiderlair"};
    public static Entry type_demo_succubus = new Entry {id = "type_demo_succubus"};
    public static Entry type_demo_throneroom = new Entry {id = "type_demo_throneroom"};
    public static Entry type_demo_torturechamber = new Entry {id = "type_demo_torturechamber"};
    public static Entry type_dungeonlord = new Entry {id = "type_dungeonlord"};
    public static Entry type_goblin = new Entry {id = "type_goblin"};
    public static Entry type_goblinassassin = new Entry {id = "type_goblinassassin"};
    public static Entry type_goblinengineer = new Entry {id = "type_goblinengineer"};
    public static Entry type_guardroom = new Entry {id = "type_guardroom"};
    public static Entry type_hospital = new Entry {id = "type_hospital"};
    public static Entry type_naga = new Entry {id = "type_naga"};
    public static Entry type_naga_artefact = new Entry {id = "type_naga_artefact"};
    public static Entry type_nagamedusa = new Entry {id = "type_nagamedusa"};
    public static Entry type_nagaqueen = new Entry {id = "type_nagaqueen"};
    public static Entry type_orc = new Entry {id = "type_orc"};
    public static Entry type_orcchieftain = new Entry {id = "type_orcchieftain"};
    public static Entry type_orcironhide = new Entry {id = "type_orcironhide"};
    public static Entry type_shadowlurker = new Entry {id = "type_shadowlurker"};
    public static Entry type_throneroom = new Entry {id = "type_throneroom"};
    public static Entry type_treasury = new Entry {id = "type_treasury"};
    public static Entry type_troll = new Entry {id = "type_troll"};
    public static Entry type_trolljuggernaut = new Entry {id = "type_trolljuggernaut"};
    public static Entry type_trollrockthrower = new Entry {id = "type_trollrockthrower"};
    public static Entry type_workshop = new Entry {id = "type_workshop"};
    /// <summary>
    /// Typed with DamageAspect, whose only member is Aspect. The following ..._title key is plain.
    /// </summary>
    public static EntryP<DamageAspect> ui_damageaspect_goodagainst = new EntryP<DamageAspect> {id = "ui_damageaspect_goodagainst"};
    public static Entry ui_damageaspect_ignorearmorpercent_title = new Entry {id = "ui_damageaspect_ignorearmorpercent_title"};
    /// <summary>
    /// The ui_event keys come in desc/title pairs, but the two halves of a pair do not always share
    /// a type. For example, new_tutorial_available has a plain desc and a parametrised title, while
    /// payday has a parametrised desc and a plain title. Check each field's own type before passing
    /// parameters.
    /// </summary>
    public static Entry ui_event_camera_event_desc = new Entry {id = "ui_event_camera_event_desc"};
    public static Entry ui_event_camera_event_title = new Entry {id = "ui_event_camera_event_title"};
    /// <summary>
    /// These four Notification-typed keys (creature_lost and creature_thirsty) draw their parameter
    /// names from GoldCost, TargetName, TutorialName and ResearchName.
    /// </summary>
    public static EntryP<Notification> ui_event_creature_lost_desc = new EntryP<Notification> {id = "ui_event_creature_lost_desc"};
    public static EntryP<Notification> ui_event_creature_lost_title = new EntryP<Notification> {id = "ui_event_creature_lost_title"};
    public static EntryP<Notification> ui_event_creature_thirsty_desc = new EntryP<Notification> {id = "ui_event_creature_thirsty_desc"};
    public static EntryP<Notification> ui_event_creature_thirsty_title = new EntryP<Notification> {id = "ui_event_creature_thirsty_title"};
    public static Entry ui_event_dungeon_heart_attacked_desc = new Entry {id = "ui_event_dungeon_heart_attacked_desc"};
    public static Entry ui_event_dungeon_heart_attacked_title = new Entry {id = "ui_event_dungeon_heart_attacked_title"};
    public static Entry ui_event_enemy_dungeonlevel_desc = new Entry {id = "ui_event_enemy_dungeonlevel_desc"};
    public static Entry ui_event_enemy_dungeonlevel_title = new Entry {id = "ui_event_enemy_dungeonlevel_title"};
    public static Entry ui_event_heroes_entered_dungeon_desc = new Entry {id = "ui_event_heroes_entered_dungeon_desc"};
    public static Entry ui_event_heroes_entered_dungeon_title = new Entry {id = "ui_event_heroes_entered_dungeon_title"};
    public static Entry ui_event_new_area_discovered_desc = new Entry {id = "ui_event_new_area_discovered_desc"};
    public static Entry ui_event_new_area_discovered_title = new Entry {id = "ui_event_new_area_discovered_title"};
    public static Entry ui_event_new_dungeonlevel_available_desc = new Entry {id = "ui_event_new_dungeonlevel_available_desc"};
    public static Entry ui_event_new_dungeonlevel_available_title = new Entry {id = "ui_event_new_dungeonlevel_available_title"};
    public static Entry ui_event_new_tutorial_available_desc = new Entry {id = "ui_event_new_tutorial_available_desc"};
    /// <summary>
    /// Only the title of this pair is EntryP&lt;Notification&gt;. The desc above it is plain.
    /// </summary>
    public static EntryP<Notification> ui_event_new_tutorial_available_title = new EntryP<Notification> {id = "ui_event_new_tutorial_available_title"};
    /// <summary>
    /// Here it is the reverse: the desc is EntryP&lt;Notification&gt; and the title below it is
    /// plain.
    /// </summary>
    public static EntryP<Notification> ui_event_payday_desc = new EntryP<Notification> {id = "ui_event_payday_desc"};
    public static Entry ui_event_payday_title = new Entry {id = "ui_event_payday_title"};
    public static Entry ui_event_quest_finished_desc = new Entry {id = "ui_event_quest_finished_desc"};
    public static Entry ui_event_quest_finished_title = new Entry {id = "ui_event_quest_finished_title"};
    /// <summary>
    /// The ids keep the field names' spelling, so a lookup must use
    /// "ui_event_reasearch_finished_desc" exactly as written. Only the title of this pair is
    /// parametrised.
    /// </summary>
    public static Entry ui_event_reasearch_finished_desc = new Entry {id = "ui_event_reasearch_finished_desc"};
    public static EntryP<Notification> ui_event_reasearch_finished_title = new EntryP<Notification> {id = "ui_event_reasearch_finished_title"};
    public static Entry ui_event_richgold_exhausted_desc = new Entry {id = "ui_event_richgold_exhausted_desc"};
    public static Entry ui_event_richgold_exhausted_title = new Entry {id = "ui_event_richgold_exhausted_title"};
    public static Entry ui_event_sector_attacked_desc = new Entry {id = "ui_event_sector_attacked_desc"};
    public static Entry ui_event_sector_attacked_title = new Entry {id = "ui_event_sector_attacked_title"};
    public static Entry ui_event_sector_lost_desc = new Entry {id = "ui_event_sector_lost_desc"};
    public static Entry ui_event_sector_lost_title = new Entry {id = "ui_event_sector_lost_title"};
    /// <summary>
    /// Both halves of the strike pair are EntryP&lt;Notification&gt;.
    /// </summary>
    public static EntryP<Notification> ui_event_strike_desc = new EntryP<Notification> {id = "ui_event_strike_desc"};
    public static EntryP<Notification> ui_event_strike_title = new EntryP<Notification> {id = "ui_event_strike_title"};
    public static Entry ui_event_trap_exhausted_desc = new Entry {id = "ui_event_trap_exhausted_desc"};
    public static Entry ui_event_trap_exhausted_title = new Entry {id = "ui_event_trap_exhausted_title"};
    /// <summary>
    /// The faction keys are plain Entry values.
    /// </summary>
    public static Entry ui_faction_demon = new Entry {id = "ui_faction_demon"};
    public static Entry ui_faction_horde = new Entry {id = "ui_faction_horde"};
    public static Entry ui_faction_undead = new Entry {id = "ui_faction_undead"};
    /// <summary>
    /// Two plain Entry keys.
    /// </summary>
    public static Entry ui_gameover_defeat = new Entry {id = "ui_gameover_defeat"};
    public static Entry ui_gameover_victory = new Entry {id = "ui_gameover_victory"};
    /// <summary>
    /// The ui_menu keys are mostly plain Entry values. The parametrised exceptions are
    /// chat_private, chat_team, client_disconnected, log_entry and the autosave value key.
    /// </summary>
    public static Entry ui_menu_apply = new Entry {id = "ui_menu_apply"};
    public static Entry ui_menu_autosave = new Entry {id = "ui_menu_autosave"};
    public static Entry ui_menu_available_dlcs = new Entry {id = "ui_menu_available_dlcs"};
    public static Entry ui_menu_back = new Entry {id = "ui_menu_back"};
    public static Entry ui_menu_campaign = new Entry {id = "ui_menu_campaign"};
    public static Entry ui_menu_campaign_agameofwinter = new Entry {id = "ui_menu_campaign_agameofwinter"};
    public static Entry ui_menu_cancel = new Entry {id = "ui_menu_cancel"};
    public static Entry ui_menu_changegame_warning = new Entry {id = "ui_menu_changegame_warning"};
    public static Entry ui_menu_chat = new Entry {id = "ui_menu_chat"};
    public static Entry ui_menu_chat_help = new Entry {id = "ui_menu_chat_help"};
    public static Entry ui_menu_chat_player_id_not_found = new Entry {id = "ui_menu_chat_player_id_not_found"};
    public static Entry ui_menu_chat_player_or_command_not_found = new Entry {id = "ui_menu_chat_player_or_command_not_found"};
    /// <summary>
    /// Typed EntryP&lt;Player&gt;, with PlayerName as its declared parameter. ui_menu_chat_team
    /// below uses the same type.
    /// </summary>
    public static EntryP<Player> ui_menu_chat_private = new EntryP<Player> {id = "ui_menu_chat_private"};
    public static Entry ui_menu_chat_say = new Entry {id = "ui_menu_chat_say"};
    public static EntryP<Player> ui_menu_chat_team = new EntryP<Player> {id = "ui_menu_chat_team"};
    public static Entry ui_menu_chat_teamsay = new Entry {id = "ui_menu_chat_teamsay"};
    /// <summary>
    /// Also EntryP&lt;Player&gt;. Its parameter set is the same as the chat keys'.
    /// </summary>
    public static EntryP<Player> ui_menu_client_disconnected = new EntryP<Player> {id = "ui_menu_client_disconnected"};
    public static Entry ui_menu_continue = new Entry {id = "ui_menu_continue"};
    public static Entry ui_menu_create = new Entry {id = "ui_menu_create"};
    public static Entry ui_menu_credits = new Entry {id = "ui_menu_credits"};
    public static Entry ui_menu_custom = new Entry {id = "ui_menu_custom"};
    public static Entry ui_menu_default_playername = new Entry {id = "ui_menu_default_playername"};
    public static Entry ui_menu_delete = new Entry {id = "ui_menu_delete"};
    public static Entry ui_menu_delete_savegame_confirm = new Entry {id = "ui_menu_delete_savegame_confirm"};
    public static Entry ui_menu_dialog_dlc_purchase_canceled = new Entry {id = "ui_menu_dialog_dlc_purchase_canceled"};
    public static Entry ui_menu_dialog_dlc_purchase_failed = new Entry {id = "ui_menu_dialog_dlc_purchase_failed"};
    public static Entry ui_menu_dialog_dlc_purchase_successful = new Entry {id = "ui_menu_dialog_dlc_purchase_successful"};
    public static Entry ui_menu_dialog_dlc_restore_failed = new Entry {id = "ui_menu_dialog_dlc_restore_failed"};
    public static Entry ui_menu_dialog_dlc_retrieve_list_failed = new Entry {id = "ui_menu_dialog_dlc_retrieve_list_failed"};
    public static Entry ui_menu_difficulty_hard = new Entry {id = "ui_menu_difficulty_hard"};
    public static Entry ui_menu_difficulty_impossible = new Entry {id = "ui_menu_difficulty_impossible"};
    public static Entry ui_menu_difficulty_veryhard = new Entry {id = "ui_menu_difficulty_veryhard"};
    public static Entry ui_menu_discard = new Entry {id = "ui_menu_discard"};
    public static Entry ui_menu_dlc_achanceofdragons_desc = new Entry {id = "ui_menu_dlc_achanceofdragons_desc"};
    public static Entry ui_menu_dlc_achanceofdragons_title = new Entry {id = "ui_menu_dlc_achanceofdragons_title"};
    public static Entry ui_menu_dlc_agameofwinter_desc = new Entry {id = "ui_menu_dlc_agameofwinter_desc"};
    public static Entry ui_menu_dlc_agameofwinter_title = new Entry {id = "ui_menu_dlc_agameofwinter_title"};
    public static Entry ui_menu_dlc_asongofsandandfire_desc = new Entry {id = "ui_menu_dlc_asongofsandandfire_desc"};
    public static Entry ui_menu_dlc_asongofsandandfire_title = new Entry {id = "ui_menu_dlc_asongofsandandfire_title"};
    public static Entry ui_menu_dlc_store = new Entry {id = "ui_menu_dlc_store"};
    public static Entry ui_menu_enter_session_id = new Entry {id = "ui_menu_enter_session_id"};
    public static Entry ui_menu_faction_selection = new Entry {id = "ui_menu_faction_selection"};
    public static Entry ui_menu_high = new Entry {id = "ui_menu_high"};
    public static Entry ui_menu_host_game = new Entry {id = "ui_menu_host_game"};
    public static Entry ui_menu_internet = new Entry {id = "ui_menu_internet"};
    public static Entry ui_menu_join_session = new Entry {id = "ui_menu_join_session"};
    public static Entry ui_menu_joining_session = new Entry {id = "ui_menu_joining_session"};
    public static Entry ui_menu_lan = new Entry {id = "ui_menu_lan"};
    public static Entry ui_menu_load = new Entry {id = "ui_menu_load"};
    public static Entry ui_menu_load_game = new Entry {id = "ui_menu_load_game"};
    public static Entry ui_menu_load_savegame_confirm = new Entry {id = "ui_menu_load_savegame_confirm"};
    /// <summary>
    /// Typed with DialogLogEntry, which declares the parameter names Voice and Text.
    /// </summary>
    public static EntryP<DialogLogEntry> ui_menu_log_entry = new EntryP<DialogLogEntry> {id = "ui_menu_log_entry"};
    public static Entry ui_menu_log_no_entries = new Entry {id = "ui_menu_log_no_entries"};
    public static Entry ui_menu_low = new Entry {id = "ui_menu_low"};
    public static Entry ui_menu_main_menu = new Entry {id = "ui_menu_main_menu"};
    public static Entry ui_menu_main_menu_confirm = new Entry {id = "ui_menu_main_menu_confirm"};
    public static Entry ui_menu_map_info_player_count = new Entry {id = "ui_menu_map_info_player_count"};
    public static Entry ui_menu_map_info_sector_count = new Entry {id = "ui_menu_map_info_sector_count"};
    public static Entry ui_menu_map_info_size = new Entry {id = "ui_menu_map_info_size"};
    public static Entry ui_menu_map_selection = new Entry {id = "ui_menu_map_selection"};
    public static Entry ui_menu_map_settings = new Entry {id = "ui_menu_map_settings"};
    public static Entry ui_menu_map_settings_difficulty = new Entry {id = "ui_menu_map_settings_difficulty"};
    public static Entry ui_menu_map_settings_dungeonlevel = new Entry {id = "ui_menu_map_settings_dungeonlevel"};
    public static Entry ui_menu_map_settings_endlessgame = new Entry {id = "ui_menu_map_settings_endlessgame"};
    public static Entry ui_menu_map_settings_fastgame = new Entry {id = "ui_menu_map_settings_fastgame"};
    public static Entry ui_menu_map_settings_startgold = new Entry {id = "ui_menu_map_settings_startgold"};
    public static Entry ui_menu_map_settings_victorypoints = new Entry {id = "ui_menu_map_settings_victorypoints"};
    public static Entry ui_menu_master_connecting = new Entry {id = "ui_menu_master_connecting"};
    public static Entry ui_menu_master_connecting_failed = new Entry {id = "ui_menu_master_connecting_failed"};
    public static Entry ui_menu_master_connecting_success = new Entry {id = "ui_menu_master_connecting_success"};
    public static Entry ui_menu_master_disconnected = new Entry {id = "ui_menu_master_disconnected"};
    public static Entry ui_menu_medium = new Entry {id = "ui_menu_medium"};
    public static Entry ui_menu_mode_selection = new Entry {id = "ui_menu_mode_selection"};
    public static Entry ui_menu_multiplayer = new Entry {id = "ui_menu_multiplayer"};
    public static Entry ui_menu_multiplayer_closed = new Entry {id = "ui_menu_multiplayer_closed"};
    public static Entry ui_menu_multiplayer_color_used = new Entry {id = "ui_menu_multiplayer_color_used"};
    public static Entry ui_menu_multiplayer_invite_friend = new Entry {id = "ui_menu_multiplayer_invite_friend"};
    public static Entry ui_menu_multiplayer_kicked = new Entry {id = "ui_menu_multiplayer_kicked"};
    public static Entry ui_menu_multiplayer_missing_dlc = new Entry {id = "ui_menu_multiplayer_missing_dlc"};
    public static Entry ui_menu_multiplayer_server_already_started = new Entry {id = "ui_menu_multiplayer_server_already_started"};
    public static Entry ui_menu_multiplayer_server_is_full = new Entry {id = "ui_menu_multiplayer_server_is_full"};
    public static Entry ui_menu_multiplayer_someone_pressed_quickgame = new Entry {id = "ui_menu_multiplayer_someone_pressed_quickgame"};
    public static Entry ui_menu_new_game = new Entry {id = "ui_menu_new_game"};
    public static Entry ui_menu_new_savegame = new Entry {id = "ui_menu_new_savegame"};
    public static Entry ui_menu_no = new Entry {id = "ui_menu_no"};
    public static Entry ui_menu_no_more_hints = new Entry {id = "ui_menu_no_more_hints"};
    public static Entry ui_menu_normal = new Entry {id = "ui_menu_normal"};
    public static Entry ui_menu_noserver = new Entry {id = "ui_menu_noserver"};
    public static Entry ui_menu_noserver_singleplayer = new Entry {id = "ui_menu_noserver_singleplayer"};
    public static Entry ui_menu_off = new Entry {id = "ui_menu_off"};
    public static Entry ui_menu_ok = new Entry {id = "ui_menu_ok"};
    public static Entry ui_menu_on = new Entry {id = "ui_menu_on"};
    public static Entry ui_menu_options = new Entry {id = "ui_menu_options"};
    public static Entry ui_menu_options_controls = new Entry {id = "ui_menu_options_controls"};
    public static Entry ui_menu_options_controls_category_demon_build = new Entry {id = "ui_menu_options_controls_category_demon_build"};
    public static Entry ui_menu_options_controls_category_demon_skills = new Entry {id = "ui_menu_options_controls_category_demon_skills"};
    public static Entry ui_menu_options_controls_category_general = new Entry {id = "ui_menu_options_controls_category_general"};
    public static Entry ui_menu_options_controls_category_horde_build = new Entry {id = "ui_menu_options_controls_category_horde_build"};
    public static Entry ui_menu_options_controls_category_horde_skills = new Entry {id = "ui_menu_options_controls_category_horde_skills"};
    public static Entry ui_menu_options_controls_category_undead_build = new Entry {id = "ui_menu_options_controls_category_undead_build"};
    public static Entry ui_menu_options_controls_category_undead_skills = new Entry {id = "ui_menu_options_controls_category_undead_skills"};
    public static Entry ui_menu_options_controls_filter = new Entry {id = "ui_menu_options_controls_filter"};
    public static Entry ui_menu_options_controls_pending = new Entry {id = "ui_menu_options_controls_pending"};
    public static Entry ui_menu_options_default = new Entry {id = "ui_menu_options_default"};
    public static Entry ui_menu_options_evillaughter = new Entry {id = "ui_menu_options_evillaughter"};
    /// <summary>
    /// Six numbered plain Entry keys plus a _none key, listed separately. Nothing here maps an
    /// index to one of them.
    /// </summary>
    public static Entry ui_menu_options_evillaughter_1 = new Entry {id = "ui_menu_options_evillaughter_1"};
    public static Entry ui_menu_options_evillaughter_2 = new Entry {id = "ui_menu_options_evillaughter_2"};
    public static Entry ui_menu_options_evillaughter_3 = new Entry {id = "ui_menu_options_evillaughter_3"};
    public static Entry ui_menu_options_evillaughter_4 = new Entry {id = "ui_menu_options_evillaughter_4"};
    public static Entry ui_menu_options_evillaughter_5 = new Entry {id = "ui_menu_options_evillaughter_5"};
    public static Entry ui_menu_options_evillaughter_6 = new Entry {id = "ui_menu_options_evillaughter_6"};
    public static Entry ui_menu_options_evillaughter_none = new Entry {id = "ui_menu_options_evillaughter_none"};
    public static Entry ui_menu_options_gameplay = new Entry {id = "ui_menu_options_gameplay"};
    public static Entry ui_menu_options_gameplay_always_show_names = new Entry {id = "ui_menu_options_gameplay_always_show_names"};
    public static Entry ui_menu_options_gameplay_autosave = new Entry {id = "ui_menu_options_gameplay_autosave"};
    public static Entry ui_menu_options_gameplay_autosave_never = new Entry {id = "ui_menu_options_gameplay_autosave_never"};
    /// <summary>
    /// Typed EntryP&lt;Number&gt;, the same parameter set as _format_keypad (the single name
    /// Amount).
    /// </summary>
    public static EntryP<Number> ui_menu_options_gameplay_autosave_value = new EntryP<Number> {id = "ui_menu_options_gameplay_autosave_value"};
    public static Entry ui_menu_options_gameplay_chatty_narrator_all = new Entry {id = "ui_menu_options_gameplay_chatty_narrator_all"};
    public static Entry ui_menu_options_gameplay_chatty_narrator_no_general = new Entry {id = "ui_menu_options_gameplay_chatty_narrator_no_general"};
    public static Entry ui_menu_options_gameplay_chatty_narrator_no_general_no_reprimand = new Entry {id = "ui_menu_options_gameplay_chatty_narrator_no_general_no_reprimand"};
    public static Entry ui_menu_options_gameplay_chatty_narrator_no_reprimand = new Entry {id = "ui_menu_options_gameplay_chatty_narrator_no_reprimand"};
    public static Entry ui_menu_options_gameplay_language = new Entry {id = "ui_menu_options_gameplay_language"};
    public static Entry ui_menu_options_gameplay_language_warning = new Entry {id = "ui_menu_options_gameplay_language_warning"};
    public static Entry ui_menu_options_gameplay_show_hints = new Entry {id = "ui_menu_options_gameplay_show_hints"};
    public static Entry ui_menu_options_graphics = new Entry {id = "ui_menu_options_graphics"};
    public static Entry ui_menu_options_graphics_anisotropic = new Entry {id = "ui_menu_options_graphics_anisotropic"};
    public static Entry ui_menu_options_graphics_antialiasing = new Entry {id = "ui_menu_options_graphics_antialiasing"};
    public static Entry ui_menu_options_graphics_bloom = new Entry {id = "ui_menu_options_graphics_bloom"};
    public static Entry ui_menu_options_graphics_effects_quality = new Entry {id = "ui_menu_options_graphics_effects_quality"};
    public static Entry ui_menu_options_graphics_filtering = new Entry {id = "ui_menu_options_graphics_filtering"};
    public static Entry ui_menu_options_graphics_filtering_2x = new Entry {id = "ui_menu_options_graphics_filtering_2x"};
    public static Entry ui_menu_options_graphics_filtering_4x = new Entry {id = "ui_menu_options_graphics_filtering_4x"};
    public static Entry ui_menu_options_graphics_filtering_8x = new Entry {id = "ui_menu_options_graphics_filtering_8x"};
    public static Entry ui_menu_options_graphics_filtering_16x = new Entry {id = "ui_menu_options_graphics_filtering_16x"};
    public static Entry ui_menu_options_graphics_filtering_bilinear = new Entry {id = "ui_menu_options_graphics_filtering_bilinear"};
    public static Entry ui_menu_options_graphics_filtering_trilinear = new Entry {id = "ui_menu_options_graphics_filtering_trilinear"};
    public static Entry ui_menu_options_graphics_fullscreen = new Entry {id = "ui_menu_options_graphics_fullscreen"};
    public static Entry ui_menu_options_graphics_fxaa = new Entry {id = "ui_menu_options_graphics_fxaa"};
    public static Entry ui_menu_options_graphics_quality = new Entry {id = "ui_menu_options_graphics_quality"};
    public static Entry ui_menu_options_graphics_resolution = new Entry {id = "ui_menu_options_graphics_resolution"};
    public static Entry ui_menu_options_graphics_shadow_quality = new Entry {id = "ui_menu_options_graphics_shadow_quality"};
    public static Entry ui_menu_options_graphics_ssao = new Entry {id = "ui_menu_options_graphics_ssao"};
    public static Entry ui_menu_options_graphics_texture_quality = new Entry {id = "ui_menu_options_graphics_texture_quality"};
    public static Entry ui_menu_options_graphics_vsync = new Entry {id = "ui_menu_options_graphics_vsync"};
    public static Entry ui_menu_options_graphics_vsync_double = new Entry {id = "ui_menu_options_graphics_vsync_double"};
    public static Entry ui_menu_options_graphics_vsync_off = new Entry {id = "ui_menu_options_graphics_vsync_off"};
    public static Entry ui_menu_options_graphics_vsync_single = new Entry {id = "ui_menu_options_graphics_vsync_single"};
    public static Entry ui_menu_options_quickgame_ready = new Entry {id = "ui_menu_options_quickgame_ready"};
    public static Entry ui_menu_options_requires_restart = new Entry {id = "ui_menu_options_requires_restart"};
    public static Entry ui_menu_options_reset_confirm = new Entry {id = "ui_menu_options_reset_confirm"};
    public static Entry ui_menu_options_sound = new Entry {id = "ui_menu_options_sound"};
    public static Entry ui_menu_options_sound_dialog_volume = new Entry {id = "ui_menu_options_sound_dialog_volume"};
    public static Entry ui_menu_options_sound_effects_volume = new Entry {id = "ui_menu_options_sound_effects_volume"};
    public static Entry ui_menu_options_sound_master_volume = new Entry {id = "ui_menu_options_sound_master_volume"};
    public static Entry ui_menu_options_sound_music_volume = new Entry {id = "ui_menu_options_sound_music_volume"};
    public static Entry ui_menu_options_sound_subtitles = new Entry {id = "ui_menu_options_sound_subtitles"};
    public static Entry ui_menu_options_unapplied_changes = new Entry {id = "ui_menu_options_unapplied_changes"};
    public static Entry ui_menu_overlay_deathmatch_desc = new Entry {id = "ui_menu_overlay_deathmatch_desc"};
    public static Entry ui_menu_overlay_domination_desc = new Entry {id = "ui_menu_overlay_domination_desc"};
    public static Entry ui_menu_overlay_kingofthehill_desc = new Entry {id = "ui_menu_overlay_kingofthehill_desc"};
    public static Entry ui_menu_overlay_teamdeathmatch_desc = new Entry {id = "ui_menu_overlay_teamdeathmatch_desc"};
    public static Entry ui_menu_overlay_teamdomination_desc = new Entry {id = "ui_menu_overlay_teamdomination_desc"};
    public static Entry ui_menu_overwrite_savegame_confirm = new Entry {id = "ui_menu_overwrite_savegame_confirm"};
    public static Entry ui_menu_play = new Entry {id = "ui_menu_play"};
    public static Entry ui_menu_player_color = new Entry {id = "ui_menu_player_color"};
    public static Entry ui_menu_players = new Entry {id = "ui_menu_players"};
    public static Entry ui_menu_purchase = new Entry {id = "ui_menu_purchase"};
    public static Entry ui_menu_purchase_immediately = new Entry {id = "ui_menu_purchase_immediately"};
    public static Entry ui_menu_quickgame = new Entry {id = "ui_menu_quickgame"};
    public static Entry ui_menu_quickgame_searching = new Entry {id = "ui_menu_quickgame_searching"};
    public static Entry ui_menu_quicksave = new Entry {id = "ui_menu_quicksave"};
    public static Entry ui_menu_quit = new Entry {id = "ui_menu_quit"};
    public static Entry ui_menu_quit_confirm = new Entry {id = "ui_menu_quit_confirm"};
    public static Entry ui_menu_random = new Entry {id = "ui_menu_random"};
    public static Entry ui_menu_ready = new Entry {id = "ui_menu_ready"};
    public static Entry ui_menu_restore = new Entry {id = "ui_menu_restore"};
    public static Entry ui_menu_save = new Entry {id = "ui_menu_save"};
    public static Entry ui_menu_save_game = new Entry {id = "ui_menu_save_game"};
    public static Entry ui_menu_save_game_failed = new Entry {id = "ui_menu_save_game_failed"};
    public static Entry ui_menu_save_load = new Entry {id = "ui_menu_save_load"};
    public static Entry ui_menu_savegame_incompatible = new Entry {id = "ui_menu_savegame_incompatible"};
    public static Entry ui_menu_savegame_incompatible_dlc = new Entry {id = "ui_menu_savegame_incompatible_dlc"};
    public static Entry ui_menu_savegame_playtime = new Entry {id = "ui_menu_savegame_playtime"};
    public static Entry ui_menu_server_warning = new Entry {id = "ui_menu_server_warning"};
    public static Entry ui_menu_session_id = new Entry {id = "ui_menu_session_id"};
    public static Entry ui_menu_singleplayer = new Entry {id = "ui_menu_singleplayer"};
    public static Entry ui_menu_skirmish = new Entry {id = "ui_menu_skirmish"};
    public static Entry ui_menu_status_dlc_purchasing = new Entry {id = "ui_menu_status_dlc_purchasing"};
    public static Entry ui_menu_status_dlc_restoring = new Entry {id = "ui_menu_status_dlc_restoring"};
    public static Entry ui_menu_status_saving = new Entry {id = "ui_menu_status_saving"};
    public static Entry ui_menu_version_mismatch = new Entry {id = "ui_menu_version_mismatch"};
    public static Entry ui_menu_victory_back_to_main_menu = new Entry {id = "ui_menu_victory_back_to_main_menu"};
    public static Entry ui_menu_victory_continue_campaign = new Entry {id = "ui_menu_victory_continue_campaign"};
    public static Entry ui_menu_victory_load_game = new Entry {id = "ui_menu_victory_load_game"};
    public static Entry ui_menu_victory_map_restart = new Entry {id = "ui_menu_victory_map_restart"};
    public static Entry ui_menu_victory_map_restart_confirm = new Entry {id = "ui_menu_victory_map_restart_confirm"};
    public static Entry ui_menu_wrongid = new Entry {id = "ui_menu_wrongid"};
    public static Entry ui_menu_yes = new Entry {id = "ui_menu_yes"};
    public static Entry ui_multiplayer_dungeonlevel = new Entry {id = "ui_multiplayer_dungeonlevel"};
    public static Entry ui_multiplayer_score = new Entry {id = "ui_multiplayer_score"};
    /// <summary>
    /// The overlay keys mix EntryP&lt;Number&gt; values (evilness, gold, victorypoints) with plain
    /// Entry values.
    /// </summary>
    public static EntryP<Number> ui_overlay_evilness = new EntryP<Number> {id = "ui_overlay_evilness"};
    public static EntryP<Number> ui_overlay_gold = new EntryP<Number> {id = "ui_overlay_gold"};
    public static Entry ui_overlay_spell_castable_dungeon_title = new Entry {id = "ui_overlay_spell_castable_dungeon_title"};
    public static Entry ui_overlay_spell_castable_only_overworld_title = new Entry {id = "ui_overlay_spell_castable_only_overworld_title"};
    public static Entry ui_overlay_spell_castable_overworld_title = new Entry {id = "ui_overlay_spell_castable_overworld_title"};
    public static Entry ui_overlay_spell_castable_title = new Entry {id = "ui_overlay_spell_castable_title"};
    public static Entry ui_overlay_spell_stayincastmodus_keyboard_title = new Entry {id = "ui_overlay_spell_stayincastmodus_keyboard_title"};
    public static Entry ui_overlay_unit_fight_xp_desc = new Entry {id = "ui_overlay_unit_fight_xp_desc"};
    public static Entry ui_overlay_unit_fight_xp_title = new Entry {id = "ui_overlay_unit_fight_xp_title"};
    public static Entry ui_overlay_unit_production_xp_desc = new Entry {id = "ui_overlay_unit_production_xp_desc"};
    public static Entry ui_overlay_unit_production_xp_title = new Entry {id = "ui_overlay_unit_production_xp_title"};
    /// <summary>
    /// Another EntryP&lt;Number&gt; key, declaring the parameter Amount.
    /// </summary>
    public static EntryP<Number> ui_overlay_victorypoints = new EntryP<Number> {id = "ui_overlay_victorypoints"};
    /// <summary>
    /// The ui_resources keys are plain Entry values.
    /// </summary>
    public static Entry ui_resources_focuspoints_max = new Entry {id = "ui_resources_focuspoints_max"};
    public static Entry ui_resources_gold_max = new Entry {id = "ui_resources_gold_max"};
    public static Entry ui_resources_mana_max = new Entry {id = "ui_resources_mana_max"};
    public static Entry ui_resources_next_payday = new Entry {id = "ui_resources_next_payday"};
    public static Entry ui_resources_spidereggs_reserved = new Entry {id = "ui_resources_spidereggs_reserved"};
    public static Entry ui_resources_toolbox_reserved = new Entry {id = "ui_resources_toolbox_reserved"};
    public static Entry ui_resources_unit_general_desc = new Entry {id = "ui_resources_unit_general_desc"};
    public static Entry ui_resources_upkeep = new Entry {id = "ui_resources_upkeep"};
    /// <summary>
    /// The ui_voice keys are plain Entry values.
    /// </summary>
    public static Entry ui_voice_barthas_alive = new Entry {id = "ui_voice_barthas_alive"};
    public static Entry ui_voice_barthas_undead = new Entry {id = "ui_voice_barthas_undead"};
    public static Entry ui_voice_demigod = new Entry {id = "ui_voice_demigod"};
    public static Entry ui_voice_demon_mage = new Entry {id = "ui_voice_demon_mage"};
    public static Entry ui_voice_dwarven_highking = new Entry {id = "ui_voice_dwarven_highking"};
    public static Entry ui_voice_malakay = new Entry {id = "ui_voice_malakay"};
    public static Entry ui_voice_meltysand = new Entry {id = "ui_voice_meltysand"};
    public static Entry ui_voice_narrator = new Entry {id = "ui_voice_narrator"};
    public static Entry ui_voice_skeletonking = new Entry {id = "ui_voice_skeletonking"};
    public static Entry ui_voice_warden = new Entry {id = "ui_voice_warden"};
    /// <summary>
    /// These ids keep the capital letters of their field names. Entry equality is case-sensitive,
    /// so "unit_grum" would not match unit_Grum.
    /// </summary>
    public static Entry unit_Dungeonlord = new Entry {id = "unit_Dungeonlord"};
    public static Entry unit_Grum = new Entry {id = "unit_Grum"};
    public static Entry unit_Trollolo = new Entry {id = "unit_Trollolo"};
    /// <summary>
    /// The upgrade keys are plain except upgrade_done.
    /// </summary>
    public static Entry upgrade_already = new Entry {id = "upgrade_already"};
    /// <summary>
    /// Typed with Upgrade, which declares Title, Description, X and Y.
    /// </summary>
    public static EntryP<Upgrade> upgrade_done = new EntryP<Upgrade> {id = "upgrade_done"};
    public static Entry upgrade_maximum_reached = new Entry {id = "upgrade_maximum_reached"};
    public static Entry upgrade_room_too_small = new Entry {id = "upgrade_room_too_small"};
    public static Entry upgrade_tier_maximum_reached = new Entry {id = "upgrade_tier_maximum_reached"};
    /** variants: 27 */
    public static EntryV name_demon_dread = new EntryV {id = "name_demon_dread_v"};
    /** variants: 29 */
    public static EntryV name_demon_fury = new EntryV {id = "name_demon_fury_v"};
    /** variants: 31 */
    public static EntryV name_demon_lust = new EntryV {id = "name_demon_lust_v"};
    /** variants: 34 */
    public static EntryV name_demon_servant = new EntryV {id = "name_demon_servant_v"};
    /** variants: 32 */
    public static EntryV name_demon_shadow = new EntryV {id = "name_demon_shadow_v"};
    /** variants: 20 */
    public static EntryV name_horde_bratling = new EntryV {id = "name_horde_bratling_v"};
    /** variants: 52 */
    public static EntryV name_horde_goblin = new EntryV {id = "name_horde_goblin_v"};
    /** variants: 40 */
    public static EntryV name_horde_naga = new EntryV {id = "name_horde_naga_v"};
    /** variants: 57 */
    public static EntryV name_horde_orc = new EntryV {id = "name_horde_orc_v"};
    /** variants: 50 */
    public static EntryV name_horde_troll = new EntryV {id = "name_horde_troll_v"};
    /** variants: 40 */
    public static EntryV name_ud_blood = new EntryV {id = "name_ud_blood_v"};
    /** variants: 35 */
    public static EntryV name_ud_bone = new EntryV {id = "name_ud_bone_v"};
    /** variants: 31 */
    public static EntryV name_ud_brain = new EntryV {id = "name_ud_brain_v"};
    /** variants: 44 */
    public static EntryV name_ud_forsaken = new EntryV {id = "name_ud_forsaken_v"};
    /** variants: 31 */
    public static EntryV name_ud_void = new EntryV {id = "name_ud_void_v"};
    /** variants: 27 */
    public static EntryV totd_general = new EntryV {id = "totd_general_v"};

    /// <summary>
    /// Maps each EntryV id, including its "_v" suffix, to the number of variants available. The
    /// nineteen keys match the nineteen EntryV fields above, and each count repeats that field's
    /// "variants" comment. Static initializers run in textual order, so this table is built after
    /// every field above; that is harmless only because those initializers set ids and never call
    /// EntryV.Count. A new EntryV field without a key here gets Count 0, so Fixed returns it
    /// unnumbered.
    /// </summary>
    static Dictionary<string, int> variantCounts = new Dictionary<string, int> {
        {"dlg_general_demon_unitspawned_v", 3},
        {"dlg_general_horde_unitspawned_v", 3},
        {"dlg_general_undead_unitspawned_v", 3},
        {"name_demon_dread_v", 27},
        {"name_demon_fury_v", 29},
        {"name_demon_lust_v", 31},
        {"name_demon_servant_v", 34},
        {"name_demon_shadow_v", 32},
        {"name_horde_bratling_v", 20},
        {"name_horde_goblin_v", 52},
        {"name_horde_naga_v", 40},
        {"name_horde_orc_v", 57},
        {"name_horde_troll_v", 50},
        {"name_ud_blood_v", 40},
        {"name_ud_bone_v", 35},
        {"name_ud_brain_v", 31},
        {"name_ud_forsaken_v", 44},
        {"name_ud_void_v", 31},
        {"totd_general_v", 27},
    };

    /// <summary>
    /// Returns an Entry whose id is null. It equals default(Entry) and any other null-id Entry,
    /// hashes to 0 and prints as null.
    /// </summary>
    public static Entry Null
    {
        // Builds a fresh struct on every read. Because equality is by id, all the results are
        // still equal to one another.
        get { return new Entry {id = null}; }
    }

    /// <summary>
    /// A plain localization key holding nothing but its id. Two Entry values are interchangeable
    /// whenever their ids are equal.
    /// </summary>
    public struct Entry : IEquatable<Entry>
    {
        /// <summary>
        /// Public and mutable. Changing it on a copy leaves the original unchanged, because Entry
        /// is a value type.
        /// </summary>
        public string id;

        /// <summary>
        /// Returns the raw id, or null for Null and default(Entry). Callers concatenating the
        /// result should expect a possible null.
        /// </summary>
        public override string ToString()
        {
            return id;
        }

        /// <summary>
        /// Wraps any string without checking it, null and unknown ids included, so
        /// Parse(s).ToString() gives back s.
        /// </summary>
        public static Entry Parse(string s)
        {
            return new Entry {id = s};
        }

#region Value semantics
        /// <summary>
        /// Uses string ==, which is ordinal and case-sensitive. Two null ids compare equal.
        /// </summary>
        public bool Equals(Entry other)
        {
            return id == other.id;
        }

        /// <summary>
        /// Returns false for any boxed value other than Entry, including an EntryV or
        /// EntryP&lt;T&gt; with the same id.
        /// </summary>
        public override bool Equals(object other)
        {
            return other is Entry && Equals((Entry)other);
        }

        /// <summary>
        /// Null ids hash to 0. Equal ids produce equal hashes, so Entry works as a dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            return id != null ? id.GetHashCode() : 0;
        }
#endregion
    }

    /// <summary>
    /// Identifies an icon by id. It follows the same equality, hashing and printing rules as Entry,
    /// and has no conversions to the other key types.
    /// </summary>
    public struct Icon : IEquatable<Icon>
    {
        /// <summary>
        /// Null for icon_none and default(Icon).
        /// </summary>
        public string id;

        public override string ToString()
        {
            // Returns the raw id, which may be null.
            return id;
        }

        public static Icon Parse(string s)
        {
            // Accepts any string unchecked.
            return new Icon {id = s};
        }

#region Value semantics
        public bool Equals(Icon other)
        {
            // Ordinal, case-sensitive id comparison. Two null ids are equal.
            return id == other.id;
        }

        public override bool Equals(object other)
        {
            // False for any boxed type other than Icon.
            return other is Icon && Equals((Icon)other);
        }

        public override int GetHashCode()
        {
            // Null ids hash to 0, matching Equals.
            return id != null ? id.GetHashCode() : 0;
        }
#endregion
    }

    /// <summary>
    /// Marker attribute for buff params
    /// </summary>
    public class BuffAttribute : Attribute { }
    /// <summary>
    /// Parametrized variant of Entry
    /// </summary>
    public struct EntryP<T> : IEquatable<EntryP<T>> where T : struct, IConvertible
    {
        /// <summary>
        /// The key id. T does not affect it; T only tags which parameter enum applies.
        /// </summary>
        public string id;

        public override string ToString()
        {
            // Returns the raw id, whatever T is.
            return id;
        }

        public static EntryP<T> Parse(string s)
        {
            // Wraps any string unchecked.
            return new EntryP<T> {id = s};
        }

#region Value semantics
        public bool Equals(EntryP<T> other)
        {
            // Compares ids only, and only between values with the same T.
            return id == other.id;
        }

        public override bool Equals(object other)
        {
            // EntryP<A> and EntryP<B> are different types, so a boxed value with another type
            // argument returns false even when the id matches.
            return other is EntryP<T> && Equals((EntryP<T>)other);
        }

        public override int GetHashCode()
        {
            // Null ids hash to 0, matching Equals.
            return id != null ? id.GetHashCode() : 0;
        }
#endregion

        /// <summary>
        /// Copies the id of an Entry, which lets a plain key be stored where a parametrised one is
        /// expected. Nothing checks that the text behind the id actually takes the parameters that
        /// T names.
        /// </summary>
        public static implicit operator EntryP<T>(Entry e)
        {
            return new EntryP<T> {id = e.id};
        }
    }
    /// <summary>
    /// This is the variant version of a localization entry.
    /// These get randomly chosen on usage to add more variety to repetitive texts.
    /// EntryV should only be used if you want the chosen variant to be shared
    /// among the formatting and sounds, otherwise prefer the random nature of
    /// Entry.
    /// </summary>
    [Serializable]
    public struct EntryV : IEquatable<EntryV>
    {
        /// <summary>
        /// The base id, such as "totd_general_v", or a numbered one produced from it, such as
        /// "totd_general_v7". Because the struct is [Serializable] and the field is public, it is
        /// part of the serialized form.
        /// </summary>
        public string id;

        public override string ToString()
        {
            // Returns the raw id: the base id before fixing and the numbered id after.
            return id;
        }

        public static EntryV Parse(string s)
        {
            // Wraps any string unchecked, so parsing an already numbered id gives a value whose
            // IsFixed is true.
            return new EntryV {id = s};
        }

#region Value semantics
        public bool Equals(EntryV other)
        {
            // Ordinal comparison. "name_ud_void_v" and "name_ud_void_v3" are different keys.
            return id == other.id;
        }

        public override bool Equals(object other)
        {
            // False for any boxed type other than EntryV, including an Entry with the same id.
            return other is EntryV && Equals((EntryV)other);
        }

        public override int GetHashCode()
        {
            // Null ids hash to 0, matching Equals.
            return id != null ? id.GetHashCode() : 0;
        }
#endregion

        /// <summary>
        /// The number of variants recorded for this exact id. Only base ids are keys in the table,
        /// so a numbered id such as "name_horde_orc_v12" reports 0.
        /// </summary>
        public int Count
        {
            get
            {
                // Receives the value from TryGetValue.
                int count;
                // Returns 0 when the id is missing. A null id makes Dictionary.TryGetValue throw
                // ArgumentNullException, which is why IsFixed tests for null before reading Count.
                return variantCounts.TryGetValue(id, out count) ? count : 0;
            }
        }

        /// <summary>
        /// Returns true, if the id already contains the variant number, i.e.
        /// should not get a random variant.
        /// </summary>
        public bool IsFixed
        {
            // Short-circuit order matters. IsNullOrEmpty guards both the Count lookup (which
            // throws on null) and id[id.Length - 1] (which throws on an empty string). For
            // "totd_general_v": Count is 27 and the last character 'v' is not a digit, so the
            // result is false. For "dlg_general_payday1" converted from Entry: Count is 0, so the
            // result is true.
            get { return string.IsNullOrEmpty(id) || Count == 0 || char.IsNumber(id[id.Length - 1]); }
        }

        /// <summary>
        /// Returns this entry, but converted such that it is not variant anymore,
        /// i.e. after this call IsFixed would be true.
        /// </summary>
        public EntryV Fixed
        {
            // Returns either this value or a newly numbered copy. It never writes to this struct.
            get
            {
                // For "name_horde_orc_v" (Count 57), the result is the base id plus
                // RandomUtil.Next(57) + 1. If Next(n) yields 0 to n - 1, the suffix lies in 1 to
                // 57. Each read draws a new number, so read it once and reuse the value when
                // several consumers must share one variant.
                return IsFixed ? this : new EntryV {id = id + (RandomUtil.Next(Count) + 1)};
            }
        }

        /// <summary>
        /// Picks a numbered variant whose suffix is not already used by any entry in
        /// entriesToAvoid. Each avoided entry must be this base id followed by a decimal number. A
        /// null id fails at baseId.Length.
        /// </summary>
        public EntryV GetFixed(IEnumerable<EntryV> entriesToAvoid)
        {
            // Kept as a local so the numbered result is always built from the unnumbered id.
            var baseId = id;
            // The suffix of every avoided id starts at this offset. For base "name_horde_orc_v" it
            // is 16.
            var len = baseId.Length;
            // A pooled list collects the distinct variant numbers to skip.
            List<int> used = ListPool<int>.Get();
            // The finally block below frees the pooled list on every exit, whether through either
            // return or through an exception thrown by Parse or Substring.
            try
            {
                foreach (var e in entriesToAvoid)
                {
                    // Debug.Assert runs only in debug builds. In a release build, an id shorter
                    // than the base makes Substring throw.
                    System.Diagnostics.Debug.Assert(e.id.StartsWith(baseId));
                    // "name_horde_orc_v12" yields 12. Passing the unnumbered base id itself yields
                    // an empty suffix, and int.Parse then throws FormatException.
                    int index = int.Parse(e.id.Substring(len));
                    // Skips duplicates, so avoiding the same variant twice still counts as one
                    // used number.
                    if (!used.Contains(index))
                    {
                        used.Add(index);
                    }
                    // Keeps the list ascending. The slot walk below relies on that order.
                    used.Sort();
                }
                // If at least Count numbers are taken, there is no free slot left, so this falls
                // back to Fixed's unrestricted random pick, which may repeat an avoided variant.
                // When Count is 0 this branch is always taken and Fixed returns this value
                // unchanged.
                if (used.Count >= Count)
                {
                    return Fixed;
                }
                // Chooses the k-th free number, where k runs from 1 to Count - used.Count when
                // Next(n) yields 0 to n - 1. For Count 5 with used {2, 4}, k is 1, 2 or 3.
                int target = RandomUtil.Next(Count - used.Count) + 1;
                // Shifts k past each used number at or below it, turning the rank into an actual
                // variant number. With used {2, 4}, k = 2 steps past 2 to 3 and stops before 4,
                // giving 3. k = 3 steps past 2 to 4, then past 4 to 5, giving 5. k = 1 stops at
                // once, giving 1.
                for (int i = 0; i < used.Count; ++i)
                {
                    // Because the list is sorted, once a used value exceeds target, none of the
                    // later values can affect the result.
                    if (used[i] > target)
                    {
                        break;
                    }
                    ++target;
                }
                // Checked only in debug builds. The result should be a valid variant number.
                System.Diagnostics.Debug.Assert(target <= Count);
                // Appends the number as decimal text, e.g. "totd_general_v" + 7 gives
                // "totd_general_v7", which IsFixed reports as fixed.
                return new EntryV { id = baseId + target};
            }
            finally
            {
                // Runs on every exit path, so the pooled list is handed back even when parsing
                // fails.
                ListPool<int>.Free(ref used);
            }
        }

        /// <summary>
        /// Copies an Entry's id unchanged. A converted numbered id such as "dlg_general_payday2"
        /// reports Count 0 and IsFixed true, so Fixed and GetFixed leave it as it is.
        /// </summary>
        public static implicit operator EntryV(Entry e)
        {
            return new EntryV {id = e.id};
        }
    } // struct EntryV

    /// <summary>
    /// Names the parameters of EntryP&lt;Buff&gt; keys. Members take implicit values from 0 in
    /// declaration order, so inserting or reordering members shifts the numbers of the ones after
    /// them.
    /// </summary>
    public enum Buff
    {
        /// <summary>
        /// Number {0} is a chosen property from the value enum,
        /// can be used to differentiate between different versions
        /// of the same skill
        /// </summary>
        Property,
        /// <summary>
        /// Number {0} is a manipulator from the value enum
        /// the acts as a multiplier for the generated float
        /// </summary>
        Manipulator,
        /// <summary>
        /// Value, ValueHighPrecision and PercentSign follow Property and Manipulator and take the
        /// values 2, 3 and 4.
        /// </summary>
        Value,
        ValueHighPrecision,
        PercentSign
    }

    /// <summary>
    /// Names the parameters of EntryP&lt;Cost&gt; keys. The values run from GoldCost = 0 to
    /// EvilnessCost = 5 in declaration order.
    /// </summary>
    public enum Cost
    {
        GoldCost,
        WorkshopCost,
        ArmoryCost,
        ManaCost,
        FocusPointsCost,
        EvilnessCost
    }

    /// <summary>
    /// Declares a single parameter name, used by ui_damageaspect_goodagainst.
    /// </summary>
    public enum DamageAspect
    {
        Aspect,
    }

    /// <summary>
    /// Declares Voice (0) and Text (1) for ui_menu_log_entry.
    /// </summary>
    public enum DialogLogEntry
    {
        Voice,
        Text
    }

    /// <summary>
    /// Shares four member names with Cost, but the types are distinct and RoomType is added at
    /// value 4.
    /// </summary>
    public enum Gimmick
    {
        GoldCost,
        WorkshopCost,
        ArmoryCost,
        ManaCost,
        RoomType,
    }

    /// <summary>
    /// Its only member has the same name as the enum itself.
    /// </summary>
    public enum Hotkey
    {
        Hotkey,
    }

    /// <summary>
    /// Declares Countdown, AchievedCount and RequiredCount for test_mission_goal_params.
    /// </summary>
    public enum MissionGoal
    {
        Countdown,
        AchievedCount,
        RequiredCount,
    }

    /// <summary>
    /// The shared parameter set for every EntryP&lt;Notification&gt; key. All four names are
    /// available to each of those keys.
    /// </summary>
    public enum Notification
    {
        GoldCost,
        TargetName,
        TutorialName,
        ResearchName,
    }

    /// <summary>
    /// A single Amount parameter, shared by every EntryP&lt;Number&gt; key.
    /// </summary>
    public enum Number
    {
        Amount,
    }

    /// <summary>
    /// A single PlayerName parameter, shared by the EntryP&lt;Player&gt; keys.
    /// </summary>
    public enum Player
    {
        PlayerName,
    }

    /// <summary>
    /// Seventeen parameter names with values 0 to 16 in declaration order.
    /// </summary>
    public enum PlayerStatsOverview
    {
        PlayerGold,
        PlayerGoldMax,
        PlayerMana,
        PlayerManaMax,
        PlayerWorkshopPoints,
        PlayerWorkshopPointsReserved,
        PlayerBeer,
        PlayerBeerMax,
        PlayerEvilness,
        PlayerEvilnessNextLevel,
        PlayerSpiderEggs,
        PlayerSpiderEggsMax,
        PlayerFocusPoints,
        PlayerFocusPointsMax,
        PlayerUpkeep,
        PlayerNextPayday,
        UnitCount,
    }

    /// <summary>
    /// A single ResearchName parameter, used by start_research and research_dependency_not_met.
    /// </summary>
    public enum Research
    {
        ResearchName,
    }

    /// <summary>
    /// Declares the single parameter name Level.
    /// </summary>
    public enum ResearchLevel
    {
        Level,
    }

    /// <summary>
    /// Declares the single parameter name GoldCostPerTile.
    /// </summary>
    public enum Room
    {
        GoldCostPerTile,
    }

    /// <summary>
    /// Declares RespawnCooldown, used by error_unit_spawn_on_cooldown.
    /// </summary>
    public enum UnitInfo
    {
        RespawnCooldown,
    }

    /// <summary>
    /// Declares Title, Description, X and Y (values 0 to 3) for upgrade_done.
    /// </summary>
    public enum Upgrade
    {
        Title,
        Description,
        X,
        Y,
    }
}
}
