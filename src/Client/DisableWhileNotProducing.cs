/*
 * Empty component declaring no members or Unity message methods.
 */
using UnityEngine;


namespace Seltalia.Client
{
    class DisableWhileNotProducing : MonoBehaviour
    {
    }
}
