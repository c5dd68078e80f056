/*
 * A ground marker for group selection. The circle's x/y scale acts as its diameter; AddSize
 * changes it within minRadius and maxRadius, and ResetSize sets it back to minRadius. Each update
 * highlights units within half that scale of the circle's centre, and SelectGroup selects them and
 * then resets the size.
 */
using UnityEngine;

namespace Seltalia.Client
{
    public class RTSMarker : EvilBehaviour, IEvilUpdate
    {
        [SerializeField]
        private GameObject selectionCircle;

        private Animator animator;

        [SerializeField]
        private float minRadius = 1;

        [SerializeField]
        private float maxRadius = 30;

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            // The animator is fetched on each enable; Confirm depends on it.
            animator = GetComponent<Animator>();
            ResetSize();
        }

        public void EvilUpdate()
        {
            if (RTSControl.HasInstance)
                RTSControl.Instance.HighlightGroup(IsInRange, false);
        }

        public void ChangeToNextSprite()
        {

        }

        public void Confirm()
        {
            animator.SetTrigger("Confirm");
        }

        public void AddSize(float amount)
        {
            // Example: a scale of 29 plus 5 gives 34, which is clamped to 30; a scale of 1 minus 3
            // is clamped to 1.
            float radius = selectionCircle.transform.localScale.x + amount;
            radius = Mathf.Max(minRadius, Mathf.Min(maxRadius, radius));
            selectionCircle.transform.localScale = new Vector3(radius, radius, selectionCircle.transform.localScale.z);
        }

        public void ResetSize()
        {
            selectionCircle.transform.localScale = new Vector3(minRadius, minRadius, selectionCircle.transform.localScale.z);
        }

        public void SelectGroup()
        {
            RTSControl.Instance.SelectGroup(IsInRange, false);
            ResetSize();
        }

        private bool IsInRange(Vector3 position)
        {
            // The x scale is used as a diameter, so half of it is the radius; both points are
            // converted with ToPos before measuring.
            return Pos.Distance(position.ToPos(), selectionCircle.transform.position.ToPos()) <= 0.5f * selectionCircle.transform.localScale.x;
        }
    }
}
