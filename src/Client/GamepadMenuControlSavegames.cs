/*
 * Gamepad control for the save game screen. Vertical input steps through save games in the
 * SaveGamesMenu, and horizontal input moves through the assigned control list through the base
 * class.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
    public class GamepadMenuControlSavegames : GamepadMenuControl
    {
        [SerializeField]
        private SaveGamesMenu saveGamesMenu = null;
        [SerializeField]
        private List<GameObject> controls = new List<GameObject>();
        protected override System.Collections.Generic.List<GameObject> Controls
        {
            get
            {
                return this.controls;
            }
        }
        protected override void SelectNext(bool vertical)
        {
            // Vertical and horizontal are split here, so the save list never takes over row
            // selection.
            if (vertical)
                saveGamesMenu.SelectNextSaveGame();
            else
                base.SelectNext(vertical);
        }
        protected override void SelectPrevious(bool vertical)
        {
            if (vertical)
                saveGamesMenu.SelectPreviousSaveGame();
            else
                base.SelectPrevious(vertical);
        }
    }
}
