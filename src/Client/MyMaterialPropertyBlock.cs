/*
 * Keeps each material property value twice: in five serializable lists, one per value kind with a
 * name and value per entry, and in a Unity MaterialPropertyBlock rebuilt from those lists. The
 * setters update or add the list entry by name, write the same value straight into the block by
 * its id, and then raise the change event. Remove deletes the name from every list and rebuilds
 * the block through Init. GetInternal and AssignExternal share the list objects with another
 * owner, and AssignExternal leaves the block holding the old values until Init runs again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// A MaterialPropertyBlock whose values are also kept in serializable lists, so they survive
	/// saving the scene; Init builds the Unity block from the lists again.
	/// </summary>
	[Serializable]
	public class MyMaterialPropertyBlock
	{
		[Serializable] public class ColorProperty { public string name; public Color value; }
		[Serializable] public class FloatProperty { public string name; public float value; }
		[Serializable] public class Matrix4x4Property { public string name; public Matrix4x4 value; }
		[Serializable] public class Vector4Property { public string name; public Vector4 value; }
		[Serializable] public class TextureProperty { public string name; public Texture value; }

		[SerializeField] List<ColorProperty> colors = new List<ColorProperty>();
		[SerializeField] List<FloatProperty> floats = new List<FloatProperty>();
		[SerializeField] List<Matrix4x4Property> matrices = new List<Matrix4x4Property>();
		[SerializeField] List<Vector4Property> vectors = new List<Vector4Property>();
		[SerializeField] List<TextureProperty> textures = new List<TextureProperty>();

		/// <summary>
		/// Not serialized, so it is null after loading or after plain construction; the
		/// propertyBlock getter or Create fills it from the lists.
		/// </summary>
		[NonSerialized] MaterialPropertyBlock block;

		/// <summary>Raised after a value was set or removed.</summary>
		public event Action onPropertyBlockChanged;

		public MaterialPropertyBlock propertyBlock
		{
			get
			{
				// The first access after loading runs Init, so callers always get a block that
				// matches the stored lists.
				if (block == null)
					Init();
				return block;
			}
		}

		public static MyMaterialPropertyBlock Create()
		{
			var result = new MyMaterialPropertyBlock();
			result.Init();
			return result;
		}

		/// <summary>Builds the Unity block from the stored values.</summary>
		public void Init()
		{
			if (block == null)
				block = new MaterialPropertyBlock();
			// Clearing first drops values whose names are no longer in the lists, so a second
			// Init, as Remove does, leaves exactly what the lists hold.
			block.Clear();
			foreach (var p in colors) block.SetColor(p.name, p.value);
			foreach (var p in floats) block.SetFloat(p.name, p.value);
			foreach (var p in matrices) block.SetMatrix(p.name, p.value);
			foreach (var p in vectors) block.SetVector(p.name, p.value);
			// Texture entries with a null value stay in the list but are not put into the block.
			foreach (var p in textures) if (p.value != null) block.SetTexture(p.name, p.value);
		}

		/// <summary>Hands out the stored lists, e.g. to keep them in a component's serialized fields.</summary>
		public void GetInternal(ref List<ColorProperty> colors, ref List<FloatProperty> floats, ref List<Matrix4x4Property> matrices, ref List<Vector4Property> vectors, ref List<TextureProperty> textures)
		{
			// These hand out references, not copies, so entries the caller adds or edits later
			// show up here too.
			colors = this.colors;
			floats = this.floats;
			matrices = this.matrices;
			vectors = this.vectors;
			textures = this.textures;
		}

		/// <summary>Stores the values in the given lists from now on.</summary>
		public void AssignExternal(List<ColorProperty> colors, List<FloatProperty> floats, List<Matrix4x4Property> matrices, List<Vector4Property> vectors, List<TextureProperty> textures)
		{
			this.colors = colors;
			this.floats = floats;
			this.matrices = matrices;
			this.vectors = vectors;
			this.textures = textures;
		}

		/// <summary>
		/// Linear search by name, where only the first match is updated. For example, with floats
		/// holding "_A", SetFloat on "_B" appends an entry, and SetFloat on "_A" again changes that
		/// entry in place without growing the list.
		/// </summary>
		static void Set<T, V>(List<T> list, string name, V value, Func<T, string> getName, Action<T, V> setValue, Func<T> create)
		{
			foreach (var p in list)
			{
				if (getName(p) == name)
				{
					setValue(p, value);
					return;
				}
			}
			var added = create();
			setValue(added, value);
			list.Add(added);
		}

		public void SetColor(MaterialProperty property, Color value)
		{
			// The list is keyed by property.name while the block is written through nameId; the
			// create lambda supplies the name for a new entry.
			Set(colors, property.name, value, p => p.name, (p, v) => p.value = v, () => new ColorProperty { name = property.name });
			propertyBlock.SetColor(property.nameId, value);
			Changed();
		}

		public void SetFloat(MaterialProperty property, float value)
		{
			Set(floats, property.name, value, p => p.name, (p, v) => p.value = v, () => new FloatProperty { name = property.name });
			propertyBlock.SetFloat(property.nameId, value);
			Changed();
		}

		public void SetMatrix(MaterialProperty property, Matrix4x4 value)
		{
			Set(matrices, property.name, value, p => p.name, (p, v) => p.value = v, () => new Matrix4x4Property { name = property.name });
			propertyBlock.SetMatrix(property.nameId, value);
			Changed();
		}

		public void SetVector(MaterialProperty property, Vector4 value)
		{
			Set(vectors, property.name, value, p => p.name, (p, v) => p.value = v, () => new Vector4Property { name = property.name });
			propertyBlock.SetVector(property.nameId, value);
			Changed();
		}

		public void SetTexture(MaterialProperty property, Texture value)
		{
			Set(textures, property.name, value, p => p.name, (p, v) => p.value = v, () => new TextureProperty { name = property.name });
			propertyBlock.SetTexture(property.nameId, value);
			Changed();
		}

		/// <summary>Drops the property from the block.</summary>
		public void Remove(MaterialProperty property)
		{
			// The value kind is not known here, so the name is taken out of all five lists, and
			// out of each one that holds it.
			colors.RemoveAll(p => p.name == property.name);
			floats.RemoveAll(p => p.name == property.name);
			matrices.RemoveAll(p => p.name == property.name);
			vectors.RemoveAll(p => p.name == property.name);
			textures.RemoveAll(p => p.name == property.name);
			// Rebuilding is how the value leaves the block: Init clears it and sets only what the
			// lists still hold.
			Init();
			Changed();
		}

		void Changed()
		{
			// With no subscribers the event is null, so it is only raised when someone listens.
			if (onPropertyBlockChanged != null)
				onPropertyBlockChanged();
		}
	}
}
