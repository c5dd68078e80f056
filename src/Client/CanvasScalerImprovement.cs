/*
 * Keeps a CanvasScaler's match mode in step with the screen shape on every update, also in edit
 * mode: screens wider than 16:9 use Expand, all others MatchWidthOrHeight.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class CanvasScalerImprovement : EvilBehaviour, IEvilUpdate
    {
        private CanvasScaler scaler;

        void IEvilUpdate.EvilUpdate()
        {
            // A 2560x1080 screen gives about 2.37, above 1.78, so Expand; 1920x1080 is exactly
            // 16:9 and not above it.
            if ((float)Screen.width / (float)Screen.height > (16f / 9f))
            {
                this.SetScreenMatchMode(CanvasScaler.ScreenMatchMode.Expand);
            }
            else
            {
                this.SetScreenMatchMode(CanvasScaler.ScreenMatchMode.MatchWidthOrHeight);
            }
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            this.scaler = this.GetComponent<CanvasScaler>();
            if (!this.scaler)
            {
                LoggingBase<UnityEngine.Object>.Warn(this, "CanvasScalerImprovement component requires a CanvasScaler");
                // Without a scaler the update would dereference null, so it is unregistered.
                this.UnregisterUpdate();
            }
        }

        private void SetScreenMatchMode(CanvasScaler.ScreenMatchMode mode)
        {
            if (this.scaler.screenMatchMode != mode)
            {
                this.scaler.screenMatchMode = mode;
            }
        }
    }
}
