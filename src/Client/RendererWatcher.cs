using System;
using MeshBaking = SeltaliaAsync.Evil.MeshBaking;
using UnityEngine;
using SeltaliaAsync.Evil;

namespace Seltalia.Client
{
	/// <summary>
	/// Update ticks are spread over 300 (as passed to UpdateSpread), so a culled update may lag
	/// behind the frame it was expected in.
	/// </summary>
	[UpdateSpread(300)]
	public class RendererWatcher : EvilBehaviour, IEvilUpdateCulled, IEvilUpdate
	{
		private bool watcherEnabled;
		/// A counting event, where multiple subscriptions are allowed.
		/// Right now, you can only register per frame update.
		public event Action<RendererWatcher> onBecameVisible
		{
			add
			{
				// A new subscriber is told at once if the watcher is already visible, so it never
				// waits for the next transition to learn the state.
				_onBecameVisible += value;

				if(IsCurrentlyVisible)
					value(this);
			}
			remove
			{
				_onBecameVisible -= value;
			}
		}
		/// A counting event, where multiple subscriptions are allowed.
		/// Right now, you can only register per frame update.
		public event Action<RendererWatcher> onBecameInvisible
		{
			add
			{
				_onBecameInvisible += value;

				// Mirrors onBecameVisible: a subscriber added while invisible or disabled is
				// called immediately.
				if(!IsCurrentlyVisible)
					value(this);
			}
			remove
			{
				_onBecameInvisible -= value;
			}
		}
		/// A counting event, where multiple subscriptions are allowed.
		/// Right now, you can only register per frame update.
		public event Action<RendererWatcher> onEvilUpdateCulled
		{
			add
			{
				_onEvilUpdateCulled += value;
				// Only the first subscriber registers the update and only the last removal
				// unregisters it, via eventRegistrationCount.
				OnUpdateEventRegistered();
			}
			remove
			{
				_onEvilUpdateCulled -= value;
				OnUpdateEventDeregistered();
			}
		}

		void IEvilUpdateCulled.BecameVisible()
		{ }

		void IEvilUpdateCulled.BecameInvisible()
		{ }

		void IEvilUpdateCulled.EvilUpdateCulled()
		{
			if(_onEvilUpdateCulled == null)
			{
				// This should not happen:
				// We register per frame, so subscribers will know if they still should be subscribed via enable or not.
				Debug.LogErrorFormat(this, "RendererWatcher update state is wrong. This error makes this performance related component counter productive and must be fixed. ({0})", GetType().Name);
				return;
			}

			_onEvilUpdateCulled(this);
		}

		void IEvilUpdate.EvilUpdate()
		{
			// We are not going to update the position and size of our bounding rectangle,
			// but at least update the renderers in case they were added or removed.
			InitRenderers();
		}

		private Action<RendererWatcher> _onBecameVisible;
		private Action<RendererWatcher> _onBecameInvisible;
		private Action<RendererWatcher> _onEvilUpdateCulled;

		/// <summary>
		/// -1 means renderers were never enumerated; InitRenderers resets both counts to 0 before
		/// counting.
		/// </summary>
		private int visibleCount = -1;
		private int rendererCount = -1;

		public bool IsCurrentlyVisible
		{
			get { return IsCurrentlyVisible_NoEnabled && watcherEnabled; }
		}

		private bool IsCurrentlyVisible_NoEnabled
		{
			// With zero renderers the watcher counts as visible, so an empty hierarchy never
			// suppresses its subscribers.
			get { return visibleCount > 0 || rendererCount == 0; }
		}

		/// <returns>How many children are visible</returns>
		public int VisibleCount { get { return visibleCount; } }

		public void NotifyBecameVisible(RendererWatcherNotifier notifier)
		{
			// Post-increment: the event fires only on the 0 to 1 step, not for every extra
			// renderer that appears.
			if(visibleCount++ == 0 && watcherEnabled)
				RaiseBecameVisible();
		}

		public void NotifyBecameInvisible(RendererWatcherNotifier notifier)
		{
			// Clamped at 0 so a stray invisible notice after InitRenderers reset the count cannot
			// push it negative.
			visibleCount = Math.Max(0, visibleCount - 1);

			if(visibleCount == 0 && watcherEnabled)
				RaiseBecameInvisible();
		}

