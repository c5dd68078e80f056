using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
/// <summary>
/// Moves the entity on the server, either along NavAgent paths or by slap, knockback and push
/// velocities. Movement flags and positions are synched so clients can play animations.
/// </summary>
[EvilRequireComponent(typeof(Mover))]
[EvilRequireComponent(typeof(Location))]
public class ServerNavAgent : IComponent, IComponentCreationCallback, IComponentUpdate, IValidatableObject, IDisposable, IUpdate
{
    [NonSerialized]
    private Mover mover;

    [NonSerialized, ShowInInspector]
    private NavAgent agent;

    [NonSerialized]     // false, until we figure out that in the meantime no new move command was issued
    private bool newMoveCommandDuringAgentHandle;


    #region Security / server state

    // these values are synched to the client to play animations    
    [Hidden, Synch, Persist]
    private MovementTypesEn movement;
    public MovementTypesEn Movement
    {
        get { return movement; }
        private set
        {
            this.Set(56440, ref movement, value);
            // While the Move flag is set, the body may pass through enemies.
            if (body != null)
                body.UpdatePassThroughEnemyBecauseAiMovement((Movement & MovementTypesEn.Normal) != 0);
        }
    }

    [Hidden, Synch, Persist]
    private Pos serverPosition;
    private Pos ServerPosition
    {
        get { return serverPosition; }
        set { this.Set(23190, ref serverPosition, value); }
    }

    /// <summary>
    /// Set this only for initial moves, to speed up the lerp. ignores collision.
    /// </summary>
    public void SetServerPositionForFastLerp(Pos p)
    {
        ServerPosition = p;
        Entity.Location.SetPositionEx(p, raiseOnTeleport: false);
    }

    [NonSerialized]
    private FarseerBody body;

    [Hidden, Synch, Persist]
    private Pos slapOrKnockbackVelocity;
    private Pos SlapOrKnockbackVelocity
    {
        get { return slapOrKnockbackVelocity; }
        set { this.Set(10692, ref slapOrKnockbackVelocity, value); }
    }

    public Entity Entity { get; private set; }
    #endregion

    public NavAgent Agent { get { return agent; } }

    public void OnEndCreate(bool isNewCreated)
    {
        agent = new NavAgent();

        mover = Entity.Cmp<Mover>();
        body = Entity.Body;
        if (body != null)
            agent.Radius = body.Radius;
        agent.Entity = Entity;
        if (isNewCreated)
        {
            mover.OnMaxSpeedChanged.Register0(OnMaxSpeedChanged);
            Entity.Location.OnTeleport.Register0(OnTeleport);
        }

        // Runs on every creation, so the agent speed matches the mover even when the entity is
        // loaded rather than new.
        OnMaxSpeedChanged();
        // copy the current location into serverPosition; we don't want the entity to start at Pos.Zero and then move
        OnTeleport();

        // if this was a save/resumed server entity: reissue move commands
        if ((Movement & MovementTypesEn.Normal) != 0)
        {
            Logging.Assert(!isNewCreated);
            // The persisted save fields choose which command to reissue. A direct-line move is
            // checked first, then a multi-point path, then a single target.
            if (saveDirectLine)
                agent.MoveDirectLine(savePos, saveStoppingDistance, saveOnTargetReached);
            else if (saveMultiPos != null)
                agent.Move(saveMultiPos, saveCostField, saveOnTargetReached);
            else
                agent.Move(savePos, saveCostField, saveStoppingDistance, saveOnTargetReached, saveFormation);
        }
    }

    private void OnTeleport()
    {
        ServerPosition = Entity.Location.Position;
    }

    private void OnMaxSpeedChanged()
    {
        agent.MaxSpeed = mover.MaxSpeed;
    }

    public void Dispose()
    {
        agent.OnDestroy();
    }

    public void StopMoving()
    {
        agent.Stop();
    }

    public void Update()
    {
        if ((Movement & MovementTypesEn.Normal) != 0)
            HandleMove();
        else // handle knockback
            HandlePush();

        // Zeroing the velocity after the move or push step leaves an externally controlled body
        // standing still.
        if ((Movement & MovementTypesEn.External) > 0 && body != null)
            body.SetVelocity(Pos.Zero, false, false);

        // Runs every update in both branches, so slap and knockback velocities decay even while
        // moving.
        ReduceSlapOrKnockbackVelocity();
    }

