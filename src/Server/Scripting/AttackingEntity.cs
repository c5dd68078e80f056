/*
 * Entity variable whose name is always AttackingEntity; both constructors and Clone fix that name.
 */
namespace Seltalia.Server.Scripting
{
	using Shared;

	public class AttackingEntity : EntityVariable
	{
		public AttackingEntity(Entity value)
			: base("AttackingEntity", value)
		{
		}

		/// <summary>
		/// A null component gives a null entity.
		/// </summary>
		public AttackingEntity(IComponent value)
			: base("AttackingEntity", (value != null) ? value.Entity : null)
		{
		}

		public override IScriptVariable Clone()
		{
			return new AttackingEntity(this.Value);
		}
	}
}
