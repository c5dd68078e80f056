/*
 * Picks the visual for a mana crystal socket from three inputs: whether a gimmick is built, the
 * local player's faction, and the extractor size. It also keeps a static list of enabled crystals.
 * UpdateVisualRepresentation stores the flags and applies the result only when a
 * VisualRepresentationController is present.
 */
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    [VisualRepresentationLabel(typeof(CrystalSocketEn))]
    public class ManaCrystalClient : EvilBehaviour
    {
        private VisualRepresentationController controller;
        private bool hasGimmick;
        private bool isSmallExtractor;

        public static List<ManaCrystalClient> ManaCrystals = new List<ManaCrystalClient>();

        protected override void EvilAwake()
        {
            base.EvilAwake();
            controller = GetComponent<VisualRepresentationController>();
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            ManaCrystals.Add(this);
        }

        protected override void OnEvilDisable()
        {
            ManaCrystals.Remove(this);
            base.OnEvilDisable();
        }

        [RPCTarget]
        public void UpdateVisualRepresentation(bool isGimmickBuild, bool isSmallExtractor)
        {
            hasGimmick = isGimmickBuild;
            this.isSmallExtractor = isSmallExtractor;

            if (controller)
                controller.SetRepresentation(GetVisualRepresentation());
        }

        /// <summary>
        /// Returns an index into CrystalSocketEn. It is 0 without a gimmick; otherwise it is 1 + 2
        /// × faction index, plus 1 for a large extractor. Factions from Horde7 on are shifted down
        /// by three first. For example, faction index 1 gives 3 (RoomDemon) when small and 4
        /// (SocketDemon) when large.
        /// </summary>
        private int GetVisualRepresentation()
        {
            if (!hasGimmick)
                return (int) CrystalSocketEn.Digged; //extractor is empty, show digged socked

            var faction = ManagerBehaviour<PlayerStatsClient>.Instance.CurrentFaction;

            int faction_index = (int)faction;
                
            if (faction >= PlayerFaction.Horde7)
                faction_index = faction_index - 3;

            int faction_mod = 1 + faction_index * 2;
            int room_mod = isSmallExtractor ? 0 : 1;

            return faction_mod + room_mod;
        }

        private enum CrystalSocketEn
        {
            Digged,
            RoomHorde,
            SocketHorde,
            RoomDemon,
            SocketDemon,
            RoomUndead,
            SocketUndead,
        }
    }
}
