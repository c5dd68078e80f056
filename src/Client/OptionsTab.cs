/*
 * Base for each options tab. It reloads its state on every enable. Apply writes and rereads the
 * config, asks the server to reload it when a network client exists, and ends with Reload.
 * Subclasses maintain HasChanges, and the menu reads it to gate the apply button and tab
 * switching.
 */
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.Events;

namespace Seltalia.Client
{
    public abstract class OptionsTab : EvilBehaviour
    {
        /// <summary>
        /// Defaults to true. A subclass can clear it so the menu switches away without showing the
        /// apply prompt.
        /// </summary>
        protected bool requestApplyOnChange = true;
        public bool RequestApplyOnChange
        {
            get { return requestApplyOnChange; }
        }

        public bool HasChanges { get; protected set; }

        public YesNoDialog yesNoDialog;

        public UnityEvent onReset;

        #region EvilBehaviour

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            Reload();
        }

        #endregion // EvilBehaviour

        #region API

        public virtual void Apply()
        {
            Config.WriteConfig();
            Config.ReloadConfig();
            if (NetworkClient.Instance != null)
            {
                RNetworkServer.ReloadConfig();
            }
            Reload();
        }

        public void ConfirmReset()
        {
            // Reset runs only after the user confirms. The No button gets no callback here, so
            // declining changes nothing. The dialog is parented to the EvilUI instance rather than
            // to this tab.
            YesNoDialog dialog = Instantiate(yesNoDialog);
            dialog.transform.SetParent(EvilUI.Instance.transform, false);
            dialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_options_reset_confirm);
            dialog.YesButtonLabel = LocaManager.Get(Loca.ui_menu_ok);
            dialog.NoButtonLabel = LocaManager.Get(Loca.ui_menu_cancel);
            dialog.OnYesClicked = DoReset;
        }

        /// <summary>
        /// onReset fires after Reset so listeners see the already reset values.
        /// </summary>
        private void DoReset()
        {
            Reset();
            onReset.Invoke();
        }

        public abstract void Reload();
        public abstract void Reset();

        #endregion // API
    }
}
