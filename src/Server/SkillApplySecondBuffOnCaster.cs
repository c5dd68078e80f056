/*
 * Creates a buff from the template with the caster as source when the effect starts. On end it
 * destroys that buff only if it is still valid with Duration exactly -1, then drops the reference.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;

	public class SkillApplySecondBuffOnCaster : SkillComponent
	{
		[OwnChild, Persist, AllowInplace]
		private EntityTemplate buffTemplate;

		[Persist, Hidden]
		private Buff buff;


		public override void OnStartEffect()
		{
			if (this.buffTemplate != null)
			{
				this.buff = Buff.Create(this.Skill.Master, this.buffTemplate);
			}
		}

		public override void OnEnd()
		{
			if (this.buff.IsValid() && this.buff.Duration == -1f)
			{
				World.Destroy(this.buff);
			}
			this.buff = null;
		}
	}
}
