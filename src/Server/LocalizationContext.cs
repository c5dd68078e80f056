/*
 * Value type bundling a localization id with an optional entity or template, all persisted. It is
 * valid whenever LocaId is non-empty, and it converts implicitly from Loca entries. Extension
 * methods build one from a parameterized entry plus an entity, a component or a template.
 */
using System;
using Seltalia.Shared;
namespace Seltalia.Server
{
	public struct LocaContext
	{
		[Persist] public string LocaId;
		[Persist] public Entity Entity;
		[Persist] public EntityTemplate Template;

		/// <summary>
		/// A default struct: LocaId is null, so Valid is false and IsNull is true.
		/// </summary>
		public static LocaContext Null = new LocaContext();

		public bool Valid { get { return !string.IsNullOrEmpty(LocaId); } }
		public bool IsNull { get { return string.IsNullOrEmpty(LocaId); } }
		
		public override string ToString()
		{
			// Entity takes precedence over Template; with neither, only the id is returned, which
			// may be null.
			if (Entity != null)
				return Entity.Id + " " + LocaId;
			if (Template != null)
				return Template + " "+ LocaId;
			return LocaId;
		}

		public static LocaContext Parse(string s)
		{
			LoggingBase<IComponent>.Fail("Kato thinks that this should not be called. Tell Kato.");
			if (s == null)
				return Null;
			// Reads the entity form written by ToString: "12 some.id" gives entity 12 and id
			// "some.id", and without a space the whole string is the id. int.Parse throws if the
			// part before the space is not an integer.
			var pos = s.IndexOf(' ');
			if (pos == -1)
				return new LocaContext{LocaId = s};
			var id = int.Parse(s.Substring(0, pos));
			return new LocaContext{LocaId = s.Substring(pos + 1), Entity = World.Get(id)};
		}
		
		public bool NotifyIfError(OwnerEn owner)
		{
			// Returns true exactly when RPopup.Add was called, that is, when the context carries
			// an id.
			var res = Valid;
			if (res)
				RPopup.Add(owner, this);
			return res;
		}
		
		public static implicit operator LocaContext(Loca.Entry e)
		{
			return new LocaContext { LocaId = e.id};
		}
		
		public static implicit operator LocaContext(Loca.EntryV e)
		{
			return new LocaContext { LocaId = e.Fixed.id };
		}
	}
	
	public static class LocaContextExtension
	{
		public static LocaContext Get<T>(this Loca.EntryP<T> loca, Entity entity) where T : struct, IConvertible
		{
			return new LocaContext { LocaId = loca.id, Entity = entity };
		}
		
		public static LocaContext Get<T>(this Loca.EntryP<T> loca, IComponent component) where T : struct, IConvertible
		{
			// A null component yields a context with no entity.
			return new LocaContext { LocaId = loca.id, Entity = component != null ?  component.Entity : null };
		}
		
		public static LocaContext Get<T>(this Loca.EntryP<T> loca, EntityTemplate template) where T : struct, IConvertible
		{
			return new LocaContext { LocaId = loca.id, Template = template };
		}
	}
}
