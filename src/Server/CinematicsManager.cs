using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Tracks whether a cinematic is playing; saving waits while one runs. A player can cancel it
	/// from the client.
	/// </summary>
	public class CinematicsManager : IComponent, IValidatableObject
	{
		public Entity Entity { get; private set; }

		public static bool IsCinematicsRunning { get; private set; }

		[RPCTarget]
		static void UserCanceledCinematics()
		{
			if (!IsCinematicsRunning)
				return;
			IsCinematicsRunning = false;
			RCinematicManagerClient.DisableCinematicMode();
		}
	}
}
