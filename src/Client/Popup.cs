/*
 * Static RPC targets that turn server calls into on-screen feedback: a notification through
 * ErrorLog, or floating text and numbers shown through PopupTextPanel, either at a ground position
 * or attached to a target object's transform. Methods taking a GameObject return early when it is
 * null, and CombatDamageOn also returns early while the server is shutting down.
 */
#define RF_ASYNC

using System;
using System.Security.Cryptography.X509Certificates;
using PigeonCoopToolkit.Effects.Trails;
using Seltalia.Shared;
using Seltalia.Server;
using TMPro;
using TeamUtility.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Seltalia.Client
{
    using ConnectionId = UInt64;
    using EntityId = UInt64;
    using Seltalia.Internal.Client;

    [RPCClientClass]
    public static class Popup
    {
        [RPCTarget(true)]
        public static void Add(LocaManager.Translation text)
        {
            ErrorLog.Notify(text);
        }

        /// <summary>
        /// Takes text that is already translated; FloatingTextAt translates its argument first and
        /// then delegates here.
        /// </summary>
        public static void FloatingTextAt_(Vector3 position, string translatedText)
        {
            PopupTextPanel.CreatePopupText(position, translatedText);
        }
        
        [RPCTarget]
        public static void CombatDamageOn(GameObject target, float damage, DamageTypeEn damageType)
        {
            if (UtilsClient.IsServerShuttingDown || target == null)
            {
                return;
            }

            // Ownership chooses between the own-damage and enemy-damage colours for normal and
            // critical hits.
            var isOwnEntity = OwnerClient.Get(target) == OwnerClient.Myself;

            string text;
            // Damage is formatted with no decimals, so 12.6 shows as "13". Critical hits add a
            // size-30 tag, shield damage ignores ownership, and unlisted types show the bare
            // number without colour.
            switch (damageType)
            {
                case DamageTypeEn.Normal:
                    text = $"{(!isOwnEntity ? UtilsClient.ToUIColor(ConstantsClient.Instance.ColorDamageEnemy) : UtilsClient.ToUIColor(ConstantsClient.Instance.ColorDamageOwn))}{damage:0}</color>";
                    break;
                case DamageTypeEn.Shield:
                    text = $"{UtilsClient.ToUIColor(ConstantsClient.Instance.ColorShieldDamage)}{damage:0}</color>";
                    break;
                case DamageTypeEn.Critical:
                    text = $"<size=30>{(!isOwnEntity ? UtilsClient.ToUIColor(ConstantsClient.Instance.ColorDamageEnemy) : UtilsClient.ToUIColor(ConstantsClient.Instance.ColorDamageOwn))}{damage:0}</color></size>";
                    break;
                default:
                    text = $"{damage:0}";
                    break;
            }

            PopupTextPanel.CreatePopupText(target.transform, text);
        }

        [RPCTarget]
        public static void FloatingTextAt(Pos position, LocaManager.Translation text)
        {
            FloatingTextAt_(position.ToVector3Ground(), LocaManager.Get(text));
        }

        [RPCTarget]
        public static void FloatingTextOn(GameObject target, LocaManager.Translation text)
        {
            if (target == null)
            {
                return;
            }

            PopupTextPanel.CreatePopupText(target.transform, LocaManager.Get(text));
        }

        [RPCTarget]
        public static void FloatingNumberAt(Pos position, float number, FloatingNumber type)
        {
            PopupTextPanel.CreateFloatingNumber(position.ToVector3Ground(), number, type);
        }

        [RPCTarget]
        public static void FloatingNumberOn(GameObject target, float number, FloatingNumber type)
        {
            if (target == null)
            {
                return;
            }

            PopupTextPanel.CreateFloatingNumber(target.transform, number, type);
        }
    }
}
