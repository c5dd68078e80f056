/*
 * Keeps child objects whose names contain a configured fragment hidden at wake-up, then shows or
 * hides them through the effect pool whenever the synced active flag changes.
 */
using System;
using System.Linq;
using SeltaliaAsync;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class ConjurationHallPentagramUI : EvilBehaviour
    {
        [UnityEngine.SerializeField]
        [AssetLinkAttachmentIdAttribute]
        private string isActiveAttachmentId;
        /// <summary>
        /// Every transform under this object, itself included, whose name contains
        /// isActiveAttachmentId. It stays null when the id is empty, and the change handler then
        /// does nothing.
        /// </summary>
        GameObject[] isActiveGameObject;

        [SynchFromAttribute(0x6107)]
        void OnIsActiveChanged(bool isActive)
        {
            if (isActiveGameObject != null)
            {
                for (int i = 0; i < isActiveGameObject.Length; i++)
                {
                    Globals.EffectPool.SetActive(isActiveGameObject[i], isActive);
                }
            }
        }
        protected override void EvilAwake()
        {
            base.EvilAwake();

            if (!string.IsNullOrEmpty(isActiveAttachmentId))
            {
                isActiveGameObject = gameObject.GetComponentsInChildren<Transform>()
                    .Where(t => t.name.Contains(isActiveAttachmentId))
                    .Select(t => t.gameObject)
                    .ToArray();

                for (int i = 0; i < isActiveGameObject.Length; i++)
                {
                    // Start hidden until the synced flag says otherwise.
                    Globals.EffectPool.SetActive(isActiveGameObject[i], false);
                }
            }
        }
    }
}
