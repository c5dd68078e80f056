// Stand-in for the Unity engine: LayerMask and the layer names (the engine's built-in ones).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		// The project's layer names by index; the stand-in knows the engine's built-in ones.
		internal static readonly string[] s_Names = new string[32];

		static LayerMask()
		{
			s_Names[0] = "Default";
			s_Names[1] = "TransparentFX";
			s_Names[2] = "Ignore Raycast";
			s_Names[4] = "Water";
			s_Names[5] = "UI";
		}

		int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask result;
			result.m_Mask = intVal;
			return result;
		}

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++)
				if (s_Names[i] == layerName)
					return i;
			return -1;
		}
	}
}
