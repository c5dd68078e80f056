/*
 * Ensures the AppGlobals instance exists each time this component is enabled, in edit mode too.
 */
using UnityEngine;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class AppGlobalsEditor : EvilBehaviour
    {
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            AppGlobals.EnsureInstanceCreated();
        }
    }
}
