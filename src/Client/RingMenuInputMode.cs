/*
 * Turns gamepad input into ring-menu and RTS-selection actions, and every input handler returns
 * InputResult.Nothing unless EvilInputManager.Joystick is set. The panel arrives through the
 * static RingMenuPanel.OnRingMenuActivated event, and while its menu is open almost every button,
 * key and mouse event is swallowed with Completed so base handling never sees it. Axis raises
 * per-frame movement flags that UpdateMode reads and then clears, so a frame's Axis calls must
 * come before UpdateMode. A qualifying left press starts an RTS box that stick movement grows and
 * the left release commits, while EvilUpdate keeps marker and cursor in step.
 */
using Seltalia.Client;
using Seltalia.Shared;
using UnityEngine;
using Time = UnityEngine.Time;

namespace Seltalia.Client
{
    public class RingMenuInputMode : InputMode, IEvilUpdate
    {
        /// <summary>
        /// Ground marker that stick movement grows during RTS selection and that commits the group
        /// on left release; UpdateRtsMarker moves it and toggles its visibility.
        /// </summary>
        [SerializeField]
        RTSMarker rtsMarker;

        /// <summary>
        /// Set only by RingMenuActivated and null until a panel raises that event; every use checks
        /// for null first.
        /// </summary>
        RingMenuPanel panel;

        /// <summary>
        /// True from a qualifying left press until the next left release; while true, axis movement
        /// resizes rtsMarker instead of reaching base.
        /// </summary>
        private bool rtsSelection;

        /// <summary>
        /// Set when a left or right press is spent on the open menu, so the matching release is
        /// swallowed even if the menu has closed by then.
        /// </summary>
        bool consumeLeftUp;
        bool consumeRightUp;

        /// <summary>
        /// Set when an axis went to the open menu; UpdateMode keeps it only while some axis keeps
        /// moving, so axis input does not reach base while the stick returns to rest.
        /// </summary>
        bool blockScroll;
        /// <summary>
        /// Per-frame flags raised by Axis and cleared at the end of UpdateMode; a frame with
        /// neither set closes an open UI menu.
        /// </summary>
        bool movedHorizontal;
        bool movedVertical;

        /// <summary>
        /// Real time of the latest ButtonDown of any joystick button, read by ButtonUp to tell a
        /// tap from a hold.
        /// </summary>
        float timeAtButtonDown;

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            // Matched by the removal in OnEvilDisable, so the static event only reaches this mode
            // while it is enabled.
            RingMenuPanel.OnRingMenuActivated += RingMenuActivated;
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();
            RingMenuPanel.OnRingMenuActivated -= RingMenuActivated;
        }

        void RingMenuActivated(RingMenuPanel panel)
        {
            this.panel = panel;
        }

        public override InputResult Axis(AxisEventArgs e)
        {
            if (!EvilInputManager.Joystick)
                return InputResult.Nothing;

            switch (e.name)
            {
                case "MoveCursorHorizontal":
                    movedHorizontal = true;
                    break;
                case "MoveCursorVertical":
                    movedVertical = true;
                    break;
                // The Look axes open the UI mode menu when no menu is open; the cursor-move axes
                // above only record movement.
                case "LookHorizontal":
                    movedHorizontal = true;
                    if (panel != null && !panel.IsMenuOpen)
                        panel.OpenUIModeMenu();
                    break;
                case "LookVertical":
                    movedVertical = true;
                    if (panel != null && !panel.IsMenuOpen)
                        panel.OpenUIModeMenu();
                    break;
            }

            //Menu open: always move Cursor
            if (panel != null && panel.IsMenuOpen)
            {
                // The panel receives every axis here, including names outside the switch, and
                // blockScroll keeps later frames from passing axes to base until the stick
                // settles.
                panel.Axis(e.name, e.value);
                blockScroll = true;
                return InputResult.Completed;
            }

            if (rtsSelection)
            {
                if (movedHorizontal || movedVertical)
                {
                    // Scaled by frame time times 60, so the speed is per 60 fps frame: at 30 fps a
                    // value of 0.5 gives 0.5 × (1/30 × 60) = 1 × InputGamepadMultiSelectionSpeed.
                    rtsMarker.AddSize(e.value * (Time.unscaledDeltaTime * 60f) * Config.InputGamepadMultiSelectionSpeed);
                    return InputResult.Completed;
                }
            }

            // Axes are still swallowed after the menu closed, until UpdateMode sees a frame
            // without movement and clears the flag.
            if (blockScroll)
                return InputResult.Completed;

            return base.Axis(e);
        }

