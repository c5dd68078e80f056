/*
 * Blends a fixed pool of generated lights and the scene ambient colour toward the light set for
 * the god camera's current terrain and mode. Start groups child EvilLight templates by region,
 * hides them, and creates enough dark Light objects for the largest evil or non-evil group. Each
 * camera mode change sets a target status, terrain and fade time. Update then moves every pooled
 * light part of the remaining way to the target each frame until the fade time runs out.
 * UpdateInEditor toggles the child lights directly instead.
 */
using Seltalia;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

namespace Seltalia.Client
{
    public class LightTransition : MonoBehaviour
    {
        /// <summary>
        /// Invalid is the initial value of fadeTargetStatus and the result for unmapped camera
        /// modes.
        /// </summary>
        enum LightStatus
        {
            Invalid,
            Dungeon,
            OutsideGood,
            OutsideEvil
        }

        private Light[] activeLights;
        private GodsCamera cam;
        private float fadeTime;
        private LightStatus fadeTargetStatus;
        private EvilTerrain fadeTargetTerrain;

        public float fadeDuration = 0.5f;
        public Color ambientDungeon = new Color(83f / 255f, 95f / 255f, 99f / 255f);
        public Color ambientOutsideGood = new Color(103f / 255f, 139f / 255f, 165f / 255f);
        public Color ambientOutsideEvil = new Color(69f / 255f, 126f / 255f, 30f / 255f);

        /// <summary>
        /// Template lights per region, in object-name order as built in Start. Update copies a list
        /// before filtering it, so these lists stay intact.
        /// </summary>
        Dictionary<EvilTerrain, List<EvilLight>> sourceLights = new Dictionary<EvilTerrain, List<EvilLight>>();

        #region Init

        void Start()
        {
            cam = GodsCamera.instance;

            using (var pooled = Seltalia.Shared.ListPool<EvilLight>.GetWithUsing())
            {
                List<EvilLight> list = pooled.Value;
                this.GetComponentsInChildren(true, list);
                list.Sort((o, t) => o.name.CompareTo(t.name));
                for (int i = 0; i < list.Count; i++)
                {
                    EvilLight light = list[i];
                    var terrain = light.Region;
                    if (terrain != null)
                        sourceLights.AddToList(terrain, light);
                    else
                        LoggingBase<UnityEngine.Object>.Fail(light, "EvilLight without a region, that's invalid");
                    light.gameObject.SetActive(false);
                }
            }
            
            LoggingBase<UnityEngine.Object>.Assert(sourceLights.Count > 0, "No correct EvilLight found. Tell Alex or Sam.");

            // The pool size is the maximum over regions of the larger of the evil and non-evil
            // counts. For example, regions with 3 evil and 1 good, and with 2 evil and 2 good,
            // give 3.
            int maxCount = 0;
            foreach (List<EvilLight> lights in sourceLights.Values)
            {
                int countIsEvil = 0; int countNotIsEvil = 0;
                for (int i = 0; i < lights.Count; i++)
                {
                    if (lights[i].Evil)
                        countIsEvil++;
                    else
                        countNotIsEvil++;
                }

                if (countIsEvil > countNotIsEvil)
                {
                    if (countIsEvil > maxCount)
                        maxCount = countIsEvil;
                }
                else if (countNotIsEvil > maxCount)
                    maxCount = countNotIsEvil;
            }
            activeLights = new Light[maxCount];
            Light source = sourceLights.First().Value[0].GetComponent<Light>();
            for (int i = 0; i < maxCount; i++)
            {
                GameObject lightGameObject = new GameObject("Light " + i);
                lightGameObject.transform.parent = transform;
                activeLights[i] = lightGameObject.AddComponent<Light>();
                // Each pooled light starts black at intensity 0 and copies type, shadow and
                // culling settings from the first template, so the first fade brightens from
                // darkness.
                InitDarkCamera(activeLights[i], source);
            }

            cam.OnModeChanged += MakeTransition;
        }

