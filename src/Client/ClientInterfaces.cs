/*
 * Contracts that client objects implement so shared systems can call into them. They cover
 * asset-link creation callbacks in a normal and a late form, prefab initialization with an
 * optional priority, and per-frame update hooks in plain, culled and transform-changed variants.
 * Further contracts handle pool claim and release, mouse-over filling, localization lookups and
 * tile-bucket mesh results. The three update interfaces each extend IEvilUpdateBase and
 * IEvilUpdateDebug, so every implementor also exposes a settable _Debug_Updater.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    public interface IActionButtonSpriteProvider
    {
        /// <summary>
        /// Callers may omit researched, which then passes false.
        /// </summary>
        Sprite GetBackground(ActionButtonCategory category, bool researched = false);

        Sprite GetOverlay(ActionButtonOverlay overlay);
    }

    public interface IAssetLinkCallbackLate
    {
        void OnAssetLinkCreatedLate(AssetLink owner, GameObject instance);
    }

    public interface IAssetLinkCallbacks
    {
        void OnAssetLinkCreated(AssetLink owner, GameObject instance);
    }

    public interface IBenchmarkController
    {
        void SendMessage(string message, params object[] args);

        void SendBenchmark(string scene, int totalSamples);

        void SendTerrains(string scene, IList<EvilTerrain> terrains);

        void SendSample(int terrain, float x, float y, float frameTimeMin, float frameTimeMax, float frameTimeAvg, float frameTimeMed, float frameTimeMedSmooth);

        void SendScreenshot(string scene, int terrain, float x, float y, byte[] screenshot);

        void SendProgress(float value);

        void SendProfilerData(byte[] log, byte[] logData);

        void Update();

        void Disconnect();
    }

    public interface IClientPrefabInit
    {
        void OnClientPrefabInit();
    }

    /// <summary>
    /// Extends IClientPrefabInit, so an implementor supplies both OnClientPrefabInit and a
    /// ClientPrefabInitPriority value.
    /// </summary>
    public interface IClientPrefabInitPriorized : IClientPrefabInit
    {
        ClientPrefabInitPriority GetClientPrefabInitPriority();
    }

    public interface ICustomInitialized
    {
        void OnCustomEnable();

        void OnCustomDisable();
    }

    public interface IDepInitialized
    {
        void OnDepEnabled();

        void OnDepDisabled();
    }

    public interface IEvilHandPickupCheck
    {
        bool CanPickup();
    }

    public interface IEvilUpdate : IEvilUpdateBase, IEvilUpdateDebug
    {
        void EvilUpdate();
    }

    public interface IEvilUpdateBase
    {
        EvilBehaviourUpdater _Debug_Updater { get; set; }
    }

    public interface IEvilUpdateCulled : IEvilUpdateBase, IEvilUpdateDebug
    {
        void BecameVisible();

        void BecameInvisible();

        void EvilUpdateCulled();
    }

    public interface IEvilUpdateTransformChanged : IEvilUpdateBase, IEvilUpdateDebug
    {
        void EvilUpdateTransformChanged();
    }

    internal interface IEvilificationDebugging
    {
        void SetCurrentType(OutsideTerrain.PaintLayer type);

        void SetPreviousType(OutsideTerrain.PaintLayer type);
    }

    public interface IHasPingableObject
    {
        UnityEngine.Object PingableObject { get; }
    }

    internal interface IInitFinalizer
    {
        void FinalInit();
    }

    public interface ILocaProviderGeneric
    {
        string GetLoca(string param);
    }

    public interface ILocaProviderTemplateGeneric
    {
        /// <summary>
        /// Like ILocaProviderGeneric.GetLoca, but it also takes the IEntityAccess template the
        /// lookup is for.
        /// </summary>
        string GetLoca(IEntityAccess template, string param);
    }

    public interface IMouseOverProvider
    {
        void FillMouseOver(MouseOver mouseOver);

        void UpdateMouseOver(MouseOver mouseOver);
    }

    /// <summary>
    /// Extends IEntityAccess and adds a method that returns a Template, which may already exist or
    /// be created by the call.
    /// </summary>
    public interface INonInheritedTemplateCreator : IEntityAccess
    {
        Template GetOrCreateRealTemplate();
    }

    /// <summary>
    /// Receives an OnCombatDamageArgs struct by value, carrying target, attacker, damage and
    /// isCrit.
    /// </summary>
    public interface IOnDamageReactor
    {
        void OnDamage(OnCombatDamageArgs a);
    }

    public interface IPoolLifetime
    {
        void OnPoolClaim(Component template);

        /// <summary>
        /// destroyTime is passed by reference, so the implementor can change the caller's value.
        /// </summary>
        void OnPoolRelease(ref float destroyTime);
    }

    internal interface IRtsSkillTwoIconsClient
    {
        bool UseAlternativeIcon(RingMenuProviderClient provider);

        void OnClick(RingMenuProviderClient provider);
    }

    public interface ISynchDataUpdate
    {
        void OnAfterPropertySynch();
    }

    public interface ITileBucketSystemBucketCallbacks
    {
        /// <summary>
        /// Both methods take their data by reference, so an implementor can replace the mesh, mesh
        /// array or material arrays the caller holds; allMaterials is an array of arrays.
        /// </summary>
        bool OnBucketCollisionResultAvailable(ref Mesh collisionMesh);

        bool OnBucketMeshResultAvailable(ref Mesh[] allMeshes, ref Material[][] allMaterials);
    }

    public interface IUpdateAlwaysEditor
    {
        /// <summary>
        /// updateView is passed by reference, so the implementor can set the caller's flag.
        /// </summary>
        void UpdateAlways(ref bool updateView);
    }
}
