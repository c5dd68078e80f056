/*
 * Server-side unit behaviour and worker jobs. Unit turns an entity's combat and owner callbacks
 * into named events, and WarhoundBrain keeps a summoned monster near its master and copies the
 * master's attack target. Each job class holds the shared data a worker needs and returns the
 * matching activity from GetActivity. That activity (BrewBeer, BringCurrencyBackToRoom or
 * BringLoot) reads the job through Data and advances Data.Stage. Each activity registers guard
 * Thoughts in OnPush that stop it when its preconditions fail, yields brain instructions from
 * PerformAll, and undoes its side effects in OnPop.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Server;
using SeltaliaAsync.Evil;
namespace Seltalia.Server {
#region Components
/// <summary>
/// Event hub for one entity: it is wired up in OnEndCreate and raises events from the combat and
/// ownership callbacks it registers there.
/// </summary>
public class Unit: System.IDisposable, IComponent, IComponentCreationCallback, IComponentSynch, IValidatableObject  {
public Unit()  {
}

public Entity Entity {
	get; private set;
}
/// <summary>
/// Every getter builds a fresh registrar keyed by the event name. Created, Destroyed, Died and
/// OwnerChanged are static and pass null as the first argument; the damage and life-threshold
/// events below pass this unit instead.
/// </summary>
public static EventRegistrar<EventManager.SenderOnly<Unit>, Unit> Created { get { return new EventRegistrar<EventManager.SenderOnly<Unit>, Unit>(null, "Created"); } }
public static EventRegistrar<EventManager.SenderOnly<Unit>, Unit> Destroyed { get { return new EventRegistrar<EventManager.SenderOnly<Unit>, Unit>(null, "Destroyed"); } }
public static EventRegistrar<EventManager.SenderOnly<Unit>, Unit> Died { get { return new EventRegistrar<EventManager.SenderOnly<Unit>, Unit>(null, "Died"); } }
public EventRegistrar<EventManager.SenderOnly<Unit>, Unit> DamageReceived { get { return new EventRegistrar<EventManager.SenderOnly<Unit>, Unit>(this, "DamageReceived"); } }
public EventRegistrar<EventManager.SenderOnly<Unit>, Unit> LifeDroppedBelow25Percent { get { return new EventRegistrar<EventManager.SenderOnly<Unit>, Unit>(this, "LifeDroppedBelow25Percent"); } }
public EventRegistrar<EventManager.SenderOnly<Unit>, Unit> LifeDroppedBelow50Percent { get { return new EventRegistrar<EventManager.SenderOnly<Unit>, Unit>(this, "LifeDroppedBelow50Percent"); } }
public EventRegistrar<EventManager.SenderOnly<Unit>, Unit> LifeDroppedBelow75Percent { get { return new EventRegistrar<EventManager.SenderOnly<Unit>, Unit>(this, "LifeDroppedBelow75Percent"); } }
public EventRegistrar<EventManager.SenderOnly<Unit>, Unit> UnkillableAboutToGetKilled { get { return new EventRegistrar<EventManager.SenderOnly<Unit>, Unit>(this, "UnkillableAboutToGetKilled"); } }
public static EventRegistrar<Action<Unit, OwnerEn>, Unit, OwnerEn> OwnerChanged { get { return new EventRegistrar<Action<Unit, OwnerEn>, Unit, OwnerEn>(null, "OwnerChanged"); } }
/// <summary>
/// Only a new creation raises Created and registers the callbacks; with isNewCreated false this
/// method does nothing. A null Combat means Died and DamageReceived never fire for this unit.
/// </summary>
public  void OnEndCreate(bool isNewCreated) {
	if (isNewCreated) {
		Created.Raise(this);
		Entity.OnOwnerChanged.Register(OnOwnerChanged);
		var combat = Entity.Combat;
		if (combat != null) {
			combat.Died.Register0(OnDied);
			combat.DamageReceived.Register0(OnDamageReceived);
		}

	}
}

/// <summary>
/// Only raises Destroyed; the callbacks registered in OnEndCreate are not removed here.
/// </summary>
public void Dispose() {
	Destroyed.Raise(this);
}

private void OnDied() {
	Died.Raise(this);
}

/// <summary>
/// Thresholds are tested on every hit, not only when one is crossed. A hit that leaves 20% raises
/// the 75, 50 and 25 events in that order, and each later hit at or below a threshold raises it
/// again. The unkillable check needs Health to equal exactly 1.
/// </summary>
private void OnDamageReceived() {
	DamageReceived.Raise(this);
	var combat = Entity.Combat;
	if (combat.HealthPercent <= 75f)
		LifeDroppedBelow75Percent.Raise(this);
	if (combat.HealthPercent <= 50f)
		LifeDroppedBelow50Percent.Raise(this);
	if (combat.HealthPercent <= 25f)
		LifeDroppedBelow25Percent.Raise(this);
	if (combat.Unkillable && combat.Health == 1f)
		UnkillableAboutToGetKilled.Raise(this);
}

/// <summary>
/// Adapts the entity's (Entity, OwnerEn) callback to the static OwnerChanged event, passing this
/// unit and the previous owner.
/// </summary>
private void OnOwnerChanged(Entity entity, OwnerEn oldOwner) {
	OwnerChanged.Raise(this, oldOwner);
}

}



/// <summary>
/// Brain for a summoned monster. It follows its master, teleports when a follow move fails, and
/// attacks whatever the master attacks.
/// </summary>
[EvilRequireComponent(typeof(SummonedMonster))]
public class WarhoundBrain: ActivityFightAwareMoveWhenHit, IActivityPriorized, IBrainStartActivity  {
	[NonSerialized]
	private Entity master;
	[NonSerialized]
	private PuppetAttack myAttack;
	[NonSerialized]
	private PuppetAttack masterAttack;
	[PersistAttribute]
	[Hidden]
	private Follower.MovementData moveBackToMasterData;
	[PersistAttribute]
	private float maxDistanceFromMaster = 30f;
	[Hidden]
	[PersistAttribute]
	private Pos relativeToMasterPosition = new Pos(-1.5f, -2.5f);
	public WarhoundBrain()  {
	}
	/// <summary>
	/// The three NonSerialized references are rebuilt on every creation, whatever isNewCreated is.
	/// CmpOrAdd makes sure both entities have a PuppetAttack, which OnPush needs to subscribe to
	/// masterAttack.OnAttack.
	/// </summary>
	public override void OnEndCreate(bool isNewCreated) {
	base.OnEndCreate(isNewCreated);
		master = Entity.Cmp<SummonedMonster>().Master;
		masterAttack = master.CmpOrAdd<PuppetAttack>();
		myAttack = Entity.CmpOrAdd<PuppetAttack>();
	}
	/// <summary>
	/// Sets up three triggers: a leash check every second against maxDistanceFromMaster, a copy of
	/// the master's attack whenever the master attacks a different target, and a formation check
	/// every 2.1 seconds. Both movement triggers lead to MoveTowardsMaster.
	/// </summary>
	public override void OnPush() {
	base.OnPush();
		Thought.Every(1f)
			.When(TooFarFromMaster)
			.Do(MoveTowardsMaster);
		Thought.WhenEvent(masterAttack.OnAttack)
			.When(AttackingDifferentTarget)
			.Do(AttackMastersTarget);
		Thought.Every(2.1f)
			.When(IdleAndFarFromMaster)
			.Do(MoveTowardsMaster);
	}
	/// <summary>
	/// Returns false while the master is being carried or while Performing is false. The goal is
	/// the master's location combined with relativeToMasterPosition. Squared distances are compared
	/// with 1, so the check fires once the goal is more than 1 unit away.
	/// </summary>
	private bool IdleAndFarFromMaster() {
		if (master.Pickup != null && master.Pickup.Carried)
			return false;
		if (!Performing) return false;
		var targetPos = master.Location.location * relativeToMasterPosition;
		var distanceTarget = targetPos.DistanceSq(Entity.Location.Position);
		return distanceTarget > 1f;
	}
	private bool AttackingDifferentTarget() {
		return myAttack.Data != masterAttack.Data;
	}
	/// <summary>
	/// Runs this unit's PuppetAttack with the master's attack data and aborts if interrupted.
	/// </summary>
	private BrainInstruction AttackMastersTarget() {
		return Wait(myAttack, masterAttack.Data, BrainAbortAction.Abort);
	}
	/// <summary>
	/// The first call starts a follow move. Any later call while that move's status is anything but
	/// Success drops the move and places the hound on a free spot 1 to 3 units from the master
	/// within a 180-degree arc. It then returns no instruction, so the next trigger starts a fresh
	/// follow.
	/// </summary>
	private BrainInstruction MoveTowardsMaster() {
		if (moveBackToMasterData != null && moveBackToMasterData.Status != Follower.Status.Success) {
			moveBackToMasterData = null;
			Entity.Location.Position = ServerUtils.GetFreeSpot(new ArcSlice { Arc = 180, MinDistance = 1, MaxDistance = 3 }, Entity.Owner, master.Location.location);
			return null;
		}
		moveBackToMasterData = new Follower.MovementData(master.Location, relativeToMasterPosition);
		return Wait(Follower, moveBackToMasterData, BrainAbortAction.Abort);
	}
	/// <summary>
	/// Suppressed while the master is carried; otherwise true once the hound is outside the 30-unit
	/// default range of the master's position.
	/// </summary>
	private bool TooFarFromMaster() {
		if (master.Pickup != null && master.Pickup.Carried)
			return false;
		Pos position = Entity.Location.Position;
		return !position.InRange(master.Location.Position, maxDistanceFromMaster);
	}
	public int ActivityPriority {
		get {return 0;}
	}
}
#endregion
#region Jobs
public class BrewJob: JobLocationTarget  {
	public Brewery Brewery;
	public Workstation Workstation;

	public BrewJob()  {
	}

	public override Job.CategoryEn Category {
		get {return Job.CategoryEn.BrewBeer;}
	}
	public override Activity GetActivity(WorkerBrain worker) {
	return worker.Entity.CmpOrAdd<BrewBeer>();
	}
	/// <summary>
	/// Targets the workstation entity's location, so workstation must be non-null; the brewery is
	/// stored only for the activity's checks.
	/// </summary>
	public static BrewJob Create(Brewery brewery, Workstation workstation) {
		var job = new BrewJob();
		job.Brewery = brewery;
		job.Workstation = workstation;
		job.Target = workstation.Entity.Location;
		return job;
	}
}
#endregion
#region JobActivities
/// <summary>
/// Worker activity that walks into the workstation's bounds, then adds production every second
/// until a guard thought stops it.
/// </summary>
public class BrewBeer: JobActivity<BrewJob>, IActivityPerformAll, IBrainDescription  {
	[PersistAttribute]
	[Hidden]
	private EvilBounds workstationBounds;
	[Hidden]
	[PersistAttribute]
	private Thought startBrewingThought;
	[PersistAttribute]
	[Hidden]
	private Workstation registeredAtProducing;

	public BrewBeer()  {
	}
	/// <summary>
	/// Keeps at most one SetWorkingHere(true) registration per activity. Assigning the same value
	/// does nothing. Assigning a new value first releases the old workstation if it is valid, so
	/// assigning null releases it.
	/// </summary>
	private Workstation RegisteredAtProducing {
		get{
			return registeredAtProducing;
		}
		set
		{
			if (registeredAtProducing == value) return;
			if (registeredAtProducing.IsValid())
				registeredAtProducing.SetWorkingHere(Entity, false);
			registeredAtProducing = value;
			if (registeredAtProducing.IsValid())
				registeredAtProducing.SetWorkingHere(Entity, true);
		}
	}  
	public override void OnPush() {
		base.OnPush();
		Thought.When(WorkplaceSuddenlyGoneOrBusy)
			.Stop();
		// If we have a workstation boundary dimension requirement then use that
		// as the bounds, otherwise take the size of the tile
		var workstationGimmickDimensionRequirement = Data.Workstation.Entity.Cmp<GimmickDimensionRequirement>();
		if (workstationGimmickDimensionRequirement != null) {
			workstationBounds = workstationGimmickDimensionRequirement.GetBounds();
		} else {
			// No dimension requirement exists here, so the bounds are set to the workstation's
			// own tile.
			workstationBounds = Data.Workstation.Entity.Location.Tile.GetBounds();
		}

		// If the worker starts inside the bounds, brewing begins at once; otherwise a 0.2-second
		// poll starts it on arrival.
		if (IsInsideWorkstation()) {
			StartBrewing();
		} else {
			startBrewingThought = Thought
				.Every(0.2f)
				.When(IsInsideWorkstation)
				.Do(StartBrewing);
		}
	}
	/// <summary>
	/// Yields one instruction: empty the full output, or otherwise walk between workplaces. The job
	/// is then marked Partial. Beer is produced by the thought from StartBrewing, not by this
	/// coroutine.
	/// </summary>
	public IEnumerable<BrainInstruction> PerformAll() {
		if (ProductionOutputFilled()) {
			yield return StartCleanProductionOutput();
		} else {
			yield return Wait(Entity.CmpOrAdd<ProductionWalkBetweenWorkplaces>(), Data.Workstation, BrainAbortAction.Abort);
		}
		Data.Stage = Job.Progress.Partial;
	}

 	private bool ProductionOutputFilled() {
		return Data.Workstation.HasReadyToFetchCurrency;
	}

	private BrainInstruction StartCleanProductionOutput() {
		return Wait(Entity.CmpOrAdd<ProductionCleanProductionOutput>(), Data.Workstation, BrainAbortAction.Abort);
	}

	/// <summary>
	/// Returns null because it is also used as a thought's Do target. Disposing the polling thought
	/// keeps brewing from starting twice.
	/// </summary>
	private BrainInstruction StartBrewing() {
		Data.Stage = Job.Progress.Working;
		Thought.Every(1.0f)
			.Do(HandleCreateBeer)
			.Quiet();
		if (startBrewingThought.IsValid())
			startBrewingThought.Dispose();
		startBrewingThought = null;
		RegisteredAtProducing = Data.Workstation;
		return null;
	}

	/// <summary>
	/// Progress per one-second tick is 1/max(1, T), where T is the base brew time divided by the
	/// worker speedup and by room efficiency times the global factor. For example, a base time of
	/// 60, speedup 1, room efficiency 0.5 and global factor 1 give T = 120, so each tick adds
	/// 1/120. Any T below 1 adds a whole 1 per tick.
	/// </summary>
	private BrainInstruction HandleCreateBeer() {
		var efficiencyFactor = Data.Brewery.Entity.Cmp<Room>().EfficiencyFactor;
		efficiencyFactor *= Entity.GetManager<BeerManager>().GlobalProductionSpeedFactor;
		float timeToBrew = Constants.Instance.TimeToBrewBeerBarrel / Worker.WorkSpeedupFactor / efficiencyFactor;
		BrainInstruction result = null;
			Data.Workstation.AddProduction(1f/Math.Max(1f, timeToBrew));
		return result;
	}
	private bool IsInsideWorkstation() {
		return workstationBounds.Contains(Entity.Location.Position);
	}

	/// <summary>
	/// Removes a pending start poll and releases the workstation registration through the property
	/// setter.
	/// </summary>
	public override void OnPop()
	{
		base.OnPop();
		if (startBrewingThought != null)
			startBrewingThought.Dispose();
		startBrewingThought = null;
		RegisteredAtProducing = null;
	}
	/// <summary>
	/// A null Data never stops the activity. Otherwise it stops when the brewery is gone or full,
	/// or when the workstation is gone or refuses this worker.
	/// </summary>
	private bool WorkplaceSuddenlyGoneOrBusy() {
		if (Data == null)
			return false;
		if (!Data.Brewery.IsValid())
			return true;
		if (Data.Brewery.IsFull)
			return true;
		if (!Data.Workstation.IsValid())
			return true;
		if (!Data.Workstation.CanWorkHere(Entity))
			return true;
		return false;
	}
	public ActivityInfo ActivityInfo {
		get {return new ActivityInfo {ActivityDescription = Loca.activity_brew_beer, ActivityType = ActivityTypeEn.BrewBeer };}
	}
}
#endregion
#region Jobs
/// <summary>
/// Job to carry currency lying on one tile, Place, back into Manager's storage.
/// </summary>
public class BringCurrencyBackToRoomJob: JobSingleTile, IJobWithCurrencyManager  {
	public BringCurrencyBackToRoomJob()  {
	}

	public override Job.CategoryEn Category {
		get {return Job.CategoryEn.CleanupCurrency;}
	}
	public CurrencyManagerBase Manager {
		get; set;
	}
	/// <summary>
	/// Returns null when there is no manager.
	/// </summary>
	public static BringCurrencyBackToRoomJob Create(Tile from,
	                                                CurrencyManagerBase manager) {
		if (manager == null)
			return null;
		var job = new BringCurrencyBackToRoomJob();
		job.Place = from;
		job.Manager = manager;
		return job;
	}
	public override Activity GetActivity(WorkerBrain worker) {
	return worker.Entity.CmpOrAdd<BringCurrencyBackToRoom>();
	}
	/// <summary>
	/// The cast runs only after the base check passes, because &amp;&amp; short-circuits; jobs on
	/// the same tile with different managers count as different jobs.
	/// </summary>
	public override bool IsSameJob(object obj) {
		return base.IsSameJob(obj) && Manager == ((BringCurrencyBackToRoomJob)obj).Manager;
	}
	Tile IJobWithCurrencyManager.TargetTile {
		get {
			return Place;
		}
	}

	bool IJobWithCurrencyManager.IsOnTheWay {
		get {
			return ResponsibleWorker != null;
		}
	}

	/// <summary>
	/// Until a worker is actually carrying, this is what the manager holds on the tile; after that
	/// it is the worker's carried amount.
	/// </summary>
	float IJobWithCurrencyManager.Amount {
		get {
			if (Stage == Job.Progress.Unstarted || Stage == Job.Progress.Preparing || ResponsibleWorker == null)
				return Manager.Get(Place);
			var component = ResponsibleWorker.Cmp<BringCurrencyBackToRoom>();
			// This is the edge case where the amount hasn't been set yet.
			if (component == null)
				return 0f;
			return component.CarriedAmount;
		}
	}
	public override IEnumerable<Tile> PossibleTargetTiles {
		get {
			return new []{Place};
		}
	}
}
#endregion
#region JobActivities
/// <summary>
/// Picks up the currency on a tile and drops it into the nearest non-full storage tiles. Anything
/// still carried when the activity ends is dropped as loot.
/// </summary>
[Seltalia.Shared.Hidden]
public class BringCurrencyBackToRoom: JobActivity<BringCurrencyBackToRoomJob>, IActivityPerformAll, IBrainDescription  {
	[Seltalia.Shared.Hidden]
	[SynchAttribute]
	[PersistAttribute]
	[AllowNullAttribute]
	private float carriedAmount;
	[PersistAttribute]
	[Hidden]
	private CurrencyReserveToken reserved;
	[PersistAttribute]
	[Hidden]
	public CurrencyManagerBase manager;
	[PersistAttribute]
	[SynchAttribute]
	[Hidden]
	private string carryResourceType;
	[PersistAttribute]
	[Hidden]
	private Tile targetPile;

	public BringCurrencyBackToRoom()  {
	}
	public float CarriedAmount {
		get{
			return carriedAmount;
		}
		set
		{
			ServerUtils.Set(this, 64532, ref carriedAmount, value);
		}
	}  
	/// <summary>
	/// Replacing the token disposes the old one, so assigning null releases the reservation.
	/// </summary>
	private CurrencyReserveToken Reserved {
		get {
			return reserved;
		}
		set {
			if (reserved != null) {
				reserved.Dispose();
			}
			reserved = value;
		}
	}
	public string CarryResourceType {
		get{
			return carryResourceType;
		}
		set
		{
			ServerUtils.Set(this, 19541, ref carryResourceType, value);
		}
	}  
	/// <summary>
	/// The carry type is the manager component's name with a trailing "Manager" removed. Updating
	/// CleanupCurrency jobs lets other jobs of that category react to this worker taking one.
	/// </summary>
	public override void OnPush() {
		base.OnPush();
		Thought.When(StorageIsFull)
			.Stop();
		manager = Data.Manager;
		CarryResourceType = ComponentUtilsServer.GetComponentName(manager).StripEnd("Manager");
		Entity.GetManager<JobManager>().UpdateJobsWithCategory(Job.CategoryEn.CleanupCurrency);
	}
	/// <summary>
	/// Reserves the tile's amount before walking, so another worker cannot claim it on the way.
	/// </summary>
	public IEnumerable<BrainInstruction> PerformAll()
	{
		var amount = manager.Get(Data.Place);
		if (amount <= 0)
			yield return Abort("Nothing at target tile");

		Reserved = manager.Reserve(Data.Place, amount);
		if (Reserved == null || Reserved.Amount <= 0)
			yield return Abort("Could not reserve");

		// Both invalid-token guards, one event-based and one polled every 0.8 seconds, are scoped
		// by using and last only for the walk.
		using (Thought.When(MyTokenGotInvalid).Stop()) {
		using (Thought.Every(0.8f).When(MyTokenGotInvalid).Stop()) {
		    yield return Move(Data.Place.Center, 1.5f);
		}
		}

		// The reservation is released before paying, so PayFrom can take the currency it covered.
		Reserved = null;
		Data.Stage = Job.Progress.Working;
		var rest = amount;

		// PayFrom lowers rest by what it takes. For example, amount 50 with rest 20 left means 30
		// is carried. If rest is unchanged the coroutine ends without marking the job finished.
		manager.PayFrom(Data.Place, ref rest, Entity);
		if (rest == amount)
			yield break; // nothing changed at all

		CarriedAmount = amount - rest;
		Entity.ServerAnimation.SetTransportSpeed(true);
		while (CarriedAmount > 0) {
			targetPile = FindNearestStorageTile();
			if (!targetPile.IsValid()) {
				Log("no storage pile in {0} found. Maybe unreachable?", manager);
				yield break;
			}

			// Stops the walk if the chosen pile fills up on the way; the check after the move then
			// retries with another tile.
			Mover.Thought.Every(0.4f).When(TargetPileFull).Stop();

			yield return Move(GetMoveTargetPos(targetPile));
			if (TargetPileFull())
				continue; /* Try again at next tile */
			var current = CarriedAmount;
			// TryAdd lowers current to what did not fit. For example, carrying 30 to a tile that
			// takes 12 leaves current at 18 and shows 12 as a floating number. The loop then
			// continues with 18 carried.
			var everything = manager.TryAdd(GetMoveTargetPos(targetPile), ref current, Entity);
			FloatingNumber? type = null;
			if (manager is TreasureManager)
				type = FloatingNumber.Gold;
			else if (manager is SpellManager)
				type = FloatingNumber.Mana;
			if (type != null)
				RPopup.FloatingNumberOn(Entity, CarriedAmount - current, (FloatingNumber)type);
			if (everything) {
				Data.Stage = Job.Progress.Finished;
				Entity.ServerAnimation.SetTransportSpeed(false);
				CarriedAmount = 0f;
				yield break;
			}
			CarriedAmount = current;
		}
	}

	/// <summary>
	/// Any amount still carried becomes loot at the worker's position, so an interrupted trip does
	/// not lose currency. The fields are then reset and the reservation released.
	/// </summary>
	public override void OnPop()
	{
		base.OnPop();
		Entity.ServerAnimation.SetTransportSpeed(false);
		if (CarriedAmount > 0 && manager != null)
			manager.AddOrCreateLootAtPosition(CarriedAmount, Entity.Location.Position, Entity);
		CarriedAmount = 0;
		CarryResourceType = null;
		Reserved = null;
	}
	private bool StorageIsFull() {
		return Data.Manager == null || Data.Manager.IsFull;
	}
	/// <summary>
	/// Returns an invalid tile when no storage tile has room or none can be reached on the
	/// home-region cost field.
	/// </summary>
	private Tile FindNearestStorageTile() {
		var storageTiles = Data.Manager.AllStorageTiles.Where((t => !Data.Manager.IsTileFull(t)));
		return ServerUtils.FindNearestTile(Entity.Region.CostFieldUnitsInHomeRegion, Entity.Location.Tile, (t => t), storageTiles);
	}

	/// <summary>
	/// For a TreasureManager, positions are adjusted for the royal treasury; BringLoot applies the
	/// same adjustment.
	/// </summary>
	private Pos GetMoveTargetPos(Tile tile) {
		if (manager is TreasureManager) {
			return ((TreasureManager) manager).AdjustForRoyalTreasury(tile.Center);
		}
		return tile.Center;
	}
	private bool MyTokenGotInvalid() {
		if (Reserved == null || !Reserved.IsAvailable)
			return true;
		return false;
	}

	private bool TargetPileFull() {
		return Data.Manager.IsTileFull(targetPile);
	}
	public ActivityInfo ActivityInfo {
		get {return new ActivityInfo {ActivityDescription = Loca.activity_bring_loot, ActivityType = ActivityTypeEn.BringLoot };}
	}
}
#endregion
#region Jobs
/// <summary>
/// Job to carry a loot entity with a WorkerCollectible to storage; Amount is the loot's current
/// value, or 0 once the loot is null.
/// </summary>
public class BringLootJob: JobLocationTarget, IJobWithCurrencyManager  {
	public Loot Loot;
	public WorkerCollectible Collectible;

