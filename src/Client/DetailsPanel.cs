/*
 * Slides a details panel on and off the screen. It fills the panel with details for what the
 * player is focused on: the selected room or carried objects while the camera is in dungeon-mine
 * mode, and the RTS selection otherwise. OnEvilEnable registers with the dependency initializer
 * and parks the panel off-screen. OnDepEnabled subscribes to room, hand, selection and camera-mode
 * events, and OnDepDisabled unsubscribes them. Each handler closes the current container through
 * Clear, builds a new one from a DetailsProvider or MultiDetailsProvider, and calls FadeIn or
 * FadeOut, which only set the target that EvilUpdate moves toward each frame.
 */
namespace Seltalia.Client
{
    using System.Linq;
    using Seltalia.Shared;
    using UnityEngine;

    public class DetailsPanel : EvilBehaviour, IDepInitialized, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        public GameObject container;
        public GameObject frame;
        public GameObject background;
        public GameObject gamePadFrame;
        public GameObject gamePadBackground;
        public GameObject helpButtonsPrefab;

        /// <summary>
        /// Instance of helpButtonsPrefab, created the first time a gamepad is reported and
        /// afterwards only shown or hidden.
        /// </summary>
        private GameObject helpButtons;

        /// <summary>
        /// Camera mode last handled by OnRegionChanged; reset to Invalid on enable so the first
        /// reported mode never counts as unchanged.
        /// </summary>
        private GodsCamera.CameraStatus lastCamera;
        /// <summary>
        /// Dungeon input mode; stays null when the input manager or the mode is missing, so every
        /// use is null-checked.
        /// </summary>
        private DungeonInputMode dim;

        /// <summary>
        /// Event source allowed to drive the content; until OnRegionChanged sets it, it holds
        /// Dungeon, the enum's first value.
        /// </summary>
        private ActivePanel activePanel;
        /// <summary>
        /// The single details container on show, or null; Clear closes it before any replacement is
        /// created, so at most one exists.
        /// </summary>
        private DetailsContainer activeDetails;

