// Stand-in for NGUI's NGUITools: the colour text helpers, computed for real.
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// Hex text "RRGGBB", with "AA" appended when the colour is not opaque.
	/// </summary>
	public static string EncodeColor(Color c)
	{
		Color32 c32 = c;
		string text = c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2");
		return c32.a == 255 ? text : text + c32.a.ToString("X2");
	}

	/// <summary>
	/// Reads "RRGGBB" at the offset, and the alpha "AA" when two more hex digits follow; without them the colour is opaque.
	/// </summary>
	public static Color ParseColor(string text, int offset)
	{
		byte a = 255;
		if (text.Length >= offset + 8)
			a = HexByte(text, offset + 6);
		return new Color32(HexByte(text, offset), HexByte(text, offset + 2), HexByte(text, offset + 4), a);
	}

	static byte HexByte(string text, int index)
	{
		return System.Convert.ToByte(text.Substring(index, 2), 16);
	}
}
