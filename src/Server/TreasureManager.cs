/*
 * Manages gold for one owner: Treasury tiles hold GoldPerTile each, while the throne room's royal
 * treasury positions share RoyalTreasuryCapacity. Creation seeds starting gold and, for new
 * managers, hooks the payday, which pays monster debts on the next frame, in full or split in
 * proportion when gold runs short. Dropped carried gold is first offered to a nearby royal slot,
 * and royal piles use their own templates and exact positions. Gold piles also register a hook so
 * indebted monsters close by can claim dragged gold.
 */
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using static Seltalia.Shared.Updater;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using Random = UnityEngine.Random;

namespace Seltalia.Server
{
    public class TreasureManager : CurrencyManager<TreasureManager, Treasury>
    {
        [Description("Amount of gold the player owns at the begin of the map. Not relevant anymore after the game has started."), Persist]
        public float StartingGold = 500f;

        [Persist]
        private float goldPerTile = 100f;
        [Buffable, Additive]
        public float GoldPerTile
        {
            get { return goldPerTile; }
            // The setter raises GoldPerTileChanged and then calls Refresh even when the value is
            // unchanged, unlike RoyalTreasuryCapacity.
            set
            {
                goldPerTile = value;
                GoldPerTileChanged.Raise(this);
                Refresh();
            }
        }

        [Persist, Description("Current royal treasury capacity.")]
        private float royalTreasuryCapacity = 1000f; // initial capacities balanced with starting gold

        [Buffable]
        public float RoyalTreasuryCapacity
        {
            get { return royalTreasuryCapacity; }
            set
            {
                // An unchanged value skips Refresh.
                if (royalTreasuryCapacity == value)
                    return;
                royalTreasuryCapacity = value;
                Refresh();
            }
        }

        [NonSerialized] //Hack: We can't reference Pos in a local variable context, so store the list separately and don't persist it
        private Pos[] royalTreasury;

        /// <summary>
        /// Parallel by index to royalTreasury: entry i is the pile template for royal position i,
        /// and positions beyond its length keep the template passed in.
        /// </summary>
        [Persist, Hidden]
        private EntityTemplate[] pileRoyalTreasury;

        [Synch]
        private float Gold { get { return Current; } }

        protected override void UpdateCurrentSynch()
        {
            Dirty_TreasureManager.Gold(this, Gold);
        }

        [Synch]
        private float capacity { get { return Capacity; } }
        protected override ushort CapacitySynchId { get { return 64234; } }
        protected override float WorkerCarryBaseCapacity { get { return Constants.Instance.WorkerCarryGoldCapacity; } }

        public EventRegistrar<EventManager.SenderOnly<TreasureManager>, TreasureManager> GoldPerTileChanged { get { return new EventRegistrar<EventManager.SenderOnly<TreasureManager>, TreasureManager>(this, "GoldPerTileChanged"); } }
        public EventRegistrar<Action<Tile>, Tile> OnGoldChanged { get { return new EventRegistrar<Action<Tile>, Tile>(this, "OnGoldChanged"); } }

        public override void OnEndCreate(bool isNewCreated)
        {
            // royalTreasury is filled before base.OnEndCreate, so the overrides that read it find
            // an array, empty when no throne room exists.
            ThroneRoom throneRoom = World.CmpList<ThroneRoom>(Entity.Owner).FirstOrDefault();
            if (throneRoom != null)
            {
                royalTreasury = throneRoom.RoyalTreasuryPosition;
            }
            else
            {
                royalTreasury = new Pos[0];
            }

            if (isNewCreated)
            {
                if (!ServerUtils.CurrentSceneInfo.IsCampaign())
                {
                    GameSettings gameSettings = ServerUtils.CurrentGameSettings;
                    // A StartGold setting of zero keeps the persisted StartingGold.
                    if (gameSettings.StartGold != 0)
                    {
                        StartingGold = ServerUtils.CurrentGameSettings.StartGold;
                        // Makes room for the starting gold: StartGold 2000 with capacity 1000
                        // raises capacity to 2000, while StartGold 300 leaves 1000.
                        RoyalTreasuryCapacity = Math.Max(StartingGold, RoyalTreasuryCapacity);
                    }
                }

                AddOrCreateLootGlobal(StartingGold);

                // The payday hook is registered only on fresh creation.
                PaydayCounter.Payday.Register0(OnPayday);
            }

            base.OnEndCreate(isNewCreated);
        }

