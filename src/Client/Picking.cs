using System;
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;

namespace Seltalia.Client
{
	[UpdatePriority(98)]
	[ExecuteInEditMode]
	public class Picking : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		public enum PickMode
		{
			TileTop,
			Floor,
			WalkableGround
		}

		private static Picking _instance;
		private Vector3 _positionUnderMouse;
		private Vector3 _positionTopUnderMouse;
		private Vector3 _positionWalkHeightUnderMouse;
		private Vector3 _positionFloorUnderMouse;
		private Tile _tileTopUnderMouse;
		private Tile _tileFloorUnderMouse;
		private List<GameObject> allSelectablesUnderMouse = new List<GameObject>(10);
		private List<GameObject> allBigSelectablesUnderMouse = new List<GameObject>(10);

		void IEvilUpdate.EvilUpdate()
		{
			var ray = GodsCamera.instance.ViewportPointToRay(GodsCamera.MousePositionViewport);
			if (!PickDungeon(ray, PickMode.TileTop, out _positionTopUnderMouse))
			{
				// A zero position with Tile.Invalid marks a miss; callers should test the tile,
				// since zero is also a real point.
				_positionTopUnderMouse = Vector3.zero;
				_tileTopUnderMouse = Tile.Invalid;
			}
			else
			{
				_tileTopUnderMouse = _positionTopUnderMouse.ToTile();
			}
			if (!PickDungeon(ray, PickMode.Floor, out _positionFloorUnderMouse))
			{
				_positionFloorUnderMouse = Vector3.zero;
				_tileFloorUnderMouse = Tile.Invalid;
			}
			else
			{
				_tileFloorUnderMouse = _positionFloorUnderMouse.ToTile();
			}
			if (!PickDungeon(ray, PickMode.WalkableGround, out _positionWalkHeightUnderMouse))
			{
				// If no walkable ground is hit, fall back to the floor point, which may itself be
				// zero after a floor miss.
				_positionWalkHeightUnderMouse = _positionFloorUnderMouse;
			}

			// Over a dug or missing tile the cursor rests at walk height; over solid rock it rests
			// on the tile top.
			if (_tileTopUnderMouse == Tile.Invalid || _tileTopUnderMouse.IsDigged())
			{
				_positionUnderMouse = _positionWalkHeightUnderMouse;
			}
			else
			{
				_positionUnderMouse = _positionTopUnderMouse;
			}

			UpdateSelectable(ray, allSelectablesUnderMouse, ConstantsClient.Layers.Selectable.Mask());
			UpdateSelectable(ray, allBigSelectablesUnderMouse, ConstantsClient.Layers.SelectableBig.Mask());
		}