	public BringLootJob()  {
	}
	float IJobWithCurrencyManager.Amount {
		get {
			return Loot == null ? 0 : Loot.Current;
		}
	}
	public override Job.CategoryEn Category {
		get {return Job.CategoryEn.BringLoot;}
	}
	/// <summary>
	/// Returns null when the loot is null, has no WorkerCollectible or has no manager.
	/// </summary>
	public static BringLootJob Create(Loot loot) {
		if (loot == null)
			return null;
		var collectible = loot.Entity.Cmp<WorkerCollectible>();
		if (collectible == null)
			return null;
		var job = new BringLootJob();
		job.Loot = loot;
		job.Collectible = collectible;
		job.Target = loot.Entity.Location;

		job.Manager = loot.Manager;
		if (job.Manager == null)
			return null;

		return job;
	}
	public override Activity GetActivity(WorkerBrain worker) {
	return worker.Entity.CmpOrAdd<BringLoot>();
	}
	/// <summary>
	/// Tile.Invalid while the target location is not valid.
	/// </summary>
	Tile IJobWithCurrencyManager.TargetTile {
		get {
			return !Target.IsValid() ? Tile.Invalid : Target.Entity.Location.Tile;
		}
	}

	bool IJobWithCurrencyManager.IsOnTheWay {
		get {
			return ResponsibleWorker != null;
		}
	}
	public CurrencyManagerBase Manager {
		get; set;
	}
}
#endregion
#region JobActivities
/// <summary>
/// Picks up a loot bag, carries it to storage, and destroys it once everything has been stored.
/// </summary>
[Seltalia.Shared.Hidden]
public class BringLoot: JobActivity<BringLootJob>, IActivityPerformAll, IBrainDescription  {
	[PersistAttribute]
	[Hidden]
	[SynchAttribute]
	[AllowNullAttribute]
	private Entity carriedLootbag;