        public bool IsNonFullRoyalTreasuryReachable(Entity entity, Pos from)
        {
            for (int i = 0; i < royalTreasury.Length; i++)
            {
                // True as soon as one royal slot is not full and the entity can reach it from the
                // given position.
                if (!IsTileFull(royalTreasury[i].ToTile()) && entity.IsReachable(from, royalTreasury[i]))
                {
                    return true;
                }
            }

            return false;
        }

        public override float GetMaxStorage(Tile tile)
        {
            for (int i = 0; i < royalTreasury.Length; i++)
            {
                if (tile == royalTreasury[i].ToTile())
                {
                    // Royal capacity is split evenly: 1000 over 4 positions gives 250 per tile.
                    return RoyalTreasuryCapacity / royalTreasury.Length;
                }
            }
            // Other player-usable tiles hold GoldPerTile; any other tile is unlimited.
            return IsPlayerUsableStorage(tile) ? GoldPerTile : float.MaxValue;
        }

        protected override bool IsPlayerUsableStorage(Tile tile)
        {
            for (int i = 0; i < royalTreasury.Length; i++)
            {
                if (tile == royalTreasury[i].ToTile()) { return true; }
            }
            return base.IsPlayerUsableStorage(tile);
        }

        public override IEnumerable<Tile> AllStorageTiles
        {
            get
            {
                foreach (var t in base.AllStorageTiles) { yield return t; }
                if (royalTreasury != null)
                {
                    for (int i = 0; i < royalTreasury.Length; i++)
                    {
                        yield return royalTreasury[i].ToTile();
                    }
                }
            }
        }

        protected override float CalculateCapacity()
        {
            // Total capacity is the base storage plus the whole royal capacity.
            return base.CalculateCapacity() + RoyalTreasuryCapacity;
        }

        void OnPayday()
        {
            // Payment runs one frame later through the AI updater, not inside the payday event.
            AI.Updater.AddNextFrame(PayOutsiders);
        }

        void PayOutsiders(float timeLeft, TimedEvent timedEvent)
        {
            List<CommonBrainData> monstersWithPay = new List<CommonBrainData>();
            float totalPayday = 0;
            foreach (CommonBrainData d in World.CmpList<CommonBrainData>(Entity.Owner))
            {
                // Only monsters with outstanding debt that are under RTS control are paid.
                if (d.Dept == 0) { continue; }
                if (!RtsControlledActivity.IsControlled(d.Entity)) { continue; }

                monstersWithPay.Add(d);
                totalPayday += d.Dept;
            }

            // With enough gold, every debt is paid in full and cleared.
            if (totalPayday <= Current)
            {
                foreach (CommonBrainData d in monstersWithPay)
                {
                    TryPay(d.Dept);
                    RPopup.FloatingNumberOn(d.Entity, -d.Dept, FloatingNumber.Gold);
                    d.Dept = 0;
                }
            }
            else
            {
                float wallet = Current;
                foreach (CommonBrainData d in monstersWithPay)
                {
                    // The share follows the debt: wallet 300 with debts 200 and 400 (total 600)
                    // gives cuts of 100 and 200. wallet is read once, so each cut uses the
                    // starting amount.
                    float cut = d.Dept / totalPayday * wallet;
                    if (!TryPay(cut))
                    {
                        // When a cut can't be paid, whatever is left goes to this monster, its
                        // debt drops by that much, and the loop stops; monsters after it get
                        // nothing this payday.
                        float actual = Current;
                        TryPay(actual);
                        RPopup.FloatingNumberOn(d.Entity, -actual, FloatingNumber.Gold);
                        d.Dept -= actual;
                        break;
                    }
                    else
                    {
                        RPopup.FloatingNumberOn(d.Entity, -cut, FloatingNumber.Gold);
                        d.Dept -= cut;
                    }
                }
            }
        }

        protected override IEnumerable<Pos> FallbackLootPositions
        {
            get
            {
                // The array itself, empty when there was no throne room.
                return royalTreasury;
            }
        }

