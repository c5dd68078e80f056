/*
 * Empty class with only a parameterless constructor; it holds no state or behaviour.
 */
using UnityEngine;
using Assets.Code.uGUI;

namespace Assets.Code.uGUI
{
	class SpecialCharacter
	{
		public SpecialCharacter()
		{
		}
	}
}
