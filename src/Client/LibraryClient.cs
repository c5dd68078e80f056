/*
 * Client side of the library room, holding a synchronised stored-mana value and notifying
 * listeners every time it is set.
 */
using System;

namespace Seltalia.Client
{
	public class LibraryClient : RoomWithWorkstationsClient
	{
		private float storedMana;
		public event Action OnStoredManaChanged;

		[SynchFrom(12398)]
		public float StoredMana
		{
			get { return storedMana; }
			set 
			{
				storedMana = value;
				if (OnStoredManaChanged != null)
					OnStoredManaChanged();
			}
		}

        public override string RoomRemoteType { get { return "Library"; } }
	}
}