        public override InputResult ButtonDown(string button)
        {
            if (!EvilInputManager.Joystick)
                return InputResult.Nothing;

            // Recorded before the panel check, so every joystick button press restarts the tap
            // timer used by ButtonUp.
            timeAtButtonDown = Time.realtimeSinceStartup;
            if (panel != null)
            {
                switch (button)
                {
                    case "Spells":
                        if (!panel.IsMenuOpen)
                        {
                            // Opening the spell menu is refused while the hand carries something,
                            // though the press is still consumed.
                            if (EvilHand.MyHand.IsCarryingSomething())
                                return InputResult.Completed;

                            panel.BuildRingMenu(PlayerStatsClient.Instance.GetComponent<UnitActionProviderClient>());
                        }
                        return InputResult.Completed;
                    case "RingMenuOpen":
                        if (panel.IsMenuOpen)
                            return InputResult.Completed;

                        // In dungeon-mine view the menu comes from the room under the cursor; in
                        // any other view it acts on the current RTS selection.
                        if (GodsCamera.instance.CameraStatusCached == GodsCamera.CameraStatus.DungeonMine)
                        {
                            if (EvilHand.MyHand.IsCarryingSomething())
                                return InputResult.Completed;

                            var room = RoomClient.Get(Picking.instance.tileFloorUnderMouse);

                            // Storing the room on DungeonInputMode lets the Next and Previous
                            // buttons cycle its workstations while this menu is open.
                            var inputMode = GetComponent<DungeonInputMode>();
                            if (inputMode != null)
                                inputMode.SelectedRoom = room;

                            // Falls back to the global RingMenuManagerClient menu when no room
                            // lies under the cursor.
                            RingMenuProviderClient provider = room;
                            if (provider == null)
                                provider = RingMenuManagerClient.Instance;

                            // Camera rotation is set to 0 before the ring is built; the selection
                            // branch does the same before SelectUnits.
                            GodsCamera.instance.RotateCamera(0);
                            panel.BuildRingMenu(provider);
                        }
                        else
                        {
                            // With nothing selected the press is consumed and no menu opens.
                            if (RTSControl.Instance.Selection.Count == 0)
                                return InputResult.Completed;

                            if (RTSControl.Instance.Selection.Count > 0)
                                GodsCamera.instance.RotateCamera(0);

                            panel.SelectUnits();
                        }
                        return InputResult.Completed;

                    case "Next":
                        // Workstation cycling happens only with the menu open in dungeon-mine
                        // view, using the room stored by RingMenuOpen; otherwise the press is just
                        // consumed.
                        if (panel.IsMenuOpen && GodsCamera.instance.CameraStatusCached == GodsCamera.CameraStatus.DungeonMine)
                        {
                            // Select next workstation in room
                            var inputMode = GetComponent<DungeonInputMode>();
                            if (inputMode != null && inputMode.SelectedRoom != null)
                            {
                                var room = inputMode.SelectedRoom.GetComponent<RoomWithWorkstationsClient>();
                                if (room != null)
                                    RRoomCollection.SelectNextWorkstation(room);
                            }
                        }
                        return InputResult.Completed;

                    case "Previous":
                        if (panel.IsMenuOpen && GodsCamera.instance.CameraStatusCached == GodsCamera.CameraStatus.DungeonMine)
                        {
                            // Select previous workstation in room
                            var inputMode = GetComponent<DungeonInputMode>();
                            if (inputMode != null && inputMode.SelectedRoom != null)
                            {
                                var room = inputMode.SelectedRoom.GetComponent<RoomWithWorkstationsClient>();
                                if (room != null)
                                    RRoomCollection.SelectPreviousWorkstation(room);
                            }
                        }
                        return InputResult.Completed;

                    case "NotificationUp":
                        // The log is looked up under EvilUI on each press, and the press is
                        // consumed even when EvilUI or the log is missing. Up moves to the next
                        // entry and Down to the previous one.
                        NotificationLog notificationLogUp = EvilUI.Instance != null ? EvilUI.Instance.GetComponentInChildren<NotificationLog>() : null;
                        if (notificationLogUp != null)
                        {
                            notificationLogUp.SelectNext();
                        }
                        return InputResult.Completed;

                    case "NotificationDown":
                        NotificationLog notificationLogDown = EvilUI.Instance != null ? EvilUI.Instance.GetComponentInChildren<NotificationLog>() : null;
                        if (notificationLogDown != null)
                        {
                            notificationLogDown.SelectPrevious();
                        }
                        return InputResult.Completed;

                    case "NotificationOpen":
                        NotificationLog notificationLogOpen = EvilUI.Instance != null ? EvilUI.Instance.GetComponentInChildren<NotificationLog>() : null;
                        if (notificationLogOpen != null)
                        {
                            notificationLogOpen.OpenSelectedNotification();
                        }
                        return InputResult.Completed;
                }

                // Buttons outside the switch reach base only while the menu is closed.
                if (panel.IsMenuOpen)
                    return InputResult.Completed;
            }

            return base.ButtonDown(button);
        }

