/*
 * Holds two unrelated pieces. The first is CompilerHintsClient, whose static methods create
 * objects and call generic methods on closed generic types only so that those instantiations exist
 * in the built code. The second is the platform-service base PlatformManager with its do-nothing
 * implementation NullPlatformManager. Nothing in this file calls the hint methods, and every
 * result they produce is discarded. PlatformManager gives defaults for the persona name, purchase
 * behaviour and DLC operations, and leaves availability, lifecycle, lobby, invite, stat and
 * achievement calls to subclasses. NullPlatformManager reports no availability, answers false to
 * every lobby, invite and stat query, and marks all DLC as owned.
 */
using System;
using System.Collections.Generic;
using Seltalia.Client;
using Seltalia.Internal.Client;
using Seltalia.Shared;

// This class can be used to add hints for the Unity stripper that tells it not to strip certain types than can then later beused via various hacks (reflection, .Net-Stubs that are missing at build time etc)
#pragma warning disable 169, 414
class CompilerHintsClient
{
	/// <summary>
	/// Each declaration closes a generic type over a specific element type, so that closed type
	/// becomes part of the build; nothing is read back from these locals.
	/// </summary>
	static void EvilBehaviourUpdater()
	{
		// The three lists pair the updater entry type with the update interfaces IEvilUpdate,
		// IEvilUpdateTransformChanged and IEvilUpdateCulled in turn.
		var updateEntries = new List<EvilBehaviourUpdater.UpdaterEntry<EvilBehaviourUpdater.IUpdater<IEvilUpdate>>>();
		var transformChangedEntries = new List<EvilBehaviourUpdater.UpdaterEntry<EvilBehaviourUpdater.IUpdater<IEvilUpdateTransformChanged>>>();
		var culledEntries = new List<EvilBehaviourUpdater.UpdaterEntry<EvilBehaviourUpdater.IUpdater<IEvilUpdateCulled>>>();

		updateEntries.Append(updateEntries);
		transformChangedEntries.Append(transformChangedEntries);
		culledEntries.Append(culledEntries);

		// default(...) names the ROList instantiation for each of the same three interfaces
		// without creating any contents.
		ROList<EvilBehaviourUpdater.UpdaterEntry<EvilBehaviourUpdater.IUpdater<IEvilUpdate>>> R1 = default(ROList<EvilBehaviourUpdater.UpdaterEntry<EvilBehaviourUpdater.IUpdater<IEvilUpdate>>>);
		ROList<EvilBehaviourUpdater.UpdaterEntry<EvilBehaviourUpdater.IUpdater<IEvilUpdateTransformChanged>>> R2 = default(ROList<EvilBehaviourUpdater.UpdaterEntry<EvilBehaviourUpdater.IUpdater<IEvilUpdateTransformChanged>>>);
		ROList<EvilBehaviourUpdater.UpdaterEntry<EvilBehaviourUpdater.IUpdater<IEvilUpdateCulled>>> R3 = default(ROList<EvilBehaviourUpdater.UpdaterEntry<EvilBehaviourUpdater.IUpdater<IEvilUpdateCulled>>>);

        var canvasElements = new Dictionary<UnityEngine.UI.ICanvasElement, int>();
        var graphics = new Dictionary<UnityEngine.UI.Graphic, int>();
        // Each UpdateList closes UpdateEntry over one component type, and the calls below reuse
        // those same types.
        var decals = new UpdateList<EvilBehaviourUpdater.UpdateEntry<ProjectedDecal>>();
        var unitColorings = new UpdateList<EvilBehaviourUpdater.UpdateEntry<UnitColoring>>();
        var fogUncovers = new UpdateList<EvilBehaviourUpdater.UpdateEntry<FogOfWarUncoverClient>>();
        var particleColorings = new UpdateList<EvilBehaviourUpdater.UpdateEntry<UnitColoringParticleSystem>>();
        var sectors = new UpdateList<EvilBehaviourUpdater.UpdateEntry<SectorColored>>();


        // The arguments are nulls, and the return value is ignored; each call instantiates the
        // generic LastIndexOf for one element type.
        decals.LastIndexOf<ProjectedDecal>(null, null);
        unitColorings.LastIndexOf<UnitColoring>(null, null);
        fogUncovers.LastIndexOf<FogOfWarUncoverClient>(null, null);
        particleColorings.LastIndexOf<UnitColoringParticleSystem>(null, null);
        sectors.LastIndexOf<SectorColored>(null, null);
	}

