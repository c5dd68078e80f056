/*
 * Drives its own Updater with each frame's Time.deltaTime and exposes Unity's clock through
 * ITimer.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public class ClientUpdater : EvilBehaviour, ITimer, IEvilUpdate
	{
		Updater updater;

		protected override void EvilAwake()
		{
			base.EvilAwake();

			// Created in EvilAwake, so Updater is null before then.
			updater = new Updater();
		}

		void IEvilUpdate.EvilUpdate()
		{
			updater.AdvanceTime(Time.deltaTime);
		}
		
		public float time
		{
			get { return Time.time; }
		}

		public float deltaTime
		{
			get { return Time.deltaTime; }
		}

		public int frameCount
		{
			get { return Time.frameCount; }
		}

		public Updater Updater
		{
			get { return updater; }
		}
	}
}
