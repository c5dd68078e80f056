/*
 * Selection that arranges weighted spawn groups into brackets, each keyed by a minimum parameter.
 * The parameter comes from an IUnitSpawnerListParameterSource on the same entity, or is 0 without
 * one. The chosen bracket is the one with the highest Parameter not above that value, and one of
 * its groups is drawn at random by weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class UnitSpawnerListByParameter : UnitSpawnerSelection
	{
		public struct SpawnBracket
		{
			[Persist, Description ( "The minimum parameter value needed to activate this bracket." )]
			public int Parameter;
			[Persist, AllowInplace]
			public List<SpawnGroup> Spawns;

			[NonSerialized, HiddenCompletely]
			public ProbabilityRandomizer<List<EntityTemplate>> probabilities;
		}

		public struct SpawnGroup
		{
			[Persist]
			public int Probability;
			[Persist, NoAllowAbstract, AllowInplace]
			public List<EntityTemplate> Spawns;
		}

		[Persist, Description ( "Available brackets. parameter -> weighted spawn groups -> spawn templates. The bracket with the smallest matching parameter will be used." ), AllowInplace, ExpectedSceneChanged]
		List<SpawnBracket> Brackets = new List<SpawnBracket> ();

		protected override List<EntityTemplate> GetSpawnTemplates ()
		{
			// An empty Brackets list reports a failure and yields no templates.
			if ( Brackets.Count == 0 )
			{
				Fail ( "UnitSpawnerListByParameter without any spawn brackets will never spawn a thing." );
				return new List<EntityTemplate> ();
			}

			int parameter = 0;
			IUnitSpawnerListParameterSource src = Entity.Cmp<IUnitSpawnerListParameterSource> ();
			if ( src != null )
				parameter = src.GetParameter ();
			else
				Assert ( Brackets.Count == 1, "You are using a UnitSpawnerListByParameter with multiple brackets, but have no parameter source defined! This will always act like the parameter is 0." );

			// Example: with brackets 0, 10 and 20 and a parameter of 15, brackets 0 and 10 qualify
			// and 10 wins. If none qualify, FirstOrDefault yields a default struct with null
			// Spawns, which the next check catches.
			var bracket = Brackets.Where ( b => b.Parameter <= parameter ).OrderByDescending ( b => b.Parameter ).FirstOrDefault ();

			//no matching bracket
			if ( bracket.Spawns == null || bracket.Spawns.Count == 0 )
			{
				return new List<EntityTemplate> ();
			}

			//early on (editor) nonserialized probabilities randomizer will be computed
			if ( bracket.probabilities == null )
			{
				bracket.probabilities = new ProbabilityRandomizer<List<EntityTemplate>> ();
				foreach ( SpawnGroup g in bracket.Spawns )
					bracket.probabilities.Add ( g.Probability, g.Spawns );
			}

			// Next returns one group's Spawns list, weighted by that group's Probability.
			return bracket.probabilities.Next ();
		}
	}
}
