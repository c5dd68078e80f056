/*
 * Moves a trap entity straight along its heading each tick, carrying stunned units with it. It
 * explodes when it reaches costly terrain or a blocking entity, or when an EvilHandInteractable
 * click arrives. Added units are stunned and slowed a hundredfold, and they are restored on
 * removal or when the activity pops. Exploding runs the Explode child skill, destroys the Skill
 * child and schedules removal after despawnTimeAfterCollision; from then on Perform only returns
 * BrainDead.
 */
#define DEBUG

using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class TrapIndyBrain : Activity, IActivityPerform, IActivityPriorized, IBrainStartActivity
    {
        public int ActivityPriority
        {
            get { return 10; }
        }

        [SynchAttribute] private bool moving = false;
        [SynchAttribute] private bool collide = false;

        private float speed;
        [SynchAttribute] private Pos todoRemoveMeCurrentServerPos;

        [Persist] private float despawnTimeAfterCollision = 11;
        [Persist] private bool clampHeadingToNinetyDegree = true;

        [Persist, Synch, Hidden] private List<Entity> unitsInside = new List<Entity>();

        public void AddUnitsInside(Entity e)
        {
            unitsInside.Add(e);
            e.Combat.Stunned.Increment(this);

            // Divided by 100 here and multiplied back on removal; the two must stay paired or the
            // unit keeps a wrong animation speed.
            e.ServerAnimation.GlobalAnimationSpeed /= 100f;
            Dirty_TrapIndyBrain.UnitsInside(this, unitsInside);
        }

        public void RemoveUnitsInside(Entity e)
        {
            // Unknown entities return early, so stun and speed are undone only for entities that
            // were added.
            if (!unitsInside.Remove(e))
                return;

            e.Combat.Stunned.Decrement(this);

            e.ServerAnimation.GlobalAnimationSpeed *= 100f;

            // Released units land on the trap's position with a random heading.
            e.Location.location = new PosHead(Entity.Location.Position, RandomUtil.Heading());
            Dirty_TrapIndyBrain.UnitsInside(this, unitsInside);
        }

        void ClearUnitsInside()
        {
            foreach (Entity e in unitsInside)
            {
                e.Combat.Stunned.Decrement(this);
                e.ServerAnimation.GlobalAnimationSpeed *= 100f;
            }

            unitsInside.Clear();
            Dirty_TrapIndyBrain.UnitsInside(this, unitsInside);
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            float heading = Entity.Location.Heading.Angle;

            // Rounds to the nearest multiple of 90 through integer division. For example, 100
            // gives 145, then 1, then 90, and 30 gives 0.
            if (clampHeadingToNinetyDegree)
                Entity.Location.Heading = new Heading((float)((int)(heading + 45) / 90 * 90));

            speed = Mover.MaxSpeed;

            EvilHandInteractable cmp = Entity.Cmp<EvilHandInteractable>();
            if (cmp != null)
                cmp.OnClicked.Register0(Explode);
        }

        public override void OnPush()
        {
            base.OnPush();
            ServerUtils.Set(this, 37229, ref moving, true);
        }

        public BrainInstruction Perform()
        {
            if (collide)
                return BrainDead();

            Location myTile = Entity.Location;
            // Forward vector rotated by the heading; the probe point lies 0.75 ahead of the trap.
            Pos dir = MathEx.Rotate(new Pos(0, 1), myTile.Heading);

            Pos pos = myTile.Position + dir * 0.75f;

            ICostField grid = ServerUtils.GetCostField(Entity);

            float cost = grid == null ? -1 : grid.GetCost(pos.ToNavCell(grid.Bounds.Start));
            // A missing cost field yields -1, so it explodes the trap just as any cost above 2000
            // does.
            if (cost < 0 || cost > 2000f)
            {
                Explode();
                return BrainDead();
            }


            foreach (BlockIndyBrain ci in World.CmpList<BlockIndyBrain>(Entity.Owner))
            {
                if (ci.Entity == Entity)
                    continue;

                // Radius zero tests the probe tile, a positive radius tests distance to the trap,
                // and a negative one is ignored.
                if (ci.Radius == 0)
                {
                    if (ci.Entity.Location.Tile != pos.ToTile())
                        continue;
                }
                else
                {
                    if (ci.Radius <= 0)
                        continue;

                    if (!ci.Entity.Location.Position.InRange(Entity.Location.Position, ci.Radius))
                        continue;
                }

                SummonedMonster summons = Entity.Cmp<SummonedMonster>();
                // Only a summoned trap explodes here, and not on its own master; a trap without
                // SummonedMonster drives on.
                if (summons != null && summons.Master != ci.Entity)
                {
                    Explode();
                    return BrainDead();
                }
            }

            myTile.SetPositionEx(myTile.Position + dir * speed * AI.DeltaTime, false, false); // ignore collision
            ServerUtils.Set(this, 10809, ref todoRemoveMeCurrentServerPos, myTile.Position);

            foreach (Entity e in unitsInside)
            {
                // Carried units are set to the trap's full location each tick, with collision
                // ignored.
                e.Location.SetLocationEx(myTile.location, false, false); // ignore collision
            }

            return Wait();
        }

        public override void OnPop()
        {
            base.OnPop();
            ServerUtils.Set(this, 37229, ref moving, false);

            // Each carried unit is synced to clients before the list is cleared and its stun and
            // speed are restored.
            foreach (Entity e in unitsInside)
            {
                e.Location.SynchToClient();
            }
            ClearUnitsInside();
        }

        void Explode()
        {
            if (collide)
                return;

            ServerUtils.Set(this, 43775, ref collide, true);
            ServerUtils.Set(this, 37229, ref moving, false);

            AI.Updater.AddTimedEvent(Suicide, despawnTimeAfterCollision, null);

            Skill expl = Entity.Child<Skill>("Explode");
            if (expl != null)
            {
                expl.Execute(Entity, new Pos());
            }

            Skill skill = Entity.Child<Skill>("Skill");
            if (skill != null)
            {
                World.Destroy(skill);
            }
        }

        void Suicide()
        {
            World.Destroy(this);
        }
    }
}
