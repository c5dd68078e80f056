/*
 * Serializable, persisted description of one mission goal: localized title and description, owning
 * player, progress counters, end time and lifecycle state. Two goals count as equal when their
 * titles are equal, whatever their state or progress.
 */
using System;
using UnityEngine;
using static Seltalia.Shared.Loca;

namespace Seltalia.Shared
{
    [Serializable]
    public class MissionGoal
    {
        [Persist] public Entry topGoal;
        [Persist] public EntryP<Loca.MissionGoal> title;
        [Persist] public EntryP<Loca.MissionGoal> description;
        [Persist] public State state;
        [Persist] public GoalType type;
        [Persist] public OwnerEn player;
        [Persist, HiddenUnless("Type", "Collect")] public int achieved;
        [Persist, HiddenIf("Type", "Default")] public int required;
        [Hidden, Persist] public float endTime;

        public enum GoalType : byte
        {
            Default,
            Countdown,
            Collect,
            Sectors,
        }

        public enum State : byte
        {
            Hidden,
            Active,
            Completed,
            Failed,
        }

        public override bool Equals(object obj)
        {
            MissionGoal other = obj as MissionGoal;
            // An argument that is not a MissionGoal, including null, falls back to object
            // reference equality, which returns false for it.
            if (other == null)
            {
                return base.Equals(obj);
            }

            return this.title.Equals(other.title);
        }

        public override int GetHashCode()
        {
            // The hash uses only the title, matching Equals, so in sets and dictionaries two goals
            // with the same title are treated as the same key.
            return this.title.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("MissionGoal (id: '{0}', type: '{1}', state: '{2},)", title.id, type, state);    
        } 
    }
}
