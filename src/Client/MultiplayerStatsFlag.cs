/*
 * Shows or hides this flag's whole GameObject and tints the Inspector-assigned flag image with a
 * given color.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
    public class MultiplayerStatsFlag : EvilBehaviour
    {
        [SerializeField]
        private Image coloredFlag;

        public void SetActive(Boolean active)
        {
            // Toggles the entire GameObject, so the flag image and any children appear or
            // disappear together.
            gameObject.SetActive(active);
        }

        public void SetColor(Color color)
        {
            coloredFlag.color = color;
        }
    }
}