    private void HandlePush()
    {
        // Under external control the Push flag is dropped and the body is not touched.
        if ((Movement & MovementTypesEn.External) > 0)
        {
            Movement &= ~MovementTypesEn.Pushed;
            return;
        }
        if (body != null && body.Disabled)
            return;

        var entPosition = Entity.Location.Position;

        if (SlapOrKnockbackVelocity != Pos.Zero && body != null)
        {
            // A slap or knockback moves the body without turning it.
            body.SetVelocity(SlapOrKnockbackVelocity, true, false);
        }
        else if (body != null)
            body.SetVelocity(Pos.Zero, false, false);

        // Moving more than 0.1 since the last update counts as being pushed.
        if (!ServerPosition.AlmostEquals(entPosition, 0.1f))
        {
            Movement |= MovementTypesEn.Pushed;
            ServerPosition = entPosition;     // SHOULD ANOTHER BODY BLOCK US, THIS IS THE POSITION ON THE CLIENTS
            Entity.Location.SetPositionEx(ServerPosition, raiseOnTeleport: false);
        }
        else    // we are not pushing, because we hit something, or came to a standstill
        {
            Movement &= ~MovementTypesEn.Pushed;
            ServerPosition = entPosition;     // current position
        }
    }

    private void HandleMove()
    {
        if ((Movement & MovementTypesEn.External) > 0)
            return;
        
        var entPosition = Entity.Location.Position;
        Pos velocity = Pos.Zero;
        if (!PauseMovement)
        {
            bool finished, unused;
            // Cleared before Advance. A Move call from an onTargetReached callback inside Advance
            // sets it again.
            newMoveCommandDuringAgentHandle = false;
            velocity = agent.Advance(AI.DeltaTime, entPosition, out finished, out unused);

            // re-evaluate the current move command; if it hasn't been resolved immediately in the move commands
            if (newMoveCommandDuringAgentHandle)
                velocity = agent.Advance(AI.DeltaTime, entPosition, out finished, out unused);

            if (!newMoveCommandDuringAgentHandle)   // then the Movement.Move-flag is still set, set by Move in a callback, but not unset, until we know
            {
                // The Move flag is only cleared when the finished command was not replaced by a
                // new one.
                if (finished)
                    Movement &= ~MovementTypesEn.Normal;       // next move may be next frame
            }
        }

        // set velocity
        if (body != null)
            body.SetVelocity(velocity + SlapOrKnockbackVelocity, true, false);

        // this happens only after the body.SetVelocity
        ServerPosition = entPosition + (velocity + SlapOrKnockbackVelocity) * AI.DeltaTime;

        // without a body, we need to set the position ourselves
        if (body == null || body.Disabled)
        {
            if (velocity.AlmostEquals(Pos.Zero, 0.0001f))
                Entity.Location.SetPositionEx(ServerPosition, raiseOnTeleport: false);
            else
                Entity.Location.SetLocationEx(new PosHead(ServerPosition, velocity.ToHeading()), raiseOnTeleport: false);
        }
    }    

    private void ReduceSlapOrKnockbackVelocity()
    {
        // Each update halves the velocity until it is no longer above DeltaTime, then sets it to
        // zero. With a slap of 3 and a DeltaTime of 0.05, it halves six times to about 0.047 and
        // is zeroed on the seventh update.
        if (SlapOrKnockbackVelocity != Pos.Zero)
        {
            var length = SlapOrKnockbackVelocity.Length;
            if (length > AI.DeltaTime)
                SlapOrKnockbackVelocity = SlapOrKnockbackVelocity.GetWithLengthOrZero(length / 2);
            else
            {
                // set the final character direction (but only if we were not knocked back)
                if ((Movement & MovementTypesEn.Knocked) == 0)
                    RClientNavAgent.SetArrivalHeading(this, (-SlapOrKnockbackVelocity).ToHeading());

                SlapOrKnockbackVelocity = Pos.Zero;
                Movement &= ~(MovementTypesEn.Knocked | MovementTypesEn.Slapped);
            }
        }
    }

