/*
 * Empty component with no fields or methods; its presence on a GameObject is all it adds.
 */
using UnityEngine;

namespace Seltalia.Evil
{
    public class RoyalTreasuryPosition : MonoBehaviour
    {
    }
}
