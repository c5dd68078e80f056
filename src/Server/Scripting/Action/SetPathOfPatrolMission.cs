/*
 * Script action that follows each selection group member through its raid membership to the raid's
 * HeroMissionPatrol component. It hands that component the name of a global List<Entity> variable
 * that holds the new path.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Selection Group")]
    public class SetPathOfPatrolMission : ScriptActionImmediate
    {
        [Persist]
        SelectionGroup targetUnits;
        
        [GlobalScriptVariable(Type=typeof(List<Entity>)), Persist]
        string newPathVariable;

        public override void Perform(ScriptActivity parent)
        {
            foreach (var unit in targetUnits.Members) {
                // Members without a raid, or whose raid has no patrol component, are skipped by
                // this null chain.
                var raidMember = unit == null ? null : unit.Entity.Cmp<RaidMember>();
                var raid = raidMember == null ? null : raidMember.Raid;
                var hero = raid == null ? null : raid.Entity.Cmp<HeroMissionPatrol>();
                if(hero != null) {
                    hero.SetNewPath(newPathVariable);
                }
            }
        }
    }
}
