/*
 * Script actions for the tutorial flow. Each one runs once when performed. It looks up either a
 * per-player manager component (TutorialManager, NotificationManager) or a world-wide one
 * (PaydayCounter, TileMarkerManager) and forwards its persisted, editor-set fields to it. Every
 * action except HighlightTiles quietly does nothing when its manager is absent; HighlightTiles
 * asserts first and then returns. Entity-valued fields are read through the ScriptActivity passed
 * to Perform, so they resolve against the running script's variables at that moment.
 */
namespace Seltalia.Server.Scripting.Action
{
    using System.ComponentModel;

    using Seltalia.Shared;

    /// <summary>
    /// Can disable/enable the payday logic.
    /// </summary>
    [Category("Tutorial")]
    public class ActivateOrBlockPayday : ScriptActionImmediate
    {
        /// <summary>
        /// When true, Perform calls PaydayNow; when false, it calls BlockPayday. One action type
        /// covers both directions, and the choice is fixed at edit time.
        /// </summary>
        [Persist, Constant]
        private bool activate;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var pc = World.Cmp<PaydayCounter>();
            // A world without a PaydayCounter turns this action into a no-op.
            if (pc == null) return;
            if (this.activate)
            {
                pc.PaydayNow();
            }
            else
            {
                // deactivate payday
                pc.BlockPayday();
            }
        }
    }

    /// <summary>
    /// Activate/Deactivate gui panels.
    /// </summary>
    [Category("Tutorial")]
    public class ActivateGuiPanel : ScriptActionImmediate
    {
        /// <summary>
        /// Selects which player's TutorialManager instance Perform looks up.
        /// </summary>
        [Persist, Constant]
        private OwnerEn player;

        [Persist, Constant]
        private GUIPanelType guiPanel;

        /// <summary>
        /// Passed with guiPanel to SetPanelActive: true activates the panel and false deactivates
        /// it.
        /// </summary>
        [Persist, Constant]
        private bool active;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var tutorial = ManagerComponent<TutorialManager>.GetInstance(this.player);
            if (tutorial != null)
            {
                tutorial.SetPanelActive(this.guiPanel, this.active);
            }
        }
    }

    /// <summary>
    /// Tutroial marker activities
    /// </summary>
    [Category("Tutorial")]
    public class AddTutorialMarkerFlag : ScriptActionImmediate
    {
        /// <summary>
        /// Defaults to SinglePlayer, so a script that never sets it targets the single-player
        /// TutorialManager.
        /// </summary>
        [Persist, Constant]
        private OwnerEn player = OwnerEn.SinglePlayer;

        [Persist, Constant]
        private string flag;                        // flag to add       

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var tutorial = ManagerComponent<TutorialManager>.GetInstance(this.player);
            if (tutorial != null)
            {
                // The flag string is forwarded unchanged; RemoveTutorialMarkerFlag below is the
                // counterpart that takes the same string away again.
                tutorial.AddTutorialMarkerFlag(this.flag);
            }
        }
    }

    /// <summary>
    /// Remove tutorial marker flag
    /// </summary>
    [Category("Tutorial")]
    public class RemoveTutorialMarkerFlag : ScriptActionImmediate
    {
        [Persist, Constant]
        private OwnerEn player = OwnerEn.SinglePlayer;

        [Persist, Constant]
        private string flag;    // flag to remove

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var tutorial = ManagerComponent<TutorialManager>.GetInstance(this.player);
            if (tutorial != null)
            {
                tutorial.RemoveTutorialMarkerFlag(this.flag);
            }
        }
    }

    /// <summary>
    /// Sets the marker dynamic target 
    /// </summary>
    [Category("Tutorial")]
    public class SetTutorialMarkerDynamicTarget : ScriptActionImmediate
    {
        [Persist, Constant]
        private OwnerEn player = OwnerEn.SinglePlayer;

        /// <summary>
        /// Resolved on every Perform, so the marker follows whichever entity the variable holds at
        /// that moment.
        /// </summary>
        [Persist, Constant]
        private EntityVariable target;                // target to show marker for, or null to disable

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var tutorial = ManagerComponent<TutorialManager>.GetInstance(this.player);
            if (tutorial != null)
            {
                // GetValue reads the variable in the context of parent, and the assignment
                // replaces any earlier dynamic target.
                tutorial.TutorialMarkerDynamicTarget = this.target.GetValue(parent);
            }
        }
    }

    /// <summary>
    /// Highlights given tiles
    /// </summary>
    [Category("Tutorial")]
    public class HighlightTiles : ScriptActionImmediate
    {
        [Persist]
        [EvilRequireComponent(typeof(TileArea))]
        [NoAllowNull]
        private EntityVariable tileArea;

        /// <summary>
        /// When false, Perform removes highlights from the area's tiles and ignores highlightType
        /// and room; the editor hides both in that case.
        /// </summary>
        [Persist]
        [Constant]
        private bool highlight = true;

        [Persist]
        [NoAllowNull]
        [HiddenIf("Highlight", "False")]
        [Constant]
        private MarkerHighlightType highlightType;

        /// <summary>
        /// Passed to HighlightTile on every highlight. The editor shows it only for the Room
        /// highlight type and allows it to stay null.
        /// </summary>
        [Persist]
        [Constant]
        [NoSceneTemplates]
        [EvilRequireComponent(typeof(Room))]
        [HiddenUnless("HighlightType", "Room")]
        [HiddenIf("Highlight", "False")]
        [AllowNull]
        private EntityTemplate room;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var tileMgr = World.Cmp<TileMarkerManager>();
            // The assert reports a missing manager, and the null check that follows returns so
            // that no tile is touched.
            LoggingBase<Seltalia.Server.IComponent>.Assert(parent, tileMgr != null, "Could not find TileMarkerManager, is your map up to date?");
            if (tileMgr == null)
            {
                return;
            }

            var area = this.tileArea.GetCmp<TileArea>(parent);
            // Every tile of the area gets the same treatment. For example, a three-tile area with
            // highlight true produces three HighlightTile calls, each with the same type and room
            // template.
            foreach (var tile in area.Tiles)
            {
                if (this.highlight)
                {
                    tileMgr.HighlightTile(tile, this.highlightType, this.room);
                }
                else
                {
                    tileMgr.RemoveHighlight(tile);
                }
            }
        }
    }

    /// <summary>
    /// Shows a notification message to the player
    /// Format string for the message should be in localisation
    /// </summary>
    [Category("Tutorial")]
    public class NewTutorialAvailable : ScriptActionImmediate
    {
        [Persist, Constant]
        private OwnerEn player = OwnerEn.SinglePlayer;

        [Persist, Constant]
        private string tutorialPanel;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            // GetInstance is called with false as its second argument. A null result means no
            // notification is sent.
            var manager = ManagerComponent<NotificationManager>.GetInstance(this.player, false);
            if (manager != null)
            {
                // The panel name is the payload of the notification.
                manager.Notify(NotificationType.NewTutorialAvailable, this.tutorialPanel);
            }
        }
    }
}
