/*
 * Labels every nav cell of a cost field with a connected-region id, so a reachability query
 * becomes a comparison of two ushort values. The constructor runs a two-pass labelling. The first
 * pass gives provisional labels taken from the left and upper neighbours and records merges in
 * union-find groups. The second pass replaces each label with its group's root. Id 0 covers
 * blocking cells and the outer ring of cells. The remaining methods read the table, write it to
 * disk, or report its size and build time.
 */
using System;
using System.IO;
using System.Linq;
using Seltalia.Shared;
using System.Diagnostics;
using System.Collections.Generic;

namespace Seltalia.Server
{    
    public class ReachabilityField : IDebugInfo
    {
        [NonSerialized]
        private float _creationTime;

        /// <summary>
        /// Stored row-major at z * width + x, with width and height in nav cells (tile count times
        /// NavCell.PER_TILE).
        /// </summary>
        private ushort[] data;
        private int width;
        private int height;

        public ReachabilityField(ICostField costField)
        {
            var sw = new Stopwatch();
            sw.Start();

            var bounds = costField.Bounds;
            width = bounds.Size.X * NavCell.PER_TILE;
            height = bounds.Size.Z * NavCell.PER_TILE;
            data = new ushort[width * height];

            // get direct access to the costfield, instead of calling GetCost() for every cell
            var directAccess = costField is CostFieldCombined ? ((CostFieldCombined)costField)._GetDataDirectAccess() : null;
            if (directAccess == null)
            {
                directAccess = new int[data.Length];
                for (int z = 0; z < height; z++)
                    for (int x = 0; x < width; x++)
                        directAccess[z * width + x] = costField.GetCost(new NavCell(x, z));
            }

            // the tile index 0 is reserved for blocking, so not used here           
            var groups = new List<UnionFind<ushort>>(32);
            // Group 0 is the label for blocking cells; walkable labels start at 1 and equal their
            // index in groups.
            groups.Add(new UnionFind<ushort>(0));

            // The outermost rows and columns are skipped, so those cells keep id 0.
            for (int z = 1; z < height - 1; z++)
            {
                bool left = false;
                for (int x = 1; x < width - 1; x++)
                {
                    var index = z * width + x;
                    var isWalkableCell = directAccess[index] >= 0;
                    if (isWalkableCell)
                    {
                        // z > 1 stops row 1 from linking to row 0, which is always 0.
                        var up = z > 1 && directAccess[index - width] >= 0;
                        // A cell with no walkable left or up neighbour opens a new group, and one
                        // with a single walkable neighbour inherits its label. With both walkable,
                        // it takes the left label and unions the two groups if they differ.
                        if (!left && !up)
                        {
                            data[index] = (ushort)groups.Count;
                            groups.Add(new UnionFind<ushort>(data[index]));
                        }
                        else if (left && !up)
                        {
                            data[index] = data[index - 1];
                        }
                        else if (!left && up)
                        {
                            data[index] = data[index - width];
                        }
                        else
                        {
                            var ix0 = data[index - 1];
                            var ix1 = data[index - width];
                            data[index] = ix0;
                            if (ix0 != ix1) groups[ix0].Union(groups[ix1]);
                        }
                    }
                    // left holds whether the previous cell in this row was walkable, and starts
                    // false at x = 1.
                    left = isWalkableCell;
                }
            }

            // Every cell, border included, is rewritten to its group's root, so cells that were
            // merged in the first pass end up with equal ids.
            for (int z = 0; z < height; z++)
                for (int x = 0; x < width; x++)
                    data[z * width + x] = groups[data[z * width + x]].Find().Value;

            _creationTime = (float)sw.Elapsed.TotalSeconds;

            PerfMon.Report(PerfCat.ReachabilityFieldTime, (int)sw.ElapsedMilliseconds);
        }       

        /// <summary>
        /// Builds the field for Player1's home-region cost field count times and reports the total
        /// milliseconds.
        /// </summary>
        public static string StressTest(int count)
        {
            var sw = new Stopwatch();
            sw.Start();
            var cost = Region.GetHomeRegion(Seltalia.Shared.OwnerEn.Player1).CostFieldUnitsInHomeRegion;
            for (int i = 0; i < count; i++)
                new ReachabilityField(cost);
            return count + " times reachability for " + cost + ":\n" + sw.ElapsedMilliseconds + " ms";
        }

        /// <summary>
        /// Writes width and height as ints, then the whole table as raw bytes, two per cell in
        /// machine byte order. Disposing the writer also closes the stream.
        /// </summary>
        public void DumpToDisk(string filename)
        {
            var file = new FileStream(filename, FileMode.Create);
            using (var writer = new BinaryWriter(file))
            {
                writer.Write(width);
                writer.Write(height);

                var buffer = new byte[data.Length * 2];
                Buffer.BlockCopy(data, 0, buffer, 0, buffer.Length);
                writer.Write(buffer);
            }
        }

        /// <summary>
        /// Bounds are only asserted. A cell with id 0 counts as able to reach anything; otherwise
        /// both cells must share an id.
        /// </summary>
        public bool IsReachable(NavCell from, NavCell to)
        {
            Logging.Assert(from.Z >= 0 && from.Z < height && from.X >= 0 && from.X < width, "From-NavCell out of bounds: {0} in {1}x{2}", from, width, height);
            Logging.Assert(to.Z >= 0 && to.Z < height && to.X >= 0 && to.X < width, "To-NavCell out of bounds: {0} in {1}x{2}", to, width, height);

            var fromInd = data[from.Z * width + from.X];
            return (fromInd == 0 || fromInd == data[to.Z * width + to.X]);
        }

        /// <summary>
        /// Has no bounds check; an out-of-range cell can index past the array or land on another
        /// row.
        /// </summary>
        public int GetReachabilityId(NavCell cell)
        {
            return data[cell.Z * width + cell.X];
        }

        #region IDebugInfo / Editor implementation
        public int _Debug_GetMemoryUsage()
        {
            // Two bytes per ushort cell.
            return width * height * 2;     // data
        }

        public float _Debug_GetCreationTime()
        {
            return _creationTime;
        }

        public int _Editor_Width()
        {
            return width;
        }

        public int _Editor_Height()
        {
            return height;
        }

        /// <summary>
        /// Returns the internal array itself, so changes to it alter the field.
        /// </summary>
        public ushort[] _Editor_GetData()
        {
            return data;
        }
        #endregion
    }
}
