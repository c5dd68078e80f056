/*
 * Reads a matrix's translation column, either as a 3D vector or as an x/z Pos.
 */
using UnityEngine;

public static class Matrix4x4Extensions
{
	public static Vector3 GetTranslation(
		this Matrix4x4 self
	)
	{
		return new Vector3(self.m03, self.m13, self.m23);
	}
	
	public static Pos GetTranslation2D(
		this Matrix4x4 self
	)
	{
		return new Pos(self.m03, self.m23);
	}
}
