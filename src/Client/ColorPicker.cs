/*
 * Shows the local player's faction colour palette in a row of colour boxes and marks the player's
 * current colour with a tick and a preview swatch. Each EvilUpdate it reads the local player from
 * NetworkClient, refreshes the palette when the faction differs from the cached one, and redraws
 * the selection. A choice made in the UI goes to the server through SetColorIndex. The display
 * only follows it once the player's ColorIndex changes on the next update.
 */
namespace Seltalia.Client
{
    using Seltalia.Shared;

    public class ColorPicker : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        public UnityEngine.UI.Image[] colorBoxes;
		public UnityEngine.UI.Image[] selectedTicks;
        public UnityEngine.UI.Image selectedColor;
        /// <summary>
        /// Starts as (PlayerFaction)255, so the first UpdateColorTable call sees a different
        /// faction and fills the boxes, unless the player's faction is itself 255.
        /// </summary>
        private Seltalia.Shared.PlayerFaction selectedFaction = (Seltalia.Shared.PlayerFaction)255;
        private int selectedColorIndex = -1;
        void Seltalia.Client.IEvilUpdate.EvilUpdate()
        {
            if (Seltalia.Internal.Client.NetworkClient.Instance == null)
            {
                return;
            }
            var player = Seltalia.Internal.Client.NetworkClient.Instance.LocalPlayer;
            if (player == null)
            {
                return;
            }
            // The palette is refreshed before the swatch is read, so the swatch takes the colour
            // of the current faction rather than the previous one.
            this.UpdateColorTable();
            if (this.selectedColorIndex != player.ColorIndex)
            {
                for (var i = 0; i < this.selectedTicks.Length; i++)
                {
                    this.selectedTicks[i].gameObject.SetActive(false);
                }
                // Falls back to black when there are no boxes or the index is past the end. With 4
                // boxes, ColorIndex 2 takes box 2's colour and ColorIndex 5 gives black.
                this.selectedColor.color = ((this.colorBoxes.Length > 0) && (player.ColorIndex < this.colorBoxes.Length) ? this.colorBoxes[player.ColorIndex].color : UnityEngine.Color.black);
                this.selectedTicks[player.ColorIndex].gameObject.SetActive(true);
            }
        }
        private void UpdateColorTable()
        {
            if (Seltalia.Internal.Client.NetworkClient.Instance == null)
            {
                return;
            }
            var player = Seltalia.Internal.Client.NetworkClient.Instance.LocalPlayer;
            if (player == null)
            {
                return;
            }
            if (player.Faction != this.selectedFaction)
            {
                this.selectedFaction = player.Faction;
                var colors = ConstantsClient.GetPlayerColors(this.selectedFaction);
                // Expects exactly 4 colours and one box per colour. The copy below still uses the
                // smaller count, so 4 colours and 3 boxes copy 3.
                global::LoggingBase<UnityEngine.Object>.Assert((colors.Length == this.colorBoxes.Length) && (colors.Length == 4), "Invalid number of colors: {0} vs. {1} vs. {2} for faction '{3}'", colors.Length, this.colorBoxes.Length, 4, this.selectedFaction);
                for (var i = 0; i < UnityEngine.Mathf.Min(colors.Length, this.colorBoxes.Length); i++)
                {
                    this.colorBoxes[i].color = colors[i];
                }
            }
        }
        /// <summary>
        /// Sends the request for the local player's unique ID and does nothing without a
        /// NetworkClient instance. The picker does not change its own display here.
        /// </summary>
        public void SetColorIndex(int index)
        {
            if (Seltalia.Internal.Client.NetworkClient.Instance != null)
            {
                RNetworkServer.SetColorIndex(Seltalia.Internal.Client.NetworkClient.Instance.LocalPlayerUniqueID, index);
            }
        }
        /// <summary>
        /// Forwards the explicit interface property to the _Debug_Updater member that this class
        /// can reach.
        /// </summary>
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get
            {
                return this._Debug_Updater;
            }
            set
            {
                this._Debug_Updater = value;
            }
        }
    }
}
