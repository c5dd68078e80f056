/*
 * Lets the local player place a gimmick from a Template by moving a translucent preview of it
 * under the mouse, recoloured each update to show whether the spot is buildable and tinting any
 * object that blocks it. Activating the mode builds the preview and turns off tile digging, and
 * deactivating destroys the preview and turns digging back on. Mouse and axis moves call
 * UpdateGimmick, which snaps the preview to corridors and may try one extra rotation. The rotate
 * hotkey steps the heading by the template's snapping rule. A left click validates the preview's
 * position and heading and sends the build request. A static helper plays the shared build effect
 * for any placed gimmick.
 */
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Client
{
    public class BuildGimmickInputMode : InputMode
    {
        /// <summary>
        /// Template to build; it must be set before the mode is activated, because
        /// OnModeActiveChanged reads its client prefab and gimmick settings.
        /// </summary>
        [System.NonSerialized]
        public Template Template;

        /// <summary>
        /// Visual-only preview of the template, created on activation and moved and recoloured by
        /// UpdateGimmick.
        /// </summary>
        [System.NonSerialized]
        GameObject gimmick;

        /// <summary>
        /// Object currently tinted as blocking the preview, kept so its tint can be reset to white
        /// when the blocker changes or the mode toggles.
        /// </summary>
        [System.NonSerialized]
        GameObject blockingGimmick;

        /// <summary>
        /// Copied from the template's NeedsCorridor value on activation; when true, UpdateGimmick
        /// turns the preview to fit the corridor under the mouse.
        /// </summary>
        bool needsCorridor = false;

        [SerializeField]
        private Color buildErrorColor = Color.red;

        [SerializeField]
        private Color buildSuccessColor = Color.green;

        [SerializeField]
        private Color blockingGimmickColor = Color.red;

        [SerializeField]
        public ParticleSystem gimmickBuildEffect;

        /// <summary>
        /// Pool that spawns gimmickBuildEffect; it exists only while the component is enabled and
        /// an effect is assigned.
        /// </summary>
        [System.NonSerialized]
        private ParticleCache gimmickBuildEffectCache;

        public Template rotateGimmickHotkey;

        /// <summary>
        /// Hotkey id read from the rotateGimmickHotkey template on enable; KeyDown compares pressed
        /// keys against the key mapped to this id.
        /// </summary>
        string rotateGimmickHotkeyId;

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            if (this.gimmickBuildEffect != null)
            {
                // Builds the effect pool without a name suffix; CreateParticleCache adds a suffix
                // itself if needed.
                CreateParticleCache(null);
            }

            if (this.rotateGimmickHotkey != null)
            {
                var rHotkey = this.rotateGimmickHotkey.Cmp<RMenuHotkey>();

                if (rHotkey != null)
                {
                    this.rotateGimmickHotkeyId = rHotkey.GetValue<string>("HotkeyId");
                }
            }
        }

        protected override void OnEvilDisable()
        {
            DestroyParticleCache();

            base.OnEvilDisable();
        }

        /// <summary>
        /// Finds or creates a named temp object holding a ParticleCache for this effect. If that
        /// cache already holds a different prefab, it retries under a name ending in this prefab's
        /// instance id, so one shared cache never swaps prefabs under another user.
        /// </summary>
        private void CreateParticleCache(string prefix)
        {
            var gameObject = GameObjectUtil.GetOrCreateTemp("BuildGimmickMode_ParticleCache" + prefix);
            this.gimmickBuildEffectCache = gameObject.GetOrAddComponent<ParticleCache>();

            if (this.gimmickBuildEffectCache.Prefab != this.gimmickBuildEffect.gameObject && this.gimmickBuildEffectCache.Prefab != null)
            {
                CreateParticleCache("-" + this.gimmickBuildEffect.gameObject.GetInstanceID());
            }
            else
            {
                this.gimmickBuildEffectCache.SetPrefab(this.gimmickBuildEffect.gameObject);
            }
        }

        private void DestroyParticleCache()
        {
            // Checks both the cache and its object because either may already be destroyed when
            // the component is disabled.
            if (this.gimmickBuildEffectCache && this.gimmickBuildEffectCache.gameObject)
            {
                DestroyImmediate(this.gimmickBuildEffectCache.gameObject);
            }

            this.gimmickBuildEffectCache = null;
        }

        /// <summary>
        /// Static so that code outside the mode can trigger the effect; it uses the mode instance
        /// registered with EvilInputManager. The particle plays for every gimmick, but the place
        /// sound plays only for the local player's own gimmicks.
        /// </summary>
        public static void PlayGimmickBuildEffect(GimmickClient gimmick)
        {
            var self = EvilInputManager.instance.Get<BuildGimmickInputMode>();

            if (self == null || self.gimmickBuildEffect == null)
            {
                return;
            }

            self.gimmickBuildEffectCache.SpawnNonLooped(gimmick.transform.position, Quaternion.identity);

            if (OwnerClient.IsMine(gimmick))
            {
                SoundManager.PlaySound(gimmick.gameObject, gimmick.PlaceSound);
            }
        }

        public override void OnModeActiveChanged(bool modeActive)
        {
            // Any old preview and blocker tint are cleared on both activation and deactivation, so
            // toggling never leaves a stale preview or tinted object.
            if (this.gimmick != null)
            {
                Destroy(this.gimmick);
            }

            if (this.blockingGimmick != null)
            {
                this.blockingGimmick.SetRenderersColorAllMaterials(Color.white);
                this.blockingGimmick = null;
            }

            // disable tile selection mode during gimmick build mode
            EvilInputManager.instance.Get<DigTileInputMode>().isActive = !modeActive;

            if (modeActive)
            {
                if (this.Template && this.Template.ClientPrefab)
                {
                    // The preview starts on the floor under the mouse with no rotation, which
                    // RandomRotate may then change.
                    gimmick = GameObjectUtil.CreateVisualOnlyRepresentation(this.Template.ClientPrefab);
                    gimmick.transform.position = Picking.instance.positionFloorUnderMouse;
                    gimmick.transform.rotation = Quaternion.identity;

                    var hologram = gimmick.GetOrAddComponent<Hologram>();
                    hologram.enabled = true;

                    var GimmickComponent = this.Template.Cmp<RGimmick>();
                    this.needsCorridor = GimmickComponent != null && GimmickComponent.GetValue<bool>("NeedsCorridor");

                    RandomRotate();
                }
                else
                {
                    // A template without a client prefab cannot be previewed, so the mode turns
                    // itself off again.
                    this.Error("Can't start BuildGimmickInputMode with an template that has no client representation {0}", this.Template);
                    this.isActive = false;
                }
            }
        }

        /// <summary>
        /// Picks the starting heading from the template's RotationSnapping. Full picks one of 0,
        /// 90, 180 or 270. TwoSides sets 270 half the time and otherwise keeps the current
        /// rotation. None, or a template with no RGimmick, leaves the rotation as it is.
        /// </summary>
        private void RandomRotate()
        {
            var rgimmick = this.Template.Cmp<RGimmick>();

            if (rgimmick != null)
            {
                var snapping = rgimmick.GetValue<GimmickBuildRotationSnapping>("RotationSnapping");

                if (snapping == GimmickBuildRotationSnapping.Full)
                {
                    gimmick.transform.rotation = new Heading(RandomUtil.Next(4) * 90).ToQuaternion();
                }
                else if (snapping == GimmickBuildRotationSnapping.TwoSides)
                {
                    if (RandomUtil.NextBool())
                    {
                        gimmick.transform.rotation = new Heading(270).ToQuaternion();
                    }
                }
            }
        }

        /// <summary>
        /// Direction of a straight, one-tile-wide corridor through a tile, as worked out by
        /// GetCorridorState.
        /// </summary>
        enum CorridorState
        {
            NoCorridor = 0,
            EastWest = 1,
            NorthSouth = 2,
        }

        public override InputResult KeyDown(KeyCode key)
        {
            if (this.gimmick != null)
            {
                // Rotates only while a preview exists; UpdateGimmick(false) re-checks the new
                // heading without trying any other rotation.
                if (key == HotkeyManager.instance.GetHotkeyMapping(this.rotateGimmickHotkeyId))
                {
                    gimmick.transform.rotation = GetRotated();
                    UpdateGimmick(false);

                    return InputResult.Completed;
                }
            }

            return InputResult.Nothing;
        }

        public override InputResult MouseButtonDown(MouseEventArgs e)
        {
            // A right click cancels the mode whatever else is held.
            if (e.Right)
            {
                this.isActive = false;
                SoundManager.PlaySound(null, "ui_end_mode");

                return InputResult.Completed;
            }

            if (!e.Left)
            {
                return InputResult.Nothing;
            }

            // Uses the preview's current position and heading, which UpdateGimmick may already
            // have snapped or rotated. CanBuild takes it by ref and may adjust it further.
            var position = gimmick.transform.GetPosHead();
            var canBuild = this.Template.CanBuild(ref position);

            // A Valid result from CanBuild describes why building fails; it is shown as a popup
            // and the mode stays active.
            if (canBuild.Valid)
            {
                Popup.Add(canBuild);
            }
            else
            {
                RGimmick.BuildGimmick(OwnerClient.Myself, this.Template, position);

                // Holding Shift keeps the mode open for another placement and rolls a new random
                // heading for it.
                if (!ShiftPressed())
                {
                    this.isActive = false;
                }
                else
                {
                    RandomRotate();
                }
            }

            return InputResult.Completed;
        }

        /// <summary>
        /// Returns NorthSouth when the tile and its north and south neighbours are dug and east and
        /// west are not. It returns EastWest when the tile and its east and west neighbours are dug
        /// and north and south are not. Every other case, including an undug tile or a junction,
        /// gives NoCorridor.
        /// </summary>
        private CorridorState GetCorridorState(Tile tile)
        {
            if (!tile.IsDigged())
            {
                return CorridorState.NoCorridor;
            }

            if (tile.North.IsDigged())
            {
                if (tile.East.IsDigged())
                {
                    return CorridorState.NoCorridor;
                }

                if (tile.West.IsDigged())
                {
                    return CorridorState.NoCorridor;
                }

                if (!tile.South.IsDigged())
                {
                    return CorridorState.NoCorridor;
                }

                return CorridorState.NorthSouth;
            }

            if (tile.East.IsDigged() == false)
            {
                return CorridorState.NoCorridor;
            }

            if (tile.West.IsDigged() == false)
            {
                return CorridorState.NoCorridor;
            }

            if (tile.South.IsDigged() == true)
            {
                return CorridorState.NoCorridor;
            }

            return CorridorState.EastWest;
        }

        /// <summary>
        /// Returns the next heading in the template's rotation cycle. With Full, the preview
        /// transform itself is turned 90 degrees, so each call moves it one step further. TwoSides
        /// only computes a value: a yaw strictly between 225 and 315 goes back to identity, and any
        /// other yaw goes to 270, so it toggles between 0 and 270.
        /// </summary>
        Quaternion GetRotated()
        {
            var rgimmick = this.Template.Cmp<RGimmick>();

            if (rgimmick == null)
            {
                return gimmick.transform.rotation;
            }

            var snapping = rgimmick.GetValue<GimmickBuildRotationSnapping>("RotationSnapping");

            if (snapping == GimmickBuildRotationSnapping.None)
            {
                return gimmick.transform.rotation;
            }

            if (snapping == GimmickBuildRotationSnapping.Full)
            {
                gimmick.transform.Rotate(Vector3.up, 90);
            }
            else if (snapping == GimmickBuildRotationSnapping.TwoSides)
            {
                var e = gimmick.transform.rotation.eulerAngles;

                if (e.y % 360 < 315 && e.y % 360 > 225)
                {
                    return Quaternion.identity;
                }

                return Quaternion.Euler(new Vector3(0, 270, 0));
            }

            return gimmick.transform.rotation;
        }

        public override InputResult Axis(AxisEventArgs e)
        {
            var name = e.name;

            switch (name)
            {
                // Keyboard and cursor movement axes move the preview as the mouse does; other axes
                // go to the base mode.
                case "Horizontal":
                case "Vertical":
                case "MoveCursorHorizontal":
                case "MoveCursorVertical":
                    if (this.gimmick == null)
                    {
                        return InputResult.Nothing;
                    }

                    UpdateGimmick(true);

                    return InputResult.Completed;
            }

            return base.Axis(e);
        }

        public override InputResult MouseMove(MouseEventArgs e)
        {
            if (this.gimmick == null)
            {
                return InputResult.Nothing;
            }

            // Unlike the axis path, this returns Nothing after updating the preview.
            UpdateGimmick(true);

            return InputResult.Nothing;
        }

        /// <summary>
        /// Places the preview on the floor tile under the mouse with its current heading and checks
        /// it against CanBuild. When tryRotation is set and the spot fails, it tries the next
        /// rotation once from the unmodified position and keeps that attempt if it succeeds. It
        /// then colours the preview, moves the blocker tint, and writes the final position and
        /// heading back.
        /// </summary>
        void UpdateGimmick(bool tryRotation)
        {
            var position = new PosHead(Picking.instance.positionFloorUnderMouse.ToPos(), gimmick.transform.rotation.ToHeading());
            GameObject blocking;

            if (this.needsCorridor)
            {
                var corridor = GetCorridorState(position.Position.ToTile());

                // True for headings near 0 or 180 degrees; a corridor whose direction matches this
                // gets the gimmick turned across it.
                var isEastWest = position.Heading.Angle < 45 || position.Heading.Angle > 315 || (position.Heading.Angle > 135 && position.Heading.Angle < 225);

                if ((corridor == CorridorState.EastWest && isEastWest == true) || (corridor == CorridorState.NorthSouth && isEastWest == false))
                {
                    // Adds 90 degrees and rounds to the nearest multiple of 90. For example, 10
                    // becomes (10+135)/90 = 1, so 90, and 180 becomes 405/90 = 4, so 360.
                    position.Heading = new Heading((int)(position.Heading.Angle + 90 + 45) / 90 * 90);
                }
            }

            // Copy taken before CanBuild can change position through ref, so the rotation retry
            // starts from the same spot.
            var blockingSnapshot = position;
            var canBuild = this.Template.CanBuild(ref position, out blocking).IsNull;

            if (!canBuild && tryRotation)
            {
                var rgimmick = this.Template.Cmp<RGimmick>();

                if (rgimmick != null)
                {
                    var snapping = rgimmick.GetValue<GimmickBuildRotationSnapping>("RotationSnapping");

                    if (snapping != GimmickBuildRotationSnapping.None)
                    {
                        var normal = blockingSnapshot;
                        GameObject tmpBlocking;

                        normal.Heading = GetRotated().ToHeading();

                        if (this.Template.CanBuild(ref normal, out tmpBlocking).IsNull)
                        {
                            canBuild = true;
                            // If the retry succeeds, its blocker replaces the first one. If it
                            // fails, the blocker from the first attempt is kept.
                            blocking = tmpBlocking;
                            position = normal;
                        }
                    }
                }
            }

            if (canBuild)
            {
                this.gimmick.SetRenderersColorAllMaterials(buildSuccessColor);
            }
            else
            {
                this.gimmick.SetRenderersColorAllMaterials(buildErrorColor);
            }

            // Retints only when the blocker changes: the old one goes back to white before the new
            // one gets blockingGimmickColor.
            if (blocking != blockingGimmick)
            {
                if (this.blockingGimmick != null)
                {
                    this.blockingGimmick.SetRenderersColorAllMaterials(Color.white);
                }

                blockingGimmick = blocking;

                if (blockingGimmick != null)
                {
                    this.blockingGimmick.SetRenderersColorAllMaterials(blockingGimmickColor);
                }
            }

            this.gimmick.transform.position = position.Position.ToVector3Floor();
            this.gimmick.transform.rotation = position.Heading.ToQuaternion();
        }
    }
}
