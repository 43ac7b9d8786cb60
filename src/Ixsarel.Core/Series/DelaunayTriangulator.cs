using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ixsarel.Core.Series;

/// <summary>
/// Bowyer-Watson Delaunay triangulation for 3D surface meshes.
/// Points are inserted incrementally into a super-triangle that is removed at the end.
/// </summary>
public sealed class DelaunayTriangulator
{
	private readonly List<Vector2> _points = [];
	private readonly List<Triangle> _triangles = [];
	private readonly List<uint> _indices = [];

	/// <summary>
	/// Constructs a new instance.
	/// </summary>
	public DelaunayTriangulator()
	{
	}

	public const int MinPoints = 3;

	/// <summary>
	/// Gets number of points.
	/// </summary>
	public int PointCount => _points.Count;

	/// <summary>
	/// Gets number of triangles.
	/// </summary>
	public int TriangleCount => _triangles.Count;

	/// <summary>
	/// Gets the triangle indices (A, B, C) for the last triangulation.
	/// </summary>
	public ReadOnlySpan<uint> Indices => CollectionsMarshal.AsSpan(_indices);

	/// <summary>
	/// Triangulate a point cloud. Returns the number of triangles; their vertex indices are available
	/// through <see cref="Indices"/>, where each consecutive triple is one triangle.
	/// Caller should consume indices before the next call, which replaces them.
	/// </summary>
	/// <param name="xCoords">Span of 3D x coordinates (SoA layout).</param>
	/// <param name="zCoords">Span of 3D z coordinates (SoA layout).</param>
	public int Triangulate(ReadOnlySpan<double> xCoords, ReadOnlySpan<double> zCoords)
	{
		if (xCoords.Length != zCoords.Length)
		{
			throw new ArgumentException("xCoords and zCoords must have the same length.");
		}

		if (xCoords.Length < MinPoints)
		{
			throw new ArgumentException($"At least {MinPoints} points are required for triangulation.");
		}

		// This replaces the results of the previous call, which invalidates any span taken from
		// Indices.
		_points.Clear();
		_triangles.Clear();
		_indices.Clear();

		int n = xCoords.Length;

		for (int i = 0; i < n; i++)
		{
			// Coordinates are narrowed to float, so values closer than float precision become
			// equal.
			_points.Add(new Vector2((float)xCoords[i], (float)zCoords[i]));
		}

		float minX = float.MaxValue, maxX = float.MinValue;
		float minZ = float.MaxValue, maxZ = float.MinValue;

		for (int i = 0; i < n; i++)
		{
			Vector2 p = _points[i];

			if (p.X < minX)
			{
				minX = p.X;
			}

			if (p.X > maxX)
			{
				maxX = p.X;
			}

			if (p.Y < minZ)
			{
				minZ = p.Y;
			}

			if (p.Y > maxZ)
			{
				maxZ = p.Y;
			}
		}

		float dx = maxX - minX;
		float dz = maxZ - minZ;
		float maxD = MathF.Max(dx, dz);
		float midX = (minX + maxX) * 0.5f;
		float midZ = (minZ + maxZ) * 0.5f;

		// Each vertex lies 20 bounding widths from the centre, so every input point falls inside.
		// Example: x in 0..10, z in 0..4 gives maxD 10, centre (5, 2), vertices (-195, -8), (5,
		// 202), (205, -8).
		Vector2 super1 = new(midX - 20f * maxD, midZ - maxD);
		Vector2 super2 = new(midX, midZ + 20f * maxD);
		Vector2 super3 = new(midX + 20f * maxD, midZ - maxD);

		int i1 = n;
		int i2 = n + 1;
		int i3 = n + 2;

		_points.Add(super1);
		_points.Add(super2);
		_points.Add(super3);
		_triangles.Add(new Triangle(i1, i2, i3));

		List<Triangle> badTriangles = [];
		List<Edge> polyEdges = [];

		for (int pi = 0; pi < n; pi++)
		{
			Vector2 point = _points[pi];

			badTriangles.Clear();

			for (int ti = _triangles.Count - 1; ti >= 0; ti--)
			{
				if (IsInCircumcircle(point, _triangles[ti]))
				{
					badTriangles.Add(_triangles[ti]);
				}
			}

			polyEdges.Clear();

			for (int bi = 0; bi < badTriangles.Count; bi++)
			{
				Triangle tri = badTriangles[bi];
				Edge edgeAB = new(tri.A, tri.B);
				Edge edgeBC = new(tri.B, tri.C);
				Edge edgeCA = new(tri.C, tri.A);

				// An edge shared with another bad triangle lies inside the cavity. Only the
				// cavity's boundary edges are kept, matched in either direction.
				if (!IsSharedEdge(edgeAB, badTriangles, bi))
				{
					polyEdges.Add(edgeAB);
				}

				if (!IsSharedEdge(edgeBC, badTriangles, bi))
				{
					polyEdges.Add(edgeBC);
				}

				if (!IsSharedEdge(edgeCA, badTriangles, bi))
				{
					polyEdges.Add(edgeCA);
				}
			}

			foreach (Triangle bad in badTriangles)
			{
				_triangles.Remove(bad);
			}

			foreach (Edge edge in polyEdges)
			{
				// Each boundary edge is joined to the new point, which fills the cavity.
				_triangles.Add(new Triangle(edge.A, edge.B, pi));
			}
		}

		// Super-triangle vertices hold indices n to n+2, so any triangle touching one is dropped.
		// This must run before RemoveRange, while those indices still point at real entries.
		_triangles.RemoveAll(t => t.A >= n || t.B >= n || t.C >= n);
		_points.RemoveRange(n, 3);

		_indices.Clear();
		_indices.Capacity = _triangles.Count * 3;
		foreach (Triangle t in _triangles)
		{
			_indices.Add((uint)t.A);
			_indices.Add((uint)t.B);
			_indices.Add((uint)t.C);
		}

		return _triangles.Count;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private bool IsInCircumcircle(Vector2 point, Triangle tri)
	{
		Vector2 a = _points[tri.A];
		Vector2 b = _points[tri.B];
		Vector2 c = _points[tri.C];

		float ax = a.X, ay = a.Y;
		float bx = b.X, by = b.Y;
		float cx = c.X, cy = c.Y;

		float da = ax * ax + ay * ay;
		float db = bx * bx + by * by;
		float dc = cx * cx + cy * cy;

		float den = 2f * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));

