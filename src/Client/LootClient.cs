/*
 * Client-side holder for two server-synchronized fields, LootResourceType and Current, with no
 * behavior of its own.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	[RPCTarget]
	class LootClient : EvilBehaviour
	{
		#region Sync

		[SynchFrom((ushort)17846)]
		public string LootResourceType;

		[SynchFrom((ushort)22579)]
		public float Current;

		#endregion
	}
}