        public override InputResult Button(string button)
        {
            if (!EvilInputManager.Joystick)
                return InputResult.Nothing;

            if (panel != null && panel.IsMenuOpen)
                return InputResult.Completed;

            return base.Button(button);
        }

        public override InputResult ButtonUp(string button)
        {
            if (!EvilInputManager.Joystick)
                return InputResult.Nothing;

            if (panel != null && panel.IsMenuOpen)
            {

                switch (button)
                {
                    case "Spells":
                    case "RingMenuOpen":
                        // A release within 0.3 s of the last press is a tap and shows the confirm
                        // button; a longer hold clicks the panel and closes it. Example: press at
                        // 10.0, release at 10.2 gives 10.3 > 10.2, so a tap.
                        if (timeAtButtonDown + 0.3f > Time.realtimeSinceStartup)
                        {
                            panel.ShowConfirmButton();
                        }
                        else
                        {
                            panel.Click();
                            panel.CloseMenu();
                        }

                        return InputResult.Completed;
                }
            }

            return base.ButtonUp(button);
        }

        public override InputResult KeyDown(KeyCode key)
        {
            if (!EvilInputManager.Joystick)
                return InputResult.Nothing;

            return panel != null && panel.IsMenuOpen ? InputResult.Completed : base.KeyDown(key);
        }

        public override InputResult Key(KeyCode key)
        {
            if (!EvilInputManager.Joystick)
                return InputResult.Nothing;

            return panel != null && panel.IsMenuOpen ? InputResult.Completed : base.Key(key);
        }

        public override InputResult KeyUp(KeyCode key)
        {
            if (!EvilInputManager.Joystick)
                return InputResult.Nothing;
            
            return panel != null && panel.IsMenuOpen ? InputResult.Completed : base.KeyUp(key);
        }

        public override InputResult MouseButtonDown(MouseEventArgs e)
        {
            if (!EvilInputManager.Joystick)
                return InputResult.Nothing;

            if (panel!=null)
            {
                //Ringmenu Inputs
                if (e.Left && panel.IsMenuOpen)
                {
                    // Left press activates the panel entry and right press steps back; both mark
                    // their release to be swallowed in MouseButtonUp.
                    panel.Click();
                    consumeLeftUp = true;
                    return InputResult.Completed;
                }

                if (e.Right && panel.IsMenuOpen)
                {
                    panel.Back();
                    consumeRightUp = true;
                    return InputResult.Completed;
                }

                // Any other mouse button is swallowed while the menu is open.
                if (panel.IsMenuOpen)
                    return InputResult.Completed;
            }

            //Select Units in RTS
            if (e.Left)
            {
                // RTS box selection starts only outside dungeon-mine view and while SkillCastMode
                // is inactive; the press still goes on to base either way.
                if (GodsCamera.instance.CameraStatusCached != GodsCamera.CameraStatus.DungeonMine
                    && !GetComponent<SkillCastMode>().isActive) 
                {
                    rtsSelection = true;
                }
            }


            return base.MouseButtonDown(e);
        }

