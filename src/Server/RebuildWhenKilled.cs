/*
 * Keeps an entity listed in the static GimmicksToRebuild list while the activity is on the stack,
 * and removes it in OnPop. A Revived event on its Combat stops the activity. Rebuild captures
 * owner, template and location before destroying the entity, then builds a new gimmick from them.
 * The captures must come first because they are read from the entity being destroyed.
 */
using Seltalia.Shared;
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Server
{
    //--------------------------------------------------------------------------
    [EvilRequireComponent(typeof(Brain))]
    public class RebuildWhenKilled : Activity, IActivityPriorized, IBrainDiedActivity
    {
        [Description("After so many seconds, the gimmick is rebuild as hologram")]
        [Persist] private float timeUntilRebuild = 10;

        //----------------------------------------------------------------------
        public static List<Entity> GimmicksToRebuild = new List<Entity>();
        public override void OnPush()
        {
            // Static and shared by all instances; the list entry lives exactly as long as the
            // activity stays pushed.
            GimmicksToRebuild.Add(Entity);
            // Without Combat there is no revive hook, so only other stops pop the activity.
            if (Combat != null)
                Thought.WhenEvent(Combat.Revived).Stop();
        }

        //----------------------------------------------------------------------
        public override void OnPop()
        {
            GimmicksToRebuild.Remove(Entity);
        }

        //----------------------------------------------------------------------
        public int ActivityPriority
        {
            get
            {
                return 0;
            }
        }

        //----------------------------------------------------------------------
        public static bool Rebuild(Entity e)
        {
            var owner = e.Owner;         
            var template = e.TemplateNonScene;
            var pos = e.Location.location;
            World.Destroy(e);
            Gimmick.DoBuildGimmick(owner, template, pos);
            return true;
        }
    }
}
