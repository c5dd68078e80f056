/*
 * Manages the mana currency for one owner, stored in Library rooms through the shared
 * CurrencyManager base. Mana and MaxMana mirror the base's current amount and capacity for sync,
 * and per-tile limits come from the room's collection. After creation the throne room's royal
 * crystal becomes the position where loot falls back when it has nowhere else to go.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Server
{
    public class SpellManager : CurrencyManager<SpellManager, Library>
    {
        [System.NonSerialized]
        Pos fallbackLootPosition;

        /// <summary>
        /// Yields exactly one position, which keeps its default value unless OnEndCreate found a
        /// throne room.
        /// </summary>
        protected override IEnumerable<Pos> FallbackLootPositions
        {
            get
            {
                yield return fallbackLootPosition;
            }
        }

        [Buffable, Persist, Hidden, Multiplicative]
        public float ManaExtractSpeedFactor = 1f;

        [Synch]
        public float Mana { get { return Current; } }

        protected override void UpdateCurrentSynch()
        {
            Dirty_SpellManager.Mana(this, Mana);
        }

        [Synch]
        public float MaxMana { get { return Capacity; } }
        protected override ushort CapacitySynchId
        {
            get { return 65090; }
        }

        protected override float WorkerCarryBaseCapacity
        {
            get { return Constants.Instance.WorkerCarryManaCapacity; }
        }

        protected override AnimationPropsEn AnimationProp
        {
            get { return AnimationPropsEn.Mana; }
        }

        public override float GetMaxStorage(Tile tile)
        {
            Library room = Room.Get<Library>(tile);
            // Tiles outside a Library, or in one without a RoomCollection, report unlimited
            // storage through float.MaxValue.
            RoomCollection collection = (room == null) ? null : room.Entity.Cmp<RoomCollection>();
            if (collection != null)
            {
                return collection.GetCapacityAtTile(tile);
            }
            else
            {
                return float.MaxValue;
            }
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            // Base creation runs first here, whereas TreasureManager sets its fallback positions
            // before calling the base.
            base.OnEndCreate(isNewCreated);
            //NOTE: Loot fallback position - the throne-position should be used if no library exists to drop the mana to
            ThroneRoom throneRoom = World.CmpList<ThroneRoom>(Entity.Owner).FirstOrDefault();
            if (throneRoom != null)
            {
                fallbackLootPosition = throneRoom.RoyalCrystalPosition;
            }
        }

        [RPCTarget]
        private static void FillManaCheat(Player sendingPlayer)
        {
            SpellManager sm = SpellManager.GetInstance(sendingPlayer.Owner);
            // Adds exactly the missing amount; e.g. capacity 1000 and current 400 add 600.
            sm.AddOrCreateLootGlobal(sm.Capacity - sm.Current);
        }

    }

}
