/*
 * Base dialog whose default key handler consumes no key.
 */
using UnityEngine;

namespace Seltalia.Client
{
    public class MenuDialog : EvilBehaviour
    {
        public virtual InputResult HandleKeyDown(KeyCode key)
        {
            return InputResult.Nothing;
        }
    }
}
