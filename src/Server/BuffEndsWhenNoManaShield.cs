/*
 * Ends a buff on a target once that target's shield is used up. Apply starts a periodic check with
 * interval 1.4 and the target's Combat as its cookie. Each check zeroes its own interval when the
 * target is invalid, is no longer a buff target, or has lost its shield.
 */
using Seltalia.Server;
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using System.Linq;

namespace Seltalia.Server
{
    public class BuffEndsWhenNoManaShield : Buff.Part
    {
        public Entity Entity { get; private set; }

        public override void Apply(Entity e)
        {
            if (e.Combat == null)
            {
                return;
            }
            AI.Updater.AddPeriodicEvent(CheckShield, 1.4f).Cookie = e.Combat;
        }

        void CheckShield(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
        {
            Combat c= timedEvent.Cookie as Combat;
            if (!c.IsValid())
            {
                timedEvent.Interval = 0.0f;
                return;
            }
            if (!Buff.CurrentTargets.Contains(c.Entity))
            {
                timedEvent.Interval = 0.0f;
                return;
            }
            // A shield of exactly 0 counts as gone. More than one applied buff from this buff's
            // template also counts: a count of 2 means a second copy is on the target.
            bool shieldGone = (c.Shield == 0.0f);
            if (!shieldGone)
            {
                var buffs = c.Entity.Cmp<BuffManager>();
                if (buffs != null)
                {
                    if (buffs.CurrentAppliedBuffs.Count(b => b.IsValid() && b.Entity.TemplateNonScene == Buff.Entity.TemplateNonScene) > 1)
                    {
                        shieldGone = true;
                    }
                }
            }
            if (shieldGone)
            {
                timedEvent.Interval = 0.0f;
                // If this is the last target, the whole buff is destroyed; otherwise only this
                // target is dropped.
                if (Buff.CurrentTargets.Count() == 1)
                {
                    World.Destroy(Buff);
                }
                else
                {
                    Buff.RemoveTarget(c.Entity);
                }
            }
        }

        public override void UnApply(Entity e)
        {
        }
    }
}