	public BringLoot()  {
	}
	public Entity CarriedLootbag {
		get{
			return carriedLootbag;
		}
		set
		{
			ServerUtils.Set(this, 28522, ref carriedLootbag, value);
		}
	}  
	/// <summary>
	/// The loot check runs both as an event guard and as a 0.8-second poll; running out of storage
	/// also stops the activity.
	/// </summary>
	public override void OnPush() {
		base.OnPush();
		Thought.When(MyLootGotInvalid)
			.Stop();
		Thought.Every(0.8f)
			.When(MyLootGotInvalid)
			.Stop();
		Thought.When(StorageIsFull)
			.Stop();
		Entity.GetManager<JobManager>().UpdateJobsWithCategory(Job.CategoryEn.BringLoot);
	}
	/// <summary>
	/// If the bag is not carried yet, the worker walks within 0.2 units of it and attaches it; if
	/// someone else carries it, the activity aborts. While carried, the bag's PreventPicking is
	/// raised, and DetachLootbag lowers it again.
	/// </summary>
	public IEnumerable<BrainInstruction> PerformAll() {
		if (!Data.Manager.IsValid())
			yield return Abort();
		if (Data.Collectible.CarriedBy == null) {
			// we havent attached the loot bag yet. Walk towards it
			if (Entity.Location.Position.Distance(Data.Target.Position) > 0.2f)
				yield return Move(Data.Target.Position);

			Data.Stage = Job.Progress.Working;
			AttachLootbag(Data.Loot.Entity);
		} else if (Data.Collectible.CarriedBy != Entity) {
			LoggingBase<IComponent>.Fail(this, "Why is the invariant thought {0} not working? Ask Alex.", "MyLootGotInvalid");
			yield return Abort();
		}

		CarriedLootbag = Data.Loot.Entity;
		if (CarriedLootbag.Pickup != null)
			CarriedLootbag.Pickup.PreventPicking.Increment(this);
		while (Data.Loot.Current > 0f) {
			// Centers of every non-full storage tile are passed to the mover together, which
			// chooses among them.
			var tiles = Data.Manager.AllStorageTiles.
			            Where(t => !Data.Manager.IsTileFull(t)).
			            Select(t => t.Center).ToList();
			var tm = Data.Manager as TreasureManager;
			if (tm != null) {
				for (int i = 0; i < tiles.Count; i++) {
					tiles[i] = tm.AdjustForRoyalTreasury(tiles[i]);
				}
			}

			if (tiles.Count == 0) {
				Log("no storage pile in {0} found. Maybe unreachable?", Data.Manager);
				yield break;
			}
			// Stops quietly if the bag was taken over during the previous step.
			if (Data.Collectible.CarriedBy != Entity)
				yield break;

			yield return Wait(Mover, Mover.MovementData.Move(tiles), BrainAbortAction.Abort);
			var current = Data.Loot.Current;
			// Adds at the worker's arrival position. What did not fit stays on the loot, and the
			// loop chooses new tiles for it.
			var everything = Data.Manager.TryAdd(Entity.Location.Position, ref current, Entity);
			if (Data.Loot.Current - current > 0) {
				FloatingNumber? type = null;
				if (Data.Manager is TreasureManager)
					type = FloatingNumber.Gold;
				else if (Data.Manager is SpellManager)
					type = FloatingNumber.Mana;
				if (type != null)
					RPopup.FloatingNumberOn(Entity, Data.Loot.Current - current, (FloatingNumber)type);
			}
			// Full success detaches the bag before destroying the loot entity.
			if (everything) {
				Data.Stage = Job.Progress.Finished;
				DetachLootbag();
				World.Destroy(Data.Loot);
				yield break;
			}
			Data.Loot.Current = current;
		}
	}

