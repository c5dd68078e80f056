/*
 * Targets a random point in an arc-slice area around a center. The center is fixed at creation,
 * refreshed from the master on each selection, or set by hand. When walkability is required, the
 * point comes from ServerUtils.GetFreeSpot; otherwise a random point in the area is composed with
 * the center.
 */
using System;
using Seltalia.Server.Scripting;
using Seltalia.Shared;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Seltalia.Server
{
    public class SkillAiTargetSelectionRandomPositionAround : SkillAiTargetSelectionBase, IComponentCreationCallback
    {
        public enum AroundEn
        {
            MasterAtStartOfGame,
            MasterAtStartOfSkill,
            SpecificLocation
        }

        [Persist]
        private AroundEn aroundPosition;

        [Persist]
        [HiddenUnless("AroundPosition", "SpecificLocation")]
        private PosHead specificLocation;

        [Persist]
        private ArcSlice area = ArcSlice.FromCircle(5);

        [Persist]
        private bool mustBeWalkable = true;

        public void OnEndCreate(bool isNewCreated)
        {
            // Only a newly created component captures the master's location; otherwise the
            // persisted specificLocation is left as is.
            if (isNewCreated)
            {
                if (aroundPosition == AroundEn.MasterAtStartOfGame)
                {
                    specificLocation = Skill.Master.Location.location;
                }
            }
        }

        public override Skill.SkillData FindBestData(Combat combatTarget)
        {
            // This mode overwrites the stored center on every call.
            if (aroundPosition == AroundEn.MasterAtStartOfSkill)
                specificLocation = Skill.Master.Location.location;

            Pos point;
            if (mustBeWalkable)
                point = ServerUtils.GetFreeSpot(area, Skill.Master.Owner, specificLocation);
            else
                point = specificLocation * area.GetRandomPoint();

            return Skill.SkillData.FromPosition(point);
        }
    }
}
