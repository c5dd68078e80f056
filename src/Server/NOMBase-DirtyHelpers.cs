/*
 * Lets server code report a changed value for a synced property, with three static overloads per
 * property. The two public overloads take an Entity or an IComponent, run an assert on it, and
 * return early when it is null (or, for a component, when its Entity is null). Otherwise they pass
 * the entity's Id to a private int overload. That private overload makes the one call to
 * NOMServer.Instance.SetDirty, with the property's value type as the generic argument, a fixed
 * integer constant and the new value. None of the classes keeps state of its own; the only thing
 * they share is NOMServer.Instance, reached at call time.
 */
using Seltalia.Shared;
namespace Seltalia.Server {
/// <summary>
/// Groups two properties: CurrentlyResurrectingShrine, an EvilShrine, and CurrentlyDragged, a bool.
/// </summary>
public class Dirty_NeedsHealingWhenKilled {
	/// <summary>
	/// Every other member of this class is static, so no instance is needed to call any of them.
	/// </summary>
	public Dirty_NeedsHealingWhenKilled() {
	}
	/// <summary>
	/// Use this overload when the caller holds the Entity. It calls AssertC and passes the entity
	/// itself as the first argument, which is null exactly when the condition fails.
	/// </summary>
	public static void CurrentlyResurrectingShrine(Entity entity,  EvilShrine newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentlyResurrectingShrine");
		// This early return is what stops a null entity, because entity.Id below would otherwise
		// throw a NullReferenceException. If the assert returns normally, calling with null does
		// nothing and marks nothing.
		if(entity == null) {
			return;
		}
		CurrentlyResurrectingShrine(entity.Id, newValue);
	}
	/// <summary>
	/// Use this overload when the caller holds a component. The id is read from comp.Entity, so a
	/// component with no Entity is turned away the same way as a null component.
	/// </summary>
	public static void CurrentlyResurrectingShrine(IComponent comp,  EvilShrine newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentlyResurrectingShrine");
		// The || short-circuits, so comp.Entity is read only after comp is known to be non-null.
		// Swapping the two tests would throw on a null comp instead of returning.
		if(comp == null || comp.Entity == null) {
			return;
		}
		CurrentlyResurrectingShrine(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Private, so within this class an id reaches SetDirty only after one of the two public null
	/// checks has passed.
	/// </summary>
	private static void CurrentlyResurrectingShrine(int entityId, EvilShrine newValue) {
			// 24400 is the key this property is marked dirty under. The generic argument must
			// match the declared property type, here EvilShrine. A null shrine is passed
			// through unchanged, since this layer does not inspect newValue.
			NOMServer.Instance.SetDirty<EvilShrine>(entityId, 24400, newValue);
		}
	/// <summary>
	/// Same three-overload pattern for a bool. False is a real value and is sent just like true,
	/// because newValue is never checked.
	/// </summary>
	public static void CurrentlyDragged(Entity entity,  bool newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentlyDragged");
		if(entity == null) {
			return;
		}
		CurrentlyDragged(entity.Id, newValue);
	}
	public static void CurrentlyDragged(IComponent comp,  bool newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentlyDragged");
		if(comp == null || comp.Entity == null) {
			return;
		}
		CurrentlyDragged(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// The constant here, 59590, differs from the 24400 used for CurrentlyResurrectingShrine, so
	/// marking one property does not mark the other.
	/// </summary>
	private static void CurrentlyDragged(int entityId,  bool newValue) {
			NOMServer.Instance.SetDirty<bool>(entityId, 59590, newValue);
		}
}
/// <summary>
/// Groups two properties: NextPaydayTime, a float, and Blocked, a bool.
/// </summary>
public class Dirty_PaydayCounter {
	public Dirty_PaydayCounter() {
	}
	/// <summary>
	/// The float is sent exactly as given. NaN, infinities or a time already in the past are not
	/// filtered here, so any range rule must be enforced before this call.
	/// </summary>
	public static void NextPaydayTime(Entity entity,  float newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: NextPaydayTime");
		if(entity == null) {
			return;
		}
		NextPaydayTime(entity.Id, newValue);
	}
	/// <summary>
	/// Same checks as the Entity overload; the only difference is that the Id is taken from
	/// comp.Entity.
	/// </summary>
	public static void NextPaydayTime(IComponent comp,  float newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: NextPaydayTime");
		if(comp == null || comp.Entity == null) {
			return;
		}
		NextPaydayTime(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends constant 3002. Only the value travels; the time it is measured against is not read or
	/// compared here.
	/// </summary>
	private static void NextPaydayTime(int entityId,  float newValue) {
			NOMServer.Instance.SetDirty<float>(entityId, 3002, newValue);
		}
	/// <summary>
	/// Setting Blocked to the value it already holds still calls SetDirty, because nothing here
	/// compares against the old value.
	/// </summary>
	public static void Blocked(Entity entity,  bool newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Blocked");
		if(entity == null) {
			return;
		}
		Blocked(entity.Id, newValue);
	}
	public static void Blocked(IComponent comp,  bool newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Blocked");
		if(comp == null || comp.Entity == null) {
			return;
		}
		Blocked(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends constant 21286, separate from NextPaydayTime, so each change needs its own call to be
	/// marked.
	/// </summary>
	private static void Blocked(int entityId,  bool newValue) {
			NOMServer.Instance.SetDirty<bool>(entityId, 21286, newValue);
		}
}
/// <summary>
/// Groups five properties: LevelSync (int), XpSync, XpForNextLevelSync and XpForCurrentLevelSync
/// (float), and BasicBuffsSync (List of EntityTemplate).
/// </summary>
public class Dirty_PerkLevelUpBasicCombat {
	public Dirty_PerkLevelUpBasicCombat() {
	}
	/// <summary>
	/// Dirty_PerkLevelUpBasicProduction has a LevelSync with the same signature, so the class name
	/// in the call decides which constant is marked.
	/// </summary>
	public static void LevelSync(Entity entity,  int newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: LevelSync");
		if(entity == null) {
			return;
		}
		LevelSync(entity.Id, newValue);
	}
	public static void LevelSync(IComponent comp,  int newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: LevelSync");
		if(comp == null || comp.Entity == null) {
			return;
		}
		LevelSync(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 38946. The Production class's LevelSync sends 20775, so calling the wrong class marks
	/// the other perk's level.
	/// </summary>
	private static void LevelSync(int entityId,  int newValue) {
			NOMServer.Instance.SetDirty<int>(entityId, 38946, newValue);
		}
	/// <summary>
	/// XP is a float and is passed on without rounding or checks; zero and negative values reach
	/// SetDirty unchanged.
	/// </summary>
	public static void XpSync(Entity entity,  float newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: XpSync");
		if(entity == null) {
			return;
		}
		XpSync(entity.Id, newValue);
	}
	public static void XpSync(IComponent comp,  float newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: XpSync");
		if(comp == null || comp.Entity == null) {
			return;
		}
		XpSync(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 21680 for XpSync in this class only; the Production class uses 49611 for its XpSync.
	/// </summary>
	private static void XpSync(int entityId,  float newValue) {
			NOMServer.Instance.SetDirty<float>(entityId, 21680, newValue);
		}
	/// <summary>
	/// The helpers do not tie this value to XpSync or XpForCurrentLevelSync. When several of them
	/// change together, each needs its own call.
	/// </summary>
	public static void XpForNextLevelSync(Entity entity,  float newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: XpForNextLevelSync");
		if(entity == null) {
			return;
		}
		XpForNextLevelSync(entity.Id, newValue);
	}
	public static void XpForNextLevelSync(IComponent comp,  float newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: XpForNextLevelSync");
		if(comp == null || comp.Entity == null) {
			return;
		}
		XpForNextLevelSync(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 13016. XpForCurrentLevelSync below sends 6906, so marking the next-level threshold
	/// does not mark the current one.
	/// </summary>
	private static void XpForNextLevelSync(int entityId,  float newValue) {
			NOMServer.Instance.SetDirty<float>(entityId, 13016, newValue);
		}
	/// <summary>
	/// Same pattern. An entity of null or a detached component stops the call before any id is
	/// read.
	/// </summary>
	public static void XpForCurrentLevelSync(Entity entity,  float newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: XpForCurrentLevelSync");
		if(entity == null) {
			return;
		}
		XpForCurrentLevelSync(entity.Id, newValue);
	}
	public static void XpForCurrentLevelSync(IComponent comp,  float newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: XpForCurrentLevelSync");
		if(comp == null || comp.Entity == null) {
			return;
		}
		XpForCurrentLevelSync(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 6906 for this class's current-level XP.
	/// </summary>
	private static void XpForCurrentLevelSync(int entityId,  float newValue) {
			NOMServer.Instance.SetDirty<float>(entityId, 6906, newValue);
		}
	/// <summary>
	/// The list reference is handed on as it is: these helpers neither copy it, read it nor check
	/// it for null, so a null or empty list is forwarded like any other.
	/// </summary>
	public static void BasicBuffsSync(Entity entity,  global::System.Collections.Generic.List<EntityTemplate> newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: BasicBuffsSync");
		if(entity == null) {
			return;
		}
		BasicBuffsSync(entity.Id, newValue);
	}
	/// <summary>
	/// Takes the same list type as the Entity overload and forwards the same reference after the
	/// component checks.
	/// </summary>
	public static void BasicBuffsSync(IComponent comp,  global::System.Collections.Generic.List<EntityTemplate> newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: BasicBuffsSync");
		if(comp == null || comp.Entity == null) {
			return;
		}
		BasicBuffsSync(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// The generic argument spells out the same fully qualified List&lt;EntityTemplate&gt; as the
	/// parameter, so the value reaches SetDirty with no conversion. The constant is 52906.
	/// </summary>
	private static void BasicBuffsSync(int entityId,  global::System.Collections.Generic.List<EntityTemplate> newValue) {
			NOMServer.Instance.SetDirty<global::System.Collections.Generic.List<EntityTemplate>>(entityId, 52906, newValue);
		}
}
/// <summary>
/// Declares the same five properties, with the same names and types, as
/// Dirty_PerkLevelUpBasicCombat, but every private overload sends a different constant.
/// </summary>
public class Dirty_PerkLevelUpBasicProduction {
	public Dirty_PerkLevelUpBasicProduction() {
	}
	/// <summary>
	/// The same name as the Combat LevelSync; only the constant sent further down tells them apart.
	/// </summary>
	public static void LevelSync(Entity entity,  int newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: LevelSync");
		if(entity == null) {
			return;
		}
		LevelSync(entity.Id, newValue);
	}
	public static void LevelSync(IComponent comp,  int newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: LevelSync");
		if(comp == null || comp.Entity == null) {
			return;
		}
		LevelSync(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 20775, against 38946 for the Combat class.
	/// </summary>
	private static void LevelSync(int entityId,  int newValue) {
			NOMServer.Instance.SetDirty<int>(entityId, 20775, newValue);
		}
	/// <summary>
	/// Forwards the float XP as it is, after the same null checks as every other public overload
	/// here.
	/// </summary>
	public static void XpSync(Entity entity,  float newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: XpSync");
		if(entity == null) {
			return;
		}
		XpSync(entity.Id, newValue);
	}
	public static void XpSync(IComponent comp,  float newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: XpSync");
		if(comp == null || comp.Entity == null) {
			return;
		}
		XpSync(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 49611 here, against 21680 for the Combat class's XpSync.
	/// </summary>
	private static void XpSync(int entityId,  float newValue) {
			NOMServer.Instance.SetDirty<float>(entityId, 49611, newValue);
		}
	/// <summary>
	/// As in the Combat class, the next-level and current-level values are marked separately.
	/// </summary>
	public static void XpForNextLevelSync(Entity entity,  float newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: XpForNextLevelSync");
		if(entity == null) {
			return;
		}
		XpForNextLevelSync(entity.Id, newValue);
	}
	public static void XpForNextLevelSync(IComponent comp,  float newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: XpForNextLevelSync");
		if(comp == null || comp.Entity == null) {
			return;
		}
		XpForNextLevelSync(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 53107 for this class's next-level XP.
	/// </summary>
	private static void XpForNextLevelSync(int entityId,  float newValue) {
			NOMServer.Instance.SetDirty<float>(entityId, 53107, newValue);
		}
	/// <summary>
	/// The Entity overload runs AssertC on the entity; the component overload below runs Assert on
	/// the component.
	/// </summary>
	public static void XpForCurrentLevelSync(Entity entity,  float newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: XpForCurrentLevelSync");
		if(entity == null) {
			return;
		}
		XpForCurrentLevelSync(entity.Id, newValue);
	}
	public static void XpForCurrentLevelSync(IComponent comp,  float newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: XpForCurrentLevelSync");
		if(comp == null || comp.Entity == null) {
			return;
		}
		XpForCurrentLevelSync(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 29823 for this class's current-level XP.
	/// </summary>
	private static void XpForCurrentLevelSync(int entityId,  float newValue) {
			NOMServer.Instance.SetDirty<float>(entityId, 29823, newValue);
		}
	/// <summary>
	/// As in the Combat class, the list is forwarded by reference without copying, and a null list
	/// is not rejected.
	/// </summary>
	public static void BasicBuffsSync(Entity entity,  global::System.Collections.Generic.List<EntityTemplate> newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: BasicBuffsSync");
		if(entity == null) {
			return;
		}
		BasicBuffsSync(entity.Id, newValue);
	}
	public static void BasicBuffsSync(IComponent comp,  global::System.Collections.Generic.List<EntityTemplate> newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: BasicBuffsSync");
		if(comp == null || comp.Entity == null) {
			return;
		}
		BasicBuffsSync(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 61637, distinct from the Combat class's 52906, so each perk's buff list is marked on
	/// its own.
	/// </summary>
	private static void BasicBuffsSync(int entityId,  global::System.Collections.Generic.List<EntityTemplate> newValue) {
			NOMServer.Instance.SetDirty<global::System.Collections.Generic.List<EntityTemplate>>(entityId, 61637, newValue);
		}
}
/// <summary>
/// There is a single synced property here, AttackSkill, of type Skill.
/// </summary>
public class Dirty_PixieAugustinusFightBrain {
	/// <summary>
	/// As in the other classes, only the static members are used; this constructor sets nothing.
	/// </summary>
	public Dirty_PixieAugustinusFightBrain() {
	}
	/// <summary>
	/// Dirty_PlayerFightActivity has an AttackSkill with the same parameter types, so the calling
	/// class picks which constant gets marked.
	/// </summary>
	public static void AttackSkill(Entity entity,  Skill newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: AttackSkill");
		if(entity == null) {
			return;
		}
		AttackSkill(entity.Id, newValue);
	}
	public static void AttackSkill(IComponent comp,  Skill newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: AttackSkill");
		if(comp == null || comp.Entity == null) {
			return;
		}
		AttackSkill(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 4418. The AttackSkill in Dirty_PlayerFightActivity sends 3225.
	/// </summary>
	private static void AttackSkill(int entityId,  Skill newValue) {
			NOMServer.Instance.SetDirty<Skill>(entityId, 4418, newValue);
		}
}
/// <summary>
/// Holds a single property, AttackSkill, of type Skill, with the same signature as the one in
/// Dirty_PixieAugustinusFightBrain.
/// </summary>
public class Dirty_PlayerFightActivity {
	public Dirty_PlayerFightActivity() {
	}
	/// <summary>
	/// A null Skill is not checked, so only the entity is guarded here.
	/// </summary>
	public static void AttackSkill(Entity entity,  Skill newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: AttackSkill");
		if(entity == null) {
			return;
		}
		AttackSkill(entity.Id, newValue);
	}
	public static void AttackSkill(IComponent comp,  Skill newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: AttackSkill");
		if(comp == null || comp.Entity == null) {
			return;
		}
		AttackSkill(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 3225.
	/// </summary>
	private static void AttackSkill(int entityId,  Skill newValue) {
			NOMServer.Instance.SetDirty<Skill>(entityId, 3225, newValue);
		}
}
/// <summary>
/// Groups six properties: PlayerName (string), Alliance (AllianceEn), Alive (bool), Tier (int),
/// VictoryPoints (float) and ThroneRoomPosition (Pos).
/// </summary>
public class Dirty_PlayerStats {
	public Dirty_PlayerStats() {
	}
	/// <summary>
	/// Null or empty strings are forwarded unchanged; nothing here trims or checks the name.
	/// </summary>
	public static void PlayerName(Entity entity,  string newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: PlayerName");
		if(entity == null) {
			return;
		}
		PlayerName(entity.Id, newValue);
	}
	public static void PlayerName(IComponent comp,  string newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: PlayerName");
		if(comp == null || comp.Entity == null) {
			return;
		}
		PlayerName(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends constant 18172 with the string reference as given.
	/// </summary>
	private static void PlayerName(int entityId,  string newValue) {
			NOMServer.Instance.SetDirty<string>(entityId, 18172, newValue);
		}
	/// <summary>
	/// Any AllianceEn value is forwarded, including a value cast from an int that matches no named
	/// member, because nothing here checks it.
	/// </summary>
	public static void Alliance(Entity entity,  global::Seltalia.Shared.AllianceEn newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Alliance");
		if(entity == null) {
			return;
		}
		Alliance(entity.Id, newValue);
	}
	public static void Alliance(IComponent comp,  global::Seltalia.Shared.AllianceEn newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Alliance");
		if(comp == null || comp.Entity == null) {
			return;
		}
		Alliance(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// The enum value is passed as global::Seltalia.Shared.AllianceEn, and the generic argument must
	/// stay that exact enum type.
	/// </summary>
	private static void Alliance(int entityId,  global::Seltalia.Shared.AllianceEn newValue) {
			NOMServer.Instance.SetDirty<global::Seltalia.Shared.AllianceEn>(entityId, 39463, newValue);
		}
	/// <summary>
	/// Alive is marked through its own constant, 36061. Changing Alive does not mark any of the
	/// other five properties in this class.
	/// </summary>
	public static void Alive(Entity entity,  bool newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Alive");
		if(entity == null) {
			return;
		}
		Alive(entity.Id, newValue);
	}
	public static void Alive(IComponent comp,  bool newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Alive");
		if(comp == null || comp.Entity == null) {
			return;
		}
		Alive(comp.Entity.Id, newValue);
	}
	private static void Alive(int entityId,  bool newValue) {
			NOMServer.Instance.SetDirty<bool>(entityId, 36061, newValue);
		}
	/// <summary>
	/// Tier is an int passed on without range checks, so zero or negative tiers reach SetDirty as
	/// they are.
	/// </summary>
	public static void Tier(Entity entity,  int newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Tier");
		if(entity == null) {
			return;
		}
		Tier(entity.Id, newValue);
	}
	public static void Tier(IComponent comp,  int newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Tier");
		if(comp == null || comp.Entity == null) {
			return;
		}
		Tier(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 39890.
	/// </summary>
	private static void Tier(int entityId,  int newValue) {
			NOMServer.Instance.SetDirty<int>(entityId, 39890, newValue);
		}
	/// <summary>
	/// VictoryPoints is a float, so a fractional value such as 2.5 is sent without rounding.
	/// </summary>
	public static void VictoryPoints(Entity entity,  float newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: VictoryPoints");
		if(entity == null) {
			return;
		}
		VictoryPoints(entity.Id, newValue);
	}
	public static void VictoryPoints(IComponent comp,  float newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: VictoryPoints");
		if(comp == null || comp.Entity == null) {
			return;
		}
		VictoryPoints(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 33189.
	/// </summary>
	private static void VictoryPoints(int entityId,  float newValue) {
			NOMServer.Instance.SetDirty<float>(entityId, 33189, newValue);
		}
	/// <summary>
	/// Takes a global::Pos, not the Location type used by PraiseTowards and TargetLocation.
	/// </summary>
	public static void ThroneRoomPosition(Entity entity,  global::Pos newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ThroneRoomPosition");
		if(entity == null) {
			return;
		}
		ThroneRoomPosition(entity.Id, newValue);
	}
	public static void ThroneRoomPosition(IComponent comp,  global::Pos newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ThroneRoomPosition");
		if(comp == null || comp.Entity == null) {
			return;
		}
		ThroneRoomPosition(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// global::Pos and Location are different types. The generic argument here must stay
	/// Pos to match the property.
	/// </summary>
	private static void ThroneRoomPosition(int entityId,  global::Pos newValue) {
			NOMServer.Instance.SetDirty<global::Pos>(entityId, 42588, newValue);
		}
}
/// <summary>
/// There is a single synced property here, PraiseTowards, of type Location.
/// </summary>
public class Dirty_PraiseTheLord {
	/// <summary>
	/// Like the other constructors here, it is empty; all members are static.
	/// </summary>
	public Dirty_PraiseTheLord() {
	}
	/// <summary>
	/// The Location is forwarded as given after the entity check.
	/// </summary>
	public static void PraiseTowards(Entity entity,  Location newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: PraiseTowards");
		if(entity == null) {
			return;
		}
		PraiseTowards(entity.Id, newValue);
	}
	public static void PraiseTowards(IComponent comp,  Location newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: PraiseTowards");
		if(comp == null || comp.Entity == null) {
			return;
		}
		PraiseTowards(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 7548, the only constant this class uses.
	/// </summary>
	private static void PraiseTowards(int entityId,  Location newValue) {
			NOMServer.Instance.SetDirty<Location>(entityId, 7548, newValue);
		}
}
/// <summary>
/// Groups three properties: Points and Current, both floats, and CurrentResearchStation, a
/// ResearchStation.
/// </summary>
public class Dirty_ProducedResearchItem {
	public Dirty_ProducedResearchItem() {
	}
	/// <summary>
	/// Points and Current are both floats but send different constants (55647 and 53373). Passing a
	/// value to the wrong one marks the other property.
	/// </summary>
	public static void Points(Entity entity,  float newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Points");
		if(entity == null) {
			return;
		}
		Points(entity.Id, newValue);
	}
	public static void Points(IComponent comp,  float newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Points");
		if(comp == null || comp.Entity == null) {
			return;
		}
		Points(comp.Entity.Id, newValue);
	}
	private static void Points(int entityId,  float newValue) {
			NOMServer.Instance.SetDirty<float>(entityId, 55647, newValue);
		}
	/// <summary>
	/// Same pattern as Points, with its own constant further down.
	/// </summary>
	public static void Current(Entity entity,  float newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Current");
		if(entity == null) {
			return;
		}
		Current(entity.Id, newValue);
	}
	public static void Current(IComponent comp,  float newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Current");
		if(comp == null || comp.Entity == null) {
			return;
		}
		Current(comp.Entity.Id, newValue);
	}
	private static void Current(int entityId,  float newValue) {
			NOMServer.Instance.SetDirty<float>(entityId, 53373, newValue);
		}
	/// <summary>
	/// A null ResearchStation is forwarded like any other value; only the entity or component is
	/// checked for null.
	/// </summary>
	public static void CurrentResearchStation(Entity entity,  ResearchStation newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentResearchStation");
		if(entity == null) {
			return;
		}
		CurrentResearchStation(entity.Id, newValue);
	}
	public static void CurrentResearchStation(IComponent comp,  ResearchStation newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentResearchStation");
		if(comp == null || comp.Entity == null) {
			return;
		}
		CurrentResearchStation(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 8412 with the station reference unchanged.
	/// </summary>
	private static void CurrentResearchStation(int entityId,  ResearchStation newValue) {
			NOMServer.Instance.SetDirty<ResearchStation>(entityId, 8412, newValue);
		}
}
/// <summary>
/// Holds a single float property, CurrentCarryAmount.
/// </summary>
public class Dirty_ProductionCleanProductionOutput {
	public Dirty_ProductionCleanProductionOutput() {
	}
	/// <summary>
	/// The amount is sent as given, so a negative or zero carry amount is not clamped here.
	/// </summary>
	public static void CurrentCarryAmount(Entity entity,  float newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentCarryAmount");
		if(entity == null) {
			return;
		}
		CurrentCarryAmount(entity.Id, newValue);
	}
	public static void CurrentCarryAmount(IComponent comp,  float newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentCarryAmount");
		if(comp == null || comp.Entity == null) {
			return;
		}
		CurrentCarryAmount(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 20094.
	/// </summary>
	private static void CurrentCarryAmount(int entityId,  float newValue) {
			NOMServer.Instance.SetDirty<float>(entityId, 20094, newValue);
		}
}
/// <summary>
/// Groups two properties: PlayAnimationId, a string, and WorkingLocation, a PosHead.
/// </summary>
public class Dirty_ProductionWalkBetweenWorkplaces {
	public Dirty_ProductionWalkBetweenWorkplaces() {
	}
	/// <summary>
	/// The animation id is a plain string passed on unchecked, so a null or unknown id is forwarded
	/// too.
	/// </summary>
	public static void PlayAnimationId(Entity entity,  string newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: PlayAnimationId");
		if(entity == null) {
			return;
		}
		PlayAnimationId(entity.Id, newValue);
	}
	public static void PlayAnimationId(IComponent comp,  string newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: PlayAnimationId");
		if(comp == null || comp.Entity == null) {
			return;
		}
		PlayAnimationId(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 17024.
	/// </summary>
	private static void PlayAnimationId(int entityId,  string newValue) {
			NOMServer.Instance.SetDirty<string>(entityId, 17024, newValue);
		}
	/// <summary>
	/// WorkingLocation takes a global::PosHead, which is distinct from the Pos and Location types
	/// used by other classes here.
	/// </summary>
	public static void WorkingLocation(Entity entity,  global::PosHead newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: WorkingLocation");
		if(entity == null) {
			return;
		}
		WorkingLocation(entity.Id, newValue);
	}
	public static void WorkingLocation(IComponent comp,  global::PosHead newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: WorkingLocation");
		if(comp == null || comp.Entity == null) {
			return;
		}
		WorkingLocation(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// The generic argument stays global::PosHead to match the parameter; the constant is 34971.
	/// </summary>
	private static void WorkingLocation(int entityId,  global::PosHead newValue) {
			NOMServer.Instance.SetDirty<global::PosHead>(entityId, 34971, newValue);
		}
}
/// <summary>
/// Groups three properties: TargetLocation (Location), TargetPosition (Pos) and EffectOnImpact
/// (ProjectileEffects).
/// </summary>
public class Dirty_Projectile {
	public Dirty_Projectile() {
	}
	/// <summary>
	/// TargetLocation and TargetPosition take different types and send different constants (40715
	/// and 39039). Setting one does not mark the other, so when both change, both must be called.
	/// </summary>
	public static void TargetLocation(Entity entity,  Location newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: TargetLocation");
		if(entity == null) {
			return;
		}
		TargetLocation(entity.Id, newValue);
	}
	public static void TargetLocation(IComponent comp,  Location newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: TargetLocation");
		if(comp == null || comp.Entity == null) {
			return;
		}
		TargetLocation(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 40715 with the Location as given.
	/// </summary>
	private static void TargetLocation(int entityId,  Location newValue) {
			NOMServer.Instance.SetDirty<Location>(entityId, 40715, newValue);
		}
	/// <summary>
	/// Forwards a global::Pos after the usual entity or component checks.
	/// </summary>
	public static void TargetPosition(Entity entity,  global::Pos newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: TargetPosition");
		if(entity == null) {
			return;
		}
		TargetPosition(entity.Id, newValue);
	}
	public static void TargetPosition(IComponent comp,  global::Pos newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: TargetPosition");
		if(comp == null || comp.Entity == null) {
			return;
		}
		TargetPosition(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 39039.
	/// </summary>
	private static void TargetPosition(int entityId,  global::Pos newValue) {
			NOMServer.Instance.SetDirty<global::Pos>(entityId, 39039, newValue);
		}
	/// <summary>
	/// Any ProjectileEffects value is forwarded as given, because nothing here checks it.
	/// </summary>
	public static void EffectOnImpact(Entity entity,  global::Seltalia.Shared.ProjectileEffects newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: EffectOnImpact");
		if(entity == null) {
			return;
		}
		EffectOnImpact(entity.Id, newValue);
	}
	public static void EffectOnImpact(IComponent comp,  global::Seltalia.Shared.ProjectileEffects newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: EffectOnImpact");
		if(comp == null || comp.Entity == null) {
			return;
		}
		EffectOnImpact(comp.Entity.Id, newValue);
	}
	private static void EffectOnImpact(int entityId,  global::Seltalia.Shared.ProjectileEffects newValue) {
			// ProjectileEffects is passed as the shared type from Seltalia.Shared. Keep the generic
			// argument and the parameter type identical.
			NOMServer.Instance.SetDirty<global::Seltalia.Shared.ProjectileEffects>(entityId, 23387, newValue);
		}
}
/// <summary>
/// Groups two properties: CurrentlyBeatingUpWorker, a GetBeaten reference, and
/// CurrentlyBeatingUpWorkerAnimationId, a string.
/// </summary>
public class Dirty_RelaxBeatWorker {
	public Dirty_RelaxBeatWorker() {
	}
	/// <summary>
	/// A null GetBeaten is forwarded like any other value; only the entity or component is checked.
	/// </summary>
	public static void CurrentlyBeatingUpWorker(Entity entity,  GetBeaten newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentlyBeatingUpWorker");
		if(entity == null) {
			return;
		}
		CurrentlyBeatingUpWorker(entity.Id, newValue);
	}
	public static void CurrentlyBeatingUpWorker(IComponent comp,  GetBeaten newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentlyBeatingUpWorker");
		if(comp == null || comp.Entity == null) {
			return;
		}
		CurrentlyBeatingUpWorker(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 34377.
	/// </summary>
	private static void CurrentlyBeatingUpWorker(int entityId,  GetBeaten newValue) {
			NOMServer.Instance.SetDirty<GetBeaten>(entityId, 34377, newValue);
		}
	/// <summary>
	/// The animation id is marked separately from CurrentlyBeatingUpWorker, so changing the target
	/// does not mark the animation, and the reverse is also true.
	/// </summary>
	public static void CurrentlyBeatingUpWorkerAnimationId(Entity entity,  string newValue) {
		LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentlyBeatingUpWorkerAnimationId");
		if(entity == null) {
			return;
		}
		CurrentlyBeatingUpWorkerAnimationId(entity.Id, newValue);
	}
	public static void CurrentlyBeatingUpWorkerAnimationId(IComponent comp,  string newValue) {
		LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentlyBeatingUpWorkerAnimationId");
		if(comp == null || comp.Entity == null) {
			return;
		}
		CurrentlyBeatingUpWorkerAnimationId(comp.Entity.Id, newValue);
	}
	/// <summary>
	/// Sends 56758, the last constant in this file. Like every private overload here, it forwards
	/// the value with no checks of its own.
	/// </summary>
	private static void CurrentlyBeatingUpWorkerAnimationId(int entityId,  string newValue) {
			NOMServer.Instance.SetDirty<string>(entityId, 56758, newValue);
		}
}
}
