/*
 * Script trigger that fires on FightActivity's global fight-start event for any unit. Init
 * registers the handler and DeInit unregisters it, so the trigger keeps firing until it is
 * deinitialized. Each event passes the reported entity to DoTrigger as both TriggeringEntity and
 * AttackingEntity.
 */
namespace Seltalia.Server.Scripting.Trigger
{
	using System.ComponentModel;

	[Category("Unit")]
	public class AnyUnitStartsFightTrigger : ScriptTrigger
	{
		public override void Init(IScriptTriggerTarget parent)
		{
			base.Init(parent);

			FightActivity.FightStartGlobal.Register(this.OnUnitStartsFight);
		}

		public override void DeInit()
		{
			FightActivity.FightStartGlobal.Unregister(this.OnUnitStartsFight);

			base.DeInit();
		}

		private void OnUnitStartsFight(Entity entity)
		{
			var variableForTheAttacker = new TriggeringEntity(entity);
			var variableForTheDefender = new AttackingEntity(entity);
			this.DoTrigger(variableForTheAttacker, variableForTheDefender);
		}
	}
}
