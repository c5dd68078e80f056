/*
 * Hides or shows an object's renderers according to fog-of-war discovery. EvilStart marks the
 * component initialized and ensures a RendererController exists, then Init subscribes to owner
 * changes and computes visibility; OnEvilEnable repeats Init only once initialized. Objects owned
 * by the local client, or lacking an EntityReference, stay shown; others are tested on spread
 * updates, either against the inside terrain's cloaked tile field or by a downward raycast onto
 * uncover colliders. Each change is pushed into the FogOfWarHidden flag of every child
 * RendererController, and disabling forces everything visible and unsubscribes.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    [UpdateSpread(10)]
    public class FogOfWarHide : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        /// <summary>
        /// When set, updates stop while the object is visible, so once revealed it stays revealed
        /// until a cinematic ends and ResetVisibility re-evaluates it.
        /// </summary>
        public bool StayVisibleOnceDiscovered;

        /// <summary>
        /// True when the entity's owner is not the local client; only then are fog checks run.
        /// </summary>
        private bool hide = false;
        /// <summary>
        /// Last state pushed to the renderers; starting true means the first evaluation touches
        /// renderers only if the result is hidden.
        /// </summary>
        private bool isVisible = true;
        /// <summary>
        /// Unity enables before Start, so this makes the first Init run from EvilStart, after the
        /// RendererController has been added.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// The two most recent distinct tiles: an object moving from discovered tile A into
        /// undiscovered tile B stays visible because A is still lastVisited1.
        /// </summary>
        private SeltaliaAsync.Evil.Tile lastVisited0;
        private SeltaliaAsync.Evil.Tile lastVisited1;

        void IEvilUpdate.EvilUpdate()
        {
            //inside terrain can be discovered. Hide always when not discovered
            if (!IsVisible || !StayVisibleOnceDiscovered)
            {
                UpdateVisibility();
            }
        }

        public bool IsVisible
        {
            get
            {
                // True whenever ownership does not call for hiding, even if isVisible is false.
                return !hide || isVisible;
            }
        }

        private void SetVisibilty(bool visible)
        {
            this.isVisible = visible;

            // Pooled list, handed back when the using block disposes it.
            using (var renderers = Seltalia.Shared.ListPool<RendererController>.GetDisposable())
            {
                this.GetComponentsInChildren<RendererController>(renderers.List);

                for (int i = 0; i < renderers.List.Count; i++)
                {
                    var renderer = renderers.List[i];
                    renderer.FogOfWarHidden = !visible;
                }
            }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();

            if (EvilSettings.DisableFogOfWar)
            {
                UnityEngine.Object.Destroy(this);
            }
        }

        protected override void EvilStart()
        {
            base.EvilStart();

            this.initialized = true;

            this.GetOrAddComponent<RendererController>();

            Init();
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            Init();
        }

        private void Init()
        {
            if (!initialized)
            {
                return;
            }

            var entityRef = this.GetComponent<EntityReference>();
            if (entityRef != null)
            {
                entityRef.OwnerChanged += OwnerChanged;

                this.hide = entityRef.Owner != OwnerClient.Myself;
            }

            UpdateVisibility();

            if (StayVisibleOnceDiscovered)
            {
                // Stay-visible objects stop updating once shown, so leaving cinematic mode is the
                // hook that re-checks them.
                CinematicManagerClient.OnCinematicModeDisabled += ResetVisibility;
            }
        }

        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();

            // Leaves the object visible rather than stuck hidden while no longer managed.
            SetVisibilty(true);

            if (StayVisibleOnceDiscovered)
            {
                CinematicManagerClient.OnCinematicModeDisabled -= ResetVisibility;
            }

            var entityRef = this.GetComponent<EntityReference>();
            if (entityRef != null)
            {
                entityRef.OwnerChanged -= OwnerChanged;
            }

            base.OnEvilDisable();
        }

        private void ResetVisibility()
        {
            UpdateVisibility();
        }

        private void OwnerChanged(EntityReference sender, OwnerEn oldOwner, OwnerEn newOwner)
        {
            this.hide = newOwner != OwnerClient.Myself;

            // Only reveals here; a change to a foreign owner is left for the next UpdateVisibility
            // to hide.
            if (!hide)
            {
                if (!isVisible)
                {
                    SetVisibilty(true);
                }
            }
        }

        private void UpdateVisibility()
        {
            bool visible = true;

            if (hide)
            {
                var terrain = EvilTerrain.GetTerrainContaining(this.transform.position.ToPos());

                //hint: terrain FogOfWar does not work with glass, since maybe nobody gets the glass pice (aka tile uncovering) //but the building is added to the tile
                if (terrain is InsideTerrain && terrain.IsMine())
                {
                    if (this.IsMine())
                    {
                        visible = true;
                    }
                    else
                    {
                        visible = this.IsOnDiscoveredTile();
                    }
                }
                else
                {
                    //uncovering discovery system with glass game objects
                    RaycastHit hit;
                    // Casts from 100 units above straight down for 1000 units, so uncover
                    // colliders from 100 above to 900 below the object are found.
                    if (Physics.Raycast(this.transform.position + 100 * Vector3.up, -Vector3.up, out hit, 1000f, ConstantsClient.Layers.FogOfWarUncover.Mask()))
                    {
                        var pickupController = this.GetComponent<EvilHandPickupClient>();

                        // An object being held in hand is always shown regardless of fog.
                        if (pickupController != null && pickupController.IsPickedUp)
                        {
                            visible = true;
                        }
                        else
                        {
                            var uncoverFollower = FogOfWarMine.IsFogOfWarMine(hit.collider.gameObject);
                            visible = uncoverFollower;
                        }
                    }
                    else
                    {
                        //not discovered
                        visible = false;
                    }
                }
            }

            // Skips walking the renderer hierarchy when the result has not changed.
            if (visible != this.isVisible)
            {
                SetVisibilty(visible);
            }
        }

        private bool IsOnDiscoveredTile()
        {
            var pos = this.transform.position.ToPos();

            var tile = pos.ToTile();

            // Shifting only on a change keeps lastVisited1 a different tile instead of a duplicate
            // of the current one.
            if (lastVisited0 != tile)
            {
                lastVisited1 = lastVisited0;
                lastVisited0 = tile;
            }

            var terrain = EvilTerrain.GetTerrainContaining(pos);
            var mgr = terrain.GetComponent<TileManagerClient>();

            bool overlayDiscovered = mgr.CloakedTileField.GetDiscovered(lastVisited0);

            bool visible = overlayDiscovered;

            bool previousDiscovered = mgr.CloakedTileField.GetDiscovered(lastVisited1);

            return visible || previousDiscovered;
        }

        /// <summary>
        /// Explicit interface implementation that just forwards to the _Debug_Updater member.
        /// </summary>
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get
            {
                return _Debug_Updater;
            }
            set
            {
                _Debug_Updater = value;
            }
        }
    }
}
