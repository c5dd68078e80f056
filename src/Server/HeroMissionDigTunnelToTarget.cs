/*
 * Configures a hero mission whose brain digs toward a target. The constructor names the brain
 * type. On first creation, OnEndCreate picks one of the configured routes at random and, when no
 * custom target is set, aims at the enemy player's dungeon heart attack spot.
 */
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using System.Runtime.CompilerServices;

namespace Seltalia.Server
{
	public class HeroMissionDigTunnelToTarget : HeroMission
	{
		public HeroMissionDigTunnelToTarget():base()
		{
			this.BrainActivityType = typeof(HeroMissionDigTunnelToTargetBrain);
		}

		[Persist]
		[Description("Time in seconds between each tile digged.")]
		public float WaitTimeBetweenDig = 20;
		
		[Persist]public TileArea[] AllRoutes;

		[Hidden]
		[Persist]
		public TileArea Route;

		[Description("Used to test for reachability. If left 0,0 use the DungeonHeart of the enemy player as target")]
		[Persist]
		public Pos CustomTargetPosition;

		[Hidden]
		[Persist]
		public float WaitUntilForDigging;

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
	
			if(isNewCreated)
			{
				if(this.AllRoutes != null && this.AllRoutes.Length > 0)
				{
					this.Route = RandomUtil.RandomItem(this.AllRoutes);
				}

				// Pos.Zero serves as "unset" here; if the enemy has no dungeon heart, the target
				// stays at zero.
				if(this.CustomTargetPosition == Pos.Zero)
				{
					DungeonHeart enemyHeart = Seltalia.Server.DungeonHeart.GetInstance(this.EnemyPlayer);
					if(enemyHeart != null)
					{
						this.CustomTargetPosition = enemyHeart.AttackSpot;
					}
				}
			}
		}

	}
}
