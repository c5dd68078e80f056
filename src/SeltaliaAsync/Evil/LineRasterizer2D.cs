using System;

namespace SeltaliaAsync.Evil
{
	/// <summary>
	/// Walks the grid cells a straight line on the ground plane crosses, from the cell of from to
	/// the cell of to. Cells are cellSize large and counted from offset. Each Next gives either one
	/// entered cell (step 1), or, where the line passes through a cell corner diagonally, the two
	/// cells beside that corner (step 2); the diagonal cell follows as step 1.
	/// </summary>
	public class LineRasterizer2D
	{
		const float EPSILON = 1e-5f;

		int x, z;
		readonly int endX, endZ;
		readonly int stepX, stepZ;
		float tMaxX, tMaxZ;
		readonly float tDeltaX, tDeltaZ;
		bool started, finished, diagonalPending;

		public LineRasterizer2D(Pos from, Pos to, Pos offset, Pos cellSize)
		{
			float fx = (from.X - offset.X) / cellSize.X;
			float fz = (from.Z - offset.Z) / cellSize.Z;
			float tx = (to.X - offset.X) / cellSize.X;
			float tz = (to.Z - offset.Z) / cellSize.Z;
			x = (int)Math.Floor(fx);
			z = (int)Math.Floor(fz);
			endX = (int)Math.Floor(tx);
			endZ = (int)Math.Floor(tz);
			float dx = tx - fx;
			float dz = tz - fz;
			stepX = Math.Sign(dx);
			stepZ = Math.Sign(dz);
			// line parameter t runs from 0 at from to 1 at to
			tDeltaX = stepX != 0 ? Math.Abs(1f / dx) : float.MaxValue;
			tDeltaZ = stepZ != 0 ? Math.Abs(1f / dz) : float.MaxValue;
			tMaxX = stepX > 0 ? (x + 1 - fx) * tDeltaX : stepX < 0 ? (fx - x) * tDeltaX : float.MaxValue;
			tMaxZ = stepZ > 0 ? (z + 1 - fz) * tDeltaZ : stepZ < 0 ? (fz - z) * tDeltaZ : float.MaxValue;
		}

		public bool Next(ref int step, ref int row, ref int column, ref int row2, ref int column2)
		{
			if (finished) return false;

			if (!started)
			{
				started = true;
			}
			else if (diagonalPending)
			{
				diagonalPending = false;
				x += stepX;
				z += stepZ;
				tMaxX += tDeltaX;
				tMaxZ += tDeltaZ;
			}
			else if (Math.Abs(tMaxX - tMaxZ) < EPSILON)
			{
				// through the corner: report the two cells beside it first
				diagonalPending = true;
				step = 2;
				row = x + stepX;
				column = z;
				row2 = x;
				column2 = z + stepZ;
				return true;
			}
			else if (tMaxX < tMaxZ)
			{
				x += stepX;
				tMaxX += tDeltaX;
			}
			else
			{
				z += stepZ;
				tMaxZ += tDeltaZ;
			}

			step = 1;
			row = x;
			column = z;
			row2 = x;
			column2 = z;
			if ((x == endX && z == endZ) || (tMaxX > 1f && tMaxZ > 1f)) finished = true;
			return true;
		}
	}
}
