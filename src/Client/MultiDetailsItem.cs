/*
 * Holds the widgets of one unit row in the multi-selection panel, which MultiDetails fills with
 * name, portrait, health and energy. The three text fields are stored as plain objects, and each
 * property access wraps the stored object in a new UpgradeToTMPro.
 */
using UnityEngine;
using System;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class MultiDetailsItem : EvilBehaviour
    {
        public UnityEngine.UI.Image subSelection;
        public UnityEngine.UI.Image portrait;
        [SerializeField]
        private UnityEngine.Object unitName;
        [SerializeField]
        private UnityEngine.Object healthValue;
        public UnityEngine.UI.Image healthBar;
        [SerializeField]
        private UnityEngine.Object energyValue;
        public UnityEngine.UI.Image energyBar;
        public GameObject energyObject;

        public UpgradeToTMPro _unitName { get { return new UpgradeToTMPro(unitName); } }
        public UpgradeToTMPro _healthValue { get { return new UpgradeToTMPro(healthValue); } }
        public UpgradeToTMPro _energyValue { get { return new UpgradeToTMPro(energyValue); } }
    }
}
