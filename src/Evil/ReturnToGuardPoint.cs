/*
 * Declares an empty EvilBehaviour subclass with no members of its own.
 */
using UnityEngine;

namespace Seltalia.Evil
{
    public class ReturnToGuardPoint : Client.EvilBehaviour
    {
    }
}
