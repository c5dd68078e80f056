using Seltalia.Internal.Client;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Attach to a game object to destroy it when connection to server is lost.
	/// </summary>
	public class DestroyOnShutdown : EvilBehaviour
	{
		/// <summary>
		/// Subscribes only if a NetworkClient exists when enabled; a client created later is not
		/// subscribed to.
		/// </summary>
		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			if (NetworkClient.Instance != null)
			{
				NetworkClient.Instance.OnServerShutdownBegins += OnServerShutdown;
			}
		}

		protected override void OnEvilDisable()
		{
			if (NetworkClient.Instance != null)
			{
				NetworkClient.Instance.OnServerShutdownBegins -= OnServerShutdown;
			}

			base.OnEvilDisable();
		}

		void OnServerShutdown()
		{
			// The Unity null check on this stops a handler that fires after the component was
			// destroyed from touching it.
			if (this != null && gameObject != null)
			{
				Destroy(gameObject);
			}
		}
	}
}