        protected override AnimationPropsEn AnimationProp
        {
            get { return AnimationPropsEn.BackpackGold; }
        }

        protected override void DoDropCarried(EvilHandPickup sender, ref float amount)
        {
            Tile tile = sender.Entity.Location.Tile;
            if (amount > 0f && royalTreasury.Length > 0)
            {
                // Picks the royal position nearest to the tile center.
                var closest = royalTreasury.MinItemAndDistance(p => tile.Center.Distance(p));
                // Within 7 units the royal slot is offered the gold first; TryAdd takes amount by
                // reference, and the base drop then works with whatever amount holds.
                if (closest.Second < 7f)
                {
                    ServerEvilHand eh = World.Cmp<ServerEvilHand>(Entity.Owner);
                    TryAdd(closest.First, ref amount, eh == null ? null : eh.Entity);
                }
            }
            base.DoDropCarried(sender, ref amount);
            // Raised after the base drop, with the tile where the hand's pickup stands.
            OnGoldChanged.Raise(tile);
        }

        protected override Entity SetVisualization(Tile tile, PosHead location, EntityTemplate template, float current, float capacity, Entity variationHint = null)
        {
            if (pileRoyalTreasury != null)
            {
                for (int i = 0; i < royalTreasury.Length; i++)
                {
                    if (tile == royalTreasury[i].ToTile())
                    {
                        // Royal tiles use template i and are placed exactly on the royal position
                        // with identity heading.
                        template = (i < pileRoyalTreasury.Length) ? pileRoyalTreasury[i] : template;
                        location = new PosHead(royalTreasury[i], Heading.Identity);
                    }
                }
            }

            Entity resultEntity = base.SetVisualization(tile, location, template, current, capacity, variationHint);
            // Only currency piles that have a pickup get the interest hook.
            if (resultEntity != null && resultEntity.Cmp<CurrencyPile>() != null && resultEntity.Pickup != null)
            {
                resultEntity.Pickup.OnDecideEvilInterest.Register(OnDecideEvilInterest);
            }
            return resultEntity;
        }

        private void OnDecideEvilInterest(EvilHandPickup.DecideEvilInterest decider)
        {
            Pos draggedAt = decider.Sender.Location.Position;
            foreach (MonsterPayday m in World.CmpList<MonsterPayday>(Entity.Owner))
            {
                if (m.Data.Dept > 0)
                {
                    float d = m.Entity.Location.Position.Distance(draggedAt);
                    // Every indebted monster within EvilInterestDistance of the dragged pile is
                    // registered, with its distance as the first argument.
                    if (d <= Constants.Instance.EvilInterestDistance)
                    {
                        decider.Register(d, decider.Sender, m.OnEvilInterest);
                    }
                }
            }
        }

        void AddToTreasury(ref float gold, Treasury treasury, Tile from)
        {
            // Fills treasury tiles nearest the source first, by squared distance, and stops once
            // gold reaches zero.
            foreach (Tile t in treasury.Entity.Area.Tiles.OrderBy(t => t.Center.DistanceSq(from.Center)))
            {
                TryAdd(t.Center, ref gold);
                if (gold <= 0)
                    return;
            }
        }

        [RPCTarget]
        private static void FillGoldCheat(Player sendingPlayer)
        {
            TreasureManager tm = TreasureManager.GetInstance(sendingPlayer.Owner);
            // Adds exactly the amount missing up to capacity.
            tm.AddOrCreateLootGlobal(tm.Capacity - tm.Current);
        }

        public override void GetAllPilesWithCurrency(List<Pos> list, Func<Pos, bool> predicate = null)
        {
            base.GetAllPilesWithCurrency(list, predicate);
            for (int i = 0; i < list.Count; i++)
            {
                // Rewrites the list in place so piles on royal tiles report the same exact
                // position SetVisualization placed them at.
                list[i] = AdjustForRoyalTreasury(list[i]);
            }
        }

        public Pos AdjustForRoyalTreasury(Pos p)
        {
            for (int i = 0; i < royalTreasury.Length; i++)
			{
                // Matches by tile; the first royal position on that tile wins, otherwise p comes
                // back unchanged.
                if (royalTreasury[i].ToTile() == p.ToTile())
                {
                    return royalTreasury[i];
                }
			}
            return p;
        }
    }
}
