/*
 * Holds a ground-plane polygon as flat x, z float lists, one for the outline and one per hole.
 * IsPointInside runs an even-odd ray test on the outline and then on each hole. GetVertexArray
 * puts the outline points first and each hole's points after them. Triangulate makes the outline
 * counter-clockwise and each hole clockwise, splices each hole into the outline ring through a
 * bridge, then clips ears and hands them to AddTriangle, which flips each triangle's winding.
 */
using System;
using System.Collections.Generic;

namespace Seltalia
{
    /// <summary>
    /// A simple polygon on the ground plane (sectors, walkable areas, height levels), saved as a
    /// flat list of x, z pairs. Holes are kept apart; points inside a hole are outside the polygon,
    /// and Triangulate cuts them out.
    /// </summary>
    public class Polygon
    {
        /// <summary>
        /// X values sit at even indices and Z values at odd ones; BorderCount and AddRing ignore a
        /// trailing unpaired value.
        /// </summary>
        public List<float> points = new List<float>();
        public List<List<float>> holes = new List<List<float>>();

        public Polygon()
        {
        }

        public Polygon(List<Pos> points)
        {
            foreach (Pos p in points)
                Add(p);
        }

        /// <summary>Number of outline points.</summary>
        public int BorderCount
        {
            get { return points.Count / 2; }
        }

        public Pos Point(int i)
        {
            // Point i reads entries 2i and 2i+1, so Point(1) returns entries 2 and 3.
            return new Pos(points[2 * i], points[2 * i + 1]);
        }

        public void Add(Pos p)
        {
            points.Add(p.X);
            points.Add(p.Z);
        }

        public void AddHole(List<Pos> hole)
        {
            var flat = new List<float>(hole.Count * 2);
            foreach (Pos p in hole)
            {
                flat.Add(p.X);
                flat.Add(p.Z);
            }
            holes.Add(flat);
        }

        public bool IsPointInside(Pos p)
        {
            // Holes are tested only once the point lies inside the outline.
            if (!IsInside(points, p))
                return false;
            foreach (var hole in holes)
            {
                if (IsInside(hole, p))
                    return false;
            }
            return true;
        }

