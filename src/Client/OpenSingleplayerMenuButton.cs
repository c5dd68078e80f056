/*
 * Sends the click through a server connector, with OpenMenu as the callback for BeginConnect,
 * instead of opening the menu directly. EndConnect is called on every update, and CancelConnect is
 * called when the component is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltalia.Client
{
    public class OpenSingleplayerMenuButton : OpenMenuButton, IEvilUpdate
    {
        private EvilUI.ServerConnector connector;

        void IEvilUpdate.EvilUpdate()
        {
            connector.EndConnect();
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();
            connector.CancelConnect();
        }

        /// <summary>
        /// This replaces the base check, so no Button test is made and every mouse button starts a
        /// connect.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            connector.BeginConnect(OpenMenu);
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }
}
