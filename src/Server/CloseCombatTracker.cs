/*
 * Tracks which combat components are close through the sensor of the entity's PhxStimulus. It
 * raises OnEnterCloseCombat and OnLeftCloseCombat as entries join or leave the applicable set.
 * IsApplicable is not overridden, so every combat component the sensor reports counts.
 */
using UnityEngine;
using System.Linq;
using System.Text;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[NoDynamicAdd]
	[EvilRequireComponent(typeof(PhxStimulus))]
	public class CloseCombatTracker : SensorTracker<Combat>
	{
		public delegate void OnEnterCloseCombatFn(Combat other);

		public EventRegistrar<OnEnterCloseCombatFn, Combat> OnEnterCloseCombat
		{
			// Each access builds a new registrar bound to this component and an event name, so
			// subscribing and raising meet through that name.
			get { return new EventRegistrar<OnEnterCloseCombatFn, Combat>(this, "OnEnterCloseCombat"); }
		}

		public EventRegistrar<OnEnterCloseCombatFn, Combat> OnLeftCloseCombat
		{
			get { return new EventRegistrar<OnEnterCloseCombatFn, Combat>(this, "OnLeftCloseCombat"); }
		}

		public override void OnEndCreate(bool isNewCreated)
		{
			if (isNewCreated && sensor != null)
			{
				sensor.SetParent(this);
				sensor.SetLocationComponent(this.Entity.Location);
				sensor.SetEnabled();
			}

			base.OnEndCreate(isNewCreated);
		}

		protected override void OnEnterSensorTracker(Combat e)
		{
			OnEnterCloseCombat.Raise(e);
		}

		protected override void OnLeftSensorTracker(Combat e)
		{
			OnLeftCloseCombat.Raise(e);
		}

		/// <summary>
		/// Don't use that in non debug related context, very slowww.
		/// </summary>
		public string GetDebugString()
		{
			var sb = new StringBuilder();
			// Lists the applicable entries first, then the raw sensor occupants, so the two can be
			// compared.
			sb.Append("Currently affected: '").Append(AllAffected.ToStringSeparator("', '")).Append("'\n");
			sb.Append("Currently in sensor: '").Append(sensor.CurrentlyInside.Select(s => s.Sensor).ToStringSeparator("', '")).Append("'\n");
			return sb.ToString();
		}
	}
}