	public override void OnPop()
	{
		base.OnPop();
		DetachLootbag();
	}
	private bool StorageIsFull() {
		return Data.Manager == null || Data.Manager.IsFull;
	}

	/// <summary>
	/// A bag with zero currency is destroyed and cleared from the job as a side effect of this
	/// check, which then returns true. A bag carried by another entity also counts as invalid.
	/// </summary>
	private bool MyLootGotInvalid() {
		if (Data == null || !Data.Loot.IsValid())
			return true;
		if (Data.Loot.Current == 0f) {
			LoggingBase<IComponent>.Fail(
				"Found loot bag ({0}) with current=0. EXTERMINATE!",
				Data.Loot);
			World.Destroy(Data.Loot);
			Data.Loot = null;
			return true;
		}
		if (Data.Collectible.CarriedBy != null && Data.Collectible.CarriedBy != Entity)
			return true;
		return false;
	}
	/// <summary>
	/// Tolerates an invalid bag. CarriedBy is cleared only if this entity holds the bag. The bag is
	/// dropped at the worker's position with a random heading.
	/// </summary>
	public void DetachLootbag() {
		Log("DetachLootbag {0}", CarriedLootbag);
		if (!CarriedLootbag.IsValid())
			return;
		var component = CarriedLootbag.Cmp<WorkerCollectible>();
		if (component != null && component.CarriedBy == Entity) {
			component.CarriedBy = null;
		}
		Entity.ServerAnimation.SetTransportSpeed(false);
		CarriedLootbag.Location.location = new PosHead(Entity.Location.Position, RandomUtil.Heading());
		if (CarriedLootbag.Pickup != null)
			CarriedLootbag.Pickup.PreventPicking.Decrement(this);
		CarriedLootbag = null;
	}
	/// <summary>
	/// Any bag already carried is detached first, so one worker holds at most one bag.
	/// </summary>
	public void AttachLootbag(Entity loot) {
		Log("AttachLootbag {0}", loot);
		if (CarriedLootbag.IsValid())
			DetachLootbag();
		CarriedLootbag = loot;
		Entity.ServerAnimation.SetTransportSpeed(true);
		loot.Cmp<WorkerCollectible>().CarriedBy = Entity;
	}
	public ActivityInfo ActivityInfo {
		get {return new ActivityInfo {ActivityDescription = Loca.activity_bring_loot, ActivityType = ActivityTypeEn.BringLoot };}
	}
}
#endregion
}
