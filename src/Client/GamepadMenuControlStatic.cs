/*
 * Gamepad control that exposes an inspector-assigned list of controls and leaves all navigation to
 * the base class.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
    public class GamepadMenuControlStatic : GamepadMenuControl
    {
        [SerializeField]
        private List<GameObject> controls = new List<GameObject>();
        protected override System.Collections.Generic.List<GameObject> Controls
        {
            get
            {
                return this.controls;
            }
        }
    }
}