		// A near-collinear triangle has no usable circumcircle, so it never counts as containing
		// the point and is never removed here.
		if (MathF.Abs(den) < 1e-10f)
		{
			return false;
		}

		float ux = (da * (by - cy) + db * (cy - ay) + dc * (ay - by)) / den;
		float uz = (da * (cx - bx) + db * (ax - cx) + dc * (bx - ax)) / den;

		float r2 = (ax - ux) * (ax - ux) + (ay - uz) * (ay - uz);

		float px = point.X, pz = point.Y;
		// Strict comparison, so a point exactly on the circle leaves the triangle in place.
		return (px - ux) * (px - ux) + (pz - uz) * (pz - uz) < r2;
	}

	private static bool IsSharedEdge(Edge edge, List<Triangle> triangles, int skipIndex)
	{
		for (int i = 0; i < triangles.Count; i++)
		{
			if (i == skipIndex)
			{
				continue;
			}

			Triangle t = triangles[i];
			if (EdgeMatches(edge, t.A, t.B) || EdgeMatches(edge, t.B, t.C) || EdgeMatches(edge, t.C, t.A))
			{
				return true;
			}
		}

		return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static bool EdgeMatches(Edge e, int a, int b) =>
		(e.A == a && e.B == b) || (e.A == b && e.B == a);

	private readonly record struct Triangle(int A, int B, int C);
	private readonly record struct Edge(int A, int B);
}
