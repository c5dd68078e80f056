/*
 * Builds a multi-selection panel: Create stores the selected objects, instantiates a prefab sized
 * to their count, and lets its MultiDetails read them back through Items before parenting it under
 * the container.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class MultiDetailsProvider : EvilBehaviour
    {
        public GameObject items6Prefab;
        public GameObject items24Prefab;
        public GameObject items54Prefab;

        public GameObject[] Items { get; private set; }

        public DetailsContainer Create(GameObject container, GameObject[] items)
        {
            // Must be set before Init runs, because Init reads the list from this provider.
            Items = items;

            GameObject go;
            // Example: 10 items use the 24-row prefab, 5 use the 6-row one, and anything beyond 24
            // uses the 54-row one.
            if(items.Length <= 6)
            {
                go = GameObject.Instantiate(items6Prefab);
            }
            else if(items.Length <= 24)
            {
                go = GameObject.Instantiate(items24Prefab);
            }
            else
            {
                go = GameObject.Instantiate(items54Prefab);
            }

            MultiDetails details = go.GetComponent<MultiDetails>();

            if(details != null)
            {
                details.Init(this.gameObject);
                go.transform.SetParent(container.transform, false);
            }
            else
            {
                // A prefab without MultiDetails is destroyed again, and Create then returns null.
                Destroy(go);
            }

            return details;
        }
    }
}
