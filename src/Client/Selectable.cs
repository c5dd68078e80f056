/*
 * A component that lets an entity be picked by the player and shows selection and highlight
 * particle effects, tinted by how its owner relates to the local player. While enabled, an
 * instance sits in the static All list and listens for its unit's death and its entity reference's
 * owner and region changes, which refresh the effect and tint. Disabling removes those handlers,
 * drops the instance from RTSControl groups and deselects it. On first enable the effect prefabs
 * are cloned under the object, so Selected and Highlighted toggle private copies. EvilAwake
 * gathers the click colliders once, from children on the DetailCollision or ClickSelection layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Seltalia.Client
{
    public class Selectable : EvilBehaviour
    {
        /// <summary>
        /// Holds instances only while enabled: OnEvilEnable adds them and OnEvilDisable removes
        /// them.
        /// </summary>
        public static List<Selectable> All = new List<Selectable>();

        /// <summary>
        /// Invalid when the object has no EntityReference.
        /// </summary>
        public OwnerEn Owner
        {
            get
            {
                var reference = GetComponent<EntityReference>();
                return reference != null ? reference.Owner : OwnerEn.Invalid;
            }
        }

        /// <summary>
        /// Needs the server UnitComponent plus at least one of ActionsProvider or DetailsProvider,
        /// each tested through Unity's implicit bool on the component.
        /// </summary>
        public bool IsUnitSelectable => HasServerComponent(ComponentId.UnitComponent) && HasUIProvider;

        private bool HasUIProvider =>
            GetComponent<ActionsProvider>() ||
            GetComponent<DetailsProvider>();

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Only a real change refreshes the effect, so setting the same value twice does
                // nothing.
                if (_selected != value)
                {
                    _selected = value;
                    UpdateSelectedEffect();
                }
            }
        }

        private void UpdateSelectedEffect()
        {
            if (selectedEffect != null)
            {
                // The ring shows only when selected and DetailsPanel allows details for this
                // object. That is why death, owner and region changes call this method again.
                selectedEffect.gameObject.SetActive(Selected && DetailsPanel.CanShowDetails(gameObject));
            }
        }

        public bool Highlighted
        {
            get { return _highlighted; }
            set
            {
                // Unlike Selected, the highlight shows for any true value without the DetailsPanel
                // check.
                if (_highlighted != value)
                {
                    _highlighted = value;
                    if (highlightEffect != null)
                    {
                        highlightEffect.gameObject.SetActive(value);
                    }
                }
            }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();
            // This array is fixed here, and SelectionCollider, EnableCollider and
            // HasNoSelectableSmall all use it, so colliders added to children later are not
            // included.
            selectableCollider =
                GetComponentsInChildren<Collider>().Where(
                    c =>
                        c.gameObject.layer == (int) ConstantsClient.Layers.DetailCollision ||
                        c.gameObject.layer == (int) ConstantsClient.Layers.ClickSelection).ToArray();

            pickup = GetComponent<EvilHandPickupClient>();
            interactable = GetComponent<EvilHandInteractableClient>();

            var col = SelectionCollider;
            // Measured only when left at 0 in the inspector: bounds height divided by local Y
            // scale. Example: bounds 4 high at scale 2 gives 2.
            if (col != null && SelectionColliderHeight == 0)
            {
                SelectionColliderHeight = col.bounds.size.y / transform.localScale.y;
            }
        }

        public float selectionRadius = 3.0f;

        public bool IsSelectable
        {
            get
            {
                if (name == "Carry_ANIM")
                {
                    return false;
                }

                // Pickup and interactable components are optional; each one blocks selection only
                // when present and reporting no.
                if (pickup != null && !pickup.IsPickupPossible())
                {
                    return false;
                }

                if (interactable != null && interactable.DisabledFromClient)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// An empty array gives true, and a destroyed (null) collider makes it false.
        /// </summary>
        public bool HasNoSelectableSmall => selectableCollider.All(c => c != null && c.gameObject.layer != (int) ConstantsClient.Layers.DetailCollision);

        /// <summary>
        /// Toggles only the colliders gathered in EvilAwake; SetSelectable instead scans all child
        /// colliders again.
        /// </summary>
        public void EnableCollider(bool state)
        {
            for (var i = 0; i < selectableCollider.Length; ++i)
            {
                selectableCollider[i].enabled = state;
            }
        }

        public Collider SelectionCollider
        {
            get
            {
                // DetailCollision wins over ClickSelection. The first match of each is taken in
                // child order, and null is returned when neither is present.
                for (var i = 0; i < selectableCollider.Length; ++i)
                {
                    var col = selectableCollider[i];
                    if (col.gameObject.layer == (int) ConstantsClient.Layers.DetailCollision)
                    {
                        return col;
                    }
                }

                for (var i = 0; i < selectableCollider.Length; ++i)
                {
                    var col = selectableCollider[i];
                    if (col.gameObject.layer == (int) ConstantsClient.Layers.ClickSelection)
                    {
                        return col;
                    }
                }

                return null;
            }
        }

        private void UpdateColor()
        {
            Color col;
            // Own objects are green. For others, the enemy check comes before the friend check:
            // enemies red, friends blue, anyone else yellow.
            if (OwnerClient.Myself != Owner)
            {
                if (OwnerClient.AreEnemies(OwnerClient.Myself, Owner))
                {
                    col = new Color(1, 0, 0, 1);
                }
                else if (OwnerClient.AreFriends(OwnerClient.Myself, Owner))
                {
                    col = new Color(0, 0, 1, 1);
                }
                else
                {
                    col = new Color(1, 1, 0, 1);
                }
            }
            else
            {
                col = new Color(0.06f, 0.8f, 0, 1);
            }

            if (selectedEffect != null)
            {
                // Renderer.material gives this renderer its own material instance, so the tint
                // stays on this object's effect.
                selectedEffect.GetComponent<Renderer>().material.SetColor(MaterialProperties.tintColor.nameId, col);
            }

            if (highlightEffect != null)
            {
                highlightEffect.GetComponent<Renderer>().material.SetColor(MaterialProperties.tintColor.nameId, col);
            }
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            // Each subscription here is removed in OnEvilDisable, so repeated enable and disable
            // cycles leave one handler attached.
            All.Add(this);

            var unit = GetComponent<UnitClient>();
            if (unit != null)
            {
                unit.OnDied += UnitDied;
            }

            var entRef = GetComponent<EntityReference>();
            if (entRef != null)
            {
                entRef.OwnerChanged += OwnerChanged;
                entRef.RegionChanged += RegionChanged;
            }

            // Cloning happens once; later enables reuse the copies, which stay children of this
            // object.
            if (_effectsCloned)
            {
                return;
            }

            _effectsCloned = true;

            if (selectedEffect != null)
            {
                // Replaces the prefab reference with a clone parented here, raised 0.02 above the
                // pivot, hidden, and sized by selectionRadius.
                selectedEffect = (ParticleSystem) Instantiate(selectedEffect);
                selectedEffect.transform.parent = transform;
                selectedEffect.transform.localPosition = new Vector3(0, 0.02f, 0);
                selectedEffect.gameObject.SetActive(false);
                selectedEffect.startSize = selectionRadius;
            }

            if (highlightEffect != null)
            {
                highlightEffect = (ParticleSystem) Instantiate(highlightEffect);
                highlightEffect.transform.parent = transform;
                highlightEffect.transform.localPosition = new Vector3(0, 0.02f, 0);
                highlightEffect.gameObject.SetActive(false);
                highlightEffect.startSize = selectionRadius;
            }
        }

        protected override void EvilStart()
        {
            base.EvilStart();
            // Sets the first tint; afterwards only OwnerChanged re-tints.
            UpdateColor();
        }

        protected override void OnEvilDisable()
        {
            All.Remove(this);
            var unit = GetComponent<UnitClient>();
            if (unit != null)
            {
                unit.OnDied -= UnitDied;
            }

            var entRef = GetComponent<EntityReference>();
            if (entRef != null)
            {
                entRef.OwnerChanged -= OwnerChanged;
                entRef.RegionChanged -= RegionChanged;
            }

            // The object always leaves RTSControl groups when it has an instance. An active
            // selection is also dropped unless the server is shutting down.
            if (RTSControl.HasInstance)
            {
                RTSControl.Instance.RemoveFromGroups(this);
                if (Selected && !UtilsClient.IsServerShuttingDown)
                {
                    RTSControl.Instance.Deselect(this, true);
                }
            }

            base.OnEvilDisable();
        }

        /// <summary>
        /// RPC target: sets this component's enabled state and that of every child collider whose
        /// layer ConstantsExtensions.IsSelectable accepts.
        /// </summary>
        [RPCTarget]
        private void SetSelectable(bool selectable)
        {
            enabled = selectable;
            var colliders = ListPool<Collider>.Get();
            try
            {
                GetComponentsInChildren(colliders);
                for (var i = 0; i < colliders.Count; ++i)
                {
                    var collider = colliders[i];
                    if (ConstantsExtensions.IsSelectable((ConstantsClient.Layers) collider.gameObject.layer))
                    {
                        collider.enabled = selectable;
                    }
                }
            }
            finally
            {
                // In finally, so the pooled list goes back to the pool even if a step above
                // throws.
                ListPool<Collider>.Free(ref colliders);
            }
        }

        private void UnitDied(UnitClient unit)
        {
            UpdateSelectedEffect();
        }

        /// <summary>
        /// An owner change re-tints as well as re-checking the selection ring; death and region
        /// changes only re-check the ring.
        /// </summary>
        private void OwnerChanged(EntityReference sender, OwnerEn oldOwner, OwnerEn newOwner)
        {
            UpdateColor();
            UpdateSelectedEffect();
        }

        private void RegionChanged(EntityReference sender, EvilTerrain terrain)
        {
            UpdateSelectedEffect();
        }

        #region Fields

        /// <summary>
        /// Holds the assigned prefabs until the first enable, then the cloned instances.
        /// </summary>
        [SerializeField] private ParticleSystem selectedEffect;
        [SerializeField] private ParticleSystem highlightEffect;

        [SerializeField] private bool _selected;
        private bool _highlighted;
        private bool _effectsCloned;

        private Collider[] selectableCollider;

        /// <summary>
        /// Left at 0 to have EvilAwake measure it from SelectionCollider.
        /// </summary>
        public float SelectionColliderHeight;

        private EvilHandPickupClient pickup;

        private EvilHandInteractableClient interactable;

        [NonSerialized] public bool DungeonSelected;

        #endregion
    }
}
