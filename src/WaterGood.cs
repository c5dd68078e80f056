/*
 * Animates a water material while its object is visible, also in edit mode. BecameVisible caches
 * the renderer's shared material and unregisters updates when the renderer or material is missing.
 * Each culled update reads the wave speed and scales to write wrapped wave offsets, and writes a
 * sine-based height offset. Because the material is shared, every renderer using it sees these
 * values.
 */
using System;
using Seltalia.Client;
using UnityEngine;

[ExecuteInEditMode]
public class WaterGood : EvilBehaviour, IEvilUpdateCulled
{
    private Material material = null;

    void IEvilUpdateCulled.BecameVisible()
    {
        var renderer = GetComponent<Renderer>();
        if(renderer == null)
        {
            UnregisterUpdate();
            return;
        }

        material = renderer.sharedMaterial;
        if(material == null)
        {
            UnregisterUpdate();
            return;
        }
    }

    void IEvilUpdateCulled.BecameInvisible()
    {

    }

    void IEvilUpdateCulled.EvilUpdateCulled()
    {
        var time = Time.timeSinceLevelLoad;

        // control the wave
        var waveSpeed = material.GetVector(MaterialProperties.waveSpeed.nameId);
        var waveScale1 = material.GetFloat(MaterialProperties.waveScale1.nameId);
        var waveScale2 = material.GetFloat(MaterialProperties.waveScale2.nameId);
        // The first scale drives the x and y components, the second drives z and w.
        var waveScale = new Vector4(waveScale1, waveScale1, waveScale2, waveScale2);
        // IEEERemainder keeps each offset within -0.5 to 0.5 however long the level runs; speed 1,
        // scale 1 and time 30 give 1.5, which wraps to -0.5.
        Vector4 waveOffset = new Vector4(
                                (float)Math.IEEERemainder(waveSpeed.x * waveScale.x * time / 20.0f, 1.0),
                                (float)Math.IEEERemainder(waveSpeed.y * waveScale.y * time / 20.0f, 1.0),
                                (float)Math.IEEERemainder(waveSpeed.z * waveScale.z * time / 20.0f, 1.0),
                                (float)Math.IEEERemainder(waveSpeed.w * waveScale.w * time / 20.0f, 1.0));
        material.SetVector(MaterialProperties.waveOffset.nameId, waveOffset);

        // control the vertical oscillation
        var heightOffsetFactor = material.GetFloat(MaterialProperties.waterPlaneOffsetFactor.nameId);
        var heightOffsetSpeed = material.GetFloat(MaterialProperties.waterPlaneOffsetSpeed.nameId);
        // The sine is mapped from -1..1 to 0..1, so the animated height moves between 0 and the
        // offset factor.
        var sineWave = Math.Sin(heightOffsetSpeed * time) / 2.0 + 0.5;
        material.SetFloat(MaterialProperties.waterPlaneHeightOffsetAnimated.nameId, (float)(sineWave * heightOffsetFactor));
    }

    EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
    {
        get { return _Debug_Updater; }
        set { _Debug_Updater = value; }
    }
}
