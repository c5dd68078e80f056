/*
 * Pushes one shader property value onto every renderer of a GameObject, whether that renderer is
 * driven by a MaterialConfig component or used as is. Each typed SetProperty overload passes its
 * value and two handlers for that value type into one generic routine. The routine first gives the
 * value to each enabled MaterialConfig whose WasDepEnabled is set, and records that config's
 * TargetRenderer. It then writes the value into the per-renderer property block of each remaining
 * renderer. One static MaterialPropertyBlock is reused for every write, and a pooled list tracks
 * which renderers have already been handled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public static class MaterialProperties
    {
        /// <summary>
        /// Four indexed player colour slots, reached by index 0 to 3; each entry wraps one shader
        /// property name the same way the single fields below do.
        /// </summary>
        public static MaterialProperty[] colorPlayer = new MaterialProperty[]
        {
            new MaterialProperty("_ColorPlayer0"),
            new MaterialProperty("_ColorPlayer1"),
            new MaterialProperty("_ColorPlayer2"),
            new MaterialProperty("_ColorPlayer3")
        };

        /// <summary>
        /// Each field wraps one shader property name; the block handlers write through its nameId,
        /// and the MaterialConfig handlers receive the whole MaterialProperty.
        /// </summary>
        public static MaterialProperty playerColor = new MaterialProperty("_PlayerColor");
        public static MaterialProperty color = new MaterialProperty("_Color");
        public static MaterialProperty engineColorModifier = new MaterialProperty("_EngineColorModifier");
        public static MaterialProperty engineFadeFactor = new MaterialProperty("_EngineFadeFactor");
        public static MaterialProperty paintColor = new MaterialProperty("_PaintColor");
        public static MaterialProperty specColor = new MaterialProperty("_SpecColor");
        public static MaterialProperty shininess = new MaterialProperty("_Shininess");
        public static MaterialProperty mainTex = new MaterialProperty("_MainTex");
        public static MaterialProperty bumpMap = new MaterialProperty("_BumpMap");
        public static MaterialProperty mainTex_Blend = new MaterialProperty("_MainTex_Blend");
        public static MaterialProperty bumpMap_Blend = new MaterialProperty("_BumpMap_Blend");
        public static MaterialProperty control = new MaterialProperty("_Control");
        public static MaterialProperty terrainTransform = new MaterialProperty("_TerrainTransform");
        public static MaterialProperty size_StartAngle_EndAngle = new MaterialProperty("_Size_StartAngle_EndAngle");
        public static MaterialProperty direction = new MaterialProperty("_Direction");
        public static MaterialProperty blend = new MaterialProperty("_Blend");
        public static MaterialProperty tintColor = new MaterialProperty("_TintColor");
        public static MaterialProperty metaTexture = new MaterialProperty("_MetaTexture");
        public static MaterialProperty markerTexture = new MaterialProperty("_MarkerTexture");
        public static MaterialProperty normalObjectToWorld = new MaterialProperty("_NormalObjectToWorld");
        public static MaterialProperty normalObjectToWorld_Set = new MaterialProperty("_NormalObjectToWorld_Set");
        public static MaterialProperty offsets = new MaterialProperty("_Offsets");
        public static MaterialProperty deferredTerrainInput = new MaterialProperty("_DeferredTerrainInput");
        public static MaterialProperty deferredTerrainResult = new MaterialProperty("_DeferredTerrainResult");
        public static MaterialProperty rimColor = new MaterialProperty("_RimColor");
        public static MaterialProperty rimPower = new MaterialProperty("_RimPower");
        public static MaterialProperty frustumBottomRight = new MaterialProperty("_FrustumBottomRight");
        public static MaterialProperty cameraFov = new MaterialProperty("_CameraFov");
        public static MaterialProperty worldToUv = new MaterialProperty("_WorldToUv");
        public static MaterialProperty fadeParams = new MaterialProperty("_FadeParams");
        public static MaterialProperty outlineColor = new MaterialProperty("_OutlineColor");
        public static MaterialProperty outline = new MaterialProperty("_Outline");
        public static MaterialProperty runeNumber = new MaterialProperty("_RuneNumber");
        public static MaterialProperty runeColor = new MaterialProperty("_RuneColor");
        public static MaterialProperty waveSpeed = new MaterialProperty("_WaveSpeed");
        public static MaterialProperty waveScale1 = new MaterialProperty("_WaveScale1");
        public static MaterialProperty waveScale2 = new MaterialProperty("_WaveScale2");
        public static MaterialProperty waveOffset = new MaterialProperty("_WaveOffset");
        public static MaterialProperty waterPlaneOffsetSpeed = new MaterialProperty("_WaterPlaneOffsetSpeed");
        public static MaterialProperty waterPlaneOffsetFactor = new MaterialProperty("_WaterPlaneOffsetFactor");
        public static MaterialProperty waterPlaneHeightOffsetAnimated = new MaterialProperty("_WaterPlaneHeightOffsetAnimated");
        public static MaterialProperty RF_TerrainEngineBendTree = new MaterialProperty("_RF_TerrainEngineBendTree");
        public static MaterialProperty cutoff = new MaterialProperty("_Cutoff");
        public static MaterialProperty minMax = new MaterialProperty("_MinMax");
        /// <summary>
        /// Four terrain splat texture slots, indexed 0 to 3 in step with splatTransforms below, so
        /// index i of one array pairs with index i of the other.
        /// </summary>
        public static MaterialProperty[] splats = new MaterialProperty[]
        {
            new MaterialProperty("_Splat0"),
            new MaterialProperty("_Splat1"),
            new MaterialProperty("_Splat2"),
            new MaterialProperty("_Splat3")
        };

        /// <summary>
        /// Per-splat transform properties; entry i belongs to the texture in splats[i].
        /// </summary>
        public static MaterialProperty[] splatTransforms = new MaterialProperty[]
        {
            new MaterialProperty("_Splat0Trans"),
            new MaterialProperty("_Splat1Trans"),
            new MaterialProperty("_Splat2Trans"),
            new MaterialProperty("_Splat3Trans")
        };

        public static MaterialProperty fogOfWar = new MaterialProperty("_FogOfWar");
        public static MaterialProperty frustumCornersWS = new MaterialProperty("_FrustumCornersWS");
        public static MaterialProperty cameraWS = new MaterialProperty("_CameraWS");
        public static MaterialProperty terrain = new MaterialProperty("_Terrain");
        public static MaterialProperty fogOfWarIntensity = new MaterialProperty("_FogOfWarIntensity");
        public static MaterialProperty cloudMask = new MaterialProperty("_CloudMask");
        public static MaterialProperty maxHeight = new MaterialProperty("_MaxHeight");
        public static MaterialProperty ground = new MaterialProperty("_Ground");
        public static MaterialProperty wall = new MaterialProperty("_Wall");
        public static MaterialProperty evilMap = new MaterialProperty("_EvilMap");
        public static MaterialProperty goodMap = new MaterialProperty("_GoodMap");
        public static MaterialProperty snowGlobal = new MaterialProperty("_SnowGlobal");
        public static MaterialProperty snowTex = new MaterialProperty("_SnowTex");
        public static MaterialProperty noiseTex = new MaterialProperty("_NoiseTex");
        public static MaterialProperty sphereDistortionRotation = new MaterialProperty("_SphereDistortionRotation");
        public static MaterialProperty sphereDistortionRotationInv = new MaterialProperty("_SphereDistortionRotationInv");
        public static MaterialProperty allPower = new MaterialProperty("_AllPower");
        public static MaterialProperty mask = new MaterialProperty("_Mask");

        /// <summary>
        /// One block is shared by all calls to avoid an allocation per renderer. Reusing it is
        /// possible because each write first refills it from the target renderer through
        /// GetPropertyBlock, so values from one renderer do not carry over to the next.
        /// </summary>
        private static MaterialPropertyBlock sharedPropertyBlock = new MaterialPropertyBlock();

        /// <summary>
        /// Colour overload; the value reaches configs through SetColor and plain renderers through
        /// the property block's AddColor.
        /// </summary>
        public static void SetProperty(GameObject go, MaterialProperty property, Color value)
        {
            ApplyMaterialChange(go, property, value, ApplyColorToConfig, ApplyColorToBlock);
        }

        /// <summary>
        /// Float overload, routed the same way through SetFloat and AddFloat.
        /// </summary>
        public static void SetProperty(GameObject go, MaterialProperty property, float value)
        {
            ApplyMaterialChange(go, property, value, ApplyFloatToConfig, ApplyFloatToBlock);
        }

        /// <summary>
        /// Vector overload, routed through SetVector and AddVector.
        /// </summary>
        public static void SetProperty(GameObject go, MaterialProperty property, Vector4 value)
        {
            ApplyMaterialChange(go, property, value, ApplyVectorToConfig, ApplyVectorToBlock);
        }

        /// <summary>
        /// Matrix overload, routed through SetMatrix and AddMatrix.
        /// </summary>
        public static void SetProperty(GameObject go, MaterialProperty property, Matrix4x4 value)
        {
            ApplyMaterialChange(go, property, value, ApplyMatrixToConfig, ApplyMatrixToBlock);
        }

        /// <summary>
        /// Texture overload, routed through SetTexture and AddTexture.
        /// </summary>
        public static void SetProperty(GameObject go, MaterialProperty property, Texture value)
        {
            ApplyMaterialChange(go, property, value, ApplyTextureToConfig, ApplyTextureToBlock);
        }

        /// <summary>
        /// Config-side handler: the value is stored on the MaterialConfig by passing the whole
        /// MaterialProperty, not only its id.
        /// </summary>
        private static void ApplyColorToConfig(MaterialConfig config, MaterialProperty property, Color value)
        {
            config.SetColor(property, value);
        }

        /// <summary>
        /// Block-side handler: writes into the block that was just filled from the renderer, keyed
        /// by the property's nameId.
        /// </summary>
        private static void ApplyColorToBlock(MaterialPropertyBlock block, MaterialProperty property, Color value)
        {
            block.AddColor(property.nameId, value);
        }

        private static void ApplyFloatToConfig(MaterialConfig config, MaterialProperty property, float value)
        {
            config.SetFloat(property, value);
        }

        private static void ApplyFloatToBlock(MaterialPropertyBlock block, MaterialProperty property, float value)
        {
            block.AddFloat(property.nameId, value);
        }

        private static void ApplyVectorToConfig(MaterialConfig config, MaterialProperty property, Vector4 value)
        {
            config.SetVector(property, value);
        }

        private static void ApplyVectorToBlock(MaterialPropertyBlock block, MaterialProperty property, Vector4 value)
        {
            block.AddVector(property.nameId, value);
        }

        private static void ApplyMatrixToConfig(MaterialConfig config, MaterialProperty property, Matrix4x4 value)
        {
            config.SetMatrix(property, value);
        }

        private static void ApplyMatrixToBlock(MaterialPropertyBlock block, MaterialProperty property, Matrix4x4 value)
        {
            block.AddMatrix(property.nameId, value);
        }

        private static void ApplyTextureToConfig(MaterialConfig config, MaterialProperty property, Texture value)
        {
            config.SetTexture(property, value);
        }

        private static void ApplyTextureToBlock(MaterialPropertyBlock block, MaterialProperty property, Texture value)
        {
            block.AddTexture(property.nameId, value);
        }

        /// <summary>
        /// Generic routine behind all the overloads. T is the value type, and the two handlers
        /// decide how that value reaches a config and how it reaches a raw renderer. For example, a
        /// float on an object with one active config targeting renderer A, plus renderers A and B,
        /// goes to the config through SetFloat and to B through its property block. A is left alone
        /// because the config owns it.
        /// </summary>
        private static void ApplyMaterialChange<T>(GameObject go, MaterialProperty property, T value, Action<MaterialConfig, MaterialProperty, T> configHandler, Action<MaterialPropertyBlock, MaterialProperty, T> blockHandler)
        {
            // The list comes from a shared pool and is given back in the finally block, so it
            // returns to the pool even when a handler throws.
            List<Renderer> handledRenderer = Shared.ListPool<Renderer>.Get();
            try
            {
                foreach (MaterialConfig config in go.CmpAll<MaterialConfig>())
                {
                    // Disabled configs are skipped entirely, so their target renderer is not
                    // recorded and falls through to the property-block path in the second loop.
                    if (!config.enabled)
                        continue;
                    // Configs whose WasDepEnabled flag is false are treated like disabled ones: no
                    // value and no claim on their renderer.
                    if (!config.WasDepEnabled)
                        continue;
                    configHandler(config, property, value);
                    // Records the config's renderer so the second loop will not also override it
                    // through a property block.
                    handledRenderer.AddUniqueRef(config.TargetRenderer);
                }

                // Second pass over every renderer on the object, including those already recorded
                // by the first loop.
                foreach (Renderer r in go.CmpAll<Renderer>())
                {
                    // AddUniqueRef's result gates the write. A renderer already in the list from
                    // the config pass, or seen earlier in this loop, is skipped, so each renderer
                    // receives the value at most once.
                    if (!handledRenderer.AddUniqueRef(r))
                        continue;
                    if (blockHandler != null)
                    {
                        // Loads the renderer's existing overrides into the shared block first, so
                        // overrides already on the renderer stay in place and only this property
                        // changes when the block is written back.
                        r.GetPropertyBlock(sharedPropertyBlock);
                        blockHandler(sharedPropertyBlock, property, value);
                        // Writing the block back is what makes the change visible on the renderer;
                        // editing the shared block alone has no effect.
                        r.SetPropertyBlock(sharedPropertyBlock);
                    }
                }
            }
            finally
            {
                // Returns the list to the pool; the list must not be used after this point.
                Shared.ListPool<Renderer>.Free(ref handledRenderer);
            }
        }
    }
}
