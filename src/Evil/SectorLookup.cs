/*
 * Builds a quadtree over the XZ plane to find which ClientSector holds a position. The constructor
 * inserts each sector once, smallest area first, at the root with the maximum depth. Each node
 * tests the sector against its rectangle and keeps it in its own list when the sector fills the
 * rectangle or depth runs out; otherwise it passes the sector to each quadrant it reaches.
 * GetSectorAt descends by quadrant until it meets a node with a list, and DrawDebug draws the
 * nodes with editor Handles.
 */
using System;
using System.Collections.Generic;
using Seltalia.Client;
using UnityEditor;
using UnityEngine;

namespace Seltalia.Evil
{
	public class SectorLookup
	{
		/// <summary>
		/// A node with a sectors list answers lookups itself; otherwise lookups go through its four
		/// quadrants.
		/// </summary>
		private class TreeEntry
		{
			private enum SectorResult
			{
				Outside, Intersecting, Filling
			}

			private List<ClientSector> sectors;

			/// <summary>
			/// Bit 0 of the index selects the upper x half and bit 1 the upper z half.
			/// </summary>
			private TreeEntry[] children = new TreeEntry[4]; // 2x2

			private Vector2 origin;
			private Vector2 dims;

			public TreeEntry(Vector2 origin, Vector2 dimensions)
			{
				this.origin = origin;
				this.dims = dimensions;
			}

			public bool HasChildren()
			{
				for(int i = 0; i < children.Length; i++)
				{
					if(children[i] != null)
					{
						return true;
					}
				}
				return false;
			}

			public ClientSector GetSectorAt(Pos position)
			{
				if(sectors != null)
				{
					// A single sector is returned without any border test.
					if(sectors.Count == 1)
					{
						return sectors[0];
					}
					// With several sectors the smallest-area one whose border holds the point
					// wins, or null if none does.
					ClientSector closestSector = null;
					for(int i = 0;i < sectors.Count; i++)
					{
						var sector = sectors[i];
						if(sector.SLOW_IsPointInsideBorder(position))
						{
							if(closestSector == null || closestSector.area > sector.area)
							{
								closestSector = sector;
							}
						}
					}
					return closestSector;
				}
				// A missing quadrant means no sector reached that area, so the result is null.
				int index = GetIndexFor(position);
				if(children[index] != null)
				{
					return children[index].GetSectorAt(position);
				}
				return null;
			}

			public bool AddSector(ClientSector sector, float depth)
			{
				SectorResult result = GetSectorRelation(sector);

				if(result == SectorResult.Outside)
				{
					return false;
				}

				Vector2 halfDims = this.dims * 0.5f;

				if(!HasChildren())
				{
					// An existing leaf keeps collecting sectors in its list, while a node that
					// already has children always passes the sector down, even when it fills the
					// node; children get depth - 1, so splitting stops maxDepth levels below the
					// root.
					if(result == SectorResult.Filling || depth == 0)
					{
						//make ourselves a leaf
						if(this.sectors == null)
						{
							this.sectors = new List<ClientSector>();
						}
						this.sectors.Add(sector);
						for(int i = 0;i < 4;i++)
						{
							this.children[i] = null;
						}
						return true;
					}
				}

				for(int i = 0; i < 4; i++)
				{
					// For i from 0 to 3 this gives offsets (0,0), (1,0), (0,1) and (1,1) in
					// half-size units.
					float x = (float)(i & 1);
					float z = (float)(i >> 1);
					Vector2 pos = this.origin + Vector2Extensions.CmpMultiply2(halfDims, new Vector2(x, z));
					SectorResult childResult = GetSectorRelation(sector, pos, halfDims);

					if(childResult != SectorResult.Outside)
					{
						if(this.children[i] == null)
						{
							this.children[i] = new TreeEntry(pos, halfDims);
						}
						// Children are created only for quadrants the sector reaches.
						this.children[i].AddSector(sector, depth - 1);
					}
				}
				return true;
			}

			SectorResult GetSectorRelation(ClientSector sector)
			{
				return GetSectorRelation(sector, this.origin, this.dims);
			}

			static SectorResult GetSectorRelation(ClientSector sector, Vector2 origin, Vector2 dims)
			{
				//might be a rectangle/sector intersection
				bool intersect = false;
				foreach(Line border in sector.Edges)
				{
					foreach(Line rectBorder in GetEdges(origin, dims))
					{
						intersect = border.IntersectsWith(rectBorder);
						if(intersect)
						{
							break;
						}
					}
					if(intersect)
					{
						break;
					}
				}

				int crossedCorners = 0;
				foreach(Vector2 corner in GetCorners(origin, dims))
				{
					if(sector.SLOW_IsPointOwnedBy(new Pos(corner.x, corner.y), false))
					{
						++crossedCorners;
					}
				}

				bool borderEntry = false;
				// A sector vertex inside the rectangle catches a sector lying wholly inside it,
				// which neither crosses an edge nor covers a corner.
				for(int i = 0;i < sector.sector.BorderCount;i++)
				{
					Vector2 vertex = sector.sector.Point(i).ToVector2() - origin;
					if(vertex.x >= 0 && vertex.x <= dims.x && vertex.y >= 0 && vertex.y <= dims.y)
					{
						borderEntry = true;
						break;
					}
				}
				// Filling needs all four corners covered and no border crossing.
				if(crossedCorners == 4 && !intersect)
				{
					return SectorResult.Filling;
				}
				if(crossedCorners > 0 || borderEntry || intersect)
				{
					return SectorResult.Intersecting;
				}
				return SectorResult.Outside;
			}


