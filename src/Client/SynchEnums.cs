namespace Seltalia.Client
{
	/// <summary>
	/// Names for server values that several client classes bind with [SynchFrom]; the value is the
	/// synch id the server registers for the member.
	/// </summary>
	public enum SynchableProperty : ushort
	{
		/// <summary>Combat.Alive</summary>
		combatAlive = 57683,
		/// <summary>Gimmick.deactivated</summary>
		combatDeactivated = 48145,
		/// <summary>Trap.isSomeoneAffected</summary>
		trapTeslaSageState = 19067,
		/// <summary>No server member of this tree sends the tentacle's target, so nothing binds to 0.</summary>
		trapTentacleCurrentTarget = 0,
	}

	/// <summary>How a [SynchFrom] member takes a synchronized value.</summary>
	[System.Flags]
	public enum SynchFromFlags
	{
		None = 0,
		/// <summary>A method that is called once for each element added to or removed from a synced collection.</summary>
		Collections = 1,
	}

	/// <summary>What a [SynchFrom] member takes from a synchronized entity.</summary>
	public enum SynchFromType
	{
		/// <summary>The Transform of the entity's client object.</summary>
		Transform,
	}

	/// <summary>Synch ids of unit values read straight from NOMClient.</summary>
	public enum SystemStat : ushort
	{
		/// <summary>Combat.Health</summary>
		Health = 51862,
		/// <summary>Combat.maxHealth</summary>
		MaxHealth = 36454,
	}

	/// <summary>Synch ids of server component types, as HasServerComponent takes them.</summary>
	public static class ComponentId
	{
		/// <summary>The server's Unit component.</summary>
		public const ushort UnitComponent = 22133;
	}
}
