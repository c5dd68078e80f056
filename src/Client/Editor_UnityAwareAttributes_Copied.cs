using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Makes an enum flag as a Mask in the inspector
	/// </summary>
	public class EnumFlagsAttribute : PropertyAttribute
	{
		public EnumFlagsAttribute() { }
	}

	/// <summary>
	/// Drop down property for use with dropmask.cs to make a dropdown bitmask selection list.
	/// </summary>
	public class BitMaskAttribute : PropertyAttribute
	{
		public System.Type propType;
		public BitMaskAttribute(System.Type aType)
		{
			propType = aType;
		}
	}

	/// <summary>
	/// Converts NGUI's color picker into a compact one on the Inspector.
	/// Such as color picker will be rendered when you are using NGUIColorAttribute with Color property.
	/// This is adapted from NGUI source.
	/// </summary>
	public class NGUIColorAttribute : PropertyAttribute
	{
		public NGUIColorAttribute() { }
	}
}
