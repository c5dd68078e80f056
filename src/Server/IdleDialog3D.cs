/*
 * Plays random ambient voice lines on a unit at random intervals. The first line is scheduled 5 to
 * 7 seconds after creation by default, and each firing reschedules itself by a new random delay
 * plus the length of the line just played. Lines are skipped while the unit is fighting real
 * enemies, and the loop and any playing line are stopped on death or disposal.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class IdleDialog3D : IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
    {
        #region Fields

        [Persist] [NoAllowNull] [Constant] private Loca.Entry[] idleDialogs;

        [Persist]
        [Constant]
        private float idleDialogDelayMin = 5;

        [Persist]
        [Constant]
        private float idleDialogDelayMax = 7;

        [Persist]
        [Constant]
        [Description("Do not play dialog if this units Combat.HasEnemies")]
        private bool dontPlayWhenFighting = true;

        [Persist]
        [Constant]
        [Description("Still play if this units Combat.HasEnimies only contains Invulnerable units...")]
        private bool playIfOnlyInvulnerableEnemies = true;

        /// <summary>
        /// Not persisted, so after a load the next pick starts as if no line had played.
        /// </summary>
        [NoPersist] private int lastDlgIdx = -1;

        #endregion

        #region IComponent Implementations

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            // Nothing is scheduled when the list is empty, so OnPlayIdleDialog never runs on an
            // empty array.
            if (isNewCreated && idleDialogs != null && idleDialogs.Length > 0)
            {
                float nextStart = RandomUtil.NextFloat(idleDialogDelayMin, idleDialogDelayMax);
                AI.Updater.AddTimedEvent(OnPlayIdleDialog, nextStart);

                Combat combat = Entity.Combat;
                if (combat != null)
                {
                    combat.Died.Register0(OnUnitDied);
                }
            }
        }

        #endregion

        #region Public methods

        private void Stop()
        {
            // Removes the pending timer and stops any line still playing on this entity.
            AI.Updater.RemoveEvent(OnPlayIdleDialog);
            RDialogs.Stop3D(Entity);
        }

        public void Dispose()
        {
            Stop();
        }

        #endregion

        #region Event handler

        private void OnUnitDied()
        {
            Stop();
        }

        #endregion

        private bool IsFighting()
        {
            Combat combat = Entity.Combat;
            // When invulnerable enemies are allowed, only a vulnerable enemy counts as fighting.
            if (combat != null && combat.HasEnemies)
            {
                if (!playIfOnlyInvulnerableEnemies)
                {
                    return true;
                }

                foreach (var enemy in combat.Enemies)
                {
                    if(!enemy.Invulnerable)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void OnPlayIdleDialog(float timeLeft, Updater.TimedEvent timedEvent)
        {
            // The interval is reset before the fighting check, so a skipped line is simply tried
            // again after a fresh delay.
            timedEvent.Interval = RandomUtil.NextFloat(idleDialogDelayMin, idleDialogDelayMax);

            if(dontPlayWhenFighting && IsFighting())
            {
                return;
            }

            // The pick starts one past the previous index and adds a random offset, wrapping with
            // the modulo. With 3 lines, a previous index of 2 and an offset of 0, it picks
            // (2+1+0)%3 = 0. On the first call the previous index is -1, so the pick is just the
            // offset.
            int idlDialIdx = (lastDlgIdx + 1 + RandomUtil.Next(idleDialogs.Length - 1))%idleDialogs.Length;
            lastDlgIdx = idlDialIdx;
            RDialogs.Play3D(Entity, idleDialogs[idlDialIdx]);
            // Adding the line's length keeps the next line from starting before this one finishes.
            timedEvent.Interval += DialogsShared.GetDialogLength(idleDialogs[idlDialIdx]);
        }
    }
}
