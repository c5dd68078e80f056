using UnityEngine;

namespace Seltalia.Client
{
    internal class DelayedRendererController : RendererController
    {
        public float renderDelay = 0.3f;

        private bool finishedRenderDelay;

        protected override void EvilAwake()
        {
            base.EvilAwake();
            // Rendering stays off for renderDelay seconds after awake, then visibility is
            // evaluated again.
            Invoke("FinishDelay", renderDelay);
        }

        private void FinishDelay()
        {
            finishedRenderDelay = true;
            Init();
        }

        protected override bool EvaluateVisibility()
        {
            if (!Application.isPlaying)
            {
                // the delay needs to be overwritten when we are not running (or in the editor)
                // otherwise everything will be disabled here on level loading.
                return base.EvaluateVisibility();
            }
            return base.EvaluateVisibility() && finishedRenderDelay;
        }
    }
}
