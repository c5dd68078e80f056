/*
 * Drives a character's visual state by running VisualActivity instances through a BrainImpl, to
 * which most IBrain members delegate. Init creates the impl, builds one job per VisualBrainCommand
 * slot from the VisualActivity subtypes, starts idle and makes it the base. SetCurrentBase
 * replaces the base activity, SetCurrentCommand starts a command on top of the base, and
 * RemoveCurrentCommand goes back to idle while the current command still matches. All activities
 * are ScriptableObjects kept in the activities list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public class VisualBrain : EvilBehaviour, Seltalia.Shared.IBrain, Seltalia.Shared.IValidatableObject
	{
		private AnimationInterface anim;		
		private List<ScriptableObject> activities = new List<ScriptableObject>();
		private VisualActivity currentJob;
		private VisualActivity[] visualJobs;
		private VisualBrainCommand currentBase;
		private Seltalia.Shared.BrainImpl impl;

		Seltalia.Shared.ITimer Seltalia.Shared.IBrain.Timer { get { return impl.timer; } }

		Seltalia.Shared.Thought Seltalia.Shared.IBrain.CreateThought(Seltalia.Shared.IActivity activity)
		{
			return impl.CreateThought(activity);
		}

		void Seltalia.Shared.IBrain.RemoveThought(Seltalia.Shared.Thought thought)
		{
			impl.RemoveThought(thought);
		}

		void Seltalia.Shared.IBrain.RemoveEvent()
		{
			impl.RemoveEvent();
		}

		bool Seltalia.Shared.IBrain.thinking { get { return impl.thinking; } set { impl.thinking = value; } }

		bool Seltalia.Shared.IBrain.mainActivityEventDisabled { get { return impl.mainActivityEventDisabled; } }

		bool Seltalia.Shared.IBrain.DoInvariantThoughts(Seltalia.Shared.IActivity upToThisActivity, bool removeDoWork, out bool skipToNextFrame)
		{
			return impl.DoInvariantThoughts(upToThisActivity, removeDoWork, out skipToNextFrame);
		}

		void Seltalia.Shared.IBrain.HandleWork()
		{
			impl.HandleWork();
		}

		bool Seltalia.Shared.IBrain.HandleInstruction(Seltalia.Shared.BrainInstruction next, Seltalia.Shared.IActivity fromActivity, bool removeDoWork)
		{
			return impl.HandleInstruction(next, fromActivity, removeDoWork);
		}

		bool Seltalia.Shared.IBrain.IsPerforming(Seltalia.Shared.IActivity activity)
		{
			return impl.IsPerforming(activity);
		}

		Seltalia.Shared.BrainImpl Seltalia.Shared.IBrain._editor_impl { get { return impl; } }

		/// <summary>
		/// The comparison uses Unity's overloaded equality, so a destroyed brain reports "null"
		/// instead of reading name on a destroyed object.
		/// </summary>
		string Seltalia.Shared.IBrain.ProfilingName { get { return (this == null) ? "null" : name; } }

		void Seltalia.Shared.IBrain.OnBrokenBrain()
		{
			impl.OnBrokenBrain();
		}

		void Seltalia.Shared.IBrain.EvilLog(string text, params object[] param)
		{
		}

		void Seltalia.Shared.IBrain.OnPingPongActivity()
		{
		}

		/// <summary>
		/// Returns the first registered activity that implements IBrainStartActivity, or null,
		/// always paired with a null parameter.
		/// </summary>
		public Seltalia.Shared.Pair<Seltalia.Shared.IActivity, object> GetCurrentDefaultActivity()
		{
			Seltalia.Shared.IActivity activity = this.GetActivities<Seltalia.Shared.IActivity>().FirstOrDefault(a => typeof(Seltalia.Shared.IBrainStartActivity).IsAssignableFrom(a.GetType()));
			return Seltalia.Shared.Pair.Create(activity, (object)null);
		}

		public void SetNewBrain(Seltalia.Shared.IActivity activity, object param)
		{
			impl.SetNewBrain(activity, param);
		}

		public void ResetBrain()
		{
			impl.ResetBrain();
		}

		/// <summary>
		/// Call this before any other member, since impl, anim and visualJobs stay null until here.
		/// anim is set before CreateVisualJobs because each job's Init receives it.
		/// </summary>
		public void Init(GameObject go, AnimationInterface anim)
		{
			impl = new Seltalia.Shared.BrainImpl();
			impl.Init(this, Globals.Updater);

			this.anim = anim;
			CreateVisualJobs();

			currentJob = visualJobs[(int)VisualBrainCommand.idle];
			// Idle is started directly with an empty parameter list, no onto activity and
			// removeDoWork false. SetCurrentBase then starts it again onto idle.
			impl.HandleInstruction(Seltalia.Shared.BrainInstruction.Start(currentJob, new VisualCommandParamList(new VisualCommandParam[0]), Seltalia.Shared.BrainAbortAction.Continue), null, false);

			SetCurrentBase(VisualBrainCommand.idle);
		}
		
		/// <summary>
		/// Makes one slot per VisualBrainCommand value. Every subtype is created and added to
		/// activities even when its slot is already taken, so a duplicate stays registered but is
		/// never used. Empty slots then fall back to the idle job, so later lookups by command
		/// index only return null if no idle job exists.
		/// </summary>
		private void CreateVisualJobs()
		{
			// Create
			visualJobs = new VisualActivity[Enum<VisualBrainCommand>.GetNumberOfValues()];
			foreach(Type type in TypeUtils.AllSubTypes(typeof(VisualActivity)))
			{
				var job = (VisualActivity) AddActivity(type);
				job.Init(this, anim);

				if (visualJobs[(int)job.type] != null)
				{
					Debug.LogError("Multiple VisualJob's implementing type " + job.type + ": " + visualJobs[(int)job.type].GetType() + " and " + job.GetType());
				}
				else
				{
					visualJobs[(int)job.type] = job;
				}
			}

			// Hole stopfen
			for(int i = 0; i < visualJobs.Length; ++i)
			{
				if (visualJobs[i] == null)
				{
					Debug.LogError("Missing VisualJob for type " + (VisualBrainCommand)i);
					visualJobs[i] = visualJobs[(int)VisualBrainCommand.idle];
				}
			}
		}

		public void SetCurrentBase(VisualBrainCommand newBase, params VisualCommandParam[] parameters)
		{
			currentBase = newBase;
			currentJob = visualJobs[(int)newBase];
			// The idle job is passed as the activity to start onto, whatever the new base is.
			StartActivity(currentJob, new VisualCommandParamList(parameters), visualJobs[(int)VisualBrainCommand.idle]);
		}

		/// <summary>
		/// The command is started onto the current base job. If the command has the same type as
		/// the base, it goes onto the nothing job instead, so no job is started onto itself.
		/// Example: with base idle, SetCurrentCommand(idle) starts onto visualJobs[nothing].
		/// </summary>
		public void SetCurrentCommand(VisualBrainCommand newType, params VisualCommandParam[] parameters)
		{
			currentJob = visualJobs[(int)newType];

			VisualBrainCommand pushOntoCommand = currentBase;
			if (currentJob != null && pushOntoCommand == currentJob.type)
				pushOntoCommand = VisualBrainCommand.nothing;

			StartActivity(currentJob, new VisualCommandParamList(parameters), visualJobs[(int)pushOntoCommand]);
		}

		private void StartActivity(Seltalia.Shared.IActivity newActivity, VisualCommandParamList parameters, Seltalia.Shared.IActivity onto)
		{
			// Unlike the start in Init, this one passes removeDoWork true and then queues a
			// zero-delay timed event.
			impl.HandleInstruction(Seltalia.Shared.BrainInstruction.Start(newActivity, parameters, Seltalia.Shared.BrainAbortAction.Continue), onto, true);
			impl.AddTimedEvent(0f);
		}

		/// <summary>
		/// Returns to idle only if the current job has the expected type and Matches confirms it is
		/// running with identical parameters. This keeps a stale remove from cancelling a newer
		/// command of the same type. Example: after SetCurrentCommand(state, Target=swim),
		/// RemoveCurrentCommand(state, Target=walk) does nothing. After SetCurrentBase, currentJob
		/// is the base job, so a matching remove also replaces the base with idle.
		/// </summary>
		public void RemoveCurrentCommand(VisualBrainCommand expectedType, params VisualCommandParam[] parameters)
		{
			if (currentJob.type != expectedType)
				return;

			if (!currentJob.Matches(new VisualCommandParamList(parameters)))
				return;

			SetCurrentCommand(VisualBrainCommand.idle);
		}

		public void SetModifier(MecanimParameter state, bool value)
		{
			anim.SetModifierState(state, value);
		}

		/// <summary>
		/// Filters by runtime type assignability, so a base class or interface returns every
		/// matching subclass in the order they were added.
		/// </summary>
		public IEnumerable<Seltalia.Shared.IActivity> GetActivities(Type type)
		{
			return activities.Where(a => type.IsAssignableFrom(a.GetType())).Cast<Seltalia.Shared.IActivity>();
		}

		public IEnumerable<T> GetActivities<T>() where T : Seltalia.Shared.IActivity
		{
			return GetActivities(typeof(T)).Cast<T>();
		}

		public Seltalia.Shared.IActivity GetActivity(Type type)
		{
			return GetActivities(type).FirstOrDefault();
		}

		public T GetActivity<T>() where T : Seltalia.Shared.IActivity
		{
			return GetActivities<T>().FirstOrDefault();
		}

		/// <summary>
		/// Creates a new instance only when no registered activity is assignable to the type.
		/// </summary>
		public Seltalia.Shared.IActivity GetOrAddActivity(Type type)
		{
			Seltalia.Shared.IActivity activity = GetActivity(type);
			if (activity == null)
				return AddActivity(type);

			return activity;
		}

		public T GetOrAddActivity<T>() where T : Seltalia.Shared.IActivity
		{
			var activity = GetActivity<T>();
			if (activity == null)
				return AddActivity<T>();

			return (T) activity;
		}

		public T AddActivity<T>() where T : Seltalia.Shared.IActivity
		{
			return (T) AddActivity(typeof(T));
		}

		/// <summary>
		/// The type must implement IActivity and also derive from ScriptableObject, because
		/// ScriptableObject.CreateInstance creates it.
		/// </summary>
		public Seltalia.Shared.IActivity AddActivity(Type type)
		{
			LoggingBase<UnityEngine.Object>.Assert(this, typeof(Seltalia.Shared.IActivity).IsAssignableFrom(type), "Can only add IActivity. " + type.Name + " is not.");
			var activity = ScriptableObject.CreateInstance(type);
			activities.Add(activity);
			return (Seltalia.Shared.IActivity) activity;
		}

		public void PushActivityInfo(Seltalia.Shared.ActivityInfo i)
		{
		}

		public void PopActivityInfo()
		{
		}
	}
}
