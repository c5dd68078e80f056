/*
 * Keeps a serialized list of components so each one can be stored at, or looked up by, an integer
 * slot.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Seltalia.Client
{
	public class ComponentIndexer : EvilBehaviour
	{
		[SerializeField]
		private List<Component> index = new List<Component>();
			
		public void IndexSetComponent(Component c, int i)
		{
			// Pads the list with nulls until slot i exists. For example, with Count 2 and i 4,
			// three nulls are added.
			while(i >= index.Count)
			{
				index.Add(null);
			}
				
			index[i] = c;
		}
			
		public int IndexAddComponent(Component c)
		{
			index.Add(c);
			return index.Count-1;
		}
			
		public int IndexGet(Component c)
		{
			return index.IndexOf(c);
		}
			
		public Component IndexGet(int i)
		{	
			return index[i];
		}
	}
}
