/*
 * Builds a walkability grid over one region's tiles and answers path-length queries on it with an
 * A* search that uses jump points to skip runs of open cells. The grid is filled from the region's
 * tile field on creation and kept current through a dig/fill event, while doors are tested live on
 * every walkability check. ShortestPathLength drives the search: GetWalkableNeighbors gives the
 * candidate directions, and Jump with its directional helpers finds the next cell worth scoring.
 * FindNearestRoom and FindNearestTile call ShortestPathLength repeatedly to pick the closest
 * target. The search collections and the scratch field tmp belong to the instance and are reset
 * per query, so one instance runs one search at a time.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using Seltalia.Server;

namespace Seltalia.Evil
{
  public class NavGrid : IComponent, IComponentCreationCallback, IValidatableObject
  {
    /// <summary>
    /// The region whose Position is the origin of the local cell indices; it is set in OnEndCreate,
    /// which must run before any lookup.
    /// </summary>
    private Region region;
    /// <summary>
    /// Indexed [local x, local z] and sized to the region; cells[x, y] stands for world tile
    /// (localSpace.X + x, localSpace.Z + y).
    /// </summary>
    private NavCell[,] cells;
    private Tile localSpace;
    /// <summary>
    /// Scratch cell shared by Jump and its helpers; it only holds the last neighbor probed and
    /// carries nothing between calls.
    /// </summary>
    private NavCell tmp;

    /// <summary>
    /// A* state reused across queries: openSet is keyed by score plus heuristic, realScore holds
    /// the best known cost from the start, route records each cell's predecessor, and neighbors
    /// collects the jump targets of the cell being expanded.
    /// </summary>
    private PriorityQueue<NavCell> openSet = new PriorityQueue<NavCell>();
    private List<NavCell> closedSet = new List<NavCell>();
    private Dictionary<NavCell, NavCell> route = new Dictionary<NavCell,NavCell>();
    private Dictionary<NavCell, float> realScore = new Dictionary<NavCell,float>();
    private List<NavCell> neighbors = new List<NavCell>();

    public Entity Entity { get; private set; }

    public void OnEndCreate(bool isNewCreated)
    {
      // The cells capture the dug state at this moment; later changes reach them only through
      // OnTileDigFill.
      region = Entity.Cmp<Region>();
      localSpace = region.Position;

      cells = new NavCell[region.Size.X, region.Size.Z];
      UpdateGrid(region.TileField);
      
      if (isNewCreated)
      {
        // Only newly created grids register here; a grid restored with isNewCreated false gets no
        // listener from this call.
        TileManager.TileDiggedStatusChanged.Register(OnTileDigFill);
      }
    }

    /// <summary>
    /// Replaces every cell with a fresh one of cost 1, so any per-cell cost set before is dropped;
    /// walkability comes from whether the matching world tile is dug.
    /// </summary>
    private void UpdateGrid(TileFieldAccess tf)
    {
      Tile offset = region.Position;

      for(int x = 0; x < cells.GetLength(0); x ++)
        for(int y = 0; y < cells.GetLength(1); y ++)
        {
          Tile tile = new Tile(offset.X + x, offset.Z + y);
          cells[x,y] = new NavCell(x, y, tf.IsDigged(tile));
        }
    }

    /// <summary>
    /// Returns null for tiles outside the region; otherwise subtracts the region origin, e.g.
    /// origin (10, 20) and tile (12, 25) give cells[2, 5].
    /// </summary>
    private NavCell GetCell(Tile tile)
    {
      if(!region.IsInRegion(tile))
        return null;
      return cells[tile.X - localSpace.X, tile.Z - localSpace.Z];
    }

    /// <summary>
    /// Only the dug flag is stored here; door blocking is not cached and is checked in
    /// NavCell.Walkable.
    /// </summary>
    private void OnTileDigFill(Tile tile, bool digged)
    {
      NavCell cell = GetCell(tile);
      if (cell != null)
        cell.tileWalkable = digged;
    }

    private bool CellWalkable(int x, int y)
    {
      Tile tile = new Tile(x, y);
      return tile.IsDigged();
    }

    /// <summary>
    /// Returns the cell one step away in direction, or null when cell is null or the step leaves
    /// the grid; walkability is not tested. Vector2i.Z serves as the grid's y.
    /// </summary>
    private NavCell GetNeighbor(NavCell cell, Vector2i direction)
    {
      if(cell == null)
        return null;

      int x = cell.x + direction.X;
      if (x < 0 || x >= cells.GetLength(0))
        return null;

      int y = cell.y + direction.Z;
      if (y < 0 || y >= cells.GetLength(1))
        return null;
      return cells[x, y];
    }

    /// <summary>
    /// Bits mark the four orthogonal sides: 1 = -x, 2 = -y, 4 = +x, 8 = +y. exists records the
    /// sides inside the grid, walkable the sides that can be entered.
    /// </summary>
    private IEnumerable<NavCell> GetWalkableNeighbors(NavCell cell)
    {
      int walkable = 0;
      int exists = 0;
      NavCell neighbor;

      // the order (first vertical/horizontal) is important because it sets some
      // bits first. The diagonal ones evaluate later and those bits are needed.

      if (cell.y + 1 < cells.GetLength(1))
      {
        exists |= 8;
        neighbor = cells[cell.x, cell.y + 1];
        if (neighbor.Walkable(localSpace))
        {
          walkable |= 8;
          yield return neighbor;
        }
      }

      if (cell.y - 1 >= 0)
      {
        exists |= 2;
        neighbor = cells[cell.x, cell.y - 1];
        if (neighbor.Walkable(localSpace))
        {
          walkable |= 2;
          yield return neighbor;
        }
      }

      if (cell.x + 1 < cells.GetLength(0))
      {
        exists |= 4;
        neighbor = cells[cell.x + 1, cell.y];
        if (neighbor.Walkable(localSpace))
        {
          walkable |= 4;
          yield return neighbor;
        }
      }
      
      if (cell.x - 1 >= 0)
      {
        exists |= 1;
        neighbor = cells[cell.x - 1, cell.y];
        if (neighbor.Walkable(localSpace))
        {
          walkable |= 1;
          yield return neighbor;
        }
      }

      // A diagonal is offered only when both orthogonal cells beside it are on the grid and at
      // least one is walkable, so a path never passes between two blocked corners; e.g. +x +y
      // needs exists bits 4 and 8 (12) and walkable bit 4 or 8.
      if ((exists & 12) == 12 && (walkable & 12) > 0)
      { // +x +y (1100)
        neighbor = cells[cell.x + 1, cell.y + 1];
        if (neighbor.Walkable(localSpace))
          yield return neighbor;
      }

      if ((exists & 9) == 9 && (walkable & 9) > 0)
      { // -x +y (1001)
        neighbor = cells[cell.x - 1, cell.y + 1];
        if (neighbor.Walkable(localSpace))
          yield return neighbor;
      }

      if ((exists & 0x6) == 0x6 && (walkable & 0x6) > 0)
      { // +x -y (0110)
        neighbor = cells[cell.x + 1, cell.y - 1];
        if (neighbor.Walkable(localSpace))
          yield return neighbor;
      }

      if ((exists & 0x3) == 0x3 && (walkable & 0x3) > 0)
      { // -x -y (0011)
        neighbor = cells[cell.x - 1, cell.y - 1];
        if (neighbor.Walkable(localSpace))
          yield return neighbor;
      }
    }

    /// <summary>
    /// Like FindNearestRoom but with less dependency on the ints-way of EvilRoutingHelper
    /// </summary>
    public Pair<Tile, T> FindNearestRoom<T>(ICostField costField, IEnumerable<T> rooms, Tile from) where T : IComponent
    {
      // If from already lies in a room whose T component is among rooms, from itself is returned
      // with no path search.
      var room = Room.Get(from);
      if (room != null)
      {
        var cmp = room.Entity.Cmp<T>();
        if (cmp != null && rooms.Contains(cmp))
          return Pair.Create(from, cmp);
      }

      // Otherwise every tile of every candidate room is searched; only a strictly shorter path
      // replaces the best, so on ties the first room and tile enumerated win. If nothing is
      // reachable, float.MaxValue survives and an invalid pair is returned.
      Tile shortestPathTile = Tile.Invalid;
      T convert = default(T);
      float shortestPathLength = float.MaxValue;

      foreach (var room2 in rooms)  
      {
        foreach (var tile in room2.Entity.Area.Tiles)
        {
          float length = ShortestPathLength(costField, from, tile);
          if (length < shortestPathLength)
          {
            shortestPathLength = length;
            convert = room2;
            shortestPathTile = tile;
          }
        }
      }

      if (shortestPathLength != float.MaxValue)
        return Pair.Create(shortestPathTile, convert);

      // nothing found
      return Pair.Create(Tile.Invalid, default(T));
    }

    /// <summary>
    /// Returns the item whose tile has the shortest path from from, or default(T) when to is empty
    /// or nothing is reachable. getTile is called once per item while the straight-line distances
    /// are built.
    /// </summary>
    public T FindNearestTile<T>(ICostField costField, System.Func<T, Tile> getTile, Tile from, IEnumerable<T> to)
    {
      var shortestPathTile = default(T);
      var shortestPathLength = float.MaxValue;
      var fromCenter = from.Center;
      var apply = from
        a in to
        select new
        {
          tile = getTile(a),
          t = a
        } into a
        select new
        {
          tile = a.tile,
          cookie = a.t,
          dist = a.tile.Center.Distance(fromCenter)
        };

      // Candidates are tried nearest-first by straight-line distance; once that distance exceeds
      // the best path length found, the loop stops, treating straight-line distance as a lower
      // bound. E.g. with a best path of 8, a candidate 9 away and every later one are skipped.
      foreach (var t in apply.OrderBy(t => t.dist))
      {
        if (t.dist > shortestPathLength)
          break;

        var length = ShortestPathLength(costField, from, t.tile);
        if (length < shortestPathLength)
        {
          shortestPathTile = t.cookie;
          shortestPathLength = length;
        }
      }

      return shortestPathTile;
    }
    
    /// <summary>
    /// Returns the path cost times Tile.SIZE, or float.MaxValue when the flow-field check fails,
    /// either tile lies outside this region, or the open set empties before goal is popped.
    /// </summary>
    public float ShortestPathLength(ICostField costField, Tile start, Tile goal)
    {
      // first is a global fast way to quickly decide whether we need to look for it at all.
      if (!FlowFieldManager.Instance.IsReachable(costField, start.Center, goal.Center))
        return float.MaxValue;

      NavCell startCell = GetCell(start);
      NavCell goalCell = GetCell(goal);

      if (startCell == null || goalCell == null) return float.MaxValue;

      // Clearing here lets the per-instance collections serve each new query.
      openSet.Clear();
      closedSet.Clear();
      route.Clear();
      realScore.Clear();

      openSet.Add(startCell, 0);
      realScore.Add(startCell, 0);

      while (openSet.Count != 0)
      {
        NavCell cell = openSet.Pop();
        // The goal test runs on pop, not on push, so the score returned is the lowest in the open
        // set at the moment goal is taken.
        if (cell.Equals(goalCell))
          return realScore[goalCell] * Tile.SIZE;

        closedSet.Add(cell);
        neighbors.Clear();

        foreach (NavCell neighbor in GetWalkableNeighbors(cell))
        {
          // neighbor - cell is a unit step such as (1, 1). Jump returns cell itself when cell has
          // a forced neighbor in that direction, and then the adjacent neighbor is scored instead;
          // a null result means the direction leads nowhere and is dropped.
          NavCell jumpPoint = Jump(cell, neighbor - cell, goalCell);
          if (cell.Equals(jumpPoint))
            neighbors.Add(neighbor);
          else if (jumpPoint != null)
            neighbors.Add(jumpPoint);
        }

        for (int i = 0; i < neighbors.Count; i ++)
        {
          // Edge cost is the offset magnitude between the cells, so a long jump is priced as one
          // straight segment, scaled by the target cell's own cost only.
          float real = realScore[cell] + Cost(cell, neighbors[i]) * neighbors[i].cost;

          // A closed cell is reopened only when the new route to it is strictly cheaper.
          if (closedSet.Contains(neighbors[i]) && real >= realScore[neighbors[i]])
            continue;

          if (!openSet.Contains(neighbors[i]) || real < realScore[neighbors[i]])
          {
            route[neighbors[i]] = cell;
            realScore[neighbors[i]] = real;
            // Cost to goalCell serves as the heuristic added to the real score; route is filled
            // but not read by this method.
            openSet.AddOrUpdate(neighbors[i], real + Cost(neighbors[i], goalCell));
          }
        }
      }

      return float.MaxValue;
    }

    private float Cost(NavCell start, NavCell goal)
    {
      return (start - goal).magnitude;
    }

    #region jumps and pops
    private NavCell JumpV(NavCell cell, Vector2i dir, NavCell goal)
    {
      NavCell cp = GetNeighbor(cell, dir);
      if (cp == null || !cp.Walkable(localSpace))
        return null;
      if (cp.Equals(goal))
        return cp;

      // nat-d: not jump over u-turns with diagonal walking
      if (dir.X == 0)
      {
        var l = GetNeighbor(cell, new Vector2i(1, 0));
        if (l != null && !l.Walkable(localSpace))
        {
          var ld = GetNeighbor(cell, new Vector2i(1, dir.Z));
          if (ld != null && ld.Walkable(localSpace))
            return cell;
        }
        var r = GetNeighbor(cell, new Vector2i(-1, 0));
        if (r != null && !r.Walkable(localSpace))
        {
          var rd = GetNeighbor(cell, new Vector2i(-1, dir.Z));
          if (rd != null && rd.Walkable(localSpace))
            return cell;
        }
        return Jump(cp, dir, goal);
      }

      else if (dir.Z == 0)
      {
        var t = GetNeighbor(cell, new Vector2i(0, 1));
        if (t != null && !t.Walkable(localSpace))
        {
          var td = GetNeighbor(cell, new Vector2i(dir.X, 1));
          if (td != null && td.Walkable(localSpace))
            return cell;
        }
        var d = GetNeighbor(cell, new Vector2i(0, -1));
        if (d != null && !d.Walkable(localSpace))
        {
          var dd = GetNeighbor(cell, new Vector2i(dir.X, -1));
          if (dd != null && dd.Walkable(localSpace))
            return cell;
        }
        return Jump(cp, dir, goal);
      }

      NavCell neighHor = GetNeighbor(cell, new Vector2i(dir.X, 0));
      bool forced1 = neighHor != null && !neighHor.Walkable(localSpace);
      NavCell neighVer = GetNeighbor(cell, new Vector2i(0, dir.Z));
      bool forced2 = neighVer != null && !neighVer.Walkable(localSpace);

      if(forced1 && forced2)
        return null; // u-turn

      if(forced1)
      {
        NavCell force = GetNeighbor(cell, new Vector2i(2 * dir.X, 0));
        if(force != null && force.Walkable(localSpace))
          return cell;
      }

      if(forced2)
      {
        NavCell force = GetNeighbor(cell, new Vector2i(0, 2 * dir.Z));
        if(force != null && force.Walkable(localSpace))
          return cell;
      }

      // search horizontal and vertical
      var jh = JumpV(cp, new Vector2i(dir.X, 0), goal);
      var jv = JumpV(cp, new Vector2i(0, dir.Z), goal);
      if (jh != null || jv != null)
        return cp;

      return JumpV(cp, dir, goal);
    }

    /// <summary>
    /// Returns goal if it is the very next cell, null if that cell is off-grid or blocked, and
    /// otherwise hands over by direction. Each helper is entered knowing that the cell one step
    /// ahead is walkable.
    /// </summary>
    private NavCell Jump(NavCell cell, Vector2i dir, NavCell goal)
    {
      tmp = GetNeighbor(cell, dir);
      if (goal.Equals(tmp))
        return tmp;

      // we're in trouble
      if (tmp == null || !tmp.Walkable(localSpace))
        return null;

      if (dir.X == 0)
      {
        // search horizontal neighbors and jump from there diagonal.
        return JumpVertical(cell, dir.Z, goal);
      }
      else if (dir.Z == 0)
      {
        return JumpHorizontal(cell, dir.X, goal);
      }

      return JumpDiagonal(cell, dir, goal);
    }

    /// <summary>
    /// Walks along z from cell; at each cell, a blocked side cell with an open cell beyond it in
    /// the walking direction is a forced neighbor, and the current cell is returned as the jump
    /// point. Returns goal when it is next, null when the run meets a wall or the grid edge.
    /// </summary>
    private NavCell JumpVertical(NavCell cell, int y, NavCell goal)
    {
      while (true)
      {
        // no check of neighbors here, done before
        // forced neighbor rule
        tmp = GetNeighbor(cell, new Vector2i(1, 0));
        if (tmp != null && !tmp.Walkable(localSpace))
        {
          tmp = GetNeighbor(tmp, new Vector2i(0, y));
          if (tmp != null && tmp.Walkable(localSpace))
            return cell;
        }

        tmp = GetNeighbor(cell, new Vector2i(-1, 0));
        if (tmp != null && !tmp.Walkable(localSpace))
        {
          tmp = GetNeighbor(tmp, new Vector2i(0, y));
          if (tmp != null && tmp.Walkable(localSpace))
            return cell;
        }

        // Never null here, because the previous check or Jump confirmed that this step is
        // walkable.
        cell = GetNeighbor(cell, new Vector2i(0, y));

        tmp = GetNeighbor(cell, new Vector2i(0, y));
        if (goal.Equals(tmp))
          return tmp;

        if (tmp == null || !tmp.Walkable(localSpace))
          return null;
      }
    }

    /// <summary>
    /// Same scheme as JumpVertical with the axes swapped: the side cells are at ±z and the walk
    /// goes along x.
    /// </summary>
    private NavCell JumpHorizontal(NavCell cell, int x, NavCell goal)
    {
      while (true)
      {
        // no check of neighbors here, done before
        // forced neighbor rule
        tmp = GetNeighbor(cell, new Vector2i(0, 1));
        if (tmp != null && !tmp.Walkable(localSpace))
        {
          tmp = GetNeighbor(tmp, new Vector2i(x, 0));
          if (tmp != null && tmp.Walkable(localSpace))
            return cell;
        }

        tmp = GetNeighbor(cell, new Vector2i(0, -1));
        if (tmp != null && !tmp.Walkable(localSpace))
        {
          tmp = GetNeighbor(tmp, new Vector2i(x, 0));
          if (tmp != null && tmp.Walkable(localSpace))
            return cell;
        }

        cell = GetNeighbor(cell, new Vector2i(x, 0));

        tmp = GetNeighbor(cell, new Vector2i(x, 0));
        if (goal.Equals(tmp))
          return tmp;

        if (tmp == null || !tmp.Walkable(localSpace))
          return null;
      }
    }

    /// <summary>
    /// At each cell the dir.X side is checked for a forced neighbor first, and the dir.Z side only
    /// when the dir.X neighbor is missing or walkable; a forced neighbor makes the current cell the
    /// jump point.
    /// </summary>
    private NavCell JumpDiagonal(NavCell cell, Vector2i dir, NavCell goal)
    {
      // move diagonal, search horizontal and vertical
      while (true)
      {
        tmp = GetNeighbor(cell, new Vector2i(dir.X, 0));
        if (tmp != null && !tmp.Walkable(localSpace))
        {
          tmp = GetNeighbor(tmp, new Vector2i(dir.X, 0));
          if (tmp != null && tmp.Walkable(localSpace))
            return cell;
        }
        else
        {
          tmp = GetNeighbor(cell, new Vector2i(0, dir.Z));
          if (tmp != null && !tmp.Walkable(localSpace))
          {
            tmp = GetNeighbor(tmp, new Vector2i(0, dir.Z));
            if (tmp != null && tmp.Walkable(localSpace))
              return cell;
          }
        }

        cell = GetNeighbor(cell, dir);
        // After the diagonal step, the new cell is returned when goal lies one orthogonal step
        // from it.
        if (goal.Equals(GetNeighbor(cell, new Vector2i(dir.X, 0))) ||
            goal.Equals(GetNeighbor(cell, new Vector2i(0, dir.Z))))
          return cell;

        // search vertical jump
        NavCell vertical = cell;
        // This scan runs along dir.X from the diagonal cell; a forced neighbor or goal anywhere on
        // it makes the diagonal cell a jump point, and a wall or the grid edge ends the scan.
        while (true)
        {
          tmp = GetNeighbor(vertical, new Vector2i(0, 1));
          if (tmp != null && !tmp.Walkable(localSpace))
          {
            tmp = GetNeighbor(tmp, new Vector2i(dir.X, 0));
            if (tmp != null && tmp.Walkable(localSpace))
              return cell;
          }

          tmp = GetNeighbor(vertical, new Vector2i(0, -1));
          if (tmp != null && !tmp.Walkable(localSpace))
          {
            tmp = GetNeighbor(tmp, new Vector2i(dir.X, 0));
            if (tmp != null && tmp.Walkable(localSpace))
              return cell;
          }

          vertical = GetNeighbor(vertical, new Vector2i(dir.X, 0));

          tmp = GetNeighbor(vertical, new Vector2i(dir.X, 0));
          if (goal.Equals(tmp))
            return cell;

          if (tmp == null || !tmp.Walkable(localSpace))
            break;
        }

        // search horizontal jump
        NavCell horizontal = cell;
        // The second scan does the same along dir.Z.
        while (true)
        {
          tmp = GetNeighbor(horizontal, new Vector2i(1, 0));
          if (tmp != null && !tmp.Walkable(localSpace))
          {
            tmp = GetNeighbor(tmp, new Vector2i(0, dir.Z));
            if (tmp != null && tmp.Walkable(localSpace))
              return cell;
          }

          tmp = GetNeighbor(horizontal, new Vector2i(-1, 0));
          if (tmp != null && !tmp.Walkable(localSpace))
          {
            tmp = GetNeighbor(tmp, new Vector2i(0, dir.Z));
            if (tmp != null && tmp.Walkable(localSpace))
              return cell;
          }

          horizontal = GetNeighbor(horizontal, new Vector2i(0, dir.Z));

          tmp = GetNeighbor(horizontal, new Vector2i(0, dir.Z));
          if (goal.Equals(tmp))
            return cell;

          if (tmp == null || !tmp.Walkable(localSpace))
            break;
        }

        // The diagonal continues only while the next diagonal cell exists and is walkable.
        tmp = GetNeighbor(cell, dir);
        if (goal.Equals(tmp))
          return tmp;

        if (tmp == null || !tmp.Walkable(localSpace))
          return null;     
      }
    }
    #endregion

    /// <summary>
    /// Grid cell addressed by local indices; equality and hashing use only x and y, so two
    /// instances at the same index act as the same key in the search collections.
    /// </summary>
    public class NavCell
    {
      public int x;
      public int y;
      public bool tileWalkable;
      public float cost;

      public NavCell(int x, int y, bool walkable)
      {
        this.x = x; this.y = y;
        tileWalkable = walkable;
        cost = 1;
      }

      public NavCell(int x, int y, bool walkable, float cost)
      {
        this.x = x; this.y = y;
        tileWalkable = walkable;
        this.cost = cost;
      }

      /// <summary>
      /// Combines the stored dug flag with a live door check at the world tile, which is localSpace
      /// plus the local index.
      /// </summary>
      public bool Walkable(Tile localSpace)
      {
        return tileWalkable && !DoorManager.Instance.IsBlockedByDoor(x + localSpace.X, y + localSpace.Z);
      }

      public override bool Equals(object obj)
      {
        NavCell cell = obj as NavCell;
        if (cell != null)
          return cell.x == x && cell.y == y;

        return base.Equals(obj);
      }

      public override int GetHashCode()
      {
        // Packs x into the high 16 bits and y into the low ones; e.g. (3, 5) hashes to 196613.
        return x << 16 | y;
      }

      public override string ToString()
      {
        return string.Format("({0}, {1}, {2})", x, y, tileWalkable);
      }

      public static Vector2i operator+(NavCell left, NavCell right)
      {
        return new Vector2i(left.x + right.x, left.y + right.y);
      }

      /// <summary>
      /// Gives the offset from right to left, used as the step direction in ShortestPathLength.
      /// </summary>
      public static Vector2i operator-(NavCell left, NavCell right)
      {
        return new Vector2i(left.x - right.x, left.y - right.y);
      }
    }
  }
}
