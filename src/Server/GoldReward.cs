/*
 * Supplies a Reward paying gold: whenever the base Reward update fires, Points returns the
 * persisted goldAmount (100 unless set otherwise) and GiveReward adds it to the sector owner's
 * treasury.
 */
using System;
using Seltalia.Shared;
using Random = System.Random;

namespace Seltalia.Server
{
    public class GoldReward : Reward
    {
        [Constant]
        [Persist]
        [Synch]
        private float goldAmount = 100;

        public override float Points
        {
            get { return goldAmount; }
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            this.popupText = Loca.ui_overlay_gold;
        }

        protected override void GiveReward(OwnerEn to)
        {
            CurrencyManager<TreasureManager, Treasury>.GetInstance(to).AddOrCreateLootGlobal(Points, new Pos());
        }
    }
}
