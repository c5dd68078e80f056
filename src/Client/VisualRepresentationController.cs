/*
 * Switches an object's visual between the prefabs in representations by pointing the AssetLink on
 * the same object at the chosen entry and re-initializing it. Enabling can pick a random entry,
 * destroys children whose names start with NAME_TOREMOVE_PREFIX, and reassigns the visual when the
 * linked asset differs. SetRepresentation is an RPC target that validates the index before calling
 * AssignRepresentation. When the AssetLink creates an instance, the callback sets up coloring,
 * editor selection and destruction physics. Combat damage is forwarded to IOnDamageReactor
 * components in the instance, and through ApplyPhysicalHit it becomes an explosion on
 * DestructionPhysics.
 */
namespace Seltalia.Client
{
using System;
using System.Linq;
using Biped;
using Seltalia;
using Seltalia.Shared;
using UnityEngine;
using Debug = UnityEngine.Debug;
	
// functionality used in the editor inspector when adding prefabs to this class
[AttributeUsage(AttributeTargets.Class)]
public class VisualRepresentationLabel : Attribute
{
	public Type EnumType;
	public string OnlyIfField;

	public VisualRepresentationLabel(Type enumType)
	{
		this.EnumType = enumType;
	}
}

public class VisualRepresentationController : EvilBehaviour, IAssetLinkCallbacks
{
	public const string NAME_TOREMOVE_PREFIX = "TOREMOVE_ON_APPLY_";
	public GameObject[] representations;
	
	[SerializeField]
	int currentRepresentation;
	public int CurrentRepresentation { get { return currentRepresentation; } }
	
	[SerializeField] private string[] editorRepresentationNames;
	private void OnValidate()
	{
		currentRepresentation = currentRepresentation.Clamp(0, representations.Length - 1);
	}

	[SerializeField] bool randomRepresentationAtStart;

	[NonSerialized] private AssetLink assetLink;
	/// <summary>
	/// The property fetches or adds the AssetLink on every access, so it works even before
	/// EvilAwake has run.
	/// </summary>
	public AssetLink AssetLink { get {
		assetLink = gameObject.GetOrAddComponent<AssetLink>();
		return assetLink;
	} }

	protected override void EvilAwake()
	{
		base.EvilAwake();
		assetLink = gameObject.GetOrAddComponent<AssetLink>();
	}

	protected override void OnEvilEnable()
	{
		base.OnEvilEnable();

		// Random.Range with int arguments excludes its upper bound, so the result is always a
		// valid index; SetRepresentation does nothing if the pick matches the current index.
		if (randomRepresentationAtStart)
			SetRepresentation(UnityEngine.Random.Range(0, representations.Length));

		RemoveToRemoveChildren();
		
		// The representation is reassigned only when the link points elsewhere, which avoids
		// re-initializing an instance that is already correct.
		if (representations[currentRepresentation] != assetLink.Asset)
			AssignRepresentation();
	}

	void IAssetLinkCallbacks.OnAssetLinkCreated(AssetLink owner, GameObject instance)
	{
		var coloring = GetComponent<UnitColoring>();
		if (coloring != null)
		{
			coloring.AutoAssignOwner();
		}

		// In the editor, selecting the spawned instance selects this object instead.
		instance.GetOrAddComponent<Editor_SelectOtherGameObject>().SelectThisInstead = this.gameObject;

		var destruction = instance.GetComponent<DestructionPhysics>();
		// OnCombatDamage records a hit only while an older instance exists, so this replays a hit
		// from within the last 0.2 s onto the newly created instance. For example, damage at
		// t=10.0 and creation at t=10.15 replays it, though the 0.5 s throttle in ApplyPhysicalHit
		// may still drop it.
		if (destruction != null)
		{
			destruction.ActivatePhysics();
			
			// INFO: due to physics activation/deactivation async, might need to track combat damage togive an initial
			// velocity to the physics and make things more believable
			if (Time.time - lastOnCombatDamageTime < 0.2f)
				ApplyPhysicalHit(lastOnCombatDamage, destruction);
		}
	}

