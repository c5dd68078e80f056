/*
 * Client side of the brewery room, holding a synchronised barrel count and notifying listeners
 * whenever it is set.
 */
using System;

namespace Seltalia.Client
{
    public class BreweryClient : RoomWithWorkstationsClient
    {
		private int barrelCount;
		public event Action OnBarrelCountChanged;

		[SynchFrom(40453)]
		public int BarrelCount
		{
			get { return barrelCount; }
			set 
			{
				// The event fires on every set, even when the value has not changed.
				barrelCount = value;
				if (OnBarrelCountChanged != null)
					OnBarrelCountChanged();
			}
		}

        public override string RoomRemoteType { get { return "Brewery"; } }
    }
}
