/*
 * Client side of a placeable gimmick. It picks its visual representation from the synced alive and
 * hologram flags, cuts floor holes under itself when configured, and keeps a static
 * tile-to-gimmick index that build validation relies on. EvilStart registers the gimmick on every
 * tile its dimension bounds touch, plus the eight neighbours for Surrounding-slot gimmicks, and
 * EvilDestroy removes those entries again. FindByTile reads that index, and the static CanBuild
 * uses it with room, dig and corridor checks to decide whether a template can be placed, first
 * snapping the requested position and heading in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SeltaliaAsync;
using SeltaliaAsync.Evil;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Seltalia.Shared;
using BitFieldIndex = System.UInt16;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    /// <summary>
    /// Server: RGimmick (tmpl/comp/RGimmick.cs)
    /// </summary>
    [RPCTarget]
    [VisualRepresentationLabel(typeof(VisualControllerIndicies), OnlyIfField = "handleVisualController")]
    public class GimmickClient : EvilBehaviour, ILocaProviderTemplateGeneric, ISynchDataUpdate
    {
        /// <summary>
        /// Values are passed as ints to the representation controller, so their order is the
        /// representation index: Active 0, Dead 1, Hologram 2.
        /// </summary>
        public enum VisualControllerIndicies
        {
            Active,
            Dead,
            Hologram,
        }
        [NonSerialized][SynchFrom(0xE153)] //alive
        bool alive;

        [NonSerialized]
        VisualRepresentationController controller;

        [NonSerialized]
        EvilHandInteractableClient interactable;

        /// <summary>
        /// Holds gimmicks between enable and disable.
        /// </summary>
        static List<GimmickClient> all = new List<GimmickClient>();
        /// <summary>
        /// Tile index filled in EvilStart and emptied in EvilDestroy, not on disable; it is keyed
        /// with TileComparer.Default.
        /// </summary>
        static Dictionary<SeltaliaAsync.Evil.Tile, List<GimmickClient>> gimmickByTile = new Dictionary<SeltaliaAsync.Evil.Tile, List<GimmickClient>>(TileComparer.Default);

        [SynchFrom(0x0F7D)]
        Seltalia.Shared.GimmickBuildSlot slot;

        /// <summary>
        /// Pooled list of the tiles this gimmick registered, so EvilDestroy can remove exactly
        /// those entries and return the list to the pool.
        /// </summary>
        List<SeltaliaAsync.Evil.Tile> myTiles;

        [UnityEngine.SerializeField]
        [SoundAttribute(LoopAllowEn.NotLooped)]
        public string PlaceSound;

        [NonSerialized][SynchFrom(0x7BAA)]
        bool isHologram;

        /// <summary>
        /// When false, no controller is looked up, so SetRepresentation only handles the floor.
        /// </summary>
        [UnityEngine.SerializeField]
        bool handleVisualController = true;
        /// <summary>
        /// Keeps the current look when the gimmick dies instead of switching to Dead.
        /// </summary>
        public bool noRepresentationChangeOnDead;

        public bool removeFloor = false;

        /// <summary>
        /// Tracks whether this gimmick has punched holes into the shared tile field, so the holes
        /// are made and undone only once.
        /// </summary>
        bool floorRemoved = false;

        protected override void EvilAwake()
        {
            base.EvilAwake();
            if (handleVisualController)
                controller = GetComponent<VisualRepresentationController>();
            interactable = GetComponent<EvilHandInteractableClient>();
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            all.Add(this);
        }

        protected override void EvilDestroy()
        {
            if (myTiles != null)
            {
                foreach (var tile in myTiles)
                    gimmickByTile.RemoveFromList(tile, this);
                ListPool<SeltaliaAsync.Evil.Tile>.Free(ref myTiles);
            }

            base.EvilDestroy();
        }

        protected override void OnEvilDisable()
        {
            // Floor holes are restored on disable, so the tile field does not keep them.
            UnRemoveFloor();
            all.Remove(this);
            base.OnEvilDisable();
        }

        public static GimmickClient FindByTile(SeltaliaAsync.Evil.Tile tile, bool includingSurroundingAreas=false)
        {
            List<GimmickClient> gimmickList;
            // The first match in list order wins.
            if (gimmickByTile.TryGetValue(tile, out gimmickList))
            {
                for (int i = 0; i < gimmickList.Count; i++)
                {
                    // Entries carrying this server component are never returned.
                    if (gimmickList[i].HasServerComponent((BitFieldIndex)0x16DC))
                        continue;
                    // Surrounding-slot gimmicks are also registered on their eight neighbours.
                    // Unless those areas are asked for, such a gimmick only counts for tiles whose
                    // centre lies inside its own dimension bounds.
                    if (includingSurroundingAreas || gimmickList[i].slot != Seltalia.Shared.GimmickBuildSlot.Surrounding)
                    {
                        return gimmickList[i];
                    }
                    else
                    {
                        var t = EntityReference.GetTemplate(gimmickList[i]);
                        if (t == null) continue;
                        if (GetDimReq(t, gimmickList[i].transform.GetPosHead()).Contains(tile.Center))
                        {
                            return gimmickList[i];
                        }
                    }
                }
            }
            return null;
        }

        protected override void EvilStart()
        {
            base.EvilStart();

            // Holograms announce themselves with a sound on start.
            if (isHologram)
                SoundManager.PlaySound(gameObject, "door_hologram");

            var entityTemplate = EntityReference.GetTemplate(this);
            if (entityTemplate != null)
            {
                EvilBounds dimReq = GetDimReq(entityTemplate, transform.GetPosHead());

                // Registration needs a tile field at the bounds centre. Without one, the gimmick
                // is in no tile list and FindByTile never finds it.
                var field = global::PosExtensions.ToTile(dimReq.Center).GetTileField();
                if (field != null)
                {
                    foreach (var tile in dimReq.GetAllTouchedTiles(global::PosExtensions.ToTile(dimReq.Center).GetTileField().internalData))
                    {
                        gimmickByTile.AddToList(tile, this);
                        if (myTiles == null)
                            myTiles = ListPool<SeltaliaAsync.Evil.Tile>.Get();
                        myTiles.Add(tile);
                    }

                    // A Surrounding-slot gimmick also claims the eight tiles around its position
                    // tile, which blocks neighbouring builds in CanBuild.
                    if (slot == Seltalia.Shared.GimmickBuildSlot.Surrounding)
                    {
                        foreach (var tile in global::Vector3AsyncExtensions.ToTile(transform.position).EightNeighbours())
                        {
                            gimmickByTile.AddToList(tile, this);
                            if (myTiles == null)
                                myTiles = ListPool<SeltaliaAsync.Evil.Tile>.Get();
                            myTiles.Add(tile);
                        }
                    }
                }
            }
        }

        [RPCTarget]
        void Build()
        {
            BuildGimmickInputMode.PlayGimmickBuildEffect(this);
        }

        public void OnAfterPropertySynch()
        {
            // Hologram wins over dead, so a dead hologram still shows Hologram. The interactable
            // is disabled exactly while the gimmick is a hologram.
            VisualControllerIndicies representation = Seltalia.Client.GimmickClient.VisualControllerIndicies.Active;

            if (isHologram)
                representation = Seltalia.Client.GimmickClient.VisualControllerIndicies.Hologram;
            else if (!alive)
                representation = Seltalia.Client.GimmickClient.VisualControllerIndicies.Dead;

            if (interactable != null)
                interactable.DisabledFromClient = isHologram;

            SetRepresentation(representation);
        }

        void SetRepresentation(Seltalia.Client.GimmickClient.VisualControllerIndicies representation)
        {
            // Floor handling runs before the controller check, so it works even without a
            // controller. Every state except Hologram removes the floor.
            if (removeFloor)
            {
                if (representation != Seltalia.Client.GimmickClient.VisualControllerIndicies.Hologram)
                {
                    RemoveFloor();
                }
                else
                {
                    UnRemoveFloor();
                }
            }

            if (controller == null) return;

            if (noRepresentationChangeOnDead && representation == Seltalia.Client.GimmickClient.VisualControllerIndicies.Dead)
                return;

            controller.SetRepresentation((int)representation);
        }

        void RemoveFloor()
        {
            //We need to modify the global tile, because it is used for collision detection.
            //setting the hole only in the local field data would lead to characters and game objects be pushed away by the colliders!
            //However we need to remember that we have done this, in order to undo the change!
            if (floorRemoved) return;
            floorRemoved = true;
            var myTile = global::Vector3AsyncExtensions.ToTile(transform.position);
            var field = TileExtensionsClient.GetTileField(myTile);
            if (field == null) return;

            // Subtiles 0 to 3 of the position tile all become holes.
            for (int i = 0; i < 4; i++)
            {
                var s = new SubTile(myTile, i);
                field.SetHole(s, true);
            }
        }

        void UnRemoveFloor()
        {
            if (!floorRemoved) return;
            floorRemoved = false;
            var myTile = global::Vector3AsyncExtensions.ToTile(transform.position);
            var field = TileExtensionsClient.GetTileField(myTile);
            if (field == null) return;

            for (int i = 0; i < 4; i++)
            {
                var s = new SubTile(myTile, i);
                field.SetHole(s, false);
            }
        }

        /// <summary>
        /// Returns LocaManager.Translation.Null when placement is allowed, otherwise the message of
        /// the first failed check. blockingGimmick is set only when another gimmick is in the way.
        /// location is snapped in place, so callers see the adjusted pose even when placement
        /// fails.
        /// </summary>
        public static LocaManager.Translation CanBuild(Template template, ref global::PosHead location, out GameObject blockingGimmick)
        {
            blockingGimmick = null;
            if (template == null)
            {
                LoggingBase<UnityEngine.Object>.Fail("Internal Error: CanBuild needs a template to evaluate");
                return Loca.internal_error;
            }

            //Dimension check:
            EvilBounds dimReq;
            var slot = Seltalia.Shared.GimmickBuildSlot.Tile;
            {
                var cmp = template.Cmp<RGimmick>();
                if (cmp != null)
                {
                    //Snap the rotation according to the orientation setting:
                    var rotSnap = cmp.GetValue<GimmickBuildRotationSnapping>("RotationSnapping");
                    if (rotSnap == GimmickBuildRotationSnapping.None)
                    {
                        location.Heading = global::Heading.Identity;
                    }
                    else if (rotSnap == GimmickBuildRotationSnapping.FourSides)
                    {
                        // Rounds to the nearest multiple of 90 through integer division: 130 + 45
                        // = 175 and 175 / 90 = 1, giving 90; 350 gives 395 / 90 = 4, so 360.
                        location.Heading = new global::Heading((float)((int)(location.Heading.Angle + 45) / 90 * 90));
                    }
                    else if (rotSnap == GimmickBuildRotationSnapping.TwoSides)
                    {
                        // Only angles strictly between 225 and 315 become 270; every other angle
                        // becomes 0.
                        location.Heading = new global::Heading(location.Heading.Angle < 315 && location.Heading.Angle > 225 ? 270 : 0);
                    }

                    var dimSnap = cmp.GetValue<GimmickBuildSnapping>("Snapping");
                    if (dimSnap == GimmickBuildSnapping.NavCell)
                    {
                        // The snap offset comes from the template's dimensions at the already
                        // snapped heading, so the rotation has to be snapped first.
                        location.Position = Seltalia.Shared.PosExtensions.SnapTo(location.Position, NavCell.Width, GetSnapOffset(template, location.Heading));
                    }
                    else if (dimSnap == GimmickBuildSnapping.Tile)
                    {
                        location.Position = Seltalia.Shared.PosExtensions.SnapTo(location.Position, Tile.SIZE, GetSnapOffset(template, location.Heading));
                    }
                    else if (dimSnap == GimmickBuildSnapping.Crystal)
                    {
                        // Picks the nearest mana crystal within a squared distance of 9, that is 3
                        // units, and moves onto its position. With equal distances, the later
                        // crystal in the list wins.
                        float minDistSq = float.MaxValue;
                        Transform minCrystal = null;
                        for (int i = 0; i < ManaCrystalClient.ManaCrystals.Count; i++)
                        {
                            ManaCrystalClient crystalCandidate = ManaCrystalClient.ManaCrystals[i];
                            var crystalTransform = crystalCandidate.transform;
                            float distSq = crystalTransform.position.ToPos().DistanceSq(location.Position);
                            if (distSq > 9f) continue;
                            if (distSq > minDistSq) continue;

                            minDistSq = distSq;
                            minCrystal = crystalTransform;
                        }

                        if (minCrystal != null)
                        {
                            location.Position = minCrystal.transform.position.ToPos();
                        }
                        else
                        {
                            return Loca.builderror_no_mana_crystal;
                        }
                    }

                    // Bounds are taken after snapping, so they match the final pose.
                    dimReq = GetDimReq(template, location);
                    if (dimReq.Center.ToTile().GetTileField() == null)
                        return Loca.builderror_position_blocked;

                    //Should we need a room?
                    var needsRoom = cmp.GetValue<string>("NeedsRoom");
                    var tile = location.Position.ToTile();
                    // Zero-size gimmicks check only their position tile. Larger ones check every
                    // tile their bounds touch and return the room check's message as soon as one
                    // tile reports it.
                    if (dimReq.Extents == Pos.Zero)
                    {
                        var result = CheckRoomTile(tile, needsRoom, template);
                        if (result.Valid) return result;
                    }
                    else
                        foreach (var touched in dimReq.GetAllTouchedTiles(GetDimReq(template, location).Center.ToTile().GetTileField().internalData))
                        {
                            var result = CheckRoomTile(touched, needsRoom, template);
                            if (result.Valid) return result;
                        }

                    slot = cmp.GetValue<GimmickBuildSlot>("Slot");

                    // A Surrounding-slot gimmick needs all eight neighbours to be outside rooms,
                    // dug, and free of any gimmick other than a Floor-slot one.
                    if (slot == Seltalia.Shared.GimmickBuildSlot.Surrounding)
                    {
                        var digginField = dimReq.Center.ToTile().GetTileField();
                        foreach (var neighbour in location.Position.ToTile().EightNeighbours())
                        {
                            var neighbourRoom = RoomClient.Get(neighbour);
                            if (neighbourRoom != null)
                                return Loca.builderror_must_not_in_room;

                            if (!digginField.IsDigged(neighbour))
                                return Loca.builderror_position_blocked;

                            var otherGimmick = FindByTile(neighbour);
                            if (otherGimmick != null && otherGimmick.slot != Seltalia.Shared.GimmickBuildSlot.Floor)
                            {
                                blockingGimmick = otherGimmick.gameObject;
                                return Loca.builderror_position_blocked;
                            }
                        }
                    }

                    bool needsCorridor = cmp.GetValue<bool>("NeedsCorridor");
                    if (needsCorridor && !location.Position.ToTile().IsCorridor())
                    {
                        return Loca.builderror_needs_corridor;
                    }
                }
                else
                {
                    // Templates without RGimmick skip snapping, room and corridor rules and keep
                    // the Tile slot.
                    dimReq = GetDimReq(template, location);
                }
            }

            //Tile blocked? - Currently we allow to build where enemies are, or enter shrines etc.
            var tileField = dimReq.Center.ToTile().GetTileField();
            if (tileField == null)
                return Loca.builderror_position_blocked;
            // Every covered tile must be dug and hold no gimmick. FindByTile here ignores
            // Surrounding-slot areas outside their owners' bounds; those are checked below.
            IEnumerable<SeltaliaAsync.Evil.Tile> touch = dimReq.Extents == Pos.Zero ? new[] { location.Position.ToTile() } : dimReq.GetAllTouchedTiles(tileField.internalData);
            foreach (var tile in touch)
            {
                if (!tileField.IsDigged(tile))
                    return Loca.builderror_position_blocked;
                var otherGimmick = FindByTile(tile);
                if (otherGimmick != null)
                {
                    blockingGimmick = otherGimmick.gameObject;
                    return Loca.builderror_position_blocked;
                }
            }

            // Anything not in the Floor slot may not sit next to a Surrounding-slot gimmick.
            if (slot != Seltalia.Shared.GimmickBuildSlot.Floor)
            {
                foreach (var tile in location.Position.ToTile().EightNeighbours())
                {
                    var neighbourGimmick = FindByTile(tile);
                    if (neighbourGimmick != null && neighbourGimmick.slot == Seltalia.Shared.GimmickBuildSlot.Surrounding)
                    {
                        blockingGimmick = neighbourGimmick.gameObject;
                        return Loca.builderror_position_blocked;
                    }
                }
            }

            return LocaManager.Translation.Null;
        }

        static Pos GetSnapOffset(Template template, Heading heading)
        {
            var cmp = template.Cmp<RGimmickDimensionRequirement>();
            Pos ans = Pos.Zero;
            if (cmp != null)
            {
                // The offset is half the size in tile units times Tile.SIZE, with the template's Y
                // mapped to Z.
                ans.X = cmp.GetValue<float>("X") / 2f * Tile.SIZE;
                ans.Z = cmp.GetValue<float>("Y") / 2f * Tile.SIZE;
            }

            // Headings whose angle modulo 180 lies within 45 of 90, for example 90 or 260, swap
            // the X and Z axes.
            bool flip90degs = Math.Abs((heading.Angle % 180f) - 90f) < 45f;

            return flip90degs ? new Pos(ans.Z, ans.X) : ans;
        }

        public static Seltalia.Shared.EvilBounds GetDimReq(IEntityAccess entity, global::PosHead loc)
        {
            Pos validDimSize = Pos.Zero;
            var cmp = entity.Cmp<RGimmickDimensionRequirement>();
            if (cmp != null)
            {
                // This uses the full size, not half: X=2, Y=1 at heading 0 gives (2*SIZE, 1*SIZE),
                // and at heading 90 the swap gives (1*SIZE, 2*SIZE).
                validDimSize.X = cmp.GetValue<float>("X") * Tile.SIZE;
                validDimSize.Z = cmp.GetValue<float>("Y") * Tile.SIZE;
            }

            bool flip90degs = Math.Abs((loc.Heading.Angle % 180f) - 90f) < 45f;

            return new Seltalia.Shared.EvilBounds(loc.Position, flip90degs ? new Pos(validDimSize.Z, validDimSize.X) : validDimSize);
        }

        static LocaManager.Translation CheckRoomTile(SeltaliaAsync.Evil.Tile tile, string needsRoom, Template template)
        {
            // A tile fails when it has no room but one is required, has a room but none is
            // allowed, or has a room of the wrong RoomRemoteType. Otherwise the result is Null.
            var r = RoomClient.Get(tile);
            if (r == null && needsRoom != null)
                return Loca.builderror_needs_room.Get<Loca.Gimmick>(template);
            if (r != null && needsRoom == null)
                return Loca.builderror_must_not_in_room;

            if (r != null && needsRoom != null)
            {
                if (r.RoomRemoteType != needsRoom)
                    return Loca.builderror_needs_room.Get<Loca.Gimmick>(template);
            }
            return LocaManager.Translation.Null;
        }

        #region Localization

        public string GetLoca(IEntityAccess template, string param)
        {
            var cmp = template.Cmp<RGimmick>();
            if (cmp == null) return null;

            // Only the RoomType parameter resolves, to the required room's name for the player's
            // current faction. Any other parameter, or a template without RGimmick, yields null.
            switch (param)
            {
                case "RoomType":
                    var faction = ManagerBehaviour<PlayerStatsClient>.Instance.CurrentFaction;
                    var roomName = ConstantsClient.Instance.GetRoomName(faction, cmp.GetValue<string>("NeedsRoom"));
                    return LocaManager.Get(roomName);
            }

            return null;
        }
        #endregion

    }

}
