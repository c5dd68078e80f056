/*
 * A component gives the area covered by a physics sensor one uniform cost, taken from
 * CostFieldCheap's cost table, so it can sit inside a shared cost field. OnEndCreate resolves the
 * sensor and cost, then adds the obstacle to the field that matches its locked state.
 * SetLockedState and Dispose later move it between fields. If turnIntoWallWhenDied is set, the
 * entity's death turns the obstacle into a wall and raises Dirty over its bounds.
 */
namespace Seltalia.Server
{
	using Seltalia.Shared;
	using SeltaliaAsync.Evil;

	using System;
	using System.Collections.Generic;

	public class CostFieldObstacle : IDisposable, IComponent, IComponentCreationCallback, ICostField, ICostFieldChangeable, ICostFieldLockedChangeable, IValidatableObject, IDebugInfo
	{
		[Persist, AllowNull, Hidden] PhxSensor blocking;
		[Persist] private CostFieldCheap.CostEn cost;
		[Persist, Constant, HiddenIf( "Cost", "Wall" )] private bool turnIntoWallWhenDied;
		[Persist] private bool blockSight = true;
		[Persist, Hidden] private Seltalia.Shared.LockedEn lockedRegister;

		public Entity Entity { get; private set; }

		// fields which are not serialized
		[NonSerialized] int realCost = -1;

		public TileBounds Bounds
		{
			get
			{
				if ( blocking == null ) {
					return TileBounds.Zero;
				}
				var bounds = blocking.Bounds;
				// Bounds snap outward to whole tiles: a sensor spanning 2.5 to 4.2 tiles in X
				// gives start 2 and end 5, so a size of 3.
				Tile start = new Tile( MathEx.FloorToInt( bounds.Min.X / Tile.SIZE ), MathEx.FloorToInt( bounds.Min.Z / Tile.SIZE ) );
				Tile end = new Tile( MathEx.CeilToInt( bounds.Max.X / Tile.SIZE ), MathEx.CeilToInt( bounds.Max.Z / Tile.SIZE ) );
				return new TileBounds( start, end - start );
			}
		}

		public int GetCost( NavCell cell )
		{
			// Each cell is tested by its world center, computed from the bounds start; cells the
			// sensor doesn't contain cost 0.
			if ( blocking.Contains( cell.GetCenter( Bounds.Start ), 0.375f ) ) {
				return realCost;
			}

			return 0;
		}

		public bool IsOpaque( NavCell cell )
		{
			// Opacity ignores the cell, so it applies across the whole bounds rather than only
			// where the sensor covers.
			return blockSight;
		}

		public byte GetHeight( NavCell cell )
		{
			return 0;
		}

		public int _Debug_GetMemoryUsage()
		{
			return 0;
		}

		public float _Debug_GetCreationTime()
		{
			return 0;
		}

		public void CheckInit()
		{
			// Until this runs, realCost holds -1, which IsWall reads as a wall, so it has to run
			// before cost queries; OnEndCreate calls it first.
			realCost = CostFieldCheap.CostValues[( byte ) cost];
		}

		public void OnEndCreate( bool isNewCreated )
		{
			CheckInit();
			if ( isNewCreated ) {
				// A new obstacle with no stored sensor borrows the entity's stimulus sensor; a
				// stored sensor is instead parented here, given the entity's location and enabled.
				if ( blocking == null ) {
					var stim = Entity.Cmp<PhxStimulus>();
					if ( stim != null ) {
						this.blocking = stim.Sensor;
					}
				}
				else {
					blocking.SetParent( this );
					blocking.SetLocationComponent( Entity.Location );
					blocking.SetEnabled();
				}
				// The second argument to Add tells whether this obstacle is a wall, so whether adding
				// it changes walkability.
				if ( this.lockedRegister != LockedEn.Unlocked ) {
					var cf = Entity.GetCostField( this.lockedRegister );
					if ( cf != null ) {
						// add costfield to new state
						cf.Add( this, cost == CostFieldCheap.CostEn.Wall );
					}
				}
				// Only a non-wall obstacle with the flag set listens for death, since a wall has
				// nothing to turn into.
				if ( cost != CostFieldCheap.CostEn.Wall && turnIntoWallWhenDied && Entity.Combat != null ) {
					Entity.Combat.Died.Register0( TurnIntoWall );
				}
			}
		}

		private void TurnIntoWall()
		{
			this.cost = CostFieldCheap.CostEn.Wall;
			this.realCost = CostFieldCheap.CostValues[( byte ) cost];
			// Raised over the full bounds because every covered cell now reports the wall cost.
			Dirty.Raise( Bounds, this );
		}

		public void Dispose()
		{
			SetLockedState( Seltalia.Shared.LockedEn.Unlocked );
		}

		public void SetLockedState( Seltalia.Shared.LockedEn state )
		{
			// Before initialization only the state is stored; OnEndCreate registers with it later.
			if ( !Entity.IsInitialized( this ) ) {
				this.lockedRegister = state;
				return;
			}

			if ( state == lockedRegister ) {
				return;
			}

			// remove costfield from old state
			var oldcf = Entity.GetCostField( this.lockedRegister );
			if ( oldcf != null ) {
				// Removal uses the current wall flag, so an obstacle that turned into a wall since it
				// was added changes walkability as it goes.
				oldcf.Remove( this, cost == CostFieldCheap.CostEn.Wall );
			}
			// update state
			this.lockedRegister = state;

			// add costfield to new state
			var cf = Entity.GetCostField( this.lockedRegister );
			if ( cf != null ) {
				cf.Add( this, cost == CostFieldCheap.CostEn.Wall );
			}
		}

		public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> Dirty {
			// A fresh registrar is built on every access, tied to this instance and the event's
			// name.
			get { return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>( this, "Dirty" ); }
		}

		public EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField> DirtyNoWalkable {
			get { return new EventRegistrar<ChangeableCostFieldDirtyFn, TileBounds, ICostField>( this, "DirtyNoWalkable" ); }
		}
	}
}
