/*
 * On enable, switches a legacy UI Text on this GameObject to the localization manager's
 * non-standard font when one is set. Objects that are not Text are left untouched.
 */
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class TextWithDynamicFont : EvilBehaviour {
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            if(LocaManager.NonStandardFont != null) {
                Text text = UpgradeToTMPro.FromGameObject(gameObject).textObject as Text;
                if(text != null) {
                    text.font = LocaManager.NonStandardFont;
                }
            }
        }
    }
}