        /// <summary>
        /// Anchored position while hidden; the visible position, insideScreen, is read from the
        /// authored layout on the first enable.
        /// </summary>
        public Vector2 outsideScreen;
        private Vector2 insideScreen;
        public float fadeTime = 0.5f;
        /// <summary>
        /// Units per second, derived in OnEvilEnable from the distance between the two positions
        /// and fadeTime.
        /// </summary>
        private float fadeSpeed;
        /// <summary>
        /// fadeIn is the direction of the slide; doFade stays true until the panel has reached that
        /// target.
        /// </summary>
        private bool fadeIn;
        private bool doFade;
        private bool initialized;
        /// <summary>
        /// Starts false, so the widgets are switched only once a gamepad is reported; until then
        /// the authored keyboard-and-mouse layout stays.
        /// </summary>
        private bool wasGamePad;

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return this._Debug_Updater; }
            set { this._Debug_Updater = value; }
        }

        /// <summary>
        /// Runs through the dependency initializer once GodsCamera.instance exists, after scene
        /// init.
        /// </summary>
        void IDepInitialized.OnDepEnabled()
        {
            this.lastCamera = GodsCamera.CameraStatus.Invalid;
            this.dim = null;

            EvilInputManager mgr = EvilInputManager.instance;
            if (mgr != null)
            {
                this.dim = mgr.Get<DungeonInputMode>();
                if (this.dim != null)
                {
                    this.dim.OnSelectedRoomChanged += this.SelectedRoomChanged;
                }
            }

            if (EvilHand.MyHand != null)
            {
                EvilHand.MyHand.OnCarriedObjectsChanged += this.CarriedObjectsChanged;
            }

            RTSControl.Instance.OnSelectionChanged += this.RTSSelectionChanged;
            GodsCamera.instance.OnModeChanged += this.OnRegionChanged;

            // Replays the current camera mode at once, so the panel matches the present view
            // instead of waiting for the next mode change.
            if (GodsCamera.instance.CurrentTerrain != null &&
                GodsCamera.instance.CurrentTerrain.GetComponent<EntityReference>() != null)
            {
                this.OnRegionChanged(
                    GodsCamera.instance.cameraStatus,
                    GodsCamera.instance.CurrentTerrain.GetComponent<EntityReference>().Owner);
            }
        }

        void IDepInitialized.OnDepDisabled()
        {
            this.Clear();

            if (GodsCamera.instance != null)
            {
                GodsCamera.instance.OnModeChanged -= this.OnRegionChanged;
            }

            if (RTSControl.Instance != null)
            {
                RTSControl.Instance.OnSelectionChanged -= this.RTSSelectionChanged;
            }

            if (EvilHand.MyHand != null)
            {
                EvilHand.MyHand.OnCarriedObjectsChanged -= this.CarriedObjectsChanged;
            }

            if (this.dim != null)
            {
                this.dim.OnSelectedRoomChanged -= this.SelectedRoomChanged;
            }
        }

        /// <summary>
        /// Moves the panel toward its fade target, then reacts to a switch between gamepad and
        /// mouse.
        /// </summary>
        void IEvilUpdate.EvilUpdate()
        {
            if (this.doFade)
            {
                var targetPos = this.fadeIn ? this.insideScreen : this.outsideScreen;
                RectTransform tr = this.GetComponent<RectTransform>();
                var pos = tr.anchoredPosition;
                var diff = targetPos - pos;

                // Each axis steps by fadeSpeed * deltaTime toward the target and is clamped so it
                // never overshoots; with a difference of zero, the else branch clamps straight to
                // the target.
                if (diff.x > 0)
                {
                    pos.x = Mathf.Min(pos.x + (this.fadeSpeed * Time.deltaTime), targetPos.x);
                }
                else
                {
                    pos.x = Mathf.Max(pos.x - (this.fadeSpeed * Time.deltaTime), targetPos.x);
                }

                if (diff.y > 0)
                {
                    pos.y = Mathf.Min(pos.y + (this.fadeSpeed * Time.deltaTime), targetPos.y);
                }
                else
                {
                    pos.y = Mathf.Max(pos.y - (this.fadeSpeed * Time.deltaTime), targetPos.y);
                }

                tr.anchoredPosition = pos;

                // The exact comparison can succeed because clamping assigns the target coordinates
                // exactly.
                if (pos == targetPos)
                {
                    this.doFade = false;
                }
            }

            this.UpdateJoystickSize();
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            // Defers OnDepEnabled until GodsCamera.instance is non-null.
            Globals.DepInitializer.InitOnDependency(
                this,
                () => GodsCamera.instance != null,
                DepInitializer.DepEvent.PostSceneInit);

            RectTransform tr = this.GetComponent<RectTransform>();
            // insideScreen is captured only once, before the position is overwritten; on a later
            // enable, re-reading it would pick up a changed position instead of the authored one.
            if (!this.initialized)
            {
                this.insideScreen = tr.anchoredPosition;
                this.initialized = true;
            }

            tr.anchoredPosition = this.outsideScreen;

            // Example: outsideScreen (0, -200), insideScreen (0, 0) and fadeTime 0.5 give 400
            // units per second, so the slide takes half a second. Along a diagonal, each axis
            // advances at this full speed. A fadeTime of zero or less uses a fixed 100 units per
            // second and avoids dividing by zero.
            this.fadeSpeed = this.fadeTime <= 0 ?
                100f :
                Vector2.Distance(this.outsideScreen, this.insideScreen) / this.fadeTime;

            this.UpdateJoystickSize();
        }

        /// <summary>
        /// Swaps the mouse and gamepad frame and background, and shows help buttons for gamepads;
        /// it does nothing unless the input type changed since the last call.
        /// </summary>
        private void UpdateJoystickSize()
        {
            var isGamepad = EvilInputManager.Joystick;
            if (isGamepad != this.wasGamePad)
            {
                this.background.SetActive(!isGamepad);
                this.frame.SetActive(!isGamepad);

                this.gamePadBackground.SetActive(isGamepad);
                this.gamePadFrame.SetActive(isGamepad);

                if (this.helpButtonsPrefab != null)
                {
                    if (isGamepad)
                    {
                        if (this.helpButtons == null)
                        {
                            this.helpButtons = Object.Instantiate(this.helpButtonsPrefab);
                            this.helpButtons.transform.SetParent(this.transform, false);
                            // Places the help buttons right after the gamepad background among
                            // their siblings, so they draw on top of it.
                            this.helpButtons.transform.SetSiblingIndex(this.gamePadBackground.transform.GetSiblingIndex() + 1);
                        }

                        this.helpButtons.SetActive(true);
                    }
                    else if (this.helpButtons != null)
                    {
                        this.helpButtons.SetActive(false);
                    }
                }

                this.wasGamePad = isGamepad;
            }
        }

        protected override void OnEvilDisable()
        {
            Globals.OnDepInitUnityDisable(this);
            base.OnEvilDisable();
        }

        /// <summary>
        /// Acts only when the camera mode actually changed: dungeon-mine mode selects the Dungeon
        /// source and replays the selected room, and any other mode selects RTS and replays the
        /// selection.
        /// </summary>
        private void OnRegionChanged(GodsCamera.CameraStatus cameraStatus, OwnerEn owner)
        {
            if (cameraStatus != this.lastCamera)
            {
                this.Clear();
                if (cameraStatus == GodsCamera.CameraStatus.DungeonMine)
                {
                    this.activePanel = ActivePanel.Dungeon;
                    if (this.dim != null)
                    {
                        this.SelectedRoomChanged(this.dim.SelectedRoom);
                    }
                }
                else
                {
                    this.activePanel = ActivePanel.RTS;
                    this.RTSSelectionChanged();
                }

                this.lastCamera = cameraStatus;
                if (this.dim != null)
                {
                    this.dim.DetailInfoInDungeonShown = false;
                }
            }
        }

        /// <summary>
        /// Closes and forgets the shown container; nothing else is changed.
        /// </summary>
        private void Clear()
        {
            if (this.activeDetails != null)
            {
                this.activeDetails.Close();
                this.activeDetails = null;
            }
        }

        private void SelectedRoomChanged(RoomClient room)
        {
            // The flag is cleared before the source check, so even an ignored room change resets
            // it.
            if (this.dim != null)
            {
                this.dim.DetailInfoInDungeonShown = false;
            }

            if (this.activePanel != ActivePanel.Dungeon)
            {
                return;
            }

            this.Clear();
            if (room == null)
            {
                // With no room, carried objects take over the panel; it fades out only when
                // nothing is carried.
                if (EvilHand.MyHand == null || !EvilHand.MyHand.IsCarryingSomething())
                {
                    this.FadeOut();
                }
                else
                {
                    this.CarriedObjectsChanged(EvilHand.MyHand.CarriedObjects.Select(c => c.gameObject).ToArray());
                }

                return;
            }

            // A room without a DetailsProvider hides the panel.
            DetailsProvider dp = room.GetComponent<DetailsProvider>();
            if (dp == null)
            {
                this.FadeOut();
                return;
            }

            this.activeDetails = dp.Create(this.container);

            this.FadeIn();
        }

        private void CarriedObjectsChanged(GameObject[] carriedObjects)
        {
            if (this.activePanel != ActivePanel.Dungeon)
            {
                return;
            }

            this.Clear();
            // No objects hides the panel; one object uses its own DetailsProvider; two or more go
            // to the MultiDetailsProvider on this object.
            if (carriedObjects.Length == 0)
            {
                this.FadeOut();
                return;
            }

            if (carriedObjects.Length == 1)
            {
                DetailsProvider dp = carriedObjects[0].GetComponent<DetailsProvider>();
                if (dp != null)
                {
                    this.activeDetails = dp.Create(this.container);
                }
            }
            else
            {
                this.activeDetails = this.GetComponent<MultiDetailsProvider>().Create(this.container, carriedObjects);
            }

            // FadeIn runs in either case, including a single object without a DetailsProvider.
            this.FadeIn();
            if (this.dim != null)
            {
                this.dim.DetailInfoInDungeonShown = false;
            }
        }

        private void RTSSelectionChanged()
        {
            if (UtilsClient.IsServerShuttingDown)
            {
                return;
            }

            var selection = RTSControl.Instance.Selection;
            // An empty selection is ignored unless RTS is the source. A non-empty one is shown
            // even while the source is Dungeon.
            if (this.activePanel != ActivePanel.RTS && selection.Count == 0)
            {
                return;
            }

            this.Clear();
            if (selection.Count == 0)
            {
                this.FadeOut();
                return;
            }

            // A single entry goes through its own provider only if CanShowDetails accepts it.
            // Otherwise, as with a dead unit, the MultiDetailsProvider receives it with null
            // entries removed.
            if (selection.Count == 1 && selection[0] != null && CanShowDetails(selection[0].gameObject))
            {
                DetailsProvider dp = selection[0].GetComponent<DetailsProvider>();
                if (dp != null)
                {
                    this.activeDetails = dp.Create(this.container);
                }
            }
            else
            {
                this.activeDetails = this.GetComponent<MultiDetailsProvider>().Create(
                    this.container,
                    selection.Where(s => s != null).Select(s => s.gameObject).ToArray());
            }

            if (this.dim != null)
            {
                this.dim.DetailInfoInDungeonShown = true;
            }

            this.FadeIn();
        }

        /// <summary>
        /// Heroic perks always qualify. Otherwise the object needs a DetailsProvider and a living
        /// UnitClient. Outside dungeon-mine mode, it must also stand on some terrain, but not on an
        /// InsideTerrain owned by the unit's own owner.
        /// </summary>
        public static bool CanShowDetails(GameObject go)
        {
            if (go == null)
            {
                return false;
            }

            if (go.GetComponent<HeroicPerkClient>() != null)
            {
                return true;
            }

            if (go.GetComponent<DetailsProvider>() == null)
            {
                return false;
            }

            UnitClient uc = go.GetComponent<UnitClient>();
            if (uc == null)
            {
                return false;
            }

            if (!uc.IsAlive)
            {
                return false;
            }

            if (GodsCamera.instance.CameraStatusCached != GodsCamera.CameraStatus.DungeonMine)
            {
                EvilTerrain terrain = EvilTerrain.GetTerrainContaining(uc.transform.position);
                if (terrain == null)
                {
                    return false;
                }

                if (terrain is InsideTerrain && OwnerClient.Get(terrain) == uc.Owner)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only sets the target; EvilUpdate performs the movement.
        /// </summary>
        public void FadeIn()
        {
            this.fadeIn = true;
            this.doFade = true;
        }

        /// <summary>
        /// Also clears the dungeon detail flag, since the panel is going away.
        /// </summary>
        public void FadeOut()
        {
            this.fadeIn = false;
            this.doFade = true;
            if (this.dim != null)
            {
                this.dim.DetailInfoInDungeonShown = false;
            }
        }

        /// <summary>
        /// Which event stream currently fills the panel.
        /// </summary>
        enum ActivePanel
        {
            Dungeon,
            RTS
        }
    }
}
