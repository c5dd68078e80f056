/*
 * PlayMaker action that writes a bool into a Mecanim parameter on the owner's Animator. OnEnter
 * works out the parameter name once and hashes it into parameterIdx, and SetNow then uses that
 * hash. With everyFrame set, OnUpdate repeats the write each frame instead of finishing.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Seltalia.Evil {

	[ActionCategory(ActionCategory.Animation)]
	[Tooltip("Sets the value of a boolean mecanim parameter.")]
	public class SetMecanimBool : FsmStateAction {
		[RequiredField, CheckForComponent(typeof(Animator))]
		public FsmOwnerDefault gameObject;
		
		[Tooltip("Name of the mecanim parameter to set. The name of the Bool Value is used when this is set to none."), RequiredField]
		public FsmString targetName;
		
	    [RequiredField]
	    public FsmBool boolValue;

		public bool everyFrame;
		
		int parameterIdx;
		
	    public override void Reset ()
	    {
			targetName = new FsmString();
			targetName.UseVariable = true;     
	        boolValue = null;
	        everyFrame = false;
	    }
	
		public override void OnEnter ()
		{		
			var target = targetName.Value;
			
			// use the name of the FsmBool if the targetName field is empty
			if (boolValue.UsesVariable) {
				// The fallback applies only when boolValue is bound to a variable and targetName
				// is None or a literal empty string. For example, a variable named IsRunning with
				// an empty name sets the IsRunning parameter.
				if (targetName.IsNone || (!targetName.UsesVariable && string.IsNullOrEmpty(targetName.Value))) {
					target = boolValue.Name;
				}
			}

			// The hash is computed once per state entry, so name changes during everyFrame updates
			// are not picked up.
			parameterIdx = Animator.StringToHash(target);

			SetNow ();
			
			if (!everyFrame)
				Finish ();
		}
		
		public override void OnUpdate()
		{
			SetNow ();
		}
		
		void SetNow() {
			// A zero hash is taken to mean no usable parameter, and then nothing is written.
			if (parameterIdx == 0)
				return;

			GameObject go = Fsm.GetOwnerDefaultTarget (this.gameObject);			
			if (go == null)
				return;
						
			Animator animator = go.GetComponent<Animator> ();
			if (animator == null) {
				LogError ("Missing Animator Component!");
				return;
			}
			
			animator.SetBool (parameterIdx, boolValue.Value);
		}
	    
	}
}
