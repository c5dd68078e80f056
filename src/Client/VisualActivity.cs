/*
 * Base class for animation activities that VisualBrain runs through its shared brain
 * implementation. Each subclass implements the public Init by calling the protected Init with its
 * own VisualBrainCommand, which decides the VisualBrain slot it fills. OnPush unpacks
 * BrainData.Parameter as a VisualCommandParamList for subclasses, and Matches compares it with a
 * caller's list.
 */
using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public abstract class VisualActivity : ScriptableObject, IDisposable, Seltalia.Shared.IActivity, Seltalia.Shared.IValidatableObject
	{
		protected AnimationInterface state;
		public VisualBrainCommand type;

		protected VisualActivity() {}
		
		public abstract void Init(VisualBrain brain, AnimationInterface state);

		protected VisualBrain visualBrain { get; private set; }
		public Seltalia.Shared.IBrain Brain { get { return visualBrain; } }
		public Seltalia.Shared.ActivityBrainData BrainData { get; set; }

        /// <summary>
        /// Must run before OnPush or Matches, because both read BrainData, which is only created
        /// here.
        /// </summary>
        protected void Init(VisualBrain brain, AnimationInterface state, VisualBrainCommand type)
		{
			visualBrain = brain;
			this.state = state;
			this.type = type;

			BrainData = new Seltalia.Shared.ActivityBrainData();
			BrainData.EvalPerformType(this);
		}

		public void OnPush()
		{
			// With no parameter stored, overrides receive default(VisualCommandParamList), whose
			// parameters array is null.
			if (BrainData.Parameter == null)
				OnPush(default(VisualCommandParamList));
			else
				OnPush((VisualCommandParamList) BrainData.Parameter);
		}

		protected virtual void OnPush(VisualCommandParamList parameters)
		{
		}

		public virtual void OnPop()
		{
		}

		public virtual void Dispose()
		{
		}

		/// <summary>
		/// True only while the brain performs this activity, both lists have the same count, and
		/// every stored name is in the given list with an equal value; order does not matter.
		/// Example: stored {Target=walk} with given {Target=walk} gives true; given {Target=run}
		/// gives false.
		/// </summary>
		public virtual bool Matches(VisualCommandParamList parameters)
		{
			if (!Brain.IsPerforming(this))
				return false;

			VisualCommandParamList current = (VisualCommandParamList)BrainData.Parameter;

			if (current.parameters.Length != parameters.parameters.Length)
				return false;

			for (int i = 0; i < current.parameters.Length; ++i)
			{
				MecanimParameter value;
				if (parameters.Get(current.parameters[i].name, out value) == VisualCommandParamList.GetResult.missing)
					return false;

				bool equal = value == current.parameters[i].value;
				if (!equal)
					return false;
			}

			return true;
		}

        protected Seltalia.Shared.Thought thought { get { return Brain.CreateThought(this); } }
	}
}
