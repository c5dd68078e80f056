using UnityEngine;
using Seltalia.Client;

namespace Seltalia.Client
{
class FollowCamera : MonoBehaviour
{
    [SerializeField]
    private Transform target;
    private Transform highlight;
    public Transform Target
    {
        get { return target; }
        set
        {
#if UNITY_EDITOR
            UnityEditor.Selection.activeTransform = value;
#endif

            var walkScriptOld = target == null ? null : target.GetComponent<Seltalia.Client.WalkTestScript>();
            if (walkScriptOld)
                walkScriptOld.showSpeed = false;

            var walkScriptNew = value == null ? null : value.GetComponent<Seltalia.Client.WalkTestScript>();
            if (walkScriptNew)
                walkScriptNew.showSpeed = true;

            target = value;
        }
    }

    float distance = 5f;

    void OnGUI()
    {
        // Zoom
        if (Event.current.type == EventType.ScrollWheel)
        {
            var delta = Event.current.delta.y * (Event.current.shift ? 1.5f : 0.25f);
            distance = Mathf.Clamp(delta + distance, 2f, 20f);
        }
        else
            // Change pivot rotation
            if (Event.current.type == EventType.MouseDrag)
            {
                var mouseXY = Event.current.delta * 0.25f;
                var mouseDelta = Event.current.delta;
                var rotationY = Quaternion.AngleAxis(mouseDelta.y, Vector3.right);
                var target = transform.rotation * rotationY;
                // Overcome gimbal lock
                var dotY = Mathf.Asin(Vector3.Dot(target * Vector3.up, Vector3.up));
                if (dotY <= 0f)
                {
                    // Player looks at sky, we need to bend up
                    var flipDot = -Mathf.Sign(Vector3.Dot(Vector3.up, (target * Vector3.forward)));
                    target *= Quaternion.AngleAxis(Mathf.Rad2Deg * dotY * flipDot, Vector3.right);
                }

                var rotationX = Quaternion.AngleAxis(Event.current.delta.x, Vector3.up);
                transform.rotation = rotationX * target;
            }
            else
            // Change target
            if (Event.current.type == EventType.MouseUp && Event.current.button == 0 && highlight != null)
            {
                Target = highlight;
            }
    }

    void Update()
    {
        var camera = GetComponent<Camera>();
        var ray = camera.ViewportPointToRay(GodsCamera.MousePositionViewport);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            var walk = hit.collider.gameObject.GetComponent<Seltalia.Client.WalkTestScript>();
            if (walk != null)
                highlight = walk.transform;
        }

        if (target == null)
            return;
        transform.position = target.position - transform.rotation * Vector3.forward * distance;
    }
}
}
