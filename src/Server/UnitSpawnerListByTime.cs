/*
 * Selection that returns the spawn list of the latest timeline point whose Time AI.Time has
 * reached, and nothing before the first point.
 */
using System.Collections.Generic;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class UnitSpawnerListByTime : UnitSpawnerSelection
	{
		public struct PointInTime
		{
			[Persist, Description ( "Time in seconds when this spawn list is active" )]
			public float Time;
			[Persist, LabelFrom ( Constant = "Spawn" ), Description ( "List of templates that get spawned" )]
			public List<EntityTemplate> Spawns;
		}

		[LabelFrom ( Function = "FormatPointInTime" ), Persist, ExpectedSceneChanged]
		private PointInTime[] timeline;

		/// <summary>
		/// Builds the editor label shown for each timeline entry.
		/// </summary>
		static string FormatPointInTime ( IPropertyAccess p )
		{
			return "At second " + p.GetValue<float> ( "Time" );
		}

		protected override List<EntityTemplate> GetSpawnTemplates ()
		{
			// Code assumes timeline is sorted ( and thus starts with lowest time )
			if ( timeline.Length == 0 || AI.Time < timeline[0].Time )
			{
				return new List<EntityTemplate> ();
			}

			// Example: with points at 0, 60 and 120 and AI.Time at 90, i=1 passes, then i=2 finds
			// 90<120, so the point at 60 is used.
			for ( int i = 1 ; i < timeline.Length ; i++ )
			{
				if ( AI.Time < timeline[i].Time )
				{
					return timeline[i - 1].Spawns;
				}
			}

			// Once the last point is reached, its list stays in effect.
			return timeline[timeline.Length - 1].Spawns;
		}
	}
}
