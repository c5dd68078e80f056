using Seltalia.Shared;
using System;
using UnityEngine;

namespace Seltalia.Shared{

	/// <summary>
	/// Byte flags that use all eight bits; Quickgame at 128 is the highest that fits in a byte.
	/// </summary>
	[Flags]
	public enum ChatLineType : byte{
		Notification = 1,
		System		= 2,
		All			= 4,
		Team		= 8,
		Private		= 16,
		Global		= 32,
		GlobalPrivate	= 64,
		Quickgame = 128,
		// Names used by callers; aliases of the values above.
		Ingame = All,
		IngamePrivate = Private,
		IngameTeam = Team,
	}
}
