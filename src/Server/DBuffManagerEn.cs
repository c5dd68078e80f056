using System;

namespace Seltalia.Server
{
	/// <summary>
	/// The synched lists of BuffManager, for marking one of them dirty after changing it in place.
	/// </summary>
	public enum DBuffManagerEn
	{
		AppliedBuffs,
		SuppressedBuffs,
	}

	public static class ComponentDirtyExtensions
	{
		/// <summary>
		/// Queues the synched member named like the enum value (e.g. DBuffManagerEn.AppliedBuffs for the
		/// field appliedBuffs) if its value changed since it was last sent.
		/// </summary>
		public static void Dirty(this IComponent self, Enum member)
		{
			if (NOMServer.Instance != null)
				NOMServer.Instance.CheckDirty(self, member.ToString());
		}
	}
}
