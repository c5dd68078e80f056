using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// Controls the events for the pause menu
    /// </summary>
    public class PauseMenu : EvilBehaviour
    {
        /// <summary>
        /// Unpauses the game
        /// </summary>
        public void UnpauseGame()
        {
            UtilsClient.PauseGame(false, false);
        }

        /// <summary>
        /// Displays a dialog log
        /// </summary>
        public void DialogLog()
        {
            // Play resumes before the dialogue log opens, so the log is never shown over a paused
            // game.
            UnpauseGame();
            EvilUI.Instance.OpenDialogLog();
        }
    }
}
