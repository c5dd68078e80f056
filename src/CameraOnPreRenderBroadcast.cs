/*
 * Forwards this camera's OnPreRender to every registered GameObject through SendMessage. The set
 * ignores duplicate registrations, and receivers without an OnPreRender method are skipped
 * silently.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class CameraOnPreRenderBroadcast : MonoBehaviour
{
    readonly private HashSet<GameObject> receivers = new HashSet<GameObject>();

    public void Add(GameObject go)
    {
        receivers.Add(go);
    }

    public void Remove(GameObject go)
    {
        receivers.Remove(go);
    }

    private void OnPreRender()
    {
        foreach (var receiver in receivers)
            receiver.SendMessage("OnPreRender", SendMessageOptions.DontRequireReceiver);
    }
}
