using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// If you suppress the attack animation, the game will not update animator of this character
    /// with running attack animations. 
    /// </summary>
    public class SuppressAttackAnimation : MonoBehaviour
    {
    }
}