		public static Picking instance
		{
			get
			{
				// Unity's null test also treats a destroyed instance as missing. The search can
				// still return null.
				if (_instance) { return _instance; }
				_instance = FindObjectOfType(typeof(Picking)) as Picking;
				return _instance;
			}
		}
		public Vector3 positionUnderMouse { get { return _positionUnderMouse; } }
		public Vector3 positionTopUnderMouse { get { return _positionTopUnderMouse; } }
		public Vector3 positionWalkHeightUnderMouse { get { return _positionWalkHeightUnderMouse; } }
		public Vector3 positionFloorUnderMouse { get { return _positionFloorUnderMouse; } }
		public Tile tileTopUnderMouse { get { return _tileTopUnderMouse; } }
		public Tile tileFloorUnderMouse { get { return _tileFloorUnderMouse; } }
		public GameObject selectableUnderMouse
		{
			get { return allSelectablesUnderMouse.FirstOrDefault() ?? allBigSelectablesUnderMouse.FirstOrDefault(); }
		}
		public GameObject SelectableUnderMousePrecise
		{
			get
			{
				// The precise variant only falls back to big selectables that report
				// HasNoSelectableSmall; the null test skips destroyed objects.
				return allSelectablesUnderMouse.FirstOrDefault() ??
				       allBigSelectablesUnderMouse.Where(s => s != null && s.GetComponent<Selectable>().HasNoSelectableSmall).FirstOrDefault();
			}
		}
		public IList<GameObject> AllSelectablesUnderMouse { get { return allSelectablesUnderMouse; } }
		public IList<GameObject> AllBigSelectablesUnderMouse { get { return allBigSelectablesUnderMouse; } }

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			_instance = this;
		}

		public static Vector3 GetFloorPosition(Vector3 position)
		{
			RaycastHit hit;
			// The ray starts at height 200, so anything above that is never hit. A miss returns
			// the position with y set to 0.
			if (!Physics.Raycast(new Vector3(position.x, 200, position.z), Vector3.down, out hit, float.PositiveInfinity,
			                                     33685504))
			{
				position.y = 0;
				return position;
			}

			return hit.point;
		}

		public static Vector3 GetGroundPosition(Vector3 position)
		{
			var evilTerrain = EvilTerrain.GetTerrainContaining(position.ToPos());
			if (evilTerrain == null)
			{
				return position;
			}
			Vector3 groundPosition;
			// A miss returns the input position unchanged, keeping its original height.
			if(!PickDungeon(evilTerrain, new Ray(new Vector3(position.x, 200, position.z), Vector3.down), PickMode.WalkableGround, out groundPosition))
			{
				return position;
			}
			return groundPosition;
		}

		public static Vector3 GetGroundPosition(Pos position2D)
		{
			return GetGroundPosition(position2D.ToVector3Zero());
		}

		public static bool PickDungeonTop(Ray ray, out Vector3 position)
		{
			return PickDungeon(ray, PickMode.TileTop, out position);
		}

		public static bool PickDungeon(Ray ray, PickMode mode, out Vector3 position)
		{
			// The first terrain whose collider is hit wins, in list order, not the nearest hit.
			for (int i = 0; i < EvilTerrain.EvilTerrains.Count; i++)
			{
				var evilTerrain = EvilTerrain.EvilTerrains[i];
				if (PickDungeon(evilTerrain, ray, mode, out position))
				{
					return true;
				}
			}
			position = Vector3.zero;
			return false;
		}

		public static bool PickDungeon(EvilTerrain evilTerrain, Ray ray, PickMode mode, out Vector3 position)
		{
			// In play mode the walkable-ground pick raycasts the whole scene with physics,
			// ignoring the given terrain. The first terrain tried then decides the result for
			// every terrain.
			if (Application.isPlaying && mode == PickMode.WalkableGround)
			{
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit, 1000, ConstantsClient.Layers.WalkHeight.Mask() | 33685504))
				{
					position = hit.point;
					return true;
				}
				else
				{
					position = Vector3.zero;
					return false;
				}
			}
			else
			{
				Collider collider = mode == PickMode.TileTop ? evilTerrain.GetTileTopCollider() : evilTerrain.GetCollider();
				if (collider == null)
				{
					position = Vector3.zero;
					return false;
				}

				// The warning is held back while entering or leaving play mode, when colliders may
				// legitimately be disabled.
#if UNITY_EDITOR
				if (!collider.enabled && Application.isPlaying && !EditorApplication.isPlayingOrWillChangePlaymode)
#else
				if (!collider.enabled && Application.isPlaying)
#endif
				{
					Warn(evilTerrain, "PickDungeon raycasts on deactivated collider");
				}

				RaycastHit hit;
				if (collider.Raycast(ray, out hit, 1000))
				{
					position = hit.point;
					return true;
				}

				position = Vector3.zero;
				return false;
			}
		}

		private static void UpdateSelectable(Ray ray, List<GameObject> list, int layerMask)
		{
			list.Clear();
			var rayCastHits = Physics.RaycastAll(ray, 1000, layerMask);
			// Hits are ordered by how close each collider's bounds centre lies to the ray, not by
			// hit distance, so the first entry is the object the cursor is most centred on, even
			// if something else is nearer the camera.
			Array.Sort(rayCastHits, (a, b) => a.collider.bounds.center.DistanceSq(ray).CompareTo(b.collider.bounds.center.DistanceSq(ray)));
			for (var index = 0; index < rayCastHits.Length; index++)
			{
				Selectable selectable = null;
				// The walk starts at the collider's own transform and runs to the root without
				// stopping, so the outermost selectable wins. Several colliders of one object add
				// it more than once.
				for (var transform = rayCastHits[index].collider.transform; transform != null; transform = transform.parent)
				{
					var candidateSelectable = transform.GetComponent<Selectable>();
					if (candidateSelectable != null && candidateSelectable.IsSelectable)
					{
						selectable = candidateSelectable;
					}
				}

				if (selectable == null)
				{
					continue;
				}
				list.Add(selectable.gameObject);
			}
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get { return _Debug_Updater; } set { _Debug_Updater = value; } }
	}
}
