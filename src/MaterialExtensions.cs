using System;
using Seltalia.Client;
using UnityEngine;

/// <summary>
/// Wrappers that address shader properties by the cached nameId of a MaterialProperty, rather than
/// by string name.
/// </summary>
public static class MaterialExtensions
{
	public static bool HasPlayerColor(this Material self) {
		// A missing property means no player colour, whatever the keyword state.
		if (!self.HasProperty(MaterialProperties.playerColor.nameId))
			return false;
		// The Mega shader strips out keywords it does not need
		// when building for mobile. e.g. PLAYERCOLOR will never be present if the
		// map does not use it.
		// Unfortunately this causes log spam/asserts since the keyword is still used in the shader.
		if (self.shader.name.EndsWith("/Mega") && !self.IsKeywordEnabled("PLAYERCOLOR"))
			return false;
		return true;
	}
	
	public static Material Clone(
		this Material self
	)
	{
		// this complexity stops us spamming the log with 
		// Instantiating material due to calling renderer.material unity is leaking materials (which already exist so we won't do that)
		var mat = new Material(self);
		// The Material copy constructor is followed by an explicit copy of the shader keywords.
		mat.shaderKeywords = self.shaderKeywords;
		return mat;
	}
		
	public static bool HasProperty(
		this Material self,
		MaterialProperty property
	)
	{
		return self.HasProperty(property.nameId);
	}
	
	public static void SetColor(
		this Material self,
		MaterialProperty property,
		Color value
	)
	{
		self.SetColor(property.nameId, value);
	}
	
	public static void SetFloat(
		this Material self,
		MaterialProperty property,
		float value
	)
	{
		self.SetFloat(property.nameId, value);
	}
	
	public static void SetInt(
		this Material self,
		MaterialProperty property,
		int value
	)
	{
		self.SetInt(property.nameId, value);
	}
	
	public static void SetMatrix(
		this Material self,
		MaterialProperty property,
		Matrix4x4 value
	)
	{
		self.SetMatrix(property.nameId, value);
	}
	
	/// <summary>
	/// Unused components of the Vector4 are padded with zero.
	/// </summary>
	public static void SetVector(
		this Material self,
		MaterialProperty property,
		Vector2 vec
	)
	{
		self.SetVector(property.nameId, new Vector4(vec.x, vec.y, 0f, 0f));
	}
	
	public static void SetVector(
		this Material self,
		MaterialProperty property,
		Vector3 vec
	)
	{
		self.SetVector(property.nameId, new Vector4(vec.x, vec.y, vec.z, 0f));
	}
	
	public static void SetVector(
		this Material self,
		MaterialProperty property,
		Vector4 value
	)
	{
		self.SetVector(property.nameId, value);
	}
	
	public static void SetTexture(
		this Material self,
		MaterialProperty property,
		Texture value
	)
	{
		self.SetTexture(property.nameId, value);
	}
	
	public static Color GetColor(
		this Material self,
		MaterialProperty property
	)
	{
		return self.GetColor(property.nameId);
	}

	public static float GetFloat(
		this Material self,
		MaterialProperty property
	)
	{
		return self.GetFloat(property.nameId);
	}
	
	/// <summary>
	/// Returns the integer property widened to float.
	/// </summary>
	public static float GetInt(
		this Material self,
		MaterialProperty property
	)
	{
		return self.GetInt(property.nameId);
	}
	
	public static Matrix4x4 GetMatrix(
		this Material self,
		MaterialProperty property
	)
	{
		return self.GetMatrix(property.nameId);
	}
	
	public static Vector4 GetVector(
		this Material self,
		MaterialProperty property
	)
	{
		return self.GetVector(property.nameId);
	}
	
	public static Texture GetTexture(
		this Material self,
		MaterialProperty property
	)
	{
		return self.GetTexture(property.nameId);
	}
	
	public static bool HasMainTexture(
		this Material self
	)
	{
		// The property must exist and hold a texture. Both conditions are required.
		return self.HasProperty(MaterialProperties.mainTex.nameId) && self.mainTexture != null;
	}
}
