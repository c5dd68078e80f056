/*
 * One-shot release step: EnableThought lowers the held thought's disable lock count by one,
 * disposes any thought set in thoughtToDispose, clears both fields and turns IsValid false,
 * returning a null instruction.
 */
using UnityEngine;

namespace Seltalia.Shared
{
	public class EnableThoughtWrapper : ValidatableObject
	{
		public Thought thoughtToEnable;

		public BrainInstruction EnableThought()
		{
			if(thoughtToEnable != null)
				thoughtToEnable.disableLockCount--;
			thoughtToEnable = null;
			Thought disposeThought = thoughtToDispose;
			thoughtToDispose = null;
			if(disposeThought != null)
				disposeThought.Dispose();
			isValid = false;
			return null;
		}

		public Thought thoughtToDispose;
		bool isValid = true;
		public override bool IsValid()
		{
			return isValid;
		}
	}
}
