/*
 * Gives an entity membership in a raid and places raid members in a formation around the leader.
 * Leader and member queries fall back to the entity alone when it has no raid. The static
 * GetFormationPosition chain turns members' rows and body radii into a leader-relative offset.
 * SortIntoFormation applies those offsets to every member and, on a sync server, moves their
 * client objects to match.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Seltalia.Client;
using Seltalia.Shared;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Seltalia.Server
{
	[Hidden]
	public class RaidMember : IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
	{
		public Entity Entity
		{
			get;
			private set;
		}

		[NonSerialized]
		internal Raid raid;
		public Raid Raid
		{
			get
			{
				return this.raid;
			}
		}

		[Persist]
		[Description("If the unit should ever move in a formation, this is its position.")]
		public FormationPositionEn FormationPosition;


		/// <summary>
		/// Without a raid the member is its own leader, so IsLeader is then true.
		/// </summary>
		public RaidMember Leader
		{
			get
			{
				return this.Raid != null ? this.Raid.Leader : this;
			}
		}

		public bool IsLeader
		{
			get
			{
				return this.Leader == this;
			}
		}


		/// <summary>
		/// The raid's whiteboard lives on the raid entity and is added on first use; without a raid
		/// the Null accessor ignores offers and returns no entries.
		/// </summary>
		public Whiteboard.Accessor WhiteboardRaid
		{
			get
			{
				return this.Raid == null ? Whiteboard.Accessor.Null : new Whiteboard.Accessor(Entity, this.Raid.Entity.CmpOrAdd<Whiteboard>());
			}
		}


		public IEnumerable<RaidMember> Members
		{
			get
			{
				if(this.Raid == null)
				{
					return new RaidMember[] { this };
				}

				return this.Raid.Members;
			}
		}

		public void OnEndCreate(bool isNewCreated)
		{
			if(isNewCreated && this.raid != null)
			{
				raid.AddMember(this);
			}
		}

		public void Dispose()
		{
			if(this.raid.IsValid())
			{
				this.raid.RemoveMember(this);
			}
		}

		[ServerContextMenu]
		private void SortIntoFormation()
		{
			PosHead leaderPos = Leader.Entity.Location.location;

			foreach(var member in Members)
			{
				// Each member's offset is combined with the leader's location and heading; the
				// leader's own offset is zero, so it keeps its place.
				PosHead newPos = new PosHead(leaderPos * member.GetFormationPosition(), leaderPos.Heading);
				member.Entity.Location.location = newPos;				

				if(Utils.IsSyncServer && NOMClient.Instance != null)
				{
					GameObject clientGo = NOMClient.Instance.GetClientGameObject(member.Entity.Id);
					if(clientGo)
					{
						Transform trans = clientGo.transform;
						trans.position = newPos.Position.ToVector3Ground();
						trans.rotation = newPos.Heading.ToQuaternion();
					}
				}
			}
		}

		public Pos GetFormationPosition()
		{
			if(this.Raid == null) return Pos.Zero;
			return GetFormationPosition(this.Entity, this.Leader, this.Members);
		}

		/// <summary>
		/// Highest LeaderPriority wins, with members lacking FightActivity counting as 0; an empty
		/// sequence yields null.
		/// </summary>
		public static RaidMember GetLeader(IEnumerable<RaidMember> members)
		{
			RaidMember leader = null;
			int bestPriority = int.MinValue;
			foreach(var member in members)
			{
				int priority = 0;
				FightActivity fightActivity = member.Entity.Cmp<FightActivity>();
				if(fightActivity != null)
				{
					priority = fightActivity.LeaderPriority;
				}

				if(priority > bestPriority ||
					(priority == bestPriority && member.Entity.Id < leader.Entity.Id))//Make sure the leader is always the same when multiple members have the same priority
				{
					bestPriority = priority;
					leader = member;
				}
			}

			return leader;
		}

		public static Pos GetFormationPosition(Entity entity, RaidMember leader, IEnumerable<RaidMember> members)
		{
			if(!entity.IsValid() || !leader.IsValid() || members == null)
			{
				return Pos.Zero;
			}

			return GetFormationPosition(entity.Id, leader.Entity.Id, members.Select(m => new FormationInfo() { Entity = m.Entity.Id, FormationPosition = m.FormationPosition, Radius = m.Entity.Body == null ? 0 : m.Entity.Body.Radius }));
		}

		public static Pos GetFormationPosition(int entity, int leader, IEnumerable<FormationInfo> members)
		{
			if(leader == entity)
			{
				return Pos.Zero;
			}

			// FormationInfo is a struct, so a missing entity comes back with Entity 0 and is
			// treated as absent.
			FormationInfo self = members.FirstOrDefault(m => m.Entity == entity);
			if(self.Entity == 0)
			{
				return Pos.Zero;
			}

			FormationPositionEn pos = self.FormationPosition;
			FormationPositionEn leaderPos = members.FirstOrDefault(m => m.Entity == leader).FormationPosition;

			// Spacing is at least 2 m, or the largest body radius plus 0.3 m; a radius of 2.5
			// gives 2.8.
			float marginDist = 2f;
			bool hasFront = false;
			bool hasCenter = false;
			foreach(var member in members)
			{
				if(member.FormationPosition == FormationPositionEn.Front)
				{
					hasFront = true;
				}
				if(member.FormationPosition == FormationPositionEn.Center)
				{
					hasCenter = true;
				}
				marginDist = Math.Max(marginDist, member.Radius + 0.3f);
			}

			// index is this member's slot in its row, counted over same-row members listed before
			// it and skipping the leader; in the leader's row counting starts at 2, leaving the
			// centre slot to the leader.
			int index = leaderPos == pos ? 2 : 1;
			foreach(var member in members)
			{
				if(member.Entity == leader)
				{
					continue;
				}
				if(member.Entity == entity)
				{
					//we are in!
					break;
				}

				if(member.FormationPosition == pos)
				{
					index++;
				}
			}

			//Go to sides instead of back if we dont have enough people in our group
			int rowDiff = (int)pos - (int)leaderPos;

			if(!hasCenter && rowDiff > 2) rowDiff--;//only center, not back for others
			if(!hasFront && rowDiff > 1) rowDiff--;//only center, not front for backs

			// Odd slots get positive X and even slots negative X, at index/2 spacings with integer
			// division: slot 1 gives 0, 2 gives -1, 3 gives +1, 4 gives -2. Rows after the
			// leader's get negative Y, so with spacing 2 a Rear member in slot 1 behind a Center
			// leader ends at (0, -2).
			float side = index % 2 != 0 ? 1 : -1;
			float f = index / 2 * side;
			return new Pos(f * marginDist, -rowDiff * marginDist);
		}



		public struct FormationInfo
		{
			public FormationPositionEn FormationPosition;
			public int Entity;
			public float Radius;
		}

		public float RaidMinSpeed
		{
			get
			{
				return this.Members.Min(m => m.Entity.Cmp<Mover>().MaxSpeed);
			}
		}

		public enum FormationPositionEn
		{
			Front,
			Center,
			Rear,
		}
	}
}
