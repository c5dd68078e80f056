/*
 * Sector-id script variable that, when converted from an entity, finds which sector of the
 * entity's region contains the entity's position. Each missing step (region, location,
 * RegionSectors component, containing sector) falls back to the base conversion instead.
 */
namespace Seltalia.Server.Scripting
{
	using System;

	[ScriptVariableConvertibleFromEntity(OnlyIfScriptHasLocation = true)]
	public class SectorVariable : ScriptVariable<Int32>
	{
		public SectorVariable(String name, Int32 value)
			: base(name, value)
		{
		}
		public override IScriptVariable Clone()
		{
			return new SectorVariable(this.Name, this.Value);
		}

		public override Int32 FromEntity(Entity entity)
		{
			var region = entity.Region;
			if (region == null)
			{
				return base.FromEntity(entity);
			}

			var location = entity.Location;
			if (location == null)
			{
				return base.FromEntity(entity);
			}

			// Sectors come from the region's own entity, not from the entity being converted.
			var sectors = region.Entity.Cmp<RegionSectors>();
			if (sectors == null)
			{
				return base.FromEntity(entity);
			}

			var sector = sectors.FindSectorContaining(location.Position);
			if (sector == null)
			{
				return base.FromEntity(entity);
			}

			// The result is the id of the sector found for the entity's position.
			return sector.id;
		}
	}
}