    /// <summary>
    /// Pairs with the Increment in Knockback. Every knockback adds one stun and schedules exactly
    /// one removal.
    /// </summary>
    private void Unstun(float timeLeft, Updater.TimedEvent timedEvent)
    {
        Entity.Combat.Stunned.Decrement(this);
    }

    public void Move(Pos pos, ICostField costField, float stoppingDistance, Action<bool> onTargetReached, Pos formationOffset, float formationSlowdown = 1)
    {
        // validate formationSlowdown
        if (formationSlowdown <= 0 || formationSlowdown > 1 || float.IsNaN(formationSlowdown) || float.IsInfinity(formationSlowdown))
            formationSlowdown = 1;

        // A zero offset means the unit moves without a formation.
        var fs = formationOffset == Pos.Zero ? NavAgent.NoFormation : new NavAgent.AABBFormationSpec
        {
            FormationPosition = formationOffset,
            FormationSlowdown = formationSlowdown
        };

        Move(pos, costField, stoppingDistance, onTargetReached, fs);
    }

    public void MoveTurn(PosHead location, ICostField costField, float stoppingDistance, Action<bool> onTargetReached, Pos formationOffset, float formationSlowdown = 1)
    {
        Move(location.Position, costField, stoppingDistance, new SetLocationAfterMove { serverNavAgent = this, location = location, onTargetReached = onTargetReached }.Proxy, formationOffset);
    }

    /// <summary>
    /// Wraps the caller's callback. Only on success does it apply the target heading, then it
    /// always forwards the result.
    /// </summary>
    class SetLocationAfterMove
    {
        public Action<bool> onTargetReached;
        public PosHead location;
        public ServerNavAgent serverNavAgent;

        public void Proxy(bool s)
        {
            if (s)
            {
                RClientNavAgent.SetArrivalHeading(serverNavAgent, location.Heading);
                var loc = serverNavAgent.Entity.Location;
                loc.SetLocationEx(new PosHead(loc.Position, location.Heading), raiseOnTeleport: false);
            }
            if (onTargetReached != null)
                onTargetReached(s);
        }
    }

    public void Move(List<Pos> pos, ICostField costField, Action<bool> onTargetReached)
    {
        // Tells HandleMove that a command was issued during Advance, so the Move flag stays set.
        newMoveCommandDuringAgentHandle = true;

        saveDirectLine = false;
        // A non-null saveMultiPos takes precedence over savePos when the command is reissued after
        // loading.
        saveMultiPos = pos;
        saveCostField = costField;
        saveStoppingDistance = 0;
        saveOnTargetReached = onTargetReached;
        saveFormation = null;

        agent.Move(pos, costField, onTargetReached);
        Movement |= MovementTypesEn.Normal;
    }

    public void Move(Pos pos, ICostField costField, float stoppingDistance, Action<bool> onTargetReached, NavAgent.IFormationSpec formation)
    {
        newMoveCommandDuringAgentHandle = true;

        saveDirectLine = false;
        saveMultiPos = null;
        savePos = pos;
        saveCostField = costField;
        saveStoppingDistance = stoppingDistance;
        saveOnTargetReached = onTargetReached;
        saveFormation = formation;

        agent.Move(pos, costField, stoppingDistance, onTargetReached, formation);
        Movement |= MovementTypesEn.Normal;
    }

    public void MoveDirectLine(Pos pos, float stoppingDistance, Action<bool> onTargetReached)
    {
        newMoveCommandDuringAgentHandle = true;

        // Cost field and formation are not stored because the direct-line resume ignores them.
        saveDirectLine = true;
        saveMultiPos = null;
        savePos = pos;
        saveStoppingDistance = stoppingDistance;
        saveOnTargetReached = onTargetReached;

        agent.MoveDirectLine(pos, stoppingDistance, onTargetReached);
        Movement |= MovementTypesEn.Normal;
    }

