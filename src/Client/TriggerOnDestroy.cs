/*
 * Raises OnBeingDestroyed with its own transform when Unity destroys this component or its object.
 */
using UnityEngine;
using System;

namespace Seltalia.Client
{
	class TriggerOnDestroy : MonoBehaviour
	{
		public event Action<Transform> OnBeingDestroyed;
		
		void OnDestroy()
		{
			if(OnBeingDestroyed != null) OnBeingDestroyed(transform);
		}
	}
}
