using System;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>Client side of the server's HospitalBed: the worker that heals in the bed.</summary>
	public class BedGimmickClient : EvilBehaviour
	{
		GameObject healingWorker;

		public event Action OnHealingWorkerChanged;

		[SynchFrom(19217, false)]
		public GameObject HealingWorker
		{
			get { return healingWorker; }
			private set
			{
				healingWorker = value;
				if (OnHealingWorkerChanged != null)
					OnHealingWorkerChanged();
			}
		}
	}
}
