using System;
using System.Collections.Generic;

/// <summary>
/// A cell of a pixel grid (fog of war map, shadow map): integer X and Y, compared by value.
/// </summary>
public struct GridVector : IEquatable<GridVector>
{
	public int X;
	public int Y;

	private static readonly GridVector[] neighborOffsets =
	{
		new GridVector(1, 0),
		new GridVector(-1, 0),
		new GridVector(0, 1),
		new GridVector(0, -1),
		new GridVector(1, 1),
		new GridVector(1, -1),
		new GridVector(-1, 1),
		new GridVector(-1, -1)
	};

	public GridVector(int x, int y)
	{
		X = x;
		Y = y;
	}

	/// <summary>
	/// The offsets to the eight cells around a cell (straight and diagonal).
	/// </summary>
	public static IEnumerable<GridVector> NeighborOffsets
	{
		get { return neighborOffsets; }
	}

	/// <summary>
	/// Steps between two cells when a diagonal step counts as one (as on the board's grid).
	/// </summary>
	public static int Distance(GridVector a, GridVector b)
	{
		return Math.Max(Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));
	}

	public static GridVector operator +(GridVector a, GridVector b)
	{
		return new GridVector(a.X + b.X, a.Y + b.Y);
	}

	public static GridVector operator -(GridVector a, GridVector b)
	{
		return new GridVector(a.X - b.X, a.Y - b.Y);
	}

	public static bool operator ==(GridVector a, GridVector b)
	{
		return a.X == b.X && a.Y == b.Y;
	}

	public static bool operator !=(GridVector a, GridVector b)
	{
		return !(a == b);
	}

	public bool Equals(GridVector other)
	{
		return this == other;
	}

	public override bool Equals(object obj)
	{
		return obj is GridVector && this == (GridVector)obj;
	}

	public override int GetHashCode()
	{
		return (X * 73856093) ^ (Y * 19349663);
	}

	public override string ToString()
	{
		return string.Format("({0}, {1})", X, Y);
	}
}