        // Even-odd ray cast along +X.
        private static bool IsInside(List<float> ring, Pos p)
        {
            bool inside = false;
            int n = ring.Count / 2;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                float xi = ring[2 * i], zi = ring[2 * i + 1], xj = ring[2 * j], zj = ring[2 * j + 1];
                // The edge counts only when exactly one end lies above p.Z, which also keeps zj -
                // zi from being zero in the division. For the edge (0,0)-(0,10) and p = (-1,5),
                // the crossing is at x = 0, and since -1 < 0 the flag flips.
                if ((zi > p.Z) != (zj > p.Z) && p.X < (xj - xi) * (p.Z - zi) / (zj - zi) + xi)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>The outline points followed by the points of every hole; Triangulate indexes into this.</summary>
        public Pos[] GetVertexArray()
        {
            var result = new List<Pos>();
            AddRing(result, points);
            foreach (var hole in holes)
                AddRing(result, hole);
            return result.ToArray();
        }

        private static void AddRing(List<Pos> result, List<float> ring)
        {
            for (int i = 0; i + 1 < ring.Count; i += 2)
                result.Add(new Pos(ring[i], ring[i + 1]));
        }

        /// <summary>
        /// Ear-clipping triangulation into indices of GetVertexArray, wound clockwise seen from
        /// above (front faces up in Unity). Each hole is joined to the outline by a bridge from its
        /// rightmost point to the nearest outline point.
        /// </summary>
        public void Triangulate(out int[] triangles)
        {
            Pos[] v = GetVertexArray();
            // Outline vertices take indices 0..outline-1 in v, and the holes follow in order.
            int outline = points.Count / 2;
            var ring = new List<int>();
            for (int i = 0; i < outline; i++)
                ring.Add(i);
            // A positive shoelace area means counter-clockwise with x right and z up, so the
            // outline is forced to that order.
            if (SignedArea(v, ring) < 0)
                ring.Reverse();

            int start = outline;
            foreach (var hole in holes)
            {
                int count = hole.Count / 2;
                var holeRing = new List<int>();
                for (int i = 0; i < count; i++)
                    holeRing.Add(start + i);
                start += count;
                // A hole with fewer than three points is skipped, but start has already moved past
                // it, so later holes still index correctly.
                if (count < 3)
                    continue;
                // holes run the other way round than the outline
                if (SignedArea(v, holeRing) > 0)
                    holeRing.Reverse();
                // The strict > keeps the first of several equally rightmost points.
                int h = 0;
                for (int i = 1; i < count; i++)
                {
                    if (v[holeRing[i]].X > v[holeRing[h]].X)
                        h = i;
                }
                // The ring already holds the bridges of earlier holes, so the nearest point may
                // lie on one of them.
                int o = 0;
                for (int i = 1; i < ring.Count; i++)
                {
                    if (Pos.DistanceSq(v[ring[i]], v[holeRing[h]]) < Pos.DistanceSq(v[ring[o]], v[holeRing[h]]))
                        o = i;
                }
                var bridge = new List<int>();
                // For count 4 and h 2, the bridge is holeRing[2], [3], [0], [1], [2], then
                // ring[o]. Inserted after o, the ring runs o, around the hole, and back to o, with
                // both ends duplicated.
                for (int i = 0; i <= count; i++)
                    bridge.Add(holeRing[(h + i) % count]);
                bridge.Add(ring[o]);
                ring.InsertRange(o + 1, bridge);
            }

            var result = new List<int>();
            // This caps the number of clipping passes at the square of the spliced ring's length.
            int guard = ring.Count * ring.Count;
            while (ring.Count > 3 && guard-- > 0)
            {
                bool clipped = false;
                for (int i = 0; i < ring.Count; i++)
                {
                    int a = ring[(i + ring.Count - 1) % ring.Count], b = ring[i], c = ring[(i + 1) % ring.Count];
                    // A non-positive cross product means a reflex or straight corner at b, which
                    // can't be an ear.
                    if (Cross(v[a], v[b], v[c]) <= 0)
                        continue;
                    bool ear = true;
                    for (int k = 0; k < ring.Count && ear; k++)
                    {
                        int p = ring[k];
                        // Points at the same position as a corner are skipped, so duplicated
                        // bridge points don't block their own ears.
                        if (p != a && p != b && p != c && v[p] != v[a] && v[p] != v[b] && v[p] != v[c] && InTriangle(v[p], v[a], v[b], v[c]))
                            ear = false;
                    }
                    if (!ear)
                        continue;
                    AddTriangle(result, a, b, c);
                    ring.RemoveAt(i);
                    clipped = true;
                    break;
                }
                // When no ear is found in a full pass, clipping stops, and any ring still longer
                // than three stays untriangulated.
                if (!clipped)
                    break;
            }
            if (ring.Count == 3)
                AddTriangle(result, ring[0], ring[1], ring[2]);
            triangles = result.ToArray();
        }

        // a, b, c run counter-clockwise in x/z; Unity wants clockwise seen from +y.
        private static void AddTriangle(List<int> result, int a, int b, int c)
        {
            // Emitting a, c, b reverses the counter-clockwise order.
            result.Add(a);
            result.Add(c);
            result.Add(b);
        }

        private static float SignedArea(Pos[] v, List<int> ring)
        {
            float area = 0f;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
                area += v[ring[j]].X * v[ring[i]].Z - v[ring[i]].X * v[ring[j]].Z;
            // For the square (0,0), (1,0), (1,1), (0,1), the terms are 0, 0, 1 and 1, so the area
            // is 2 / 2 = 1.
            return area / 2f;
        }

        private static float Cross(Pos a, Pos b, Pos c)
        {
            // The result is positive when c lies to the left of a→b.
            return (b.X - a.X) * (c.Z - a.Z) - (b.Z - a.Z) * (c.X - a.X);
        }

        private static bool InTriangle(Pos p, Pos a, Pos b, Pos c)
        {
            // For a counter-clockwise triangle, points on an edge count as inside.
            return Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
        }
    }
}
