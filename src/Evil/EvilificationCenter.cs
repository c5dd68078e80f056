/*
 * Empty component with no members or behaviour of its own.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Evil
{
  public class EvilificationCenter : MonoBehaviour
  {
  }
}
