/*
 * Pays gold once to whoever interacts with the chest, unless it is guarded. OpenChest shows the
 * amount, credits the interactor's treasury, unsubscribes itself and makes the chest unselectable,
 * destroying it if DestroyWhenOpened is set. Guarded switches the guarded flag through the
 * receiver interface.
 */
using System;
using Seltalia.Shared;
using Random = System.Random;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(Interactable))]
    public class TreasureChest : IComponent, IComponentCreationCallback, Guarded.IGuardedReciver
    {
        [Persist]
        public bool DestroyWhenOpened = false;
        
        /// <summary>
        /// Not serialized, so after a load it starts as false until Guarded notifies again.
        /// </summary>
        [NonSerialized]
        bool guarded = false;

        [Persist]
        public float GoldAmount = 100;

        #region IComponent

        public Entity Entity
        {
            get; private set;
        }


        #endregion

        #region OnEndCreate
        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {


                Entity.Interactable.InteractedWith.Register1(OpenChest);

            }
        }

        #endregion


        void OpenChest(Interactor interactor) {
            // A guarded interaction does nothing and leaves the handler registered, so the chest
            // can still be opened once its last guard falls.
            if (guarded) return;
            RPopup.FloatingNumberOn(Entity, GoldAmount, FloatingNumber.Gold);
            CurrencyManager<TreasureManager, Treasury>.GetInstance(interactor.Owner).AddOrCreateLootGlobal(GoldAmount, new Pos());
            // Unsubscribing makes the payout happen only once even if the chest is kept.
            Entity.Interactable.InteractedWith.Unregister(OpenChest);
            RSelectable.SetSelectable(this, false);
            if (DestroyWhenOpened)
            {
                World.Destroy(this);
            }
        }

        #region IGuardedReceiver

        public void SetIsGuarded()
        {
            guarded = true;
        }

        public void SetIsNotGuarded(Entity killer)
        {
            guarded = false;
        }

        #endregion
    }
}
