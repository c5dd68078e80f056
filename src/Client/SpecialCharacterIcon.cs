/*
 * MonoBehaviour holding one public, serialized sprite field and no behaviour.
 */
using UnityEngine;
using Assets.Code.uGUI;


namespace Seltalia.Client
{
    public class SpecialCharacterIcon : MonoBehaviour
    {
        public Sprite specialCharacterIcon;
    }
}
