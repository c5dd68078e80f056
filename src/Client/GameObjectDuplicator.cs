using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// Allows us to create a number of equal meshes
    /// To achieve this, we will create all children in the Start event of the script
    ///
    /// DON'T FORGET FINALY REMOVE THIS SCRIPT BECAUSE IT MAKES YOUR LEVELS VERY VERY BIG!
    /// </summary>
    public class GameObjectDuplicator : MonoBehaviour
    {
        /// <summary>
        /// Creates specified amount of siblings of the main game object
        /// </summary>
        public int count;
        [HideInInspector]
        public bool isMain = true;

        /// <summary>
        /// Clones copy this component with isMain already false. That stops each clone from
        /// duplicating again, which would multiply the object count.
        /// </summary>
        void Start()
        {
            //if this not a parent game object then do nothin now
            if (!isMain) return;
            // Must be cleared before Instantiate, because Instantiate copies the current field
            // value into every clone.
            isMain = false;

            //run the cycle for creating the siblings of main game object
            for (int i = 0; i < count; i++)
            {
                //creates game object just like a prefab
                var dup = Instantiate(gameObject) as GameObject;
                // Clones become siblings at the same position. A count of zero or less creates
                // nothing.
                dup.transform.parent = transform.parent;
                dup.transform.position = transform.position;
            }
        }
    }
}
