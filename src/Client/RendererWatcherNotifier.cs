using System.Collections.Generic;
using Seltalia.Client;
using UnityEngine;
using SeltaliaAsync.Evil;

namespace Seltalia.Client
{
	/// <summary>
	/// Sits on each watched renderer and forwards its visibility changes to every RendererWatcher
	/// in toNotify.
	/// </summary>
	public class RendererWatcherNotifier : EvilBehaviour, IPoolLifetime
	{
		private bool currentState;
		private List<RendererWatcher> toNotify = new List<RendererWatcher>();

		void IPoolLifetime.OnPoolClaim(Component template)
		{
			// nop
		}

		void IPoolLifetime.OnPoolRelease(ref float destroyTime)
		{
			// clear the renderers -- we don't want to keep them alive if we're in the pool.
			toNotify.Clear();
		}

		public bool CurrentState { get { return currentState; } }

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			// Workaround: Since Awake is called before destruction, recreation this object fires the last state again.
			bool visible = false;
			// The state is read from the renderer directly because the visible callback for the
			// current state may not arrive again after re-enable.
			var rend = GetComponent<Renderer>();
			if(rend != null)
				visible = rend.isVisible && rend.enabled;

			if(visible)
				OnBecameVisible(DeleteWhenEmpty.No);
		}

		protected override void OnEvilDisable()
		{
			// Workaround: Since this is OnDestroy, the first state becomes invisible, so it needs to be known when recreating this object.
			OnBecameInvisible();

			base.OnEvilDisable();
		}

		/// Workaround: exposed for Renderer changes where the notifier will be destroyed while disabled.
		public void AddToNotify(RendererWatcher item)
		{
			toNotify.AddUniqueRef(item);
		}

		/// <returns>true if the item was removed</returns>
		public bool RemoveToNotify(RendererWatcher item)
		{
			var index = toNotify.IndexOf(item);
			if(index >= 0)
			{
				toNotify.RemoveAtUnsorted(index);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Visibility check for renderers managed by this notifier.
		/// </summary>
		protected void OnBecameVisible()
		{
			OnBecameVisible(DeleteWhenEmpty.Yes);
		}

		protected void OnBecameVisible(DeleteWhenEmpty deleteWhenEmpty)
		{
			// Repeated visible calls are ignored so each watcher is counted at most once per
			// notifier.
			if(currentState)
				return;

			currentState = true;

			for(int i = 0; i < toNotify.Count; ++i)
			{
				// Destroyed watchers compare equal to null in Unity; they are dropped, and i is
				// stepped back because RemoveAtUnsorted moves another entry into slot i.
				if(toNotify[i] == null)
				{
					toNotify.RemoveAtUnsorted(i);
					i--;
					continue;
				}

				toNotify[i].NotifyBecameVisible(this);
			}

			/*if the renderer is being shown and nobody knows about it, it's for nothing.
			   this class is only destroyed here by user code,
			   if it's being destroyed because the Renderer is being destroyed,
			   it doesn't hurt if it's destroyed here as well since it's already dumped in the next lines;
			*/
			if(toNotify.Count == 0 && deleteWhenEmpty == DeleteWhenEmpty.Yes)
				this.DestroyCorrectly();
		}

		/// <summary>
		/// Visibility check for renderers managed by this notifier.
		/// </summary>
		protected void OnBecameInvisible()
		{
			if(!currentState)
				return;

			currentState = false;

			for(int i = 0; i < toNotify.Count; ++i)
			{
				if(toNotify[i] == null)
				{
					toNotify.RemoveAtUnsorted(i);
					i--; // we want to enumerate all, so rewind
					continue;
				}

				toNotify[i].NotifyBecameInvisible(this);
			}

			/*if the renderer is being shown and nobody knows about it, it's for nothing.
			   this class is only destroyed here by user code,
			   if it's being destroyed because the Renderer is being destroyed,
			   it doesn't hurt if it's destroyed here as well since it's already dumped in the next lines;
			*/
			if(toNotify.Count == 0)
				this.DestroyCorrectly();
		}

		protected enum DeleteWhenEmpty
		{
			Yes,
			No
		}
	}
}
