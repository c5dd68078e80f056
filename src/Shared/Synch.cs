/*
 * Holds ushort synch ids as compile-time constants, with one nested static class per declaring
 * class and one constant per synched member, each spelled exactly as its member. Nothing here
 * runs: code names an id as Synch.Class.member, and a lookup by name has to match both the nested
 * class and the constant. Several classes reuse a member name, each with its own number, so a
 * member name alone does not pick an id. Because the fields are const, every assembly that reads
 * one copies the value in when it is compiled, so a changed id reaches that assembly only after it
 * is rebuilt.
 */
namespace Seltalia.Shared
{
    /// <summary>
    /// Synch ids by declaring class and member, as RemotesServer registers them for the declaring
    /// class itself: Synch.&lt;Class&gt;.&lt;member&gt;. The editor looks ids up here by reflection.
    /// </summary>
    public static class Synch
    {
        /// <summary>
        /// Nested classes run in ordinal alphabetical order, upper case before lower case, so
        /// RTSSelectionManager comes before Region. The order has no effect on any value.
        /// </summary>
        public static class ArmoryManager
        {
            /// <summary>
            /// A nested class may hold a single id, as here. The id is the number a synched member
            /// is known by, not that member's value.
            /// </summary>
            public const ushort freeResearch = 10050;
        }
        public static class Attachable
        {
            public const ushort parent = 20569;
        }
        public static class Attack
        {
            /// <summary>
            /// Constant names keep the member's own case, so IsRanged is Pascal case while parent
            /// above is not. A lookup by name has to match both spelling and case.
            /// </summary>
            public const ushort IsRanged = 37239;
            public const ushort ApproximatelyTotalDamage = 31320;
        }
        public static class AutoResurrectAtThroneRoom
        {
            /// <summary>
            /// Ids in one nested class need not be close in value: waitUntil is 52675 and
            /// resurrecting is 8327.
            /// </summary>
            public const ushort waitUntil = 52675;
            public const ushort resurrecting = 8327;
        }
        public static class BeerManager
        {
            /// <summary>
            /// BeerManager.Beer, HordeCommonBrainData.beerBarrels and
            /// MonsterDrinkBeer.drinkBeerBarrel are three ids in three classes.
            /// </summary>
            public const ushort Beer = 23137;
        }
        public static class BounceAsideWhenCreated
        {
            public const ushort bounceTargetPosition = 22994;
        }
        public static class Brain
        {
            public const ushort activityInfo = 40085;
        }
        public static class Brewery
        {
            public const ushort barrelCount = 40453;
        }
        public static class BringCurrency
        {
            public const ushort carrying = 55026;
            /// <summary>
            /// Names that look related across classes, such as carryType here and carryResourceType
            /// in BringCurrencyBackToRoom, are separate constants with separate ids.
            /// </summary>
            public const ushort carryType = 42570;
        }
        public static class BringCurrencyBackToRoom
        {
            public const ushort carriedAmount = 64532;
            public const ushort carryResourceType = 19541;
        }
        public static class BringLoot
        {
            public const ushort carriedLootbag = 28522;
        }
        public static class Buff
        {
            public const ushort BuffType = 54632;
            public const ushort Caster = 10791;
        }
        public static class BuffManager
        {
            /// <summary>
            /// appliedBuffs and suppressedBuffs are ids of BuffManager. They have no tie to the ids
            /// in Buff above, and the nesting keeps the members of the two classes apart.
            /// </summary>
            public const ushort appliedBuffs = 45527;
            public const ushort suppressedBuffs = 35448;
        }
        public static class BuildCost
        {
            /// <summary>
            /// Gold, WorkshopPoints and Mana are ids, not costs. BuildCost.Gold (55123) and
            /// TreasureManager.Gold (65168) share a member name but not an id, and so do
            /// BuildCost.Mana (23866) and SpellManager.Mana (33072).
            /// </summary>
            public const ushort Gold = 55123;
            public const ushort WorkshopPoints = 64637;
            public const ushort Mana = 23866;
        }
        public static class BuildGimmickItem
        {
            /// <summary>
            /// A class that synchs one member needs one constant, as BuildGimmickItem and
            /// BuildRoomItem show.
            /// </summary>
            public const ushort gimmick = 25365;
        }
        public static class BuildRoomItem
        {
            public const ushort room = 38061;
        }
        public static class CarriedTreasure
        {
            /// <summary>
            /// current is the member name in CarriedTreasure, CurrencyPile, Loot,
            /// ProducedResearchItem and Workshop, with the ids 20484, 31598, 22579, 53373 and
            /// 58386. The bare member name therefore never picks an id.
            /// </summary>
            public const ushort current = 20484;
        }
        public static class CleanRestingPlace
        {
            public const ushort activelyCleaning = 33496;
        }
        public static class Combat
        {
            /// <summary>
            /// Combat holds ten ids. Alive (57683) here differs from PlayerStats.alive (36061),
            /// although the two names differ only in case.
            /// </summary>
            public const ushort Health = 51862;
            public const ushort Alive = 57683;
            public const ushort armor = 43461;
            public const ushort maxHealth = 36454;
            public const ushort ignored = 64472;
            public const ushort isInvisible = 19881;
            public const ushort isGhost = 22155;
            public const ushort stunned = 28057;
            public const ushort weaponDrawn = 1780;
            public const ushort vulnerabilities = 36640;
        }
        public static class CommonBrainData
        {
            /// <summary>
            /// CommonBrainData, DemonCommonBrainData, HordeCommonBrainData and
            /// UndeadCommonBrainData are separate nested classes, so their members are looked up
            /// under four different class names.
            /// </summary>
            public const ushort anger = 21166;
            public const ushort boredom = 20201;
            public const ushort dept = 45758;
        }
        public static class Constants
        {
            /// <summary>
            /// Although the nested class is named Constants, these are still synch ids of members
            /// of that class. 64769 identifies WallGoldAmount and is not an amount of gold.
            /// </summary>
            public const ushort WallGoldAmount = 64769;
            public const ushort WallRichGoldAmount = 41597;
            public const ushort RichGoldAndDiamondDamageFactor = 12534;
            public const ushort FortifiedWallBonusRaw = 59028;
            public const ushort SpeedNormal = 55727;
        }
        public static class CurrencyManagerBase
        {
            public const ushort CarryMax = 39946;
        }
        public static class CurrencyPile
        {
            public const ushort current = 31598;
            /// <summary>
            /// CurrencyPile.capacity (5477) and TreasureManager.capacity (64234) share a member
            /// name, while Treasury uses goldCapacity instead. Each of these has its own id.
            /// </summary>
            public const ushort capacity = 5477;
            public const ushort visualVariation = 23464;
        }
        public static class DemonCommonBrainData
        {
            public const ushort worship = 21394;
        }
        public static class DialogManager
        {
            public const ushort entries = 4263;
        }
        public static class DigBrain
        {
            /// <summary>
            /// DigBrain.isDigging (17209) and GoldDigBrain.isDigging (6073) are the same member
            /// name under two classes, so the nested class has to match the declaring class
            /// exactly.
            /// </summary>
            public const ushort isDigging = 17209;
        }
        public static class DigManager
        {
            public const ushort markedForDigging = 16547;
        }
        public static class Door
        {
            /// <summary>
            /// Door.state (50769) and FlagPole._state (65383) differ both in spelling, by the
            /// underscore, and in id.
            /// </summary>
            public const ushort state = 50769;
        }
        public static class Draggable
        {
            public const ushort dragger = 60927;
        }
        public static class Energy
        {
            /// <summary>
            /// Remaining (3600) is an id like the others, not an energy amount. max keeps its
            /// lower-case spelling.
            /// </summary>
            public const ushort Remaining = 3600;
            public const ushort max = 41214;
        }
        public static class EvilHandInteractable
        {
            public const ushort rightClick = 49479;
        }
        public static class EvilHandPickup
        {
            /// <summary>
            /// waitBecauseEvilHandIsNear is spelled as its member is, however long, because the
            /// constant name is what a lookup by name compares.
            /// </summary>
            public const ushort pickupType = 18597;
            public const ushort waitBecauseEvilHandIsNear = 33527;
            public const ushort carried = 20603;
            public const ushort preventPicking = 61560;
        }
        public static class EvilShrine
        {
            public const ushort currentlyResurrecting = 28560;
            /// <summary>
            /// currentlyResurrecting, timeResurrectionFinishes and totalResurrectionDuration are
            /// three independent literals. No id is derived from another, so each can change on its
            /// own.
            /// </summary>
            public const ushort timeResurrectionFinishes = 2860;
            public const ushort totalResurrectionDuration = 22376;
        }
        public static class EvilnessManager
        {
            public const ushort evilness = 28503;
        }
        public static class EvilnessReward
        {
            public const ushort evilnessPoints = 3618;
        }
        public static class FarseerBody
        {
            /// <summary>
            /// FarseerBody.radius (61096) and FogOfWarUncover.radius (61013) are close in value,
            /// but nothing here ties them together.
            /// </summary>
            public const ushort radius = 61096;
        }
        public static class FightActivity
        {
            public const ushort AttackSkill = 24698;
            public const ushort inFight = 20988;
        }
        public static class FillManager
        {
            public const ushort marked = 42544;
            public const ushort markedButIllegal = 36869;
        }
        public static class FillTileBrain
        {
            public const ushort isActiveFilling = 64262;
        }
        public static class FlagPole
        {
            public const ushort secondsToCapture = 6134;
            /// <summary>
            /// _state and _remainingCaptureTime keep the leading underscore of their members.
            /// _state is 65383, close to the ushort limit of 65535, and a literal above that limit
            /// would not compile here.
            /// </summary>
            public const ushort _state = 65383;
            public const ushort _remainingCaptureTime = 15815;
        }
        public static class FogOfWarUncover
        {
            public const ushort radius = 61013;
        }
        public static class FortifyWallBrain
        {
            public const ushort FortifyingWall = 54190;
        }
        public static class Gate
        {
            public const ushort locked = 13709;
            public const ushort alwaysVisualizeOpenWhenUnlocked = 54633;
        }
        public static class GettingSlapped
        {
            /// <summary>
            /// slappedUntil is 2, far below the other ids, yet it is an ordinary id. The values
            /// follow no ascending order by class or member.
            /// </summary>
            public const ushort slappedUntil = 2;
            public const ushort preventSlapping = 50087;
        }
        public static class Gimmick
        {
            public const ushort slot = 3965;
            public const ushort deactivated = 48145;
            public const ushort isHologram = 31658;
        }
        public static class GoldDigBrain
        {
            public const ushort isDigging = 6073;
        }
        public static class GoldReward
        {
            public const ushort goldAmount = 30839;
        }
        public static class GuardRoom
        {
            public const ushort guardingMonsters = 21860;
        }
        public static class HealingBrain
        {
            public const ushort isActiveHealing = 30264;
        }
        public static class HeroicPerkDescription
        {
            /// <summary>
            /// nameSuffix appears both here (6512) and in HordeName (28051), with a separate
            /// constant in each class.
            /// </summary>
            public const ushort nameSuffix = 6512;
            public const ushort effectDescription = 7031;
        }
        public static class HiringInfo
        {
            /// <summary>
            /// focusPoints appears here (18284) and in ImpersonateManager (47073), which also has
            /// focusPointsMax. The declaring class decides which one applies.
            /// </summary>
            public const ushort focusPoints = 18284;
            public const ushort MonsterSpawnIndex = 53346;
        }
        public static class HordeCommonBrainData
        {
            public const ushort thirst = 62691;
            public const ushort beerBarrels = 26424;
        }
        public static class HordeName
        {
            /// <summary>
            /// HordeName mixes case: Name and Gender are Pascal case, nameSuffix and heroicPerk are
            /// not. Each constant matches its member.
            /// </summary>
            public const ushort Name = 19362;
            public const ushort nameSuffix = 28051;
            public const ushort Gender = 55832;
            public const ushort heroicPerk = 42873;
        }
        public static class HospitalBed
        {
            public const ushort healingWorker = 19217;
        }
        public static class IdlePlayAnimationAtLocation
        {
            public const ushort animationName = 62693;
        }
        public static class ImpersonateManager
        {
            public const ushort focusPointsMax = 24003;
            public const ushort focusPoints = 47073;
        }
        public static class Interactable
        {
            public const ushort cursor = 35444;
        }
        public static class Library
        {
            public const ushort storedAmount = 12398;
        }
        public static class LocaName
        {
            /// <summary>
            /// exists is lower case, while Icon, Title and Description are Pascal case, as the
            /// members are.
            /// </summary>
            public const ushort Icon = 3547;
            public const ushort Title = 32054;
            public const ushort Description = 49242;
            public const ushort exists = 62782;
        }
        public static class Location
        {
            public const ushort synchedLocation = 46632;
            public const ushort canNotMove = 5933;
        }
        public static class Loot
        {
            public const ushort lootResourceType = 17846;
            public const ushort current = 22579;
        }
        public static class ManaCrystal
        {
            /// <summary>
            /// ManaCrystal.remainingMana and Energy.Remaining are unrelated ids despite their
            /// similar names.
            /// </summary>
            public const ushort remainingMana = 32862;
        }
        public static class MenuHotkey
        {
            public const ushort hotkeyId = 48074;
        }
        public static class MissionGoalManager
        {
            public const ushort missionGoals = 16276;
        }
        public static class MonsterDrinkBeer
        {
            public const ushort drinkBeerBarrel = 45806;
        }
        public static class MonsterInstructor
        {
            public const ushort trainee = 18833;
            /// <summary>
            /// isActive appears only here. HealingBrain.isActiveHealing and
            /// FillTileBrain.isActiveFilling are longer, distinct names with their own ids.
            /// </summary>
            public const ushort isActive = 24839;
        }
        public static class MonsterMotivator
        {
            public const ushort currentMotivationVictim = 49732;
            public const ushort activeMotivating = 32969;
        }
        public static class MonsterOnStrike
        {
            public const ushort strikeOnPosition = 51421;
            public const ushort reason = 10599;
        }
        public static class MonsterPayday
        {
            public const ushort EffectiveSalary = 51857;
            public const ushort fetchGoldVariation = 43193;
        }
        public static class MonsterProductionBase
        {
            public const ushort PointsPerMinutePerkBonusFactor = 35452;
            /// <summary>
            /// MonsterProductionBase holds five ids, from PointsPerMinutePerkBonusFactor to
            /// activeWorking. Each constant is only the id for its member.
            /// </summary>
            public const ushort JobTitle = 43493;
            public const ushort JobDescription = 28105;
            public const ushort hasJob = 25229;
            public const ushort activeWorking = 59969;
        }
        public static class MonsterTraining
        {
            public const ushort CurrentTotalTrainingTime = 63948;
            public const ushort currentTraining = 16921;
        }
        public static class MonsterTrainingGenericTierItem
        {
            public const ushort TrainingIndex = 24130;
        }
        public static class MonsterTrainingItem
        {
            public const ushort Template = 44737;
            public const ushort InstructorIndex = 21006;
        }
        public static class Mover
        {
            /// <summary>
            /// Speed, BaseSpeed and MaxSpeed are three ids, and Constants.SpeedNormal and
            /// Projectile.speed (14338) are further ones. Case alone tells Mover.Speed (3738) from
            /// Projectile.speed.
            /// </summary>
            public const ushort Speed = 3738;
            public const ushort BaseSpeed = 20681;
            public const ushort MaxSpeed = 5648;
            public const ushort immobilized = 64418;
        }
        public static class NeedsHealingWhenKilled
        {
            /// <summary>
            /// currentlyResurrectingShrine here and EvilShrine.currentlyResurrecting are different
            /// ids in different classes.
            /// </summary>
            public const ushort timeResurrection = 55310;
            public const ushort currentlyResurrectingShrine = 24400;
            public const ushort currentlyDragged = 59590;
        }
        public static class PaydayCounter
        {
            public const ushort nextPaydayTime = 3002;
            public const ushort blocked = 21286;
        }
        public static class PerkLevelUpBasicCombat
        {
            /// <summary>
            /// PerkLevelUpBasicCombat and PerkLevelUpBasicProduction list the same five member
            /// names in the same order, yet every pair differs in id. For example, LevelSync is
            /// 38946 against 20775.
            /// </summary>
            public const ushort LevelSync = 38946;
            public const ushort XpSync = 21680;
            public const ushort XpForNextLevelSync = 13016;
            public const ushort XpForCurrentLevelSync = 6906;
            public const ushort BasicBuffsSync = 52906;
        }
        public static class PerkLevelUpBasicProduction
        {
            public const ushort LevelSync = 20775;
            public const ushort XpSync = 49611;
            public const ushort XpForNextLevelSync = 53107;
            public const ushort XpForCurrentLevelSync = 29823;
            public const ushort BasicBuffsSync = 61637;
        }
        public static class PlayerStats
        {
            /// <summary>
            /// PlayerStats holds eleven ids. Its alive and tier share names with Combat.Alive
            /// (apart from case), RingMenuItem.tier and ThroneRoom.tier, and each has a different
            /// number.
            /// </summary>
            public const ushort playerName = 18172;
            public const ushort alliance = 39463;
            public const ushort currentFaction = 10323;
            public const ushort color = 9075;
            public const ushort playerColorIndex = 8928;
            public const ushort evil = 64388;
            public const ushort flagIndex = 26838;
            public const ushort alive = 36061;
            public const ushort tier = 39890;
            public const ushort victoryPoints = 33189;
            public const ushort throneRoomPosition = 42588;
        }
        public static class PraiseTheLord
        {
            public const ushort praiseTowards = 7548;
        }
        public static class ProducedResearchItem
        {
            public const ushort points = 55647;
            public const ushort current = 53373;
            public const ushort currentResearchStation = 8412;
        }
        public static class ProductionCleanProductionOutput
        {
            public const ushort currentCarryAmount = 20094;
        }
        public static class ProductionWalkBetweenWorkplaces
        {
            public const ushort PlayAnimationId = 17024;
            public const ushort workingLocation = 34971;
        }
        public static class Projectile
        {
            /// <summary>
            /// targetLocation (40715) and targetPosition (39039) are separate ids within
            /// Projectile.
            /// </summary>
            public const ushort targetLocation = 40715;
            public const ushort targetPosition = 39039;
            public const ushort speed = 14338;
            public const ushort effectOnImpact = 23387;
        }
        public static class RTSSelectionManager
        {
            public const ushort storedSelectionEntries = 48067;
        }
        public static class Region
        {
            public const ushort name = 57669;
        }
        public static class RelaxBeatWorker
        {
            public const ushort currentlyBeatingUpWorker = 34377;
            public const ushort currentlyBeatingUpWorkerAnimationId = 56758;
        }
        public static class ResearchItem
        {
            /// <summary>
            /// ResearchItem and ResearchItemBuff are separate nested classes even though one name
            /// starts with the other, because nesting goes by the full class name.
            /// </summary>
            public const ushort isResearched = 37604;
            public const ushort inResearch = 10368;
        }
        public static class ResearchItemBuff
        {
            public const ushort levels = 15164;
            public const ushort maxLevel = 60173;
            /// <summary>
            /// level, levels and maxLevel are three ids. A name that is the plural of another is
            /// still its own constant.
            /// </summary>
            public const ushort level = 51223;
        }
        public static class ResearchStation
        {
            public const ushort currentlyResearching = 26550;
        }
        public static class RestingPlace
        {
            public const ushort showVisualization = 7314;
            public const ushort ready = 4494;
        }
        public static class ResurrectWhenKilled
        {
            public const ushort resurrectionSpot = 43263;
            public const ushort playSpawnAfterResurrect = 41558;
        }
        public static class Reward
        {
            public const ushort rewardAtServerTime = 53041;
        }
        public static class RingMenuItem
        {
            /// <summary>
            /// RingMenuItem.tier (12526) is one of three tier ids, beside PlayerStats.tier and
            /// ThroneRoom.tier. Dependencies is the only Pascal-case name in this class.
            /// </summary>
            public const ushort Dependencies = 4149;
            public const ushort tier = 12526;
            public const ushort menuItemAvailable = 63051;
            public const ushort category = 13834;
            public const ushort overlay = 31172;
        }
        public static class RingMenuManager
        {
            public const ushort items = 38544;
            public const ushort blacklist = 61421;
            public const ushort alreadyResearched = 51394;
        }
        public static class RingMenuProvider
        {
            public const ushort ringMenu = 797;
        }
        public static class Room
        {
            public const ushort EfficiencyFactor = 8651;
            public const ushort GoldCostPerTile = 63819;
        }
        public static class RoomCollection
        {
            /// <summary>
            /// Workstations here has no tie to the nested class Workstation further down, which
            /// holds its own eight ids.
            /// </summary>
            public const ushort Capacity = 53551;
            public const ushort HasWorkstations = 24949;
            public const ushort Workstations = 50629;
            public const ushort selectedWorkstation = 17363;
        }
        public static class RtsControlledActivity
        {
            public const ushort isControllable = 20467;
        }
        public static class RtsDefend
        {
            public const ushort holded = 13605;
        }
        public static class RtsOrderItem
        {
            public const ushort order = 42992;
        }
        public static class RtsSkillItem
        {
            /// <summary>
            /// useCustomCursor and customCursor are separate ids, as is Interactable.cursor
            /// (35444).
            /// </summary>
            public const ushort SkillTemplate = 8400;
            public const ushort effectsLoca = 56680;
            public const ushort useCustomCursor = 23283;
            public const ushort customCursor = 31394;
        }
        public static class SacrificeToActivateMonsterInstructor
        {
            public const ushort sacrifice = 18427;
        }
        public static class ServerAnimation
        {
            /// <summary>
            /// specialAnimation (12760) and specialAnimationOnce (6265) differ only by a suffix,
            /// yet they have separate numbers.
            /// </summary>
            public const ushort allowIdleAnimation = 23828;
            public const ushort currentAnimationPartner = 64656;
            public const ushort currentDragged = 11302;
            public const ushort currentAnimationPartnerLookAt = 57314;
            public const ushort scriptLookAtTarget = 34715;
            public const ushort specialAnimation = 12760;
            public const ushort specialAnimationOnce = 6265;
            public const ushort globalAnimationSpeed = 58931;
            public const ushort animationAssignmentId = 17279;
        }
        public static class ServerEvilHand
        {
            /// <summary>
            /// ServerEvilHand.Position, ServerNavAgent.serverPosition and Location.synchedLocation
            /// are three separate ids that share no number.
            /// </summary>
            public const ushort Position = 57745;
            public const ushort Height = 54159;
        }
        public static class ServerNavAgent
        {
            public const ushort movement = 56440;
            public const ushort serverPosition = 23190;
            public const ushort slapOrKnockbackVelocity = 10692;
        }
        public static class SkeletonFight
        {
            public const ushort useBow = 43918;
        }
        public static class Skill
        {
            public const ushort isRunning = 24984;
            /// <summary>
            /// Skill.Master (14559) and SummonedMonster.Master (44182) share this Pascal-case
            /// member name. SkillMaster.skills is yet another id, in its own class.
            /// </summary>
            public const ushort Master = 14559;
            public const ushort IsStandardAttack = 38252;
            public const ushort AllowAutoCast = 9946;
            public const ushort isAutoCast = 36053;
            public const ushort projectileSpeed = 65025;
            public const ushort multiSelectionCastMode = 54130;
        }
        public static class SkillCooldown
        {
            public const ushort cooldown = 27773;
            public const ushort nextTimeAvailable = 42359;
        }
        public static class SkillCostEnergy
        {
            public const ushort EnergyCost = 10173;
        }
        public static class SkillCostMana
        {
            public const ushort ManaCost = 24989;
        }
        public static class SkillIncreasingDamagePerSecond
        {
            public const ushort appliedStages = 27286;
        }
        public static class SkillMaster
        {
            public const ushort skills = 701;
        }
        public static class SkillNeedsResearch
        {
            public const ushort Research = 62242;
        }
        public static class SkillTargetChain
        {
            /// <summary>
            /// choosenTargets is spelled as its member is, and the constant name must match it
            /// letter for letter for a lookup by name.
            /// </summary>
            public const ushort choosenTargets = 250;
        }
        public static class SkillTargetSensor
        {
            public const ushort visualRadius = 52036;
        }
        public static class SpawnItem
        {
            public const ushort monsterType = 54580;
        }
        public static class SpellManager
        {
            /// <summary>
            /// Mana and MaxMana sit here, apart from BuildCost.Mana, ManaCrystal.remainingMana and
            /// SkillCostMana.ManaCost, each of which has its own id.
            /// </summary>
            public const ushort Mana = 33072;
            public const ushort MaxMana = 65090;
        }
        public static class SummonedMonster
        {
            public const ushort Master = 44182;
        }
        public static class ThroneRoom
        {
            /// <summary>
            /// ThroneRoom holds eleven ids. evilnessTier2 and evilnessTier3 are 3802 and 3803, and
            /// upgradeTier2 and upgradeTier3 are 41919 and 41920. Each is its own literal, so
            /// changing one leaves its neighbour as it is.
            /// </summary>
            public const ushort dungeonHeartLocation = 55404;
            public const ushort TheLord = 16955;
            public const ushort hideTheLord = 19481;
            public const ushort tier = 48845;
            public const ushort evilnessTier2 = 3802;
            public const ushort evilnessTier3 = 3803;
            public const ushort upgradeTier2 = 41919;
            public const ushort upgradeTier3 = 41920;
            /// <summary>
            /// spawnCreaturesGoldCost and spawnCreaturesManaCost are ids, not costs. The amounts
            /// are the synched values of those members.
            /// </summary>
            public const ushort spawnCreaturesGoldCost = 60017;
            public const ushort spawnCreaturesManaCost = 9432;
            public const ushort praiseCenter = 60124;
        }
        public static class ThroneRoomSpawner
        {
            /// <summary>
            /// ThroneRoomSpawner also holds eleven ids. respawnTimer and nextRespawnTime stand
            /// beside their global variants as four separate ids, and MonsterPrefabs is the only
            /// name here that starts upper case.
            /// </summary>
            public const ushort respawnTimer = 25798;
            public const ushort nextRespawnTime = 13497;
            public const ushort monsterTypes = 6792;
            public const ushort MonsterPrefabs = 63934;
            public const ushort globalRespawnTimer = 9545;
            public const ushort globalNextRespawnTime = 342;
            public const ushort currentlyGlobalSpawningType = 44065;
            public const ushort roomNeededToSpawnErrors = 60754;
            public const ushort roomNeededToSpawn = 13063;
            public const ushort useGlobalTimerBeforeSpawn = 24504;
            public const ushort toBeSpawnedLater = 40409;
        }
        public static class TierUpgradeItem
        {
            public const ushort upgradeTierString = 55278;
            public const ushort upgradeToTier = 45016;
        }
        public static class TileArea
        {
            public const ushort SamplePosition = 13030;
            /// <summary>
            /// Count is an id named after its member. It is not a number of tiles, and tiles is a
            /// separate id.
            /// </summary>
            public const ushort Count = 47548;
            public const ushort tiles = 27698;
        }
        public static class TileManager
        {
            /// <summary>
            /// tileFieldFlags and wallUpgrades are the two ids of TileManager. Each names a member,
            /// not a flag value.
            /// </summary>
            public const ushort tileFieldFlags = 16362;
            public const ushort wallUpgrades = 52848;
        }
        public static class Trap
        {
            public const ushort isEnabled = 12598;
            public const ushort isSomeoneAffected = 19067;
        }
        public static class TrapIndyBrain
        {
            public const ushort moving = 37229;
            public const ushort collide = 43775;
            public const ushort todoRemoveMeCurrentServerPos = 10809;
            public const ushort unitsInside = 30348;
        }
        public static class TreasureManager
        {
            /// <summary>
            /// TreasureManager (Gold, capacity) and Treasury (currentGold, goldCapacity) are
            /// separate classes with their own ids. 65168 belongs to TreasureManager.Gold only.
            /// </summary>
            public const ushort Gold = 65168;
            public const ushort capacity = 64234;
        }
        public static class Treasury
        {
            public const ushort currentGold = 63182;
            public const ushort goldCapacity = 6789;
        }
        public static class TrollRockThrowerFight
        {
            public const ushort isSieged = 30428;
            public const ushort minimumRangeWhenSieged = 11483;
        }
        public static class TutorialManager
        {
            public const ushort tutorialMarkerDynamicTarget = 40217;
            public const ushort tutorialMarkerFlags = 45552;
        }
        public static class UndeadCommonBrainData
        {
            public const ushort resting = 58680;
            public const ushort restingPoints = 25659;
        }
        public static class UnitSpawnerImmediatelyInRandomCircle
        {
            public const ushort spawnArea = 5804;
            public const ushort offset = 28431;
        }
        public static class UnitType
        {
            public const ushort EffectiveTypes = 38947;
        }
        public static class VictoryReward
        {
            /// <summary>
            /// victoryPointsKingOfTheHill and victoryPointsDomination are two ids, unrelated to
            /// PlayerStats.victoryPoints (33189).
            /// </summary>
            public const ushort victoryPointsKingOfTheHill = 9596;
            public const ushort victoryPointsDomination = 40342;
        }
        public static class WorkerBuildGimmick
        {
            public const ushort buildingGimmick = 9644;
            /// <summary>
            /// carryingAmount here and BringCurrencyBackToRoom.carriedAmount are different names
            /// with different ids.
            /// </summary>
            public const ushort carryingAmount = 36942;
        }
        public static class WorkerHealMonster
        {
            public const ushort activeHealing = 25818;
        }
        public static class Workshop
        {
            public const ushort current = 58386;
        }
        public static class WorkshopManager
        {
            /// <summary>
            /// TotalToolboxes and ReservedToolboxes are WorkshopManager ids, separate from
            /// Workshop.current and from BuildCost.WorkshopPoints.
            /// </summary>
            public const ushort TotalToolboxes = 43333;
            public const ushort ReservedToolboxes = 7889;
        }
        public static class Workstation
        {
            /// <summary>
            /// Workstation holds eight ids. Several are small (924, 947, 791) and sit far from the
            /// rest, which shows again that the numbers follow no sequence.
            /// </summary>
            public const ushort HasReadyToFetchCurrency = 924;
            public const ushort playAnimationIds = 947;
            public const ushort UiPriority = 14947;
            public const ushort workspaceWorkingFlags = 60448;
            public const ushort lastOutputCreated = 38726;
            public const ushort maxWorkingUnits = 791;
            public const ushort workingUnits = 24073;
            public const ushort producedCurrency = 36224;
        }
    }
}
