/*
 * On each spawn, picks one mission template from a weighted list and passes it, with the units,
 * the raid and the spawner's enemy player, to UnitSpawnerGiveSpecificMission.SetMission. An empty
 * list skips the mission entirely.
 */
using System;
using Seltalia.Shared;
using System.Collections.Generic;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(UnitSpawner))]
	public class UnitSpawnerGiveRandomMission : IComponent, IUnitSpawnerModifier
	{
		public Entity Entity { get; private set; }

		[NonSerialized]
		private ProbabilityRandomizer<EntityTemplate> probabilities;

		[Persist]
		[LabelFrom(Function="GetMissionLabel")]
		[Description("Available missions")]
		private List<PossibleMission> missions = new List<PossibleMission>();

		public struct PossibleMission
		{
			[Persist]
			public int Probability;
			[EvilRequireComponent(typeof(HeroMission))]
			[Persist]
			[NoAllowAbstract]
			[AllowInplace]
			public EntityTemplate Mission;
		}

		private static string GetMissionLabel(IPropertyAccess o)
		{
			// Editor label such as "3: " followed by the mission text, for an entry with
			// Probability 3.
			return o.GetValue<int>("Probability") + ": " + o.GetValue<string>("Mission");
		}

		public void OnSpawn(List<Entity> units, Entity raid)
		{
			if (missions.Count == 0)
				return;

			// The randomizer is built from missions only on the first spawn. It is not serialized,
			// so it is rebuilt after loading, but edits to missions after that first spawn are not
			// seen by this instance.
			if (probabilities == null)
			{
				probabilities = new ProbabilityRandomizer<EntityTemplate>();
				foreach (var mission in missions)
				{
					probabilities.Add(mission.Probability, mission.Mission);
				}

			}

			EntityTemplate raidTemplate = probabilities.Next();

			OwnerEn enemyPlayer = Entity.Cmp<UnitSpawner>().EnemyPlayer;
			UnitSpawnerGiveSpecificMission.SetMission(units, raid, raidTemplate, enemyPlayer);
		}
	}
}
