/*
 * Provides a prefab and builds a DetailsContainer for its own game object inside a given parent.
 */
namespace Seltalia.Client
{
    using UnityEngine;

    public class DetailsProvider : EvilBehaviour
    {
        [SerializeField]
        protected GameObject detailsPrefab;

        public virtual GameObject DetailsPrefab => this.detailsPrefab;

        /// <summary>
        /// Returns null and destroys the instance when the prefab lacks a DetailsContainer.
        /// </summary>
        public DetailsContainer Create(GameObject container)
        {
            GameObject ins = Object.Instantiate(this.DetailsPrefab);
            DetailsContainer cont = ins.GetComponent<DetailsContainer>();
            if (cont != null)
            {
                cont.Init(this.gameObject);
                ins.transform.SetParent(container.transform, false);
            }
            else
            {
                Object.Destroy(ins);
            }

            return cont;
        }
    }
}
