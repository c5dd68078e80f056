/*
 * Holds perk categories, each with a roll table of buff templates and per-level XP thresholds, and
 * creates perk buffs on level-up. One overload picks a random template whose constraints all pass
 * for the entity. The other applies a given template only if it is in that category's roll table.
 */
using Seltalia.Util;
using Dbg = System.Diagnostics.Debug;
using Seltalia.Shared;
using System.Linq;

namespace Seltalia.Server
{
	public class PerkManager : ManagerComponent<PerkManager>
	{
		[LabelFrom("DebugName")]
		[Persist]
		[NoReorder]
		private Category[] categories = new Category[3]; 

		public class Category
		{
			[Persist]
			[Hidden]
			public string DebugName;
			[Persist]
			[AllowInplace(typeof(Buff))]
			public EntityTemplate[] RollTable;
			[Description( "XP needed to gain one perk level in this category")]
			[Persist]
			public float[] XpNeededForLevelUp = new float[10];
		}
		
		[Description("Maximum perk level (buffed by throne room tier upgrade).")]
		[Persist]
		[Buffable]
		public int MaxLevel = 4;
		
		public float GetXpNeededForLevelUp(int index, int currentLevel)
		{
			// There is no bounds check, so an index past the categories or a level past the array
			// (10 entries by default) throws.
			return categories[index].XpNeededForLevelUp[currentLevel];
		}

		public EntityTemplate DoLevelUp( int categoryIndex, Entity entity )
		{
			Category category = categories[categoryIndex];
			var pickableBuffs = category.RollTable.Where( t => CanApply( t, entity ) ).ToArray();
			if( pickableBuffs.Length == 0 )
				return null;

			EntityTemplate perkTemplate = pickableBuffs.RandomItem();
			// Returns null when no template qualifies or the created perk has no PerkName.
			return LevelUpTemplate( perkTemplate, entity ) ? perkTemplate : null;
		}
		public void DoLevelUp( int categoryIndex, EntityTemplate perkTemplate, Entity entity )
		{
			Category category = categories[categoryIndex];
			foreach( EntityTemplate template in category.RollTable )
			{
				if( template == perkTemplate )
				{
					LevelUpTemplate( template, entity );
					break;
				}
			}
		}

		private bool LevelUpTemplate( EntityTemplate template, Entity entity )
		{
			if( template == null )
				return false;
			Entity perk = Entity.BeginCreate( template );
			// Caster is set between BeginCreate and EndCreate, so it is in place before creation
			// completes.
			perk.Cmp<Buff>()
				.Caster = entity;
			World.EndCreate( perk );
			var name = perk.Cmp<PerkName>();
			if( name != null ) return true;
			return false;
		}

		private bool CanApply(EntityTemplate t, Entity entity)
		{
			foreach( var perkConstraint in t.GetTemplateLogic<IPerkConstraint>() )
			{
				if (!perkConstraint.First.CanApply(entity, perkConstraint.Second)) return false;
			}
			// Templates with no constraints always pass.
			return true;
		}
	}
}
