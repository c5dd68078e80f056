/*
 * A pooled box drawn over one tile. Each marker holds a set of layer flags plus a texture and a
 * colour per layer. UpdateVisual picks one layer by a fixed priority and places the box as a wall
 * or floor marker depending on whether the tile is dug. CreateMarker claims an instance from the
 * effect pool and sizes it to the tile. DestroyMarker releases it, and the pool-release hook
 * clears the layers so a reused marker starts empty.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Client
{
	public struct TileMarkerInfo
	{
		public MarkerLayer Layer;
		public Texture Texture;
		public Color Color;

		public TileMarkerInfo(MarkerLayer layer, Texture texture, Color color)
		{
			Layer = layer;
			Texture = texture;
			Color = color;
		}
	}

	public class TileMarker : EvilBehaviour, IPoolLifetime
	{
		/// <summary>
		/// Vertical size of the box; SetMinMax uses it for the y scale and places the centre at
		/// half of it.
		/// </summary>
		const float MARKER_HEIGHT = 3f;
		public MarkerLayer Layer;
		public Color color;

		private Pos min;
		private Pos max;
		
		Tile tile;

		/// <summary>
		/// Loaded from Resources on the first CreateMarker and then shared.
		/// </summary>
		static GameObject markerTemplate;

		/// <summary>
		/// Keyed by the single flag passed to AddLayer. ShowLayer indexes these, so a layer it
		/// shows must have been added.
		/// </summary>
		Dictionary<MarkerLayer, Texture> textures = new Dictionary<MarkerLayer, Texture>();
		Dictionary<MarkerLayer, Color> colors = new Dictionary<MarkerLayer, Color>();

		/// <summary>
		/// One block reused by all markers; SetMinMax fills it and applies it straight away.
		/// </summary>
		static MaterialPropertyBlock sharedPropertyBlock = new MaterialPropertyBlock();

		void IPoolLifetime.OnPoolClaim(Component template)
		{
		}

		void IPoolLifetime.OnPoolRelease(ref float destroyTime)
		{
			Layer = default(MarkerLayer);
			textures.Clear();
			colors.Clear();
		}

		MarkerHighlightType _highlight;

		public MarkerHighlightType Highlight
		{
			get => _highlight;
			set
			{
				_highlight = value;
				// Changing the highlight mode redraws immediately.
				UpdateVisual();
			}
		}

		public Template HighlightRoom;

		public static TileMarker CreateMarker(Tile tile, MarkerLayer layer, Texture texture, Color color)
		{
			UnityEngine.Profiler.BeginSample("CreateMarker");
			try
			{
				if (markerTemplate == null)
				{
					markerTemplate = Resources.Load<GameObject>("TileMarker");
				}

				UnityEngine.Profiler.BeginSample("Claim");
				// Claims the instance at the origin; SetMinMax moves it over the tile afterwards.
				GameObject markerObject = Globals.EffectPool.Claim(markerTemplate, EffectPool.Placement.TransformWS(Vector3.zero, Quaternion.identity));
				UnityEngine.Profiler.EndSample();

				UnityEngine.Profiler.BeginSample("Init");
				{
					markerObject.PutIntoContainer(GameObjectContainers.RuntimeObjects);
					var marker = markerObject.GetComponent<TileMarker>();

					marker.tile = tile;

					EvilBounds bounds = tile.GetBounds();
					marker.SetMinMax(bounds.Min, bounds.Max);
					marker.AddLayer(layer, texture, color);

					UnityEngine.Profiler.EndSample();
					return marker;
				}
			}
			finally
			{
				// Ends the outer CreateMarker sample even if the claim or init throws.
				UnityEngine.Profiler.EndSample();
			}
		}

		public static void DestroyMarker(ref TileMarker marker)
		{
			// Null is a no-op. Otherwise the caller's reference is cleared so the released pooled
			// object is not reused.
			if (marker == null) return;

			GameObject go = marker.gameObject;
			Globals.ReleaseEffect(ref go, EffectPool.ReleaseOptions.NoFadeout);
			marker = null;
		}

		void SetMinMax(Pos min, Pos max)
		{
			this.min = min;
			this.max = max;

			// Centres the box between min and max and sizes it to their span with MARKER_HEIGHT as
			// the vertical size.
			transform.position = (0.5f * (this.max + this.min)).ToVector3(MARKER_HEIGHT * 0.5f);
			transform.localScale = (this.max - this.min).ToVector3(MARKER_HEIGHT);

			// The shader receives x-min, x-max, z-min and z-max in that order.
			Vector4 minMaxValues = new Vector4(min.X, max.X, min.Z, max.Z);
			sharedPropertyBlock.SetVector(MaterialProperties.minMax.nameId, minMaxValues);
			GetComponent<Renderer>().SetPropertyBlock(sharedPropertyBlock);
		}

		void SetHeight(float height)
		{
			var position = transform.position.ToPos().ToVector3Ground();
			// With a y scale of MARKER_HEIGHT, the box top lands at the given height above the
			// ground. Example: 3 spans ground to ground+3, and 0.25 puts the centre at ground-1.25
			// with the top at ground+0.25.
			position.y += height - MARKER_HEIGHT * 0.5f;

			transform.position = position;
		}

		void SetWallMarkerProperties()
		{
			gameObject.SetLayerRecursive(ConstantsClient.Layers.PostEffect);
			SetHeight(MARKER_HEIGHT);
		}

		void SetFloorMarkerProperties()
		{
			gameObject.SetLayerRecursive(ConstantsClient.Layers.Default);
			SetHeight(0.25f);
		}

		public void AddLayer(MarkerLayer layer, Texture texture, Color color)
		{
			// Adds the flag and replaces any texture or colour stored for that layer.
			Layer |= layer;
			if (!textures.ContainsKey(layer))
			{
				textures.Add(layer, texture);
			}
			else
			{
				textures[layer] = texture;
			}

			if (!colors.ContainsKey(layer))
			{
				colors.Add(layer, color);
			}
			else
			{
				colors[layer] = color;
			}

			UpdateVisual();
		}

		public void RemoveLayer(MarkerLayer layer)
		{
			// Clears the flag bits and drops the stored texture and colour.
			Layer &= ~layer;
			if (textures.ContainsKey(layer))
			{
				textures.Remove(layer);
			}

			if (colors.ContainsKey(layer))
			{
				colors.Remove(layer);
			}

			UpdateVisual();
		}

		public void UpdateVisual()
		{
			var tileManager = TileManagerClient.GetCloakedTileField(tile);
			// Without a tile field the marker keeps its current placement and material.
			if (tileManager == null) return;

			var isDigged = tileManager.IsDigged(tile);

			if (isDigged)
			{
				SetFloorMarkerProperties();
			}
			else
			{
				SetWallMarkerProperties();
			}
			
			bool hover = Layer.Has(MarkerLayer.Hover);
			
			bool highlight = Layer.Has(MarkerLayer.Highlight);

			// The first matching branch wins: hover alone, dig cancel, dig, dig preview, fill
			// cancel, fill, fill preview, room, highlight, debug. Some branches pass hover so the
			// shown layer is drawn white.
			if (Layer.Is(MarkerLayer.Hover))
			{
				ShowLayer(MarkerLayer.Hover);
			}
			else if (Layer.Has(MarkerLayer.DigCancel))
			{
				ShowLayer(MarkerLayer.DigCancel);
			}
			else if (Layer.Has(MarkerLayer.Dig))
			{
				ShowLayer(MarkerLayer.Dig, hover);
			}
			else if (Layer.Has(MarkerLayer.DigPreview))
			{
				ShowLayer(MarkerLayer.DigPreview);
			}

			else if (Layer.Has(MarkerLayer.FillCancel))
			{
				ShowLayer(MarkerLayer.FillCancel);
			}
			else if (Layer.Has(MarkerLayer.Fill))
			{
				ShowLayer(MarkerLayer.Fill, hover);
			}
			else if (Layer.Has(MarkerLayer.FillPreview))
			{
				ShowLayer(MarkerLayer.FillPreview);
			}
			else if (Layer.Has(MarkerLayer.Room))
			{
				// Room markers show only on dug tiles.
				if (isDigged)
				{
					ShowLayer(MarkerLayer.Room);
				}
				else
				{
					Hide();
				}
			}
			else if (highlight)
			{
				switch (Highlight)
				{
					case MarkerHighlightType.Custom:
						ShowLayer(MarkerLayer.Highlight, hover);
						break;
					case MarkerHighlightType.Digging:
						if (!isDigged)
						{
							// Stone isn't affected by digging
							ShowLayer(MarkerLayer.Highlight, hover);
						}
						else if (hover)
						{
							ShowLayer(MarkerLayer.Hover);
						}
						else
						{
							Hide();
						}

						break;
					case MarkerHighlightType.Filling:
						if (isDigged)
						{
							// Filling only affects digged spaces
							ShowLayer(MarkerLayer.Highlight, hover);
						}
						else if (hover)
						{
							ShowLayer(MarkerLayer.Hover);
						}
						else
						{
							Hide();
						}

						break;
					case MarkerHighlightType.Room:
						// Tiles belonging to the same room template as HighlightRoom are hidden; a
						// tile with no room has a null template.
						var roomFrom = RoomClient.Get(tile);
						var hoverRoom = roomFrom == null ? null : roomFrom.GetComponent<EntityReference>().entityTemplate;
						if (hover)
						{
							ShowLayer(MarkerLayer.Hover);
						}
						else if (HighlightRoom != hoverRoom && isDigged)
						{
							// Rooms only affect digged spaces
							ShowLayer(MarkerLayer.Highlight, hover);
						}
						else
						{
							Hide();
						}

						break;
				}
			}
			else if (Layer.Has(MarkerLayer.Debug))
			{
				ShowLayer(MarkerLayer.Debug, hover);
			}
			else
			{
				Hide();
			}
		}

		void ShowLayer(MarkerLayer layer, bool hovered = false)
		{
			Renderer renderer = GetComponent<Renderer>();
			// Renderer.material returns a per-renderer material instance, so these writes affect
			// only this marker.
			Material mat = renderer.material;

			mat.SetTexture(MaterialProperties.markerTexture.nameId, textures[layer]);

			// Hovering overrides the layer colour with white.
			mat.color = hovered ? Color.white : colors[layer];
		}
		
		void Hide()
		{
			Renderer renderer = GetComponent<Renderer>();
			Material mat = renderer.material;

			// Hides by clearing the texture and using a fully transparent colour; the renderer
			// stays enabled.
			mat.SetTexture(MaterialProperties.markerTexture.nameId, null);
			
			mat.color = new Color(0, 0, 0, 0);
		}
	}
}
