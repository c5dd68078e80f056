/*
 * Colors a game object in its owner's color, in the editor as well as in play mode. The owner is
 * either looked up through OwnerClient (automatic) or set from outside through SetOwner, which
 * marks it explicit; the saved explicitOwner flag decides which one applies. When dependencies
 * become enabled the color is applied, and while playing the component subscribes to the
 * EntityReference owner change event so an automatic owner is looked up again. Disabling removes
 * that subscription.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class UnitColoring : GameObjectColorizer
    {
        /// <summary>
        /// Serialized so an explicit owner survives saving and reloading the scene.
        /// </summary>
        [SerializeField, HideInInspector]
        private bool explicitOwner = false;
        [SerializeField, HideInInspector]
        private OwnerEn owner;


        /// <summary>
        /// Also available from the context menu; it drops any explicit owner and goes back to the
        /// looked-up one.
        /// </summary>
        [ContextMenu("Update color")]
        public void AutoAssignOwner()
        {
            this.owner = OwnerClient.Get(this);
            this.explicitOwner = false;
            this.ApplyOwnerColor();
        }

        public void SetOwner(OwnerEn owner)
        {
            this.owner = owner;
            this.explicitOwner = true;
            this.ApplyOwnerColor();
        }

        public void ApplyOwnerColor()
        {
            this.SetColor(GetOwnerColor(this, this.owner));
            this.ApplyColor(this.gameObject);
        }

        private void OnOwnerChangedFn(EntityReference sender, OwnerEn oldOwner, OwnerEn newOwner)
        {
            // An owner set through SetOwner is kept even when the entity changes owner.
            if (!this.explicitOwner)
            {
                this.AutoAssignOwner();
            }
        }

        protected override bool DependencyCheck()
        {
            if (!base.DependencyCheck())
            {
                return false;
            }

            if (!TemplateManager.IsInitialized)
            {
                return false;
            }

            // In the editor no EntityReference is needed, so colors can be previewed; while
            // playing the component waits for one.
            if (!Application.isPlaying)
            {
                return true;
            }

            return this.GetComponent<EntityReference>() != null;
        }

        protected override void EvilStart()
        {
            base.EvilStart();

            if (!this.explicitOwner)
            {
                this.AutoAssignOwner();
            }
            else
            {
                this.ApplyOwnerColor();
            }
        }        

        public override void OnDepEnabled()
        {
            base.OnDepEnabled();
            if (!this.explicitOwner)
            {
                this.AutoAssignOwner();
            }
            else
            {
                this.ApplyOwnerColor();
            }

            // Subscribing only while playing matches the removal in OnDepDisabled, which also
            // checks isPlaying.
            if (Application.isPlaying)
            {
                EntityReference reference = this.GetComponent<EntityReference>();
                this.Assert(reference != null, "No EntityReference for UnitColoring {0}", this.name);
                if (reference != null)
                {
                    reference.OwnerChanged += this.OnOwnerChangedFn;
                }
            }
        }

        public override void OnDepDisabled()
        {
            if (Application.isPlaying)
            {
                EntityReference reference = this.GetComponent<EntityReference>();
                if (reference != null)
                {
                    reference.OwnerChanged -= this.OnOwnerChangedFn;
                }
            }
            base.OnDepDisabled();
        }
    }
}
