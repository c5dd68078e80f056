/*
 * Shows a floating evilness number above this object when the PopupText RPC arrives. Start caches
 * a renderer from the object or its children so the popup can be placed over its bounds.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
  public class EvilnessRewardOnceClient : MonoBehaviour
  {
    private Renderer rend;

    private void Start()
    {
      rend = GetComponent<Renderer>();
      if (rend == null)
      {
        rend = GetComponentInChildren<Renderer>();
      }
    }

    [RPCTarget]
    private void PopupText(float evilnessPoints)
    {
      Vector3 popupPos;
      if (rend != null)
      {
        popupPos = rend.bounds.center;
        // Half the bounds height reaches the renderer's top, plus one unit of clearance; centre y
        // 2 and height 4 give y 5.
        popupPos.y += 0.5f * rend.bounds.size.y + 1f;
      }
      else
      {
        // Without a renderer, the popup sits one unit above the object's pivot.
        popupPos = transform.position;
        popupPos.y += 1f;
      }

      PopupTextPanel.CreateFloatingNumber(popupPos, evilnessPoints, FloatingNumber.Evilness);
    }
  }
}