        private static LightStatus GetLightType(EvilLight light)
        {
            if (light == null)
                return LightStatus.Invalid;
            if (light.Region is InsideTerrain)
                return LightStatus.Dungeon;
            if (light.Evil)
                return LightStatus.OutsideEvil;
            return LightStatus.OutsideGood;
        }

        private void InitDarkCamera(Light dest, Light source)
        {
            dest.transform.rotation = source.transform.localRotation;
            dest.type = source.type;
            dest.color = Color.black;
            dest.intensity = 0f;
            dest.shadows = source.shadows;
            dest.shadowStrength = source.shadowStrength;
            dest.shadowBias = source.shadowBias;
            dest.renderMode = source.renderMode;
            dest.cullingMask = source.cullingMask;
        }
        #endregion

        #region Mode updates

        void MakeTransition(GodsCamera.CameraStatus status, Seltalia.Shared.OwnerEn owner)
        {
            // The event arguments are not used; the target is read from the camera's current
            // status and terrain.
            var targetStatus = TranslateCameraStatus(cam.cameraStatus);
            // Entering or leaving a dungeon is judged against the previous target, before it is
            // overwritten below. Such a change uses a near-zero fade time and so completes on the
            // next Update; outside changes fade over fadeDuration.
            if (targetStatus == LightStatus.Dungeon || fadeTargetStatus == LightStatus.Dungeon)
                this.fadeTime = 0.0001f;
            else
                this.fadeTime = fadeDuration;
            fadeTargetStatus = targetStatus;
            fadeTargetTerrain = cam.CurrentTerrain;
        }

        LightStatus TranslateCameraStatus(GodsCamera.CameraStatus cameraStatus)
        {
            switch (cameraStatus)
            {
                case GodsCamera.CameraStatus.OutsideEvil:
                    return LightStatus.OutsideEvil;
                case GodsCamera.CameraStatus.OutsideGood:
                    return LightStatus.OutsideGood;
                case GodsCamera.CameraStatus.DungeonMine:
                case GodsCamera.CameraStatus.DungeonNotMine:
                    return LightStatus.Dungeon;
                default:
                    return LightStatus.Invalid;
            }
        }
        #endregion

        void Update()
        {
            Update(Time.deltaTime);
        }

        void RemoveAll(List<EvilLight> lights, bool removeIfEvil)
        {
            for (int i = lights.Count - 1; i >= 0; i--)
            {
                if (lights[i].Evil == removeIfEvil)
                    lights.RemoveAt(i);
            }
        }

