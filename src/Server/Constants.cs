/*
 * Keeps the game's tunable numbers as public float and int fields on one component. Each field has
 * a Category, and most also have a Description that gives its meaning and unit. Other code reads
 * them through the static Instance property. That property finds the first Constants component in
 * the World, caches it in a static field, and searches again only when the cached one fails
 * IsValid. The values written here are the starting values of a newly created component.
 */
using System.Linq;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class Constants :
		IComponent,
		IValidatableObject
	{
		/// <summary>
		/// Static cache behind Instance. It is shared by every caller and is replaced whenever the
		/// cached component stops being valid.
		/// </summary>
		private static Constants instance;

		public Entity Entity { get; private set; }

		/// <summary>
		/// The four wall-bonus tiers rise in steps of 10 points: -20 for raw walls, then -10, 0 and
		/// +10 at Tier 3. A fully raw room therefore sits 30 points below a Tier 3 room. Of the
		/// four, only this raw value carries Synch.
		/// </summary>
		[Persist, Synch, Description("Efficiency bonus in % of a room fully enclosed with walls, but when no walls are upgraded (This is always displayed as 100% in client)"), Category("Production"), Constant]
		public float FortifiedWallBonusRaw = -20;

		[Persist, Description("Efficiency bonus in % of a room when all walls are upgraded to Tier 1"), Category("Production"), Constant]
		public float FortifiedWallBonusTier1 = -10;

		[Persist, Description("Efficiency bonus in % of a room when all walls are upgraded to Tier 2"), Category("Production"), Constant]
		public float FortifiedWallBonusTier2 = 0;

		[Persist, Description("Efficiency bonus in % of a room when all walls are upgraded to Tier 3"), Category("Production"), Constant]
		public float FortifiedWallBonusTier3 = 10;

		/// <summary>
		/// A normal wall holds 3 and a reinforced one holds 40, so with the same damage per hit a
		/// reinforced tile takes about 13 times the work.
		/// </summary>
		[Persist, Category("Digging"), Description("Amount of stone (=health) in any undigged normal wall tile."), Constant]
		public float WallHealth = 3;

		[Persist, Category("Digging"), Description("Amount of stone (=health) in an reinforced wall tile."), Constant]
		public float WallReinforcedHealth = 40;

		[Persist, Constant, Synch, Category("Digging"), Description("Amount of gold in a normal gold tile. Health is like normal wall tile, gold is gained all at once when digged.")]
		public float WallGoldAmount = 50;

		/// <summary>
		/// A rich gold tile holds 30000, which is six hundred times the 50 in a normal gold tile;
		/// the factor of 2 below doubles the digging damage against it.
		/// </summary>
		[Persist, Constant, Synch, Category("Digging"), Description("Amount of gold (=health) in a rich gold tile.")]
		public float WallRichGoldAmount = 30000;

		[Persist, Constant, Synch, Category("Digging"), Description("Factor how much faster rich gold (and diamond) is digged.")]
		public float RichGoldAndDiamondDamageFactor = 2;

		[Persist, Constant, Category("Resources"), Description("Base gold capacity of a normal treasure tile.")]
		public float BaseTreasuryCapacity = 50;

		/// <summary>
		/// 5 * 60f is 300 seconds, so a payday comes every five minutes.
		/// </summary>
		[Persist, Constant, Category("Resources"), Description("Interval in seconds between paydays.")]
		public float PaydayInterval = 5 * 60f;

		/// <summary>
		/// A plain multiplier: 1 leaves salaries unchanged and 0.5 would halve them.
		/// </summary>
		[Persist, Constant, Category("Resources"), Description("Factor to all units salary to either fast-balance 'salary vs. payday' or to be used in custom game settings.")]
		public float SalaryFactor = 1;

		/// <summary>
		/// This is a percent, not a fraction. With 75, destroying something that cost 400 gold
		/// returns 300.
		/// </summary>
		[Persist, Constant, Category("Resources"), Description("Percent of gold and mana refunded when player destroys his own rooms and gimmicks.")]
		public float Refund = 75;

		/// <summary>
		/// An int because it counts extractors per crystal; with the default, two crystals get four
		/// small extractors.
		/// </summary>
		[Persist, Constant, Category("Resources"), Description("Number of auto-build small extractors around a mana crystal in a library.")]
		public int LibraryExtractorSmallPerCrystal = 2;

		[Persist, Constant, Category("Worker"), Description("Factor to the worker's speed when fleeing from combat.")]
		public float WorkerFleeSpeedFactor = 3;

		/// <summary>
		/// These are base times in seconds; per the descriptions, the worker upgrade modifies this
		/// value and the gimmick build time.
		/// </summary>
		[Persist, Constant, Category("Worker"), Description("So many seconds is needed for a horde-worker to brew one barrel of beer. Modified with WorkerUpgrade")]
		public float TimeToBrewBeerBarrel = 10;

		[Persist, Constant, Category("Worker"), Description("So many seconds is needed to build any door or trap. Modified with WorkerUpgrade")]
		public float WorkerTimeToBuildGimmick = 2;

		[Persist, Constant, Category("Worker"), Description("So many seconds is needed to fill a tile")]
		public float WorkerTimeToFillTile = 5;	

		[Persist, Constant, Category("Worker"), Description("After so many seconds, worker will clean up treasure piles or beer barrels dropped by the evil hand.")]
		public float WorkerCleanupDroppedCollectibles = 60;

		/// <summary>
		/// Carry capacities are base values before buffs. The 150 gold a worker carries is three
		/// times its 50 mana.
		/// </summary>
		[Persist, Constant, Category("Worker"), Description("So much mana can one worker carry at a time without buffs.")]
		public float WorkerCarryManaCapacity = 50;

		[Persist, Constant, Category("Worker"), Description("So much gold can one worker carry at a time without buffs.")]
		public float WorkerCarryGoldCapacity = 150;

		[Persist, Constant, Category("Worker"), Description("So much workshop toolboxes (or spiderlair eggs) can one worker carry at a time without buffs.")]
		public float WorkerCarryToolboxesCapacity = 3;

		[Persist, Constant, Category("Worker"), Description("So much beer barrels can one worker carry at a time without buffs.")]
		public float WorkerCarryBeerCapacity = 1;

		/// <summary>
		/// Priorities are plain numbers with no enforced range. The defaults order Payday 80, Beer
		/// and Worship 70, OnStrike 65, Training 60, StaffRoom and BeatWorker 50, GuardRoom 45,
		/// Production 40 and FortifyWall 20, with Idle at 1 as the lowest fallback. Two ties exist,
		/// at 70 and at 50.
		/// </summary>
		[Persist, Constant, Category("Priorities"), Description("Fallback Priortiy for 'idling around' (you most probably want to have this at a very low value).")]
		public float PriorityIdle = 1;

		[Persist, Constant, Category("Priorities"), Description("Priortiy for 'getting your gold when in dept'.")]
		public float PriorityPayday = 80;
		
		[Persist, Constant, Category("Priorities"), Description("Priortiy for drinking beer (if the unit is thirsty at all)")]
		public float PriorityBeer = 70;
		
		[Persist, Constant, Category("Priorities"), Description("Priortiy for getting worshiped by servants (if the unit needs worshipping at all)")]
		public float PriorityWorship = 70;

		[Persist, Constant, Category("Priorities"), Description("Priortiy for waiting in treasury/brewery if too angry..")]
		public float PriorityOnStrike  = 65;
		
		[Persist, Constant, Category("Priorities"), Description("Priortiy for training new skills in arena (only if assigned some skill to learn).")]
		public float PriorityTraining = 60;

		[Persist, Constant, Category("Priorities"), Description("Priortiy for relaxing in staff room doing situps..")]
		public float PriorityStaffRoom = 50;

		[Persist, Constant, Category("Priorities"), Description("Priortiy for relaxing by beating up some worker..")]
		public float PriorityBeatWorker = 50;

		[Persist, Constant, Category("Priorities"), Description("Priority for patrolling in the guard room (only active if dropped into a guard room).")]
		public float PriorityGuardRoom = 45;

		[Persist, Constant, Category("Priorities"), Description("Priortiy for producing in rooms like workshop, armory etc..")]
		public float PriorityProduction = 40;
		
		[Persist, Constant, Category("Priorities"), Description("Priortiy for fortifying wall tiles.")]
		public float PriorityFortifyWall = 20;

		/// <summary>
		/// These rates are per minute. The staff room value 30 * 10 is 300 and the fight value 60 *
		/// 10 is 600, against 120 for idling, so fighting reduces boredom five times as fast as
		/// idling.
		/// </summary>
		[Persist, Constant, Category("Boredom"), Description("Amount of boredom points are reduced per minute if the unit does nothing usefull.")]
		public float DecreaseBoredomIdlePerMinute = 120;

		[Persist, Constant, Category("Boredom"), Description("Amount of boredom points reduced per minute while relaxing in staff room.")]
		public float DecreaseBoredomStaffRoomPerMinute = 30 * 10;

		[Persist, Constant, Category("Boredom"), Description("Amount of boredom points reduced per minute while fighting.")]
		public float DecreaseBoredomFightPerMinute = 60 * 10;
		
		[Persist, Constant, Category("Boredom"), Description("So many boredom does a unit loose when getting slapped.")]
		public float DecreaseBoredomPerSlap = 2;

		[Persist, Constant, Category("Boredom"), Description("So many seconds a bratling cannot be beaten up again after he finished being scared.")]
		public float BeatUpMinTimeUntilNextBeating = 15;

		/// <summary>
		/// 3 * 60f is 180 seconds; RestingInterval below uses the same three minutes.
		/// </summary>
		[Persist, Constant, Category("Production"), Description("Approximately each so many seconds, a demon unit goes to the Hall of Worship.")]
		public float WorshipInterval = 3 * 60f;
		
		[Persist, Constant, Category("Production"), Description("So much seconds a servant needs to reduce one worship point.")]
		public float WorshipReduceSeconds = 10f;

		[Persist, Constant, Category("Production"), Description("Approximately each so many seconds, an undead goes to its resting place.")]
		public float RestingInterval = 3 * 60f;
		
		[Persist, Constant, Category("Production"), Description("So much seconds a forsaken needs to clean one resting place.")]
		public float RestingCleanSeconds = 3f;

		[Persist, Constant, Category("Production"), Description("So much seconds an undead needs to stay on the final resting place to reduce one resting point.")]
		public float RestingReduceSeconds = 20f;

		[Persist, Constant, Category("Production"), Description("So many seconds is needed to fortify one wall")]
		public float TimeToFortifyWall = 20f;

		[Persist, Constant, Category("Production"), Description("So many seconds is needed to fortify one demon wall per (demon + 1)")]
		public float TimeToAutoFortifyDemonWall = 60f;

		/// <summary>
		/// These three are int weights measured against each other and sum to 113. Doing nothing
		/// gets 100 of 113 (about 88 percent), short wandering gets 10 (about 9 percent) and
		/// walking across the dungeon gets 3 (under 3 percent).
		/// </summary>
		[Persist, Constant, Category("GoofAround"), Description("Proportion probability to just stand and do nothing for 1-5 seconds.")]
		public int GoofAroundDoNothing = 100;

		[Persist, Constant, Category("GoofAround"), Description("Proportion probability to move around some short time.")]
		public int GoofAroundWander = 10;

		[Persist, Constant, Category("GoofAround"), Description("Proportion probability to walk to a total random position in the mountain (distribution).")]
		public int GoofAroundWanderAroundDungeon = 3;

		/// <summary>
		/// Speeds are in meters per second and rise from 0.5 through 0.9, 1.5 and 3.5 to 7. Only
		/// SpeedNormal carries Synch.
		/// </summary>
		[Persist, Constant, Category("Speed"), Description("Moving speed in meter per second for units with speed 'very slow'")]
		public float SpeedVerySlow = 0.5f;

		[Persist, Constant, Category("Speed"), Description("Moving speed in meter per second for units with speed 'slow'")]
		public float SpeedSlow = 0.9f;

		[Persist, Synch, Constant, Category("Speed"), Description("Moving speed in meter per second for units with speed 'normal'")]
		public float SpeedNormal = 1.5f;

		[Persist, Constant, Category("Speed"), Description("Moving speed in meter per second for units with speed 'fast'")]
		public float SpeedFast = 3.5f;
		
		[Persist, Constant, Category("Speed"), Description("Moving speed in meter per second for units with speed 'very fast'")]
		public float SpeedVeryFast = 7f;

		/// <summary>
		/// As a factor, 1.5 turns a normal-speed unit's 1.5 m/s into 2.25 m/s.
		/// </summary>
		[Persist, Constant, Category("Speed"), Description("So much faster is any unit when in combat or RTS-controlled")]
		public float BattleSpeedFactor = 1.5f;

		/// <summary>
		/// With the 0.2 floor, slowing effects can bring a normal-speed unit of 1.5 m/s no lower
		/// than 0.3 m/s.
		/// </summary>
		[Persist, Constant, Category("Speed"), Description("Minimum factor (from 0 to 1) that the speed can be reduced by effects. E.g. 0.2 means no less than 20% of original speed.")]
		public float SpeedFactorMin = 0.2f;

		[Persist, Constant, Category("Speed"), Description("Slowdown factor when carrying something (toolboxes, beer, loot etc.)")]
		public float CarryingSlowFactor = 0.5f;

		/// <summary>
		/// Unlike most fields, the three flag-pole values have no Description and lower-case names.
		/// Their defaults are 5, 5 and 20.
		/// </summary>
		[Persist, Constant, Category("FlagPole")]
		public float flagPoleCaptureRadius = 5;
		[Persist, Constant, Category("FlagPole")]
		public float flagPoleSecondsToCapture = 5;
		[Persist, Constant, Category("FlagPole")]
		public float flagPoleGuardRespawnTimer = 20;

		[Persist, Constant, Category("AI"), Description("Radius in meter in which other RTS-controlled units get alerted and count as 'one group' when one unit is attacked.")]
		public float AlertRadius = 15;

		[Persist, Constant, Category("AI"), Description("Radius in meter in which units actively engage in combat when in RTS mode. This is clamped by the units standard attack range.")]
		public float RtsAggroRadius = 8;

		[Persist, Constant, Category("AI"), Description("Time in seconds the unit must not receive damage until 'regeneration outside combat' kicks in.")]
		public float RegenerationOutsideCombatDelay = 20;

		[Persist, Constant, Category("AI"), Description("Interval in seconds when to draw nearby units into the fight")]
		public float FightAlarmInterval = 5;

		/// <summary>
		/// The alarm distances depend on the source: 20 m for a normal fight, 30 m for an attack on
		/// the heart and 40 m for a signal horn. FightAlarmInterval sets the 5-second spacing
		/// between alarms.
		/// </summary>
		[Persist, Constant, Category("AI"), Description("Approximate distance in meter to the nearest normal fight to be alerted.")]
		public float FightAlarmDistanceNormal = 20;

		[Persist, Constant, Category("AI"), Description("Approximate distance in meter to the nearest signal horn with enemies.")]
		public float FightAlarmDistanceGuardRoom = 40;

		[Persist, Constant, Category("AI"), Description("Approximate distance in meter to be alerted when the dungeon heart is attacked.")]
		public float FightAlarmDistanceHeart = 30;

		/// <summary>
		/// Changing this alters only how often healing is applied, not the health per second, so a
		/// longer interval means larger but rarer heals.
		/// </summary>
		[Persist, Constant, Category("AI"), Description("Interval in seconds that units in hospital (or hall of admiration) gets healed. Does not influence the health per second, just the interval")]
		public float HealingIntervalHospital = 5;
		
		/// <summary>
		/// A multiplier of 2.0 turns a 30-damage hit into 60 on a critical.
		/// </summary>
		[Persist, Constant, Category("Combat"), Description("Multiplier to damage when hit by a critical hit.")]
		public float CriticalHitMultiplier = 2.0f;

		/// <summary>
		/// The 2.5 seconds is added on top of any stun that also knocks back, so a 1-second
		/// knockback stun keeps a unit down for 3.5 seconds.
		/// </summary>
		[Persist, Constant, Category("Combat"), Description("Time in seconds, a unit that is knocked down to the ground needs to get up again. (Hint: This is an implicit time that is added to every stun timing that also do knockbacks).")]
		public float TimeToGetUpAfterKnockback = 2.5f;

		[Persist, Constant, Category("Evil Interest"), Description("Time in seconds for an evil interest until worn off.")]
		public float EvilInterestDuration = 70;

		[Persist, Constant, Category("Evil Interest"), Description("Distance in meter in which a unit / collectible can be dropped to trigger evil interest.")]
		public float EvilInterestDistance = 2.3f;

		/// <summary>
		/// Has no initializer, so this template reference is null until something assigns it.
		/// </summary>
		[Persist, Constant]
		public EntityTemplate FogOfWarUncoverTemplate;

		/// <summary>
		/// Returns the cached component while IsValid accepts it. Otherwise it calls Get, so a
		/// destroyed or replaced Constants is found again on the next access.
		/// </summary>
		public static Constants Instance
		{
			get { return instance.IsValid() ? instance : Get(); }
		}
		/// <summary>
		/// Takes the first Constants component that World.CmpList yields and stores it in the
		/// static cache. If there is none, FirstOrDefault gives null, and that null is cached and
		/// returned.
		/// </summary>
		static Constants Get()
		{
			instance = World.CmpList<Constants>().FirstOrDefault();
			return instance;
		}
	}
}
