using Seltalia.Server;
using Seltalia.Server.Scripting.Trigger;
using Seltalia.Shared;

/// <summary>
/// Helper class to do validation on validatable objects of the server.
/// </summary>
public static class ValidateObjectServer
{
	/// <summary>
	/// Tests if a given object is destroyed or the reference missing.
	/// </summary>
	public static bool? IsValid(IValidatableObject obj)
	{
		// Components hold no liveness flag of their own, so validity is taken from the owning
		// entity.
		if (obj is IComponent)
		{
			var comp = obj as IComponent;

			if (comp.Entity != null)
			{
				return IsValid(comp.Entity);
			}

			// A component that has lost its entity counts as destroyed, not as unknown.
			return false;
		}
		if (obj is Entity)
		{
			var ent = obj as Entity;
			return ent.Valid;
		}
		if (obj is ScriptTrigger)
		{
			var trigger = obj as ScriptTrigger;
			return trigger.Parent.IsValid();
		}

		if (obj is PhxSensor)
		{
			var sensor = obj as PhxSensor;
			return sensor.Parent.IsValid();
		}

		// Null means the object type is not handled here, distinct from false for a destroyed
		// object.
		return null;
	}
}
