/*
 * Abstract sink for animator parameters, each set by name as a trigger, bool, int or float;
 * AnimationInterface writes through it.
 */
using UnityEngine;

namespace Seltalia.Client
{
	public abstract class AnimationStateMachine
	{
		public abstract void SetTrigger(string name);
		public abstract void SetBool(string name, bool value);
		public abstract void SetInteger(string name, int value);
		public abstract void SetFloat(string name, float value);
	}
}
