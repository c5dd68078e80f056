/*
 * Answers which unit type tags an entity has, merging the tags listed on its template and on every
 * template it inherits from. The set is built on the first query and then cached for the
 * component's lifetime. The static HasType treats an entity without UnitType as having no types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BitStream = RakNet.BitStream;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[AutoAddComponent(typeof(RUnitTypeClient))]
	public class UnitType : IComponent
	{
		public Entity Entity { get; private set; }

		[Persist]
		[Constant]
		[ListAccumulate]
		[NoCompletePropertyInherit]
		[Seltalia.Shared.UnitType]
		private List<string> types = new List<string>();

		private HashSet<string> effectiveTypes;

		[Constant]
		[Synch]
		private HashSet<string> EffectiveTypes
		{
			get
			{
				// Requires a valid entity with a template. effectiveTypes is assigned before
				// CollectTypes runs, so the getter calls inside CollectTypes add to this same set
				// instead of starting over.
				if (effectiveTypes == null)
				{
					LoggingBase<IComponent>.Assert(this, Entity != null && Entity.Valid, "Invalid entity can't be queried for unit types");
					effectiveTypes = new HashSet<string>();
					CollectTypes(Entity.Template);
				}
				return effectiveTypes;
			}
		}

		/// <summary>
		/// Recurses into base templates first and unions each one's default "Types" list, so
		/// duplicates collapse: a base with ["Flying"] and a child with ["Flying","Undead"] give
		/// two types.
		/// </summary>
		private void CollectTypes(EntityTemplate t)
		{
			for (int i = 0; i < t.BaseTypes.Count; i++)
				CollectTypes(t.BaseTypes[i]);

			IComponentTemplate ct = t.Cmp<UnitType>();
			if (ct != null)
				EffectiveTypes.UnionWith(ct.GetDefaultValue<List<string>>("Types"));
		}

		public bool HasType(string type)
		{
			return EffectiveTypes.Contains(type);
		}

		public bool HasAnyType(IEnumerable<string> types)
		{
			foreach (string type in types)
			{
				if (HasType(type))
					return true;
			}
			return false;
		}

		public static bool HasType(Entity e, string type)
		{
			UnitType ut = e.Cmp<UnitType>();
			if (ut == null)
				return false;
			return ut.HasType(type);
		}
	}
}