        public override InputResult MouseButton(MouseEventArgs e)
        {
            if (!EvilInputManager.Joystick)
                return InputResult.Nothing;

            return panel != null && panel.IsMenuOpen ? InputResult.Completed : base.MouseButton(e);
        }

        public override InputResult MouseButtonUp(MouseEventArgs e)
        {
            if (!EvilInputManager.Joystick)
                return InputResult.Nothing;
            
            //Ringmenu Inputs
            if (panel != null && panel.IsMenuOpen)
            {
                // Releases while the menu is open clear the consume flags and end any RTS
                // selection without committing it.
                if (e.Left)
                {
                    consumeLeftUp = false;
                    rtsSelection = false;
                }
                if (e.Right)
                    consumeRightUp = false;
                return InputResult.Completed;
            }

            //RTS selection
            if (e.Left)
                if (rtsSelection)
                {
                    // Committing the group is checked before consumeLeftUp, which stays set in
                    // this path.
                    rtsSelection = false;
                    rtsMarker.SelectGroup();
                    return InputResult.Completed;
                }

            // Swallows the release of a press spent on the menu when the menu closed before the
            // release arrived.
            if (consumeLeftUp && e.Left)
            {
                consumeLeftUp = false;
                return InputResult.Completed;
            }

            if (consumeRightUp && e.Right)
            {
                consumeRightUp = false;
                return InputResult.Completed;
            }

            return base.MouseButtonUp(e);
        }

        public override InputResult MouseMove(MouseEventArgs e)
        {
            if (!EvilInputManager.Joystick)
                return InputResult.Nothing;
            
            return panel != null && panel.IsMenuOpen ? InputResult.Completed : base.MouseMove(e);
        }

        public override void UpdateMode()
        {
            base.UpdateMode();
            // blockScroll survives only while some axis moved this frame, so it drops on the first
            // idle frame.
            blockScroll = blockScroll && (movedHorizontal || movedVertical);
            // The UI mode menu opened by the Look axes closes on the first frame in which Axis
            // recorded no movement.
            if (panel != null && panel.IsUIMenuOpen && !movedHorizontal && !movedVertical)
                panel.CloseMenu();
            // Cleared last so the next frame's Axis calls start from false.
            movedHorizontal = false;
            movedVertical = false;
        }

        public void EvilUpdate()
        {
            UpdateRtsMarker();
        }
        void UpdateRtsMarker()
        {
            // Without a joystick the mouse cursor is shown and the marker hidden.
            if (!EvilInputManager.Joystick)
            {
                EvilCursor.Show = true;
                rtsMarker.gameObject.SetActive(false);
                return;
            }

            // The marker shows outside cinematics, when the view is not dungeon-mine or a skill is
            // being cast, and when no UI menu is open.
            bool showMarker = !CinematicManagerClient.IsCinematicModeEnabled()
                && (GodsCamera.instance.CameraStatusCached != GodsCamera.CameraStatus.DungeonMine
                    || GetComponent<SkillCastMode>().isActive)
                && (panel == null || !panel.IsUIMenuOpen);
            
            // Cursor and marker never show together: the cursor appears only when the marker is
            // hidden and no UI menu is open, so an open UI menu hides both.
            EvilCursor.Show = (panel == null || !panel.IsUIMenuOpen) && !showMarker;
            rtsMarker.gameObject.SetActive(showMarker);
            if (showMarker)
            {
                // While visible, the marker follows the walk-height point under the pointer on
                // each update.
                rtsMarker.transform.position = Picking.instance.positionWalkHeightUnderMouse;
            }
        }
    }
}
