using System;

namespace Seltalia.Client
{
	/// <summary>Client side of the server's CarriedTreasure: how much currency the object carries.</summary>
	public class CarriedCurrencyClient : EvilBehaviour
	{
		float amount;

		public event Action OnAmountChanged;

		[SynchFrom(20484, false)]
		public float Amount
		{
			get { return amount; }
			private set
			{
				amount = value;
				if (OnAmountChanged != null)
					OnAmountChanged();
			}
		}
	}
}