        void Update(float timeDiff)
        {
            if (fadeTime <= 0f)
                return;

            // Clamped at 0. Once it drops below 0.001 the ratio becomes 0, so the final frame sets
            // every value exactly to its target.
            fadeTime = Mathf.Max(fadeTime - timeDiff, 0f);

            // 1 .. 0
            float fade1 = Mathf.Max(0f, (fadeTime + timeDiff) / fadeDuration);
            // fade1 is the eased curve at the previous fade time and fade2 at the new one; their
            // quotient is the share of the current value that is kept. With fadeDuration 0.5, a
            // fresh fade of 0.5 and a 0.1 second frame, fade1 is 1 and fade2 is (1 - cos(0.4π))² ≈
            // 0.48. Each value keeps 48% and takes 52% from the target, and on the next frame the
            // ratio is about 0.17 / 0.48 ≈ 0.36.
            float fade2 = Mathf.Max(0f, fadeTime / fadeDuration);
            // pow 2
            fade1 = 1f - Mathf.Cos(fade1 * Mathf.PI * 0.5f);
            fade1 *= fade1;
            fade2 = 1f - Mathf.Cos(fade2 * Mathf.PI * 0.5f);
            fade2 *= fade2;

            // ratio between (1..0) -> (0..1)
            float ratio = (fadeTime < 0.001f) ? 0f : fade2 / fade1;

            List<EvilLight> sourceLightsList;
            // A terrain with no template lights ends the fade at once and leaves the current light
            // values as they are.
            if (!sourceLights.TryGetValue(fadeTargetTerrain, out sourceLightsList))
            {
                fadeTime = 0;
                return;
            }

            // Works on a copy so the filtering below does not remove templates from sourceLights.
            sourceLightsList = new List<EvilLight>(sourceLightsList);
            // Outside modes keep only templates whose Evil flag matches the mode; Dungeon and
            // Invalid keep them all.
            switch (fadeTargetStatus)
            {
                case LightStatus.OutsideGood:
                    RemoveAll(sourceLightsList, true);
                    break;
                case LightStatus.OutsideEvil:
                    RemoveAll(sourceLightsList, false);
                    break;
            }
            // Sorted by Number so template i always drives pooled light i; pooled lights beyond
            // the list fade to intensity 0.
            sourceLightsList.Sort((l, r) => l.Number.CompareTo(r.Number));

            for (int i = 0; i < activeLights.Length; i++)
            {
                Light dest = activeLights[i];
                if (sourceLightsList.Count <= i)
                {
                    dest.intensity = Mathf.Lerp(0f, dest.intensity, ratio);
                }
                else
                {
                    EvilLight source = sourceLightsList[i];
                    Light evilLight = source.GetComponent<Light>();
                    dest.transform.localRotation = Quaternion.Slerp(evilLight.transform.localRotation, dest.transform.localRotation, ratio);
                    dest.color = Color.Lerp(evilLight.color, dest.color, ratio);
                    dest.intensity = Mathf.Lerp(evilLight.intensity, dest.intensity, ratio);
                    dest.shadowBias = Mathf.Lerp(evilLight.shadowBias, dest.shadowBias, ratio);
                    dest.shadowStrength = Mathf.Lerp(evilLight.shadows != LightShadows.None ? evilLight.shadowStrength : 0f, dest.shadowStrength, ratio);
                    // Shadows switch to soft once the blended strength exceeds 0.01. Templates
                    // without shadows blend toward strength 0.
                    dest.shadows = dest.shadowStrength <= 0.01f ? LightShadows.None : LightShadows.Soft;
                }
                // A light is deactivated once nearly dark and reactivated as soon as a later frame
                // brightens it above 0.01.
                dest.gameObject.SetActive(dest.intensity > 0.01f);
            }
            SetAmbientLight(Color.Lerp(GetAmbientLight(fadeTargetStatus), RenderSettings.ambientLight, ratio));
        }

        private void SetAmbientLight(Color color)
        {
            // With EvilSettings.KeepAmbientLight set, this class never changes the ambient colour.
            if (EvilSettings.KeepAmbientLight)
                return;
            RenderSettings.ambientLight = color;
        }

        Color GetAmbientLight(LightStatus status)
        {
            switch (status)
            {
                case LightStatus.OutsideEvil:
                    return ambientOutsideEvil;
                case LightStatus.OutsideGood:
                    return ambientOutsideGood;
                default:
                    return ambientDungeon;
            }
        }


        // Editor methods
        GodsCamera.CameraStatus lastEditorSatus;
        EvilTerrain lastEditorTerrain;
        public void UpdateInEditor(GodsCamera godsCamera, GodsCamera.CameraStatus cameraStatus)
        {
            var targetTerrain = godsCamera.CurrentTerrain;
            // Does nothing in or entering play mode, or when neither the status nor the terrain
            // has changed since the last call.
            if (UnityEditor.EditorApplication.isPlayingOrWillChangePlaymode || (lastEditorSatus == cameraStatus && lastEditorTerrain == targetTerrain))
                return;

            lastEditorSatus = cameraStatus;
            lastEditorTerrain = targetTerrain;

            LightStatus status = TranslateCameraStatus(cameraStatus);

            Light[] lights = this.GetComponentsInChildren<Light>();
            for (int i = 0; i < lights.Length; i++)
            {
                EvilLight evilLight = lights[i].GetComponent<EvilLight>();
                // A light stays enabled only if its EvilLight kind matches the status and it
                // belongs to the camera's terrain.
                lights[i].enabled = (GetLightType(evilLight) == status) && evilLight.Region == targetTerrain;
            }
            SetAmbientLight(GetAmbientLight(status));
        }
    }
}
