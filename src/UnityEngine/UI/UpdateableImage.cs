/*
 * An Image that raises OnUpdate with itself from Unity's per-frame Update, so owners can drive its
 * fill.
 */
using System;
using UnityEngine;

namespace UnityEngine.UI
{
	public class UpdateableImage : Image
	{
		public event Action<UpdateableImage> OnUpdate;
		private void Update()
		{
			OnUpdate?.Invoke(this);
		}
	}
}
