using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System;
using UnityEditor;
using UnityEngine;
using Seltalia.Client;
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using SeltaliaAsync.Evil.AsyncDPM;
using SeltaliaAsync.Evil.MeshBaking;
using Debug = UnityEngine.Debug;

// This is a simple client side debug server that has extremely useful methods for drawing lines, text and points in the world.
// Quite convenient. All methods of this class should be in the form AddXXX and they behave in the same way.
// Since this draws using the OnGUI() event on the camera, it is a slightly expensive draw routine. You can easily disable
// this in the shipping build.

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class DPM : MonoBehaviour, IDPM
	{
		public	Texture2D rangeWhiteCircle;
		public	GameObject marker;
		public	GameObject markerArrow;
		public	Mesh sphereMesh;

		private	static DPM		_instance = null;
		
		private int timeUpdateFrame;
		private float lastRealtimeSinceStartup = 0f;
		private float deltaTime;
		private int onGuiFrame;
		private int lateUpdateFrame;
		private int onSceneViewFrame;

		public static	Action	Editor_OnDrawGizmos;

		public static DPM instance
		{
			get
			{
				if (_instance == null)
				{
					// Again, search on find.
					_instance = UnityEngine.Object.FindObjectOfType(typeof(DPM)) as DPM;
	
					// Fallback, weird.
					if (_instance == null)
					{
						// Hmmm, try to see if we have not already created the thing.
						GameObject g = GameObject.Find("/_Debug");
						if (g == null)
						{
							// Okay, it doesn't exist, so let's do this.
							g = new GameObject("_Debug");
						}
						
						_instance = g.GetOrAddComponent<DPM>();
					}
				}
				
				return _instance;
			}
		}

		public	bool					drawAsync = true;

		Dictionary<string, TileMarkerCollection>	markTileLayers = new Dictionary<string, TileMarkerCollection>();
		
		public class TileMarker
		{
			public	Tile				tile;
			public	Color				color;
			public	MeshInstanceReference	mesh;
		}
		
		List<TileMarker>				debugTileMarkers = new List<TileMarker>();

		struct DebugMarkerMaterial
		{
			public	Color				color;
			public	Material			material;
		}
		
		List<DebugMarkerMaterial>	debugMarkerMaterials = new List<DebugMarkerMaterial>();

		[Serializable]
		class Primitive
		{
			public Type type;
			public string text;
			public Vector3 pos;
			public Vector3 pos2;
			public Vector3 pos3;
			public Vector3 pos4;
			public Color color;
			public Color color2;
			public float timeout;
			public bool depthTest = true;
			public bool posIs2D = false;
			public GameObject gameObject;
			public Quaternion rotation;
			public float height;
			public float radius;
			public	Tile		tile = Tile.Invalid;
		}

		[Conditional("DEBUG")]
		public static void AddCapsule(Vector3 center, Quaternion rotation, float radius, float height, Color color, float timeout)
		{
			instance.primitives.Add(new Primitive()
			{
				type = Type.Capsule,
				color = color,
				pos = center,
				rotation = rotation,
				radius = radius,
				height = height,
				timeout = timeout
			});
		}

		[Conditional("DEBUG")]
		public static void AddSphere(Vector3 center, float radius, Color color, float timeout)
		{
			instance.primitives.Add(new Primitive()
			{
				type = Type.Capsule,
				color = color,
				pos = center,
				rotation = Quaternion.identity,
				radius = radius,
				height = radius,
				timeout = timeout
			});
		}

		[Conditional("DEBUG")]
		public static void AddLine(Vector3 pos, Vector3 pos2, Color color, float timeout)
		{
			instance.primitives.Add(new Primitive()
			{
				type = Type.Line,
				color = color,
				pos = pos,
				pos2 = pos2,
				timeout = timeout
			});
		}
		
		[Conditional("DEBUG")]
		public static void AddPoint(Vector3 pos, Color color, float timeout, bool depthTest)
		{
			instance.primitives.Add(new Primitive()
			{
				type = Type.Point,
				color = color,
				pos = pos,
				timeout = timeout,
				depthTest = depthTest
			});
		}

		[Conditional("DEBUG")]
		public static void AddText(string text, Vector3 pos, Color color, float timeout)
		{
			instance.primitives.Add(new Primitive()
			{
				type = Type.Text,
				color = color,
				text = text,
				pos = pos,
				timeout = timeout,
			});
		}

		[Conditional("DEBUG")]
		public static void AddText2D(string text, Vector2 pos, Color color, float timeout)
		{
			instance.primitives.Add(new Primitive()
			{
				type = Type.Text,
				color = color,
				text = text,
				pos = pos,
				posIs2D = true,
				timeout = timeout
			});
		}

		[Conditional("DEBUG")]
		public static void AddTriangles(AsyncMesh mesh, Matrix4x4 transform, Color color, Color outlineColor, float timeout = 0f)
		{
			for (int j = 0; j < mesh.SubMeshCount; j++)
			{
				var indexCount = mesh.GetIndexCount(j);

				for (int i = 0; i < indexCount; i += 3)
				{
					Vector3 pos = transform.MultiplyPoint3x4(mesh.GetPosition(mesh.GetIndex(j, i)));
					Vector3 pos2 = transform.MultiplyPoint3x4(mesh.GetPosition(mesh.GetIndex(j, i + 1)));
					Vector3 pos3 = transform.MultiplyPoint3x4(mesh.GetPosition(mesh.GetIndex(j, i + 2)));

					instance.primitives.Add(new Primitive()
					{
						type = Type.Rectangle,
						color = color,
						color2 = outlineColor,
						pos = pos,
						pos2 = pos2,
						pos3 = pos3,
						pos4 = pos3,
						timeout = timeout
					});
				}
			}
		}

		public static GameObject CreateLightRange(Vector3 center, float radius, Color color)
		{
			// Allow our routines to function in edit mode.
			// "awake" is unity messaging name, but doesn't mean it gets messaged now!
			instance.Awake();

			GameObject rangeObj = new GameObject("DPM Range Marker", typeof(Light));
			rangeObj.SetHideFlags(GoodHideFlags.HideAndDontSave);

			var rangeLight = rangeObj.GetComponent<Light>();
			rangeLight.type = LightType.Spot;
			rangeLight.spotAngle = 1f;
			rangeLight.range = 10000f;
			rangeLight.cookie = instance.rangeWhiteCircle;
			rangeLight.color = color;
			rangeLight.cullingMask = 132608;

			// Set rotation to point down.
			rangeLight.transform.rotation = Quaternion.FromToRotation(Vector3.forward, Vector3.down);

			// Set to its location. Use ortho scale to experiment.
			rangeObj.transform.position = new Vector3(
				center.x,
				center.y + 229.177f * radius,
				center.z
			);

			return rangeObj;
		}

		[Conditional("DEBUG")]
		public static void AddRange(Vector3 center, float radius, Color color, float timeout)
		{
			GameObject rangeObj = CreateLightRange(center, radius, color);

			instance.primitives.Add(new Primitive()
			{
				type = Type.GameObject,
				gameObject = rangeObj,
				timeout = timeout
			});
		}

		public static GameObject AddMarker(Vector3 pos, Color color, float timeout)
		{
			GameObject marker = (GameObject)UnityEngine.Object.Instantiate(instance.marker, pos, Quaternion.identity);
			marker.MakeTemp("DPM Marker");

			if (color != Color.white)
			{
				Material material = marker.GetComponent<Renderer>().sharedMaterial.Clone();
				material.SetHideFlags(GoodHideFlags.DontSave);
				material.color = color;
				marker.GetComponent<Renderer>().material = material;
			}

			instance.primitives.Add(new Primitive()
			{
				type = Type.GameObject,
				gameObject = marker,
				timeout = timeout
			});

			return marker;
		}

		public static GameObject AddMarker(Vector3 pos, Quaternion rotation, Color color, float timeout)
		{
			GameObject marker = (GameObject)UnityEngine.Object.Instantiate(instance.markerArrow, pos, rotation);
			marker.MakeTemp();
			marker.PutIntoContainer(GameObjectContainers.DPM_Marker);

			instance.primitives.Add(new Primitive()
			{
				type = Type.GameObject,
				gameObject = marker,
				timeout = timeout
			});

			return marker;
		}

		public static TileMarker CreateTileMarkerObject(Tile tile, Color color)
		{
			TileManagerClient localTileManager = TileManagerClient.GetTileManager(tile);
			StaticGeometryManager localStaticGeometryManager = StaticGeometryManager.GetStaticGeometryManager(tile.Center);

			if (localTileManager == null || localStaticGeometryManager == null)
			{
				return null;
			}

			TileMarker marker = new TileMarker();
			marker.tile = tile;
			marker.color = color;

			var plane = TileManagerClient.GetSingleTilePlane();

			Material[] materials =
			{
				instance.GetTileMarkerMaterial(color)
			};

			int tileSetIndex = localTileManager.CloakedTileField.GetTileSetIndex(tile);
			Seltalia.Evil.TileSet tileSet = localTileManager.tileSets[tileSetIndex];
			float heightScale = tileSet.heightScale;

			float cloakOffset = (tile.IsCloakDigged() ? (0f) : (2.2f * heightScale));

			Vector3 wsTilePos = tile.GetCenterVec3() + new Vector3(0, cloakOffset + 0.2f, 0);

			marker.mesh = localStaticGeometryManager.AddMesh(plane, materials, wsTilePos, Quaternion.identity, Vector3.one, MeshInstanceData.Options.GenerateShadows);

			instance.debugTileMarkers.Add(marker);

			return marker;
		}

		public static void RemoveTileMarkerObject(ref TileMarker marker)
		{
			if (marker == null)
			{
				return;
			}

			StaticGeometryManager localStaticGeometryManager = StaticGeometryManager.GetStaticGeometryManager(marker.tile.Center);

			if (_instance == null || localStaticGeometryManager == null)
			{
				return;
			}

			localStaticGeometryManager.RemoveMesh(marker.mesh);

			instance.debugTileMarkers.Remove(marker);
			marker = null;
		}

		[Conditional("DEBUG")]
		public static void MarkTile(Tile tile, Color color, Texture texture, string token)
		{
			TileMarkerCollection collection;
			
			if (!instance.markTileLayers.TryGetValue(token, out collection))
			{
				collection = new TileMarkerCollection();
				instance.markTileLayers.Add(token, collection);
			}
			
			collection.SetTileColor(tile, color, texture);
		}
		
		[Conditional("DEBUG")]
		public static void MarkTileSingle(Tile tile, Color color, Texture texture, string token)
		{
			TileMarkerCollection collection;
			
			if (!instance.markTileLayers.TryGetValue(token, out collection))
			{
				collection = new TileMarkerCollection();
				instance.markTileLayers.Add(token, collection);
			}
			
			collection.SetSingleTileColor(tile, color, texture);
		}
		
		[Conditional("DEBUG")]
		public static void UnmarkTile(Tile tile, string token)
		{
			TileMarkerCollection collection;
			
			if (!instance.markTileLayers.TryGetValue(token, out collection))
			{
				return;
			}
			
			collection.RemoveMarker(tile);
		}
		
		[Conditional("DEBUG")]
		public static void UnmarkTiles(string token)
		{
			TileMarkerCollection collection;

			if (!instance.markTileLayers.TryGetValue(token, out collection))
			{
				return;
			}
			
			collection.Clear();
			instance.markTileLayers.Remove(token);
		}
		
		float GetDeltaTime(ref int lastFrame)
		{
			if (lastFrame == Time.frameCount)
			{
				return 0;
			}

			lastFrame = Time.frameCount;

			if (Time.frameCount != timeUpdateFrame)
			{
				float now = Time.realtimeSinceStartup;
				deltaTime = Mathf.Max(0, now - lastRealtimeSinceStartup);
				lastRealtimeSinceStartup = now;

				timeUpdateFrame = Time.frameCount;
			}
			
			return deltaTime;
		}

		public void Clear()
		{
			primitives.Clear();
		}

		void OnGUI()
		{
			float deltaTime = GetDeltaTime(ref onGuiFrame);

			for (int i = primitives.Count - 1; i >= 0; i--)
			{
				Primitive p = primitives[i];
				
				if (GetDrawType(p.type) != DrawType.OnGui)
				{
					continue;
				}

				DrawPrimitive(p);

				TimeoutPrimitive(i, deltaTime);
			}
		}

		void LateUpdate()
		{
			float deltaTime = GetDeltaTime(ref lateUpdateFrame);

			for (int i = primitives.Count - 1; i >= 0; i--)
			{
				Primitive p = primitives[i];

				if (GetDrawType(p.type) != DrawType.LateUpdate)
				{
					continue;
				}

				DrawPrimitive(p);
				TimeoutPrimitive(i, deltaTime);
			}
		}

		void OnSceneView(SceneView sceneView)
		{
			float deltaTime = GetDeltaTime(ref onSceneViewFrame);

			for (int i = primitives.Count - 1; i >= 0; i--)
			{
				Primitive p = primitives[i];
				
				if (GetDrawType(p.type) != DrawType.OnSceneView)
				{
					continue;
				}

				DrawPrimitive(p);
				TimeoutPrimitive(i, deltaTime);
			}

			if (drawAsync)
			{
				HandleAsyncDPMs();
			}
		}

		private void HandleAsyncDPMs()
		{
			using (var listAccessor = ListAccessor.Get())
			{
				for (int i = 0; i < listAccessor.DPMs.Count; i++)
				{
					var dpmGetter = listAccessor.DPMs[i];

					dpmGetter.Aquire();

					using (var dpm = dpmGetter)
					{
						foreach (var rectangle in dpm.solidRectanglesWithOutline)
						{
							DrawSolidRectangleWithOutline(rectangle.verts, rectangle.faceColor, rectangle.outlineColor);
						}

						foreach (var circle in dpm.solidCircles)
						{
							DrawSolidCircle(circle.center, circle.normal, circle.radius, circle.faceColor);
						}
					}
				}
			}
		}

		public void DrawSolidRectangleWithOutline(float3[] verts, float4 faceColor, float4 outlineColor)
		{
			Vector3[] vertsV3 = new Vector3[]
			{
				new Vector3(verts[0].x, verts[0].y, verts[0].z),
				new Vector3(verts[1].x, verts[1].y, verts[1].z),
				new Vector3(verts[2].x, verts[2].y, verts[2].z),
				new Vector3(verts[3].x, verts[3].y, verts[3].z),
			};

			Color faceColorV4 = new Color(faceColor.x, faceColor.y, faceColor.z, faceColor.w);
			Color outlineColorV4 = new Color(outlineColor.x, outlineColor.y, outlineColor.z, outlineColor.w);

			Handles.DrawSolidRectangleWithOutline(vertsV3, faceColorV4, outlineColorV4);
		}

		public void DrawSolidCircle(float3 center, float3 normal, float radius, float4 faceColor)
		{
			Color faceColorV4 = new Color(faceColor.x, faceColor.y, faceColor.z, faceColor.w);

			Handles.color = faceColorV4;

			Handles.DrawSolidDisc(new Vector3(center.x, center.y, center.z), new Vector3(normal.x, normal.y, normal.z), radius);
		}

		DrawType GetDrawType(Type type)
		{
			if (type == Type.Text)
			{
				return DrawType.OnGui;
			}

			if (type == Type.Rectangle)
			{
				return DrawType.OnSceneView;
			}
			
			return DrawType.LateUpdate;
		}

		void TimeoutPrimitive(int i, float deltaTime)
		{
			Primitive p = primitives[i];
			
			if (p.timeout >= 0.0f)
			{
				if (p.timeout > 0.0f)
				{
					p.timeout -= deltaTime;
				}

				if (p.timeout <= 0.0f)
				{
					primitives.RemoveAt(i);
					
					if (p.type == Type.GameObject && p.gameObject)
					{
						UnityEngine.Object.DestroyImmediate(p.gameObject);
					}
				}
			}
		}

		void DrawPrimitive(Primitive p)
		{
			if (p.type != Type.GameObject)
			{
				GUI.color = p.color;
				Vector3 pos = GodsCamera.mainCamera.WorldToScreenPoint(p.pos);
				Vector2 pos2d = new Vector2(pos.x, Screen.height - pos.y);

				if (p.posIs2D)
				{
					pos2d = new Vector2(p.pos.x, p.pos.y);
				}

				switch (p.type)
				{
					case Type.Text:
						GUI.Label(new Rect(pos2d.x, pos2d.y, 500, 100), p.text);
						break;

					case Type.Line:
						Debug.DrawLine(p.pos, p.pos2, p.color, 0, p.depthTest);
						break;

					case Type.Point:
						Debug.DrawLine(p.pos - Vector3.up * 0.1f, p.pos + Vector3.up * 0.1f, p.color, 0, p.depthTest);
						Debug.DrawLine(p.pos - Vector3.left * 0.1f, p.pos + Vector3.left * 0.1f, p.color, 0, p.depthTest);
						Debug.DrawLine(p.pos - Vector3.forward * 0.1f, p.pos + Vector3.forward * 0.1f, p.color, 0, p.depthTest);
						break;

					case Type.Capsule:
						Matrix4x4 mtx = new Matrix4x4();
						mtx.SetTRS(p.pos, p.rotation, new Vector3(p.radius * 2.0f, p.radius * 2.0f, p.height));
						Mesh mesh = sphereMesh;
						Material material = GetTileMarkerMaterial(p.color);
						Graphics.DrawMesh(mesh, mtx, material, 0);
						break;

					case Type.Rectangle:
						Vector3[] verts = { p.pos, p.pos2, p.pos3, p.pos4 };
						Handles.DrawSolidRectangleWithOutline(verts, p.color, p.color2);
						break;
				}

			}
		}

		public Material GetTileMarkerMaterial(Color color)
		{
			foreach (DebugMarkerMaterial debugMarkerMaterial in debugMarkerMaterials)
			{
				if (debugMarkerMaterial.color.Equals(color))
				{
					return debugMarkerMaterial.material;
				}
			}

			Material material = new Material(Shader.Find("Transparent/Diffuse"));
			material.color = color;
			material.SetHideFlags(GoodHideFlags.DontSave);
			DebugMarkerMaterial newDebugMarkerMaterial = new DebugMarkerMaterial();
			newDebugMarkerMaterial.color = color;
			newDebugMarkerMaterial.material = material;

			debugMarkerMaterials.Add(newDebugMarkerMaterial);

			return newDebugMarkerMaterial.material;
		}

		void Awake()
		{
			if (rangeWhiteCircle == null)
			{
#if UNITY_EDITOR
				rangeWhiteCircle = AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/Test/test_white_circle.png");
#endif
			}

			if (marker == null)
			{
#if UNITY_EDITOR
				marker = AssetDatabase.LoadAssetAtPath<GameObject>("Assets/Test/engine/engi_marker_ring.FBX");
#endif
			}

			if (markerArrow == null)
				{
#if UNITY_EDITOR
					markerArrow = AssetDatabase.LoadAssetAtPath<GameObject>("Assets/Test/engine/engi_marker_arrow.FBX");
#endif
				}
		}
		
		void OnEnable()
		{
			_instance = this;
			UpdateAlwaysCaller.onSceneGUIDelegate += OnSceneView;
		}

		void OnDisable()
		{
			UpdateAlwaysCaller.onSceneGUIDelegate -= OnSceneView;
		}

		void OnDestroy()
		{
			foreach (Primitive p in primitives)
			{
				if (p.gameObject)
				{
					DestroyImmediate(p.gameObject);
				}
			}
			
			primitives.Clear();
			
			foreach (TileMarkerCollection c in markTileLayers.Values)
			{
				c.Clear();
			}
			
			markTileLayers.Clear();
		}
		
		void OnDrawGizmos()
		{
			if(Editor_OnDrawGizmos != null)
			{
				Editor_OnDrawGizmos();
			}
		}
		
		enum Type
		{
			Text,
			Line,
			Point,
			Capsule,
			Rectangle,
			GameObject,
		}
		
		enum DrawType
		{
			LateUpdate,
			OnGui,
			OnSceneView,
		}
		
		List<Primitive> primitives = new List<Primitive>();
	}
}