	/// <summary>
	/// Get is called once per LevelData element type used with
	/// ComponentExtensions.ChildComponentEnum, so each pooled-list instantiation exists; the
	/// returned lists are dropped and not handed back to the pool.
	/// </summary>
	static void ListPools()
	{
        ListPool<ComponentExtensions.ChildComponentEnum<UnityEngine.Transform>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<UnityEngine.ParticleSystem>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<Biped.CharacterPhysics>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<UnityEngine.Renderer>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<UnityEngine.Component>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<UnityEngine.Camera>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<UnityEngine.UI.Image>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<MaterialConfig>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<UnitColoringParticleSystem>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<CommonBone>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<ShurikenMagic.SM_destroyThisTimed>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<PooledObject>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<Selectable>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<SeltaliaSageController>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<RendererController>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<DefaultEventHandler>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<EffectVisualizationInit>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<ProjectedDecal>.LevelData>.Get();
        ListPool<ComponentExtensions.ChildComponentEnum<ParticlePlayground.PlaygroundParticlesC>.LevelData>.Get();

	}

	/// <summary>
	/// Has an empty body, so it contributes no instantiations.
	/// </summary>
	static void SerializerTypes()
	{
	}

    /// <summary>
    /// Creates one empty-enumerable wrapper per element type and one WeightValuePair list, all
    /// discarded right away.
    /// </summary>
    static void EmptyEnumerables()
    {
        new Seltalia.Shared.EvilEnumerable.EvilEmptyEnumerable<Block>();
        new Seltalia.Shared.EvilEnumerable.EvilEmptyEnumerable<Seltalia.Shared.Loca.EntryV>();
        new Seltalia.Shared.EvilEnumerable.EvilEmptyEnumerable<ParticlePlayground.ParticleProjectionC>();
        new Seltalia.Shared.EvilEnumerable.EvilEmptyEnumerable<SkillLocaEffect>();
        new List<ProbabilityRandomizer<ServerAnimationClipInfo>.WeightValuePair>();
    }
}
#pragma warning restore 169, 414

namespace Seltalia.Client
{
	internal abstract class PlatformManager
	{
		/// <summary>
		/// Falls back to Environment.MachineName, so without an overriding platform the local
		/// computer's name serves as the persona name.
		/// </summary>
		internal virtual string GetPersonaName() { return Environment.MachineName; }

		internal abstract GlobalPlatformManager.Availability CurrentAvailability { get; }

		internal virtual bool IsPurchaseImmediate { get { return false; } }
		internal virtual bool CanRestoreTransactions { get { return false; } }

		internal abstract void Enable();
		internal abstract void Disable();

		internal abstract void Start();
		internal abstract void Update();

		internal abstract bool CreateLobby();
		internal abstract bool LeaveLobby();

		internal abstract bool CanInviteFriend();
		internal abstract bool InviteFriend();

		/// <summary>
		/// The bool tells whether the stat could be read; callers get the out value either way.
		/// </summary>
		internal abstract bool GetStat(SteamStat stat, out float value);
		internal abstract void SetStat(SteamStat stat, float value);

		internal abstract void SetAchievement(SteamAchievement achievement);

		internal abstract void StoreStats();
		internal abstract void ResetStats();

		internal virtual void Purchase(GlobalDlcManager.Dlc dlc)
		{
		}

		internal virtual void RestoreTransactions()
		{
		}

		internal virtual void RefreshDlc()
		{
		}
	}

	internal class NullPlatformManager : PlatformManager
	{
		internal override GlobalPlatformManager.Availability CurrentAvailability { get { return GlobalPlatformManager.Availability.None; } }

		/// <summary>
		/// Marks every entry in GlobalDlcManager.Dlcs as owned, so with this manager all DLC counts
		/// as available without a purchase.
		/// </summary>
		internal override void Enable()
		{
			foreach (var dlc in GlobalDlcManager.Dlcs)
				dlc.IsOwned = true;
		}

		internal override void Disable()
		{
		}

		internal override void Start()
		{
		}

		internal override void Update()
		{
		}

		internal override bool CreateLobby() { return false; }
		internal override bool LeaveLobby() { return false; }

		internal override bool CanInviteFriend() { return false; }
		internal override bool InviteFriend() { return false; }

		/// <summary>
		/// Always reports failure and sets the out value to zero, since an out parameter must be
		/// assigned before returning.
		/// </summary>
		internal override bool GetStat(SteamStat stat, out float value)
		{
			value = 0f;
			return false;
		}

		internal override void SetStat(SteamStat stat, float value)
		{
		}

		internal override void SetAchievement(SteamAchievement achievement)
		{
		}

		internal override void StoreStats()
		{
		}

		internal override void ResetStats()
		{
		}
	}
}
