/*
 * Defines the event argument types and the InputMode base class that input modes derive from.
 * Every virtual handler in the base returns InputResult.Nothing unless a subclass overrides it.
 * Setting isActive runs the mode's OnModeActiveChanged hook, asks EvilInputManager to update the
 * hand mode, and raises ModeActiveOrCachedActiveChanged. MoveToMode gives a move order on left
 * click and turns itself off unless Shift is held. PausedInputMode follows the network pause
 * state: it saves and clears the other modes' active flags and blocks input while paused.
 * RTSInputMode tracks a rubber-band selection across mouse down, move and up plus per-frame
 * UpdateMode calls, and selects, highlights and orders units through RTSControl.
 */
using System;
using UnityEngine;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class MouseEventArgs : EventArgs
    {
        /// <summary>
        /// Viewport coordinates run from 0 to 1 across the screen, so distances measured in them,
        /// such as RTSInputMode's 0.02 drag threshold, are fractions of the screen.
        /// </summary>
        public Vector2 positionVP;	// screen mouse position in viewport space

        public Vector2 delta;       // motion delta

        public MouseButton buttons; // mouse buttons state

        public MouseEventArgs(Vector2 viewportPosition, Vector2 delta, MouseButton buttons)
        {
            positionVP = viewportPosition;
            this.delta = delta;
            this.buttons = buttons;
        }

        public bool Left
        {
            // Each property tests one flag of the buttons bit mask, so several can be true at
            // once, for example Left and Right while both are held.
            get { return (buttons & MouseButton.Left) == MouseButton.Left; }
        }

        public bool Right
        {
            get { return (buttons & MouseButton.Right) == MouseButton.Right; }
        }

        public bool Middle
        {
            get { return (buttons & MouseButton.Middle) == MouseButton.Middle; }
        }

        public static MouseEventArgs all
        {
            // Builds a new instance on every access, with all three buttons set and zero position
            // and delta.
            get { return new MouseEventArgs(Vector2.zero, Vector2.zero, MouseButton.Left | MouseButton.Right | MouseButton.Middle); }
        }
    }

    public class AxisEventArgs : EventArgs
    {
        // axis name
        public string name;
        
        // axis value
        public float value;
        
        // construction
        public AxisEventArgs(string name, float value)
        {
            this.name = name;
            this.value = value;
        }
    }

    /// <summary>
    /// Input and gui handling listener.
    /// </summary>
    public abstract class InputMode : EvilBehaviour
    {
        /// <summary>
        /// Modes start active.
        /// </summary>
        bool _active = true;

        public event Action ModeActiveOrCachedActiveChanged;

        #region properties

        /// <summary>
        /// Returns true if the input mode is active and false otherwise.
        /// </summary>
        public bool isActive
        {
            get { return _active; }
            set
            {
                // Only a real change runs the side effects; assigning the current value does
                // nothing. The subclass hook runs before EvilInputManager and the listeners are
                // told, so they see the mode's own state already updated.
                if (_active != value)
                {
                    _active = value;
                    OnModeActiveChanged(value);

                    EvilInputManager.instance.UpdateEvilHandMode();

                    RaiseModeActiveOrCachedActiveChanged();
                }
            }
        }

        internal void RaiseModeActiveOrCachedActiveChanged()
        {
            if (ModeActiveOrCachedActiveChanged != null)
                ModeActiveOrCachedActiveChanged();
        }

        #endregion

        #region virtual messages

        /// <summary>
        /// Default handlers consume nothing, so a subclass overrides only the events it reacts to.
        /// </summary>
        public virtual InputResult MouseButton(MouseEventArgs e)
        { return InputResult.Nothing; }

        public virtual InputResult MouseButtonDown(MouseEventArgs e)
        { return InputResult.Nothing; }

        public virtual InputResult MouseButtonUp(MouseEventArgs e)
        { return InputResult.Nothing; }

        public virtual InputResult MouseMove(MouseEventArgs e)
        { return InputResult.Nothing; }

        public virtual InputResult MouseWheel(MouseEventArgs e)
        { return InputResult.Nothing; }

        public virtual InputResult Key(KeyCode key)
        { return InputResult.Nothing; }

        public virtual InputResult KeyDown(KeyCode key)
        { return InputResult.Nothing; }

        public virtual InputResult KeyUp(KeyCode key)
        { return InputResult.Nothing; }

        public virtual InputResult Button(string button)
        { return InputResult.Nothing; }

        public virtual InputResult ButtonDown(string button)
        { return InputResult.Nothing; }

        public virtual InputResult ButtonUp(string button)
        { return InputResult.Nothing; }

        public virtual InputResult Axis(AxisEventArgs e)
        { return InputResult.Nothing; }

        // queried input mode type if it handles the cursor or leaves
        // it to be handled by other input modes
        public virtual bool WantsHandleCursor()
        { return false; }

        /// <summary>
        /// Updates the hold mode
        /// </summary>
        public virtual void UpdateMode() { }

        #endregion virtual messages

        /// <summary>
        /// Called on mode active status changed.
        /// </summary>
        public virtual void OnModeActiveChanged(bool modeActive) { }

        /// <summary>
        /// Returns true if the alt key is pressed (e.g for abilities alt overrides - groups).
        /// </summary>
        public static bool AltPressed()
        {
            // Either the left or the right key counts. The state is polled from Unity's current
            // input, not taken from the event being handled.
            return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        }

        /// <summary>
        /// Returns true if the control key is pressed.
        /// </summary>
        public static bool ControlPressed()
        {
            return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        }

        /// <summary>
        /// Returns true if the shift key is pressed (e.g for group erasing).
        /// </summary>
        public static bool ShiftPressed()
        {
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }

        /// <summary>
        /// Updates the action visualization
        /// </summary>
        public virtual InputResult UpdateActionVisualization() { return InputResult.Nothing; }
    }

    public class MoveToMode : InputMode
    {
        private bool hasMoved;

        /// <summary>
        /// Called on mouse down.
        /// </summary>
        public override InputResult MouseButtonDown(MouseEventArgs e)
        {
            // Right click cancels: the mode turns off, plays the end sound and reports the click
            // as handled.
            if (e.Right)
            { isActive = false; SoundManager.PlaySound(null, "ui_end_mode", false);  return InputResult.Completed; }
            if (e.Left)
            {
                // Holding Ctrl or Holding Shift passes false for the first or second flag.
                RTSControl.Instance.GiveOrder(!ControlPressed(), !ShiftPressed(), true); // order clamped movement/lead a good distance (track == true)
                hasMoved = true;

                // With Shift held the mode stays on for further targets, so three Shift-clicks
                // give three orders. Without Shift it ends after one.
                if (!ShiftPressed())
                    isActive = false;

                return InputResult.Completed;
            }

            return InputResult.Nothing;
        }

        public void MoveToDirectly(GameObject target)
        {
            // Ignored while the mode is inactive or the target is null. Otherwise it orders a move
            // to the target's position and passes its transform as well.
            if (!isActive)
                return;

            if (target == null)
                return;

            hasMoved = true;

            RTSControl.Instance.GiveOrder(target.transform.position, !ControlPressed(), !ShiftPressed(), true, target.transform);

            if (!ShiftPressed())
                isActive = false;
        }

        /// <summary>
        /// Called on mode active status changed.
        /// </summary>
        public override void OnModeActiveChanged(bool modeActive)
        {
            // Cleared on both activation and deactivation, so an order from an earlier use cannot
            // end a new session through UpdateMode.
            hasMoved = false;
            base.OnModeActiveChanged(modeActive);

            if (!modeActive)
            {
                // On leaving the mode, the hand is shown again when the camera is in the
                // DungeonMine state; in any other state the cursor is reset.
                if (GodsCamera.instance.cameraStatus == GodsCamera.CameraStatus.DungeonMine)
                    EvilHand.MyHand.SetVisible(true);
                else
                    EvilCursor.ResetCursor();
            }
        }

        /// <summary>
        /// Update order mode status.
        /// </summary>
        public override void UpdateMode()
        {
            base.UpdateMode();

            // Once at least one order has been given, releasing Shift ends the mode. This closes a
            // chain of Shift-queued orders.
            if (hasMoved)
                if (!ShiftPressed())
                    isActive = false;
        }

        /// <summary>
        /// Updates the action visualization
        /// </summary>
        public override InputResult UpdateActionVisualization()
        {
            // While the mode drives visuals, the hand is hidden and the move cursor is shown.
            EvilHand.MyHand.SetVisible(false);
            EvilCursor.SetCursor(CursorEn.Move);
            return InputResult.Completed;
        }
    }

    /// <summary>
    /// Input handling listener for being paused (either in game or in menu).
    /// </summary>
    public class PausedInputMode : InputMode
    {
        /// <summary>
        /// Snapshot of the modes' active flags from GetModesActiveState. It starts empty, so a
        /// restore before any snapshot passes an empty array.
        /// </summary>
        bool[] cachedModes = new bool[0];

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            EvilInputManager inputManager = EvilInputManager.instance;

            // Takes a snapshot on enable, then applies the current pause state at once, so a mode
            // enabled mid-pause blocks input immediately.
            if (inputManager != null)
                cachedModes = inputManager.GetModesActiveState();

            OnPausedGame(UtilsClient.IsPaused);

            // Subscribed here and removed in OnEvilDisable, so pause events stop once this
            // component is disabled.
            if (NetworkClient.Instance != null)
            NetworkClient.Instance.OnPausedGame += OnPausedGame;
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();

            if (NetworkClient.Instance != null)
            NetworkClient.Instance.OnPausedGame -= OnPausedGame;
        }

        void OnPausedGame(bool paused)
        {
            EvilInputManager inputManager = EvilInputManager.instance;

            if (inputManager != null)
                if (paused)
                {
                    // Pausing takes a fresh snapshot and then sets an all-false array of the same
                    // length, turning every listed mode off. Unpausing writes that snapshot back.
                    cachedModes = inputManager.GetModesActiveState();
                    inputManager.SetModesActiveState(new bool[cachedModes.Length]);
                    EvilCursor.SetCursor(CursorEn.Default);
                }
                else
                {
                    inputManager.SetModesActiveState(cachedModes);
                }

            // Scroll blocking follows the pause. isActive is set last, so this mode ends up active
            // exactly when paused, whatever the bulk state change just set.
            CameraInputMode.BlockScroll = paused;
            isActive = paused;
        }

        /// <summary>
        /// While active, each input event is reported as Blocked; while inactive, the base handler
        /// returns Nothing.
        /// </summary>
        public override InputResult Axis(AxisEventArgs e) { return isActive ? InputResult.Blocked : base.Axis(e); }
        public override InputResult Key(KeyCode key) { return isActive ? InputResult.Blocked : base.Key(key); }
        public override InputResult KeyDown(KeyCode key)
        {
            //Apparently I need to check escape here to be able to unpause again
            if (key == KeyCode.Escape && UtilsClient.IsPaused && EvilUI.Instance != null)
                return EvilUI.Instance.HandleKeyDown(key);

            return isActive ? InputResult.Blocked : base.KeyDown(key);
        }
        public override InputResult KeyUp(KeyCode key) { return isActive ? InputResult.Blocked : base.KeyUp(key); }
        public override InputResult MouseButton(MouseEventArgs e) { return isActive ? InputResult.Blocked : base.MouseButton(e); }
        public override InputResult MouseButtonDown(MouseEventArgs e) { return isActive ? InputResult.Blocked : base.MouseButtonDown(e); }
        public override InputResult MouseButtonUp(MouseEventArgs e) { return isActive ? InputResult.Blocked : base.MouseButtonUp(e); }
        public override InputResult MouseMove(MouseEventArgs e) { return isActive ? InputResult.Blocked : base.MouseMove(e); }
        public override InputResult MouseWheel(MouseEventArgs e) { return isActive ? InputResult.Blocked : base.MouseWheel(e); }
        /// <summary>
        /// While paused this mode claims the cursor, matching the default cursor set on pause.
        /// </summary>
        public override bool WantsHandleCursor() { return isActive ? true : base.WantsHandleCursor(); }
    }

    public class RTSInputMode : GameInputMode
    {
        public Color attackFlashColor = Color.red;
        public Color followFlashColor = Color.green;
        public float[] flashTiming = new float[]{0.1f, 0.1f, 0.1f};
        public float rimColorMod = 0f;

        private RTSControl rts;

        // GUI
        UnityEngine.UI.Image selectionBox;

        public bool IsDragging
        {
            get { return dragged; }
        }

        // flag and position of the first screen corner for rubber band selection
        private Vector2 boxStartVP;

        /// <summary>
        /// Set once the pointer moves more than 0.02 viewport units from boxStartVP while a button
        /// is held. Cleared on release, on deactivation or when stuck.
        /// </summary>
        private bool dragged;
        /// <summary>
        /// Set while both buttons are held. It suppresses the release selection, the box and the
        /// right-click move order.
        /// </summary>
        private bool invalidate;

        /// <summary>
        /// Written by UpdateSelectionBox and reused on release and in UpdateMode to build the
        /// selection rectangle in viewport space.
        /// </summary>
        private Vector2 minCorner;
        private Vector2 maxCorner;
        private Vector2 size;

        public class FlashInfo
        {
            public GameObject target;
            public OrderType type;
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            // Outside play mode nothing is set up, and OnEvilDisable skips the destroy for the
            // same reason.
            if (!Application.isPlaying)
                return;

            if (!rts) rts = RTSControl.Instance;

            dragged = false;
            invalidate = false;

            CreateSelectionBox();
        }

        private void CreateSelectionBox()
        {
            // Created once under the EvilUI canvas. Anchors and pivot sit at the bottom-left, so
            // the anchoredPosition and sizeDelta set in UpdateSelectionBox place the box from its
            // lower corner. The box is hidden until a drag starts, and its CanvasGroup does not
            // block raycasts, so clicks pass through it.
            if (selectionBox == null && EvilUI.Instance != null)
            {
                // create selection box
                selectionBox = new GameObject("Selection Box").AddComponent<UnityEngine.UI.Image>();
                selectionBox.gameObject.layer = EvilUI.Instance.gameObject.layer;
                UnityEngine.RectTransform rect = selectionBox.rectTransform;
                rect.SetParent(EvilUI.Instance.transform, false);
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.zero;
                rect.pivot = Vector2.zero;
                rect.anchoredPosition = Vector2.zero;

                selectionBox.sprite = EvilUI.LoadSprite("ui_selectionframe");
                selectionBox.type = UnityEngine.UI.Image.Type.Sliced;
                selectionBox.enabled = false;

                CanvasGroup canvasGroup = UtilsClient.GetOrAddComponent<CanvasGroup>(selectionBox);

                canvasGroup.blocksRaycasts = false;
                canvasGroup.interactable = false;
            }
        }
             
        /// <summary>
        /// Called on mode active status changed.
        /// </summary>
        public override void OnModeActiveChanged(bool modeActive)
        {
            base.OnModeActiveChanged(modeActive);

            if (!modeActive)
            {
                // Deactivation drops any drag in progress and releases the scroll block this mode
                // may have set.
                dragged = false;
                invalidate = false;
                CameraInputMode.BlockScroll = false;

                if (selectionBox != null)
                    selectionBox.enabled = false;
            }
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();

            if (!Application.isPlaying)
                return;

            if (selectionBox != null && selectionBox.gameObject != null)
                DestroyImmediate(selectionBox.gameObject);
        }

        /// <summary>
        /// Updates unit selection box
        /// </summary>
        void UpdateSelectionBox(Vector2 boxEndVP)
        {
            // invalid start position
            if (boxStartVP == Vector2.zero) return;

            // Min and Max normalise the corners so any drag direction gives a positive size. For
            // example, start (0.6, 0.4) and end (0.2, 0.7) give min (0.2, 0.4), max (0.6, 0.7) and
            // size (0.4, 0.3).
            minCorner = Vector2.Min(boxStartVP, boxEndVP);
            maxCorner = Vector2.Max(boxStartVP, boxEndVP);
            size = maxCorner - minCorner;

            if (selectionBox != null)
            {
                Vector2 minCornerGUI = EvilUI.ViewportToGUIPoint(minCorner);
                Vector2 maxCornerGUI = EvilUI.ViewportToGUIPoint(maxCorner);
                selectionBox.rectTransform.anchoredPosition = EvilUI.ViewportToGUIPoint(minCorner);
                selectionBox.rectTransform.sizeDelta = maxCornerGUI - minCornerGUI;
            }
        }

        /// <summary>
        /// Called on mouse down.
        /// </summary>
        public override InputResult MouseButtonDown(MouseEventArgs e)
        {
            // A left press only records where it started; selecting happens on release.
            if (e.Left)
            {
                // save clicked position for potential dragging
                boxStartVP = e.positionVP;

                return InputResult.Completed;
            }
            else if (e.Right)
            {
                // invalidate any potential boxes
                boxStartVP = Vector2.zero;

                // With no drag or chord in progress, a right press gives a move order at once, on
                // press rather than release.
                if (selectionBox != null)
                    // disable box renderer
                    selectionBox.enabled = false;

                // single click right on the terrain = move to location
                if (!dragged && !invalidate)
                    rts.GiveOrder(true, !ShiftPressed(), false); // order not clamped nor track (no clamp, no track == false)
                return InputResult.Completed;
            }

            return InputResult.Nothing;
        }


        /// <summary>
        /// Called while mouse buttons are held.
        /// </summary>
        public override InputResult MouseButton(MouseEventArgs e)
        {
            // Holding both buttons cancels the drag or the move attempt until the buttons are
            // released.
            if (e.Left && e.Right)
            {// cancel dragging / move attempt
                invalidate = true;

                if (selectionBox != null)
                    // disable box renderer
                    selectionBox.enabled = false;

                CameraInputMode.BlockScroll = false;
            }

            return InputResult.Nothing;
        }

        /// <summary>
        /// Called on mouse move.
        /// </summary>
        public override InputResult MouseMove(MouseEventArgs e)
        {
            // Distance is measured only while a start point exists. For example, moving from
            // (0.50, 0.50) to (0.51, 0.52) is about 0.022, which counts as a drag.
            if (e.Left || e.Right)
            {
                // detect dagging / move attempt
                if (boxStartVP != Vector2.zero)
                    if (Vector2.Distance(boxStartVP, e.positionVP) > 0.02f)
                        dragged = true;
            }

            // left => rubber band selection
            if (e.Left && dragged && !invalidate)
            {
                CreateSelectionBox();

                // show box frame
                if (selectionBox != null)
                    selectionBox.enabled = true;

                // Scroll stays blocked for the rest of the drag; release, chord cancel,
                // deactivation and the stuck-drag check in UpdateMode clear it again.
                CameraInputMode.BlockScroll = true;

                // update selection box
                UpdateSelectionBox(e.positionVP);
            }

            return InputResult.Nothing;
        }

        /// <summary>
        /// Called on mouse release.
        /// </summary>
        public override InputResult MouseButtonUp(MouseEventArgs e)
        {
            // left click release => do selection
            if (e.Left)
            {
                if (!invalidate)
                {
                    // The selection sound plays without Shift when anything is selected, and with
                    // Shift only when the selection count changed, so an additive drag over units
                    // already selected stays silent.
                    if (dragged)
                    {
                        float width = size.x;
                        float height = size.y;
                        float xPos = minCorner.x;
                        float yPos = minCorner.y;
                        Rect unitSelectBoardRect = new Rect(xPos, yPos, width, height);

                        int unitSelectCountBeforeSelect = rts.Selection.Count;
                        rts.SelectGroup(unitSelectBoardRect, ShiftPressed());

                        if ((!ShiftPressed() && rts.Selection.Count > 0) || (ShiftPressed() && rts.Selection.Count != unitSelectCountBeforeSelect))
                            SoundManager.PlaySound(null, "ui_unit_select", false);
                    }
                    else if (rts.SelectUnitUnderMouse(ShiftPressed())) // single left click => select unit
                    {
                        SoundManager.PlaySound(null, "ui_unit_select", false);
                    }
                }

                // The drag ends whether or not a selection was made. invalidate then stays true
                // only if the right button is still down, so a chord keeps its cancel effect until
                // both buttons are up.
                dragged = false;

                // invalidate boxes
                boxStartVP = Vector2.zero;

                if (selectionBox != null)
                    // disable box renderer
                    selectionBox.enabled = false;

                CameraInputMode.BlockScroll = false;

                // re-validate any invalidated boxes
                invalidate = Input.GetMouseButton(1);

                return InputResult.Completed;
            }

            // right click release => cancel dragging / move attempt
            if (e.Right)
            {
                // Right release ends any drag state. invalidate then follows whether the left
                // button is still held, as in the left-release case.
                dragged = false;
              
                CameraInputMode.BlockScroll = false;

                // re-validate any invalidated boxes
                invalidate = Input.GetMouseButton(0);

                return InputResult.Completed;
            }

            return InputResult.Nothing;
        }

        /// <summary>
        /// Updates the hold mode
        /// </summary>
        public override void UpdateMode()
        {
            base.UpdateMode();

            if (!isActive)
                return;

            // Nothing is highlighted or reset while the mode is inactive or a cinematic runs.
            if(CinematicManagerClient.IsCinematicModeEnabled())
                return;

            //Drag selection may get 'stuck' if mouse is released outside of window, make sure we test for buttons not being down
            if (dragged && !Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0))
            {
                // Requiring that the button was not released this frame leaves a real release to
                // MouseButtonUp. Here the drag just ends with no selection, and the box and scroll
                // block are cleared.
                dragged = false;

                if (selectionBox != null)
                    // disable box renderer
                    selectionBox.enabled = false;
                
                CameraInputMode.BlockScroll = false;
                invalidate = Input.GetMouseButton(1);
            }

            // update rubber band selection
            if (dragged)
            {
                // The highlight preview uses the same rectangle the release selection will use.
                float width = size.x;
                float height = size.y;
                float xPos = minCorner.x;
                float yPos = minCorner.y;
                Rect unitSelectBoardRect = new Rect(xPos, yPos, width, height);

                rts.HighlightGroup(unitSelectBoardRect);
            }
            else if(!EvilInputManager.Joystick)
            {
                // Hover highlighting of the unit under the mouse is skipped when joystick input is
                // in use.
                rts.HighlightUnitUnderMouse();
            }
        }

        /// <summary>
        /// Updates the action visualization
        /// </summary>
        public override InputResult UpdateActionVisualization()
        {
            // The cursor is picked from the order that a click on the selectable under the mouse
            // would give. For Interact, the cursor value is looked up through NOMClient for that
            // object.
            switch (rts.OrderIfClickedOn(Picking.instance.SelectableUnderMousePrecise))
            {
                case OrderType.Attack:
                    EvilCursor.SetCursor(CursorEn.Attack);
                    break;
                case OrderType.Interact:
                    EvilCursor.SetCursor(NOMClient.Instance.GetValue<CursorEn>(Picking.instance.SelectableUnderMousePrecise, 35444));
                    break;
                default:
                    EvilCursor.SetCursor(CursorEn.Default);
                    break;
            }

            return InputResult.Completed;
        }
    }
}