	// INFO: SetRepresentation should only be called
	// on both server and clients (not in a direct 
	// RPC). Use AssignRepresentation on the server
	// and after changing the remote state.
	public void AssignRepresentation()
	{
		if (representations == null || representations.Length == 0) {
			return;
		}
		this.AssetLink.Asset = representations[currentRepresentation];
		this.AssetLink.InitAssetLinkInThis();
	}
	
	[RPCTarget]
	public void SetRepresentation(int version)
	{
		// An unchanged index is a no-op, even if the AssetLink is not currently showing that
		// entry.
		if (currentRepresentation == version) {
			return;
		}
		bool ok = version >= 0 && representations != null && version < representations.Length;
		// A null entry is accepted only while the AssetLink already has no asset.
		if (ok && representations[version] == null && AssetLink.Asset == null) {
			ok = false;
		}
		if (ok) {
			currentRepresentation = version;
			AssignRepresentation();
		}
	}

	private void RemoveToRemoveChildren()
	{
		int childCount = transform.childCount;
		// Counting down keeps the remaining indices valid if a destroyed child leaves the list
		// immediately.
		for (int i = childCount - 1; i >= 0; --i)
		{
			var child = transform.GetChild (i).gameObject;
			if (child.name.StartsWith(NAME_TOREMOVE_PREFIX))
				child.DestroyCorrectly();
		}
	}
	
	float lastHitTime;
	float lastOnCombatDamageTime;
	OnCombatDamageArgs lastOnCombatDamage;
	
	void OnCombatDamage(object args)
	{
		var instance = AssetLink.GetAssetInstance();
		// Returning here skips recording lastOnCombatDamage, so a hit taken with no instance is
		// never replayed.
		if (!instance)
			return;

		// The cast throws if args is anything other than an OnCombatDamageArgs.
		var args2 = (OnCombatDamageArgs) args;

		lastOnCombatDamage = args2;
		lastOnCombatDamageTime = Time.time;

		var destruction = instance.GetComponent<DestructionPhysics>();
		if (destruction != null && args2.attacker != null)
			ApplyPhysicalHit(args2, destruction);

		// The pooled list is returned in the finally block even if a reactor throws.
		var list = ListPool<Component>.Get();
		try
		{
			instance.GetComponentsInChildren(list);
			for (int i = 0; i < list.Count; ++i)
			{
				var target = list[i] as IOnDamageReactor;
				if (target != null)
					target.OnDamage(args2);
			}
		}
		finally
		{
			ListPool<Component>.Free (ref list);
		}
	}

	void ApplyPhysicalHit(OnCombatDamageArgs a, DestructionPhysics destruction)
	{
		if (a.attacker == null)
			return;

		// Hits are throttled to at most one every 0.5 s of game time.
		if (Time.time - lastHitTime < 0.5f)
			return;

		lastHitTime = Time.time;
		
		var damage = a.damage;

		// For example, damage 50 gives 4000, damage 5 gives 400 which is raised to 1000, and
		// damage 200 gives 16000 which is capped at 7000.
		float force = damage * 80f;
		force = Mathf.Clamp(force, 1000f, 7000f);

		var boundsToActivatePhysics = destruction.description.physicBounds.Convert().Transformed(
			destruction.transform.localToWorldMatrix.Convert());
		// The explosion point is placed on the line from the closest point of the world-space
		// physics bounds toward the attacker.
		var closest = boundsToActivatePhysics.Closest(a.attacker.transform.position.Convert()).Convert().ToPos();
		var direction = (a.attacker.transform.position.ToPos() - closest);
		float distance = direction.Normalize();
		// The offset from the bounds is clamped to between 0.5 and 2, so an attacker 5 units away
		// puts the point 2 units out. The value passed to ToVector3 is 1.4, or the
		// spawnExplosionPosition y if that is larger.
		var pos = (closest + Mathf.Clamp (distance, 0.5f, 2f) * direction).ToVector3(Mathf.Max(1.4f, destruction.spawnExplosionPosition.y));
		
		destruction.ApplyExplosion (position: pos, force: force);
	}
}
}