			int GetIndexFor(Pos position)
			{
				// Relative position divided by size: origin (0,0), size (100,100) and a point at x
				// 70, z 20 give (0.7, 0.2), hence index 1. There is no bounds check, so points
				// outside the node still map to a quadrant.
				Vector2 lerp = new Vector2(position.X - origin.x, position.Z - origin.y);
				lerp = Vector2Extensions.CmpDivide2(lerp, dims);
				int x = lerp.x > 0.5f ? 1 : 0;
				int z = lerp.y > 0.5f ? 2 : 0;
				return x + z;
			}

			static IEnumerable<Vector2> GetCorners(Vector2 origin, Vector2 dims)
			{
				yield return origin;
				yield return origin + new Vector2(dims.x, 0);
				yield return origin + new Vector2(0, dims.y);
				yield return origin + dims;
			}

			static IEnumerable<Line> GetEdges(Vector2 origin, Vector2 dims)
			{
				Vector2 p0 = origin;
				Vector2 p1 = origin + new Vector2(dims.x, 0);
				Vector2 p2 = origin + new Vector2(0, dims.y);
				Vector2 p3 = origin + dims;

				yield return new Line { point0 = p0, point1 = p1 };
				yield return new Line { point0 = p0, point1 = p2 };
				yield return new Line { point0 = p1, point1 = p3 };
				yield return new Line { point0 = p2, point1 = p3 };
			}

			public void DrawDebug()
			{
				Vector3 tl = new Vector3(origin.x, 0, origin.y);
				Vector3 len = new Vector3(dims.x, 0, dims.y);
				Vector3 p0 = tl;
				Vector3 p1 = tl + new Vector3(len.x, 0, 0);
				Vector3 p2 = tl + new Vector3(0, 0, len.z);
				Vector3 p3 = tl + len;

				bool isLeaf = sectors != null;

				for(int i = 0; i < 4; i++)
				{
					if(children[i] != null)
					{
						children[i].DrawDebug();
						isLeaf = false;
					}
				}
				Color old = Handles.color;
				Handles.color = Color.white;
				if(isLeaf)
				{
					Color color = Color.blue;
					if(sectors.Count > 1)
					{
						color = Color.red;
					}
					color.a = 0.125f;
					// Leaves with one sector are blue and with several red; the corners go p0, p1,
					// p3, p2 to trace the rectangle's outline.
					Handles.DrawSolidRectangleWithOutline(new[] { p0, p1, p3, p2 }, color, Color.red);
				}
				if(sectors != null)
				{
					string text = string.Empty;
					foreach(var sector in sectors)
					{
						if(!string.IsNullOrEmpty(text))
						{
							text += ",";
						}
						text += sector.name;
					}
					GUIStyle style = new GUIStyle();
					GUIContent content = new GUIContent(text);
					style.normal.textColor = Color.green;
					style.alignment = TextAnchor.UpperLeft;
					float height = style.CalcHeight(content, 500);
					Vector3 position = p0;
					// Sector names are drawn at the p0 corner, raised by the label's height.
					Vector2 guiPosition = HandleUtility.WorldToGUIPoint(position) - new Vector2(0, height);
					Handles.BeginGUI();
					Handles.color = Color.red;
					GUI.Label(new Rect(guiPosition.x, guiPosition.y, 500, 100), text, style);
					Handles.EndGUI();
				}
				Handles.color = old;
			}

			public IEnumerable<Vector2> Corners
			{
				get
				{
					foreach(var edge in GetCorners(origin, dims))
					{
						yield return edge;
					}
				}
			}

			public IEnumerable<Line> Edges
			{
				get
				{
					foreach(var edge in GetEdges(origin, dims))
					{
						yield return edge;
					}
				}
			}

			public IEnumerable<TreeEntry> Children
			{
				get
				{
					// Yields this node first, then each existing child's subtree in index order.
					yield return this;
					for(int i = 0;i < 4;i++)
					{
						if(children[i] == null)
						{
							continue;
						}
						foreach(var e in children[i].Children)
						{
							yield return e;
						}
					}
				}
			}
		}

		TreeEntry top;
		int maxDepth;

		public SectorLookup(TerrainSectors sectors, Vector3 origin, Vector3 dims, int depth)
		{
			// Only the x and z parts of the origin and size are used.
			top = new TreeEntry(new Vector2(origin.x, origin.z), new Vector2(dims.x, dims.z));
			maxDepth = depth;
			UpdateSector(sectors);
		}

		void UpdateSector(TerrainSectors sectors)
		{
			//this reduces the artificts caused by overlapping sectors
			List<ClientSector> sortedSectors = new List<ClientSector>(sectors);
			sortedSectors.Sort((ClientSector s0, ClientSector s1) =>
				   {
			return s0.area.CompareTo(s1.area);
		});
			foreach(var sector in sortedSectors)
			{
				UpdateSector(sector);
			}
		}

		void UpdateSector(ClientSector sector)
		{
			this.top.AddSector(sector, this.maxDepth);
		}

		public ClientSector GetSectorAt(Pos position)
		{
			return this.top.GetSectorAt(position);
		}

		IEnumerable<TreeEntry> AllEntries()
		{
			foreach(var entry in this.top.Children)
			{
				yield return entry;
			}
		}

		public void DrawDebug()
		{
			this.top.DrawDebug();
		}
	}
}
