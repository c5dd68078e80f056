/*
 * Switches which input modes are active when the pointer moves between the game and the UI, and
 * when the camera moves between the dungeon and outside. Static arrays hold one active flag per
 * mode, indexed like EvilInputManager's modes. When the pointer enters the UI, UpdateMode saves
 * the live flags into the dungeon or outside array and applies the GUI array. When the pointer
 * leaves, it folds in changes made while over the UI and restores the saved array. Camera events
 * switch activeMode and reset the array being left to its defaults. The arrays are filled in
 * EvilStart and nulled on server shutdown.
 */
using SeltaliaAsync.Evil;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltalia.Client
{
    public abstract class GameInputMode : InputMode
    {
        public enum Mode
        {
            Dungeon,
            Outside,
            GUI,
            None
        }

        /// <summary>
        /// This is shared by every instance. Until the camera reports a mode it stays None, and
        /// every branch that is not Dungeon then uses the outside array.
        /// </summary>
        static private Mode activeMode = Mode.None;
        static bool[] cachedDungeonModesActive;
        static bool[] cachedOutsideModesActive;
        static bool[] cachedGUIModesActive;
        /// <summary>
        /// Holds whether the pointer was over the UI at the last UpdateMode that got past its early
        /// return. Transitions are detected against this value.
        /// </summary>
        static bool guiActive;

        protected GameInputMode()
        {
        }

        /// <summary>
        /// ist true wenn der Input aktiv ist oder wenn ein input im cached state aktiv ist (zb ist die GUI offen und der Input TOOL war zuvor aktiv).
        /// </summary>
        static public bool IsActiveOrCachedActive<T>() where T : InputMode
        {
            var manager = EvilInputManager.instance.Get<T>();
            if (manager == null)
                return false;
            if (manager.isActive)
                return true;
            // Only the dungeon array is consulted here, even when the outside mode is active.
            if (guiActive && cachedDungeonModesActive != null)
            {
                var index = EvilInputManager.instance.GetIndex<T>();
                if (index >= 0 && index < cachedDungeonModesActive.Length)
                    return cachedDungeonModesActive[index];
            }
            return false;
        }

        /// <summary>
        /// disables all InputModes except the stated Type if the type is active or in cached state active.
        /// </summary>
        static public void IfActiveDisableRunningModesExcept<T>() where T : InputMode
        {
            // The three building modes are cleared only if T itself is active or cached as active.
            if (IsActiveOrCachedActive<T>())
            {
                if (typeof(T) != typeof(BuildRoomMode))
                    DisableRunningMode<BuildRoomMode>();
                if (typeof(T) != typeof(BuildGimmickInputMode))
                    DisableRunningMode<BuildGimmickInputMode>();
                if (typeof(T) != typeof(FillTileInputMode))
                    DisableRunningMode<FillTileInputMode>();
            }
        }

        /// <summary>
        /// Deaktiviert auch den Input Mode im Cache (zukünftige de-/aktivierung der gui triggert dann das gewünschte verhalten)
        /// </summary>
        static public void DisableRunningMode<T>() where T : InputMode
        {
            int index = EvilInputManager.instance.GetIndex<T>();
            var manager = EvilInputManager.instance.Get<T>();
            // The cached flag is cleared so that leaving the UI does not switch the mode back on.
            // The change event is raised here only when the live flag is already off.
            if (cachedDungeonModesActive != null && index >= 0 && index < cachedDungeonModesActive.Length)
            {
                cachedDungeonModesActive[index] = false;
                if (!manager.isActive)
                    manager.RaiseModeActiveOrCachedActiveChanged();
            }
            manager.isActive = false;
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            if (GodsCamera.instance != null)
                GodsCamera.instance.OnModeChanged += GameInputModeChanged;
        }

        protected override void EvilStart()
        {
            base.EvilStart();
            // Every instance runs this, so the shared arrays are reset to their defaults by each
            // instance that starts.
            cachedDungeonModesActive = EvilInputManager.instance.GetDefaultActiveModes(Mode.Dungeon);
            cachedOutsideModesActive = EvilInputManager.instance.GetDefaultActiveModes(Mode.Outside);
            cachedGUIModesActive = EvilInputManager.instance.GetDefaultActiveModes(Mode.GUI);
            NetworkClient.Instance.OnServerShutdownBegins += Shutdown;
        }

        protected override void OnEvilDisable()
        {
            if (GodsCamera.instance != null)
                GodsCamera.instance.OnModeChanged -= GameInputModeChanged;
            base.OnEvilDisable();
        }

        protected override void EvilDestroy()
        {
            if (NetworkClient.Instance != null)
                NetworkClient.Instance.OnServerShutdownBegins -= Shutdown;
            activeMode = Mode.None;
            base.EvilDestroy();
        }

        private void Shutdown()
        {
            cachedDungeonModesActive = null;
            cachedOutsideModesActive = null;
            cachedGUIModesActive = null;
            activeMode = Mode.None;
        }

        public override void UpdateMode()
        {
            var manager = EvilInputManager.instance;
            // While a drag, pause or skill cast is running, the switch is postponed. guiActive is
            // left unchanged, so the transition is still detected on a later call.
            if (TileRangeSelectionInputMode.IsDragging 
                || manager.Get<RTSInputMode>().IsDragging
                || manager.Get<PausedInputMode>().isActive 
                || manager.Get<SkillCastMode>().isActive)
                return;
            var gui = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
            if (guiActive != gui)
            {
                guiActive = gui;
                if (guiActive)
                {
                    EvilCursor.SetCursor(CursorEn.Default);
                    if (activeMode == Mode.Dungeon)
                        cachedDungeonModesActive = EvilInputManager.instance.GetModesActiveState();
                    else
                        cachedOutsideModesActive = EvilInputManager.instance.GetModesActiveState();
                    // The GUI array is applied by reference, so SetModesActiveState receives the
                    // cached array itself.
                    EvilInputManager.instance.SetModesActiveState(cachedGUIModesActive);
                }
                else
                {
                    EvilCursor.ResetCursor();
                    var state = EvilInputManager.instance.GetModesActiveState();
                    var toApply = activeMode == Mode.Dungeon ? cachedDungeonModesActive : cachedOutsideModesActive;
                    // After Shutdown has nulled the arrays, nothing is restored. Because guiActive
                    // is already false, this is not retried.
                    if (toApply == null || cachedGUIModesActive == null)
                        return;
                    // A mode whose live flag differs from the GUI array was toggled while over the
                    // UI, so that change is kept. Example: if the GUI array has index 2 off and
                    // the user switched it on, toApply[2] becomes true, and the mode stays on
                    // after the pointer leaves. toApply is the cached array and is changed in
                    // place.
                    for (int i = 0; i < state.Length; i++)
                    {
                        if (cachedGUIModesActive[i] != state[i])
                            toApply[i] = state[i];
                    }
                    EvilInputManager.instance.SetModesActiveState(toApply);
                }
            }
        }

        private void GameInputModeChanged(GodsCamera.CameraStatus cameraStatus, OwnerEn owner)
        {
            var oldMode = activeMode;
            // Any camera status other than DungeonMine counts as Outside.
            activeMode = cameraStatus == GodsCamera.CameraStatus.DungeonMine ? Mode.Dungeon : Mode.Outside;
            if (oldMode == activeMode)
                return;
            // The array of the mode being left goes back to its defaults, so returning later
            // starts from the default set. On the first call oldMode is None, and the outside
            // array is reset.
            if (oldMode == Mode.Dungeon)
                cachedDungeonModesActive = EvilInputManager.instance.GetDefaultActiveModes(Mode.Dungeon);
            else
                cachedOutsideModesActive = EvilInputManager.instance.GetDefaultActiveModes(Mode.Outside);
            // While the pointer is over the UI, nothing is applied now. The restore in UpdateMode
            // later picks the array for the new activeMode.
            if (!guiActive)
                EvilInputManager.instance.SetModesActiveState(activeMode == Mode.Dungeon ? cachedDungeonModesActive : cachedOutsideModesActive);
        }
    }
}
