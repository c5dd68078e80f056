/*
 * Shows the outside terrain on a UI minimap through a custom shader. DependencyCheck finds and
 * caches the terrain; it must succeed before OnDepEnabled can use it. OnDepEnabled then picks the
 * shader variant, sets player colors, and binds the terrain's map and fog textures. Each update,
 * EvilUpdate rebinds those textures whenever the minimap's material differs from the one it last
 * set up.
 */
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Shared; //For OwnerEn

namespace Seltalia.Client
{
    public class OutsideMiniMap : MiniMap, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        private Texture mixMap;
        /// <summary>
        /// The material that last received the textures; comparing against it lets EvilUpdate
        /// detect a replaced material.
        /// </summary>
        private Material minimapMat;
        private OutsideTerrain outside;

        void IEvilUpdate.EvilUpdate()
        {
            // Without this check, a replaced material would show no terrain or fog. Caching it
            // afterward keeps the rebind from running every frame.
            if (minimap != null && minimap.material != minimapMat)
            {
                minimap.material.SetTexture(MaterialProperties.goodMap.nameId, outside.GoodMiniMap);
                minimap.material.SetTexture(MaterialProperties.evilMap.nameId, outside.EvilMiniMap);
                minimap.material.SetTexture(MaterialProperties.fogOfWar.nameId, outside.GetComponent<FogOfWarOutside>().Texture);
                minimap.material.SetFloat(MaterialProperties.fogOfWarIntensity.nameId, 0.5f);
                minimapMat = minimap.material;
            }
        }

        public override EvilTerrain Terrain
        {
            get
            {
                return outside;
            }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();
            minimap.material = new Material(Shader.Find("Seltalia/Engine/UI/OutsideMiniMap"));
            Height = 8;
        }

        protected override bool DependencyCheck()
        {
            if (outside == null)
            {
                // Picks the first OutsideTerrain whose client prefab is initialized. It returns
                // false until one exists; once one is cached, it returns true without scanning
                // again.
                foreach (EvilTerrain e in EvilTerrain.EvilTerrains)
                {
                    OutsideTerrain o = e as OutsideTerrain;
                    if (o != null && o.IsClientPrefabInitialized)
                    {
                        outside = o;
                        return true;
                    }
                }
            }
            else
                return true;
            return false;
        }

        public override void OnDepEnabled()
        {
            base.OnDepEnabled();

            if (UtilsClient.CurrentSceneInfo.IsMultiplayer())
            {
                minimap.material.shader = Shader.Find("Seltalia/Engine/UI/OutsideMiniMapColored");
                // Owners 1 to 4 map to colorPlayer slots 0 to 3, so owner 3 sets colorPlayer[2].
                // Owners without stats are skipped.
                for (int index = 1; index <= 4; index++)
                {
                    PlayerStatsClient pc = PlayerStatsClient.GetInstance(this, (OwnerEn)(byte)index, false);
                    if (pc != null)
                    {
                        minimap.material.SetColor(MaterialProperties.colorPlayer[index - 1].nameId, pc.PlayerColor);
                    }
                }
            }
            // Caching the material here keeps the next EvilUpdate from seeing a mismatch and
            // binding the textures again.
            minimapMat = minimap.material;
            minimap.texture = outside.GetMetaTexture().Texture;
            minimap.material.SetTexture(MaterialProperties.goodMap.nameId, outside.GoodMiniMap);
            minimap.material.SetTexture(MaterialProperties.evilMap.nameId, outside.EvilMiniMap);
            minimap.material.SetTexture(MaterialProperties.fogOfWar.nameId, outside.GetComponent<FogOfWarOutside>().Texture);
            minimap.material.SetFloat(MaterialProperties.fogOfWarIntensity.nameId, 0.5f);
        }

        public override void OnDepDisabled()
        {
            base.OnDepDisabled();
        }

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
