/*
 * A PlayMaker action that activates or deactivates parts of a hierarchy chosen by name prefix. On
 * entering the state it walks down from the root object. Blacklisted names stop the walk,
 * whitelisted names are switched with all their children, and any other object is searched further
 * through its children.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Activate/deactivate certain throne room lights and effects, for the hord-awake mission")]
	[ActionCategory(ActionCategory.Character)]
	public class ActivateGameObjectsFiltered : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Link to the throne room base object")]
		public FsmOwnerDefault rootObject;

		[RequiredField]
		[Tooltip("Check to activate, uncheck to deactivate Game Object.")]
		public FsmBool activate;

		[TooltipAttribute("Game object name prefixes: If we find one of those, we (de)activate object and its children")]
		[RequiredField]
		public FsmString[] prefixWhitelist = new FsmString[0];

		[TooltipAttribute("Game object name prefixes: If we find one of those, we ignore object and its childrem")]
		[RequiredField]
		public FsmString[] prefixBlacklist = new FsmString[0];

		public override void Reset()
		{
			rootObject = null;
			activate = true;
		}

		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget(rootObject);
			// A missing root logs a warning and returns without calling Finish.
			if (!go)
			{
				LoggingBase<Object>.Warn(Owner, "Root game object not found");
				return;
			}
			
			Recurse(go);
			
			Finish();
		}

		private void Recurse(GameObject go)
		{
			var name = go.name;
			// The blacklist is checked first, so a name that matches both lists is left untouched,
			// and so are its children.
			for (int i = 0; i < prefixBlacklist.Length; i++)
			{
				if (name.StartsWith(prefixBlacklist[i].Value))
					return; //don't hide children
			}
			
			bool found = false;
			for (int i = 0; i < prefixWhitelist.Length; i++)
			{
				if (name.StartsWith(prefixWhitelist[i].Value))
				{
					found = true;
					break;
				}
			}
			// A whitelisted object is switched as a whole, so nothing below it is checked against
			// either list.
			if (found)
			{
				Seltalia.Client.GameObjectExtensions.SetActiveRecursive(go, activate.Value);
			}else{
				for (int i = 0; i < go.transform.childCount; i++)
				{
					var child = go.transform.GetChild(i).gameObject;
					Recurse(child);
				}
			}
		}
	}
}