		private void RaiseBecameVisible()
		{
			if(_onBecameVisible != null)
				_onBecameVisible(this);
		}

		private void RaiseBecameInvisible()
		{
			if(_onBecameInvisible != null)
				_onBecameInvisible(this);
		}

		protected override void EvilStart()
		{
			base.EvilStart();

			// Init now since RendererWatcherNotifier's Awake happens before Start.
			InitRenderers();
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			// With no culled-update subscribers the update stays unregistered after enabling.
			if(eventRegistrationCount == 0)
			{
				UnregisterUpdate();
			}

			// Set before raising so IsCurrentlyVisible already reads true inside the handlers.
			watcherEnabled = true;

			if(IsCurrentlyVisible_NoEnabled)
				RaiseBecameVisible();
		}

		protected override void OnEvilDisable()
		{
			// Cleared before raising so handlers see the watcher as not visible.
			watcherEnabled = false;

			if(IsCurrentlyVisible_NoEnabled)
				RaiseBecameInvisible();

			base.OnEvilDisable();
		}

		protected override void EvilDestroy()
		{
			DeinitRenderers();

			base.EvilDestroy();
		}

		public void ForceReinit()
		{
			InitRenderers();
		}

		private void DeinitRenderers()
		{
			// Captured before the counts are zeroed, because zero renderers would otherwise read
			// as visible.
			var wasCurrentlyVisible = IsCurrentlyVisible;

			visibleCount = 0;
			rendererCount = 0;

			Profiler.BeginSample("Enum Renderers");

			foreach(var renderer in transform.CmpAll<Renderer>())
			{
				var rendNotifier = renderer.gameObject.GetComponent<RendererWatcherNotifier>();
				if(rendNotifier != null)
				{
					rendNotifier.RemoveToNotify(this);
				}
			}

			Profiler.EndSample();

			if(wasCurrentlyVisible)
			{
				Profiler.BeginSample("Raise Invisible");

				RaiseBecameInvisible();

				Profiler.EndSample();
			}
		}
		private void InitRenderers()
		{
			// Recount from scratch; events fire only when the overall state flips, e.g. 2 visible
			// before and 1 after raises nothing.
			var wasCurrentlyVisible = IsCurrentlyVisible;

			visibleCount = 0;
			rendererCount = 0;

			Profiler.BeginSample("Enum Renderers");

			foreach(var renderer in transform.CmpAll<Renderer>())
			{
				rendererCount++;

				Profiler.BeginSample("RendererWatcherNotifier");
				var rendNotifier = renderer.gameObject.GetOrAddComponent<RendererWatcherNotifier>();
				bool currentStateVisible = rendNotifier.CurrentState;
				visibleCount += currentStateVisible ? 1 : 0;

				// AddToNotify keeps entries unique, so repeated InitRenderers calls do not
				// double-count notifications.
				rendNotifier.AddToNotify(this);
				Profiler.EndSample();
			}

			Profiler.EndSample();

			var nowCurrentlyVisible = IsCurrentlyVisible;

			if(nowCurrentlyVisible && !wasCurrentlyVisible)
			{
				Profiler.BeginSample("Raise Visible");

				RaiseBecameVisible();

				Profiler.EndSample();
			}
			else if(!nowCurrentlyVisible)
			{
				if(wasCurrentlyVisible)
				{
					Profiler.BeginSample("Raise Invisible");
					RaiseBecameInvisible();
					Profiler.EndSample();
				}
			}
		}

		// Culled Update Event Counting

		private int eventRegistrationCount;

		private void OnUpdateEventRegistered()
		{
			// Post-increment: RegisterUpdate runs only when the count goes from 0 to 1.
			if(eventRegistrationCount++ == 0)
			{
				RegisterUpdate();
			}
		}

		private void OnUpdateEventDeregistered()
		{
			// Clamped so removing a handler that was never added cannot drive the count below
			// zero.
			eventRegistrationCount = Math.Max(0, eventRegistrationCount - 1);

			if(eventRegistrationCount == 0)
			{
				UnregisterUpdate();
			}
		}
	}
}
