/*
 * Draws a gaze ray from this object's parent to an entity named in a synchronized stage list. When
 * synchronized data arrives, the first list entry decides the target and the stage. A change in
 * either, or an empty list, tears the ray down, after which a fresh ray prefab for the stage is
 * instantiated. Each update stretches every line renderer of the ray between the two bone
 * positions, and a vanished target cleans everything up.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    class MedusaGazeVisualization : EvilBehaviour, ISynchDataUpdate, IEvilUpdate
    {
        public GameObject[] rayPrefabStages;
        public CommonBonePositionOffset fromPosition;
        public CommonBonePositionOffset toPosition;

        GameObject currentTarget;
        int currentStage;
        GameObject ray;
        LineRenderer[] rayLines;

        [SynchFrom(27286)]
        List<DamageStage> appliedStages = new List<DamageStage>();

		
		void IEvilUpdate.EvilUpdate()
		{
		    if (rayLines == null)
		    {
                return;
		    }

            // A target that cannot be resolved or has been destroyed ends the ray here, including
            // in the update run right after creation.
            if (currentTarget == null)
            {
                this.Clean();
                return;
            }

            // Endpoints are recomputed on every update, so the ray follows both objects as they
            // move.
            var from = fromPosition.GetPosition(this.transform.parent.gameObject);
            var to = toPosition.GetPosition(currentTarget, CommonBones.SkillEffektTarget);

            for (int i = 0; i < rayLines.Length; i++)
            {
                rayLines[i].SetPosition(0, from);
                rayLines[i].SetPosition(1, to);
            }
		}

        public void OnAfterPropertySynch()
        {
            GameObject newTarget = null;
            if (appliedStages.Count > 0)
            {
                newTarget = NOMClient.Instance.GetClientGameObject(appliedStages[0].EntityId);
            }

            if (currentTarget != null)
            {
                if (appliedStages.Count == 0 || newTarget != currentTarget || appliedStages[0].Stage != this.currentStage)
            {
                    this.Clean();
                }
            }

            if (currentTarget == null && appliedStages.Count > 0)
            {
                // The stage is clamped to the prefab range, e.g. stage 5 with three prefabs uses
                // index 2, and a negative stage uses index 0.
                currentStage = Mathf.Clamp(appliedStages[0].Stage, 0, rayPrefabStages.Length - 1);
                this.currentTarget = newTarget;

                if (this.ray != null)
                {
                    // shouldn't occur
                    Destroy(this.ray);
                }
                // Line renderers are collected once per ray, and the immediate update that follows
                // sets their endpoints before the next frame.
                this.ray = Instantiate(rayPrefabStages[currentStage]) as GameObject;
                this.rayLines = this.ray.GetComponentsInChildren<LineRenderer>();
                ((IEvilUpdate)this).EvilUpdate();
            }
        }

        void Clean()
        {
            this.currentTarget = null;
            this.currentStage = 0;
            if (this.ray != null)
            {
                Destroy(this.ray);
            }
            this.ray = null;
            this.rayLines = null;
        }
    }
}
