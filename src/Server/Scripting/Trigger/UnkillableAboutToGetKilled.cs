/*
 * Script trigger bound to one unit, firing with that unit's entity as TriggeringEntity when the
 * unit's UnkillableAboutToGetKilled event is raised. The unit comes from a persisted entity
 * variable resolved through the script's variable container.
 */
namespace Seltalia.Server.Scripting.Trigger
{
	using System.ComponentModel;
	using Shared;

	[Category("Unit")]
	public class UnkillableAboutToGetKilled : ScriptTrigger
	{
		[NoAllowNull]
		[EvilRequireComponent(typeof(Unit))]
		[Persist]
		private EntityVariable unit;

		public override void Init(IScriptTriggerTarget parent)
		{
			base.Init(parent);
			// Cmp gives null for a null, disposed or destroyed entity, which leads to the failure
			// log instead of registration.
			var theUnit = this.unit.Cmp<Unit>(parent.VariableContainer);
			if (theUnit != null)
			{
				theUnit.UnkillableAboutToGetKilled.Register(this.AboutToGetKilled);
			}
			else
			{
				Logging.Fail(this.Parent.LoggingContext, "No unit provided");
			}
		}

		public override void DeInit()
		{
			// Resolved again here; if the unit is gone by now, nothing is unregistered.
			var theUnit = this.unit.Cmp<Unit>(this.Parent.VariableContainer);
			if (theUnit != null)
			{
				theUnit.UnkillableAboutToGetKilled.Unregister(this.AboutToGetKilled);
			}

			base.DeInit();
		}

		private void AboutToGetKilled(Unit unit)
		{
			var triggeringEntity = new TriggeringEntity(unit.Entity);
			this.DoTrigger(triggeringEntity);
		}
	}
}
