using Seltalia.Evil;
using Seltalia.Evil.Serializers;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using TeamUtility.IO;
using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// Single global object. Only an instance created through EnsureInstanceCreated becomes
    /// _instance, and any other copy destroys itself when enabled.
    /// </summary>
    [ExecuteInEditMode]
    public class AppGlobals : EvilBehaviour, IEvilUpdate
    {
        static bool _setInstance;
        static AppGlobals _instance;

        bool lastFullscreen;
        Resolution lastResolution;

        EvilBehaviourUpdater evilBehaviourUpdater;
        EvilBehaviourUpdaterEditMode evilBehaviourUpdaterEditMode;
        GraphicSettingsManager graphicSettingsManager;
        GlobalPlatformManager platformManager;
        LoadingManager loadingManager;

        bool isApplicationQuit;
        bool hasFocus = true;

        void IEvilUpdate.EvilUpdate()
        {
            if (EvilUI.IsVideoPlaying() && SkipVideoPressed())
            {
                EvilUI.StopVideo();
            }
            var targetResolution = GraphicSettingsManager.ActiveResolution;
            // The resolution is re-applied only when fullscreen or the target size changes, not
            // every frame. The cursor confinement is refreshed at the same time.
            if (!FirstScene.HACK_SUPPRESS_RESOLUTION_RESET_HACK)
            {
                if (lastFullscreen != Screen.fullScreen ||
                    lastResolution.width != targetResolution.width ||
                    lastResolution.height != targetResolution.height)
                {
                    lastFullscreen = Screen.fullScreen;
                    lastResolution = targetResolution;

                    Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen);
                    RefreshCursorLock();
                }
            }
        }

        public static bool HasInstance()
        {
            return !ReferenceEquals(_instance, null);
        }

        static AppGlobals Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// _setInstance is true only during this construction, so Init, reached from EvilAwake
        /// inside the constructor call, can tell this object from scene copies. The finally clause
        /// resets it even if creation throws.
        /// </summary>
        public static void EnsureInstanceCreated()
        {
            if (ReferenceEquals(_instance, null))
            {
                _setInstance = true;
                try
                {
                    var go = new GameObject("AppGlobals", typeof(AppGlobals));
                    go.SetHideFlags(GoodHideFlags.DontSave);
                }
                finally
                {
                    _setInstance = false;
                }
            }
        }

        /// <summary>
        /// These accessors throw when no instance exists. Call HasInstance or EnsureInstanceCreated
        /// first.
        /// </summary>
        public static EvilBehaviourUpdater EvilBehaviourUpdater
        {
            get { return Instance.evilBehaviourUpdater; }
        }

        public static EvilBehaviourUpdaterEditMode EvilBehaviourUpdaterEditMode
        {
            get { return Instance.evilBehaviourUpdaterEditMode; }
        }

        public static GraphicSettingsManager GraphicSettingsManager
        {
            get { return Instance.graphicSettingsManager; }
        }

        public static GlobalPlatformManager PlatformManager
        {
            get { return Instance.platformManager; }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();
            Init();
        }

        bool SkipVideoPressed()
        {
            return InputManager.GetButtonDown("InGameMenu") ||
                   InputManager.GetButtonDown("Cancel") ||
                   Input.GetKeyDown(KeyCode.Escape);
        }

        void OnApplicationFocus(bool focusStatus)
        {
            hasFocus = focusStatus;
            RefreshCursorLock();
        }

        /// <summary>
        /// The cursor is confined only while fullscreen and focused. In every other state it is
        /// left free.
        /// </summary>
        void RefreshCursorLock()
        {
            Cursor.lockState = CursorLockMode.None;

            if (Screen.fullScreen && hasFocus)
            {
                Cursor.lockState = CursorLockMode.Confined;
            }
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            if (_instance != this)
            {
                gameObject.DestroyCorrectly();
                return;
            }
        }

        void Init()
        {
            if (_setInstance)
                _instance = this;

            evilBehaviourUpdater = gameObject.GetOrAddComponent<EvilBehaviourUpdater>();
            evilBehaviourUpdaterEditMode = gameObject.GetOrAddComponent<EvilBehaviourUpdaterEditMode>();
            graphicSettingsManager = gameObject.GetOrAddComponent<GraphicSettingsManager>();
            platformManager = gameObject.GetOrAddComponent<GlobalPlatformManager>();
            loadingManager = gameObject.GetOrAddComponent<LoadingManager>();

            Seltalia.Shared.ProfilerShared.UnityBeginSample += ProfilerClient.UnityBeginSample;
            Seltalia.Shared.ProfilerShared.UnityEndSample += ProfilerClient.UnityEndSample;

            // Serializers and validators are registered before IsInitialized is set to true.
            Registry.RegisterSerializer(GameObjectSerializer.GetSerializerType);
            Registry.RegisterBaseSerializer(Vector2Serializer.GetSerializerType);
            Registry.RegisterBaseSerializer(Vector3Serializer.GetSerializerType);
            Registry.RegisterBaseSerializer(QuaternionSerializer.GetSerializerType);

            ValidateObjectExtension.ServerValidater = ValidateObjectServer.IsValid;
            ValidateObjectExtension.ClientValidater = ValidateObjectClient.IsValid;
            ValidateObjectExtension.IsInitialized = true;
        }

        void OnApplicationQuit()
        {
            isApplicationQuit = true;
            UtilsClient.StopServer();
        }

        /// <summary>
        /// Network and chat cleanup run only when the application is quitting, not when this object
        /// is destroyed for another reason.
        /// </summary>
        protected override void EvilDestroy()
        {
            if (isApplicationQuit)
            {
                UtilsClient.CleanupNetwork();
                ChatManager.DeInit();
            }

            base.EvilDestroy();
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return this._Debug_Updater; }
            set { this._Debug_Updater = value; }
        }
    }
}
