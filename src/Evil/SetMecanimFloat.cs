/*
 * PlayMaker action that writes a float into a Mecanim parameter on the owner's Animator. OnEnter
 * works out the parameter name once and hashes it into parameterIdx, and SetNow then uses that
 * hash. With everyFrame set, OnUpdate rewrites the current floatValue each frame instead of
 * finishing.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Seltalia.Evil {

	[ActionCategory(ActionCategory.Animation)]
	[Tooltip("Sets the value of a float mecanim parameter.")]
	public class SetMecanimFloat : FsmStateAction {
		[RequiredField, CheckForComponent(typeof(Animator))]
		public FsmOwnerDefault gameObject;
		
		[RequiredField]
		[Tooltip("Name of the mecanim parameter to set. The name of the Float Value is used when this is set to none.")]
		public FsmString targetName;
		
	    [RequiredField]
	    public FsmFloat floatValue;
			
		public bool everyFrame;
		
		int parameterIdx;
		
	    public override void Reset ()
	    {
			targetName = new FsmString();
			targetName.UseVariable = true;
	        floatValue = null;
	        everyFrame = false;
	    }
	
		public override void OnEnter ()
		{		
			var target = targetName.Value;
			
			// use the name of the FsmFloat if the targetName field is empty
			if (floatValue.UsesVariable) {
				// The fallback applies only when floatValue is bound to a variable and targetName
				// is None or a literal empty string. For example, a variable named Speed with an
				// empty name drives the Speed parameter.
				if (targetName.IsNone || (!targetName.UsesVariable && string.IsNullOrEmpty(targetName.Value))) {
					target = floatValue.Name;
				}
			}

			// The hash is computed once per state entry, so renaming during everyFrame updates has
			// no effect.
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
			
			animator.SetFloat (parameterIdx, floatValue.Value);
		}
	    
	}
}
