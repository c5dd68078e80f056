/*
 * A ScriptableObject asset holding a list of entries that each tie a DLC to a full-screen menu.
 * Each entry saves only the DLC's name when serialized and looks the DLC up again by that name
 * after loading.
 */
using System;
using System.Collections.Generic;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    public class DlcPlayActions : ScriptableObject
    {
        [Serializable]
        public class DlcPlayAction : ISerializationCallbackReceiver
        {
            [NonSerialized] public GlobalDlcManager.Dlc Dlc;

            public FullScreenMenu Menu;

            [SerializeField] private string DlcName;

            public void OnBeforeSerialize()
            {
                DlcName = Dlc == null ? null : Dlc.Name;
            }

            public void OnAfterDeserialize()
            {
                // When no DLC in GlobalDlcManager.Dlcs has the saved name, the lookup gives null.
                // The name is then cleared, so at runtime only Dlc holds the link.
                Dlc = GlobalDlcManager.Dlcs.Find(dlc => dlc.Name == DlcName);
                DlcName = null;
            }
        }

        public List<DlcPlayAction> Actions = new List<DlcPlayAction>();
    }
}
