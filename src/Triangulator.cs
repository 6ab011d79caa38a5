/*
 * Ear-clipping triangulation of a simple polygon. Triangulate first orders the vertex indices
 * counterclockwise using the sign of Area. It then keeps cutting off a convex corner triangle that
 * holds no other remaining vertex and returns the triangles as a flat index array.
 */
using UnityEngine;
using System.Collections.Generic;

public class Triangulator
{
	private List<Vector2> m_points = new List<Vector2>();

	public Triangulator (Vector2[] points)
	{
		m_points = new List<Vector2>(points);
	}
	
	public int[] Triangulate ()
	{
		List<int> indices = new List<int>();
		
		int n = m_points.Count;
		if (n < 3)
		{
			return indices.ToArray();
		}
		
		int[] V = new int[n];
		// The shoelace area is positive for counterclockwise points, e.g. (0,0),(1,0),(1,1),(0,1)
		// gives +1; clockwise input is read backward.
		if (Area() > 0)
		{
			for (int v = 0; v < n; v++)
			{
				V[v] = v;
			}
		}
		else
		{
			for (int v = 0; v < n; v++)
			{
				V[v] = (n - 1) - v;
			}
		}

		int iNv = n;
		// If 2·iNv corners in a row are not ears, the loop stops and returns the triangles found
		// so far.
		int count = 2 * iNv;
		
		int m = 0;
		int v2 = iNv - 1;
		while (iNv > 2)
		{
			if ((count--) <= 0)
			{
				return indices.ToArray();
			}
			
			int u = v2;
			if (iNv <= u)
			{
				u = 0;
			}
			v2 = u + 1;
			
			if (iNv <= v2)
			{
				v2 = 0;
			}
			
			int w = v2 + 1;
			
			if (iNv <= w)
			{
				w = 0;
			}
			
			if (Snip(u, v2, w, iNv, V))
			{
				int a, b, c, s, t;
				a = V[u];
				b = V[v2];
				c = V[w];
				indices.Add(a);
				indices.Add(b);
				indices.Add(c);
				++m;
				
				s = v2;
				
				// Removes the ear tip by shifting the later entries of V down over it; a full run
				// yields n − 2 triangles.
				for (t = v2 + 1; t < iNv; ++t)
				{
					V[s] = V[t];
					++s;
				}
				
				--iNv;
				count = 2 * iNv;
			}
		}
		
		// Reversing the whole list also reverses each index triple, so the triangles come out
		// clockwise.
		indices.Reverse();
		return indices.ToArray();
	}

	private float Area ()
	{
		int n = m_points.Count;
		float A = 0.0f;
		for (int p = n - 1, q = 0; q < n; p = q++)
		{
			Vector2 pval = m_points[p];
			Vector2 qval = m_points[q];
			A += pval.x * qval.y - qval.x * pval.y;
		}
		return (A * 0.5f);
	}
	
	private bool Snip (int u, int v, int w, int n, int[] V)
	{
		int p;
		Vector2 A = m_points[V[u]];
		Vector2 B = m_points[V[v]];
		Vector2 C = m_points[V[w]];
		
		// A corner whose cross product is not above Mathf.Epsilon is reflex or collinear and is
		// not an ear.
		if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
		{
			return false;
		}
		
		for (p = 0; p < n; p++)
		{
			if ((p == u) || (p == v) || (p == w))
			{
				continue;
			}

			Vector2 P = m_points[V[p]];
			if (InsideTriangle(A, B, C, P))
			{
				return false;
			}
		}
		
		return true;
	}

	private bool InsideTriangle (Vector2 A, Vector2 B , Vector2 C, Vector2 P)
	{
		float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
		float cCROSSap, bCROSScp, aCROSSbp;
		
		ax = C.x - B.x; ay = C.y - B.y;
		bx = A.x - C.x; by = A.y - C.y;
		cx = B.x - A.x; cy = B.y - A.y;
		apx = P.x - A.x; apy = P.y - A.y;
		bpx = P.x - B.x; bpy = P.y - B.y;
		cpx = P.x - C.x; cpy = P.y - C.y;
		
		aCROSSbp = ax*bpy - ay*bpx;

		cCROSSap = cx*apy - cy*apx;
		bCROSScp = bx*cpy - by*cpx;

		// With A, B and C counterclockwise, P counts as inside when it lies left of or on all
		// three edges.
		return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
	}
}