    /// <summary>
    /// Persisted copies of the last move command, so OnEndCreate can reissue it after a save is
    /// resumed.
    /// </summary>
    [Hidden, Persist] private bool saveDirectLine;
    [Hidden, Persist] private Pos savePos;
    [Persist, Hidden] private ICostField saveCostField;
    [Hidden, Persist] private List<Pos> saveMultiPos;
    [Hidden, Persist] private float saveStoppingDistance;
    [Hidden, Persist] private Action<bool> saveOnTargetReached;
    [Hidden, Persist] private NavAgent.IFormationSpec saveFormation;


    public static void KnockOutOfTile(Tile tile)
    {
        var tf = tile.GetTileField();
        foreach (var agent in World.CmpList<ServerNavAgent>())
            if (agent.Entity.Location.Tile == tile)
                KnockOutOfTile(agent, tile, tf);
    }

    static void KnockOutOfTile(ServerNavAgent agent, Tile tile, TileFieldAccess tf)
    {
        var loc = agent.Entity.Location;
        // if a unit is located on a filled tile (e.g. filled while a monster was dragged there) and the movement 
        // tries to push them out, they stay in the solid rock forever
        // force move them to a neighbour tile; in rare cases even those neighbour tiles may be filled
        var closest = tile.FourNeighbours(tf).Where(t => tf.IsDigged(t)).MinItem(t => t.Center.DistanceSq(loc.Position));
        // default(Tile) means no dug neighbour exists, and the unit is left in place.
        if (closest != default(Tile))
        {
            loc.Position = closest.Center;
            agent.Entity.Log("Knocking out of filled tile {0} into {1}", tile, closest);
        }
        else
            agent.Entity.Log("Could not knock out of tile {0}", tile);
    }

    public void Slap(Heading direction)
    {
        // Adds to any remaining slap or knockback velocity rather than replacing it.
        SlapOrKnockbackVelocity += MathEx.Rotate(Pos.Forward, direction) * 3 /*meter*/;
        Movement |= MovementTypesEn.Slapped;
    }

    /// <summary>
    ///     Applies a knockback force on the entity until external forces bring it to a halt.
    /// </summary>
    /// <param name="from">Attacker position. If <see cref="Pos.Zero"/>, random direction. Can be anywhere along the attacker-attackee vector.</param>
    /// <param name="velocity">Knockback velocity</param>
    /// <param name="time">Unstun: how long should the knockback last, in seconds. If the entity does not get stopped by external forces, it may be sent off forever.</param>
    public void Knockback([Optional] Pos from, float velocity = 25, float time = 0)
    {
        if (Entity.Combat == null)
            return;
        if (Entity.Pickup != null && Entity.Pickup.Carried) // silently fail on carried pickups
            return;

        if (velocity == 0f)
            velocity = 0.01f;

        // lower mass is better than high mass
        if (body != null)
            velocity = velocity * 60 / (60 + System.Math.Max(body.Mass - 60, 0) / 5);

        Heading knockDir;
        if (from == Pos.Zero)
            knockDir = RandomUtil.Heading();
        else
        {
            var toMyPos = Entity.Location.Position;
            // Falls back to a random direction when the target sits at the origin or exactly on
            // the attacker.
            knockDir = toMyPos != Pos.Zero && toMyPos != from ? (toMyPos - from).ToHeading() : RandomUtil.Heading();
        }

        // A negative velocity pulls the target toward the attacker.
        if (velocity < 0)
        {
            velocity = -velocity;
            knockDir = knockDir + 180f;
        }

        SlapOrKnockbackVelocity += MathEx.Rotate(Pos.Forward, knockDir) * velocity;
        Movement |= MovementTypesEn.Knocked;

        Entity.Combat.Stunned.Increment(this);
        // The stun ends time + TimeToGetUpAfterKnockback seconds from now, whether or not the body
        // has stopped.
        AI.Updater.AddTimedEvent(Unstun, time + Constants.Instance.TimeToGetUpAfterKnockback);
    }

    public void SetExternalControlled(bool state)
    {
        Movement = state ? Movement | MovementTypesEn.External : Movement & ~MovementTypesEn.External;
    }

    /// <summary>
    /// If this is set to true, servernavagent will not handle moving, but the servernavagent's update loop will continue.
    /// Use this when you want another module, like Jump, to control the entity.
    /// </summary>
    [Hidden][Persist]
    public bool PauseMovement;
}
}
