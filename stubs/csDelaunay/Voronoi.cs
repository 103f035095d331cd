// Working replacement of csDelaunay's Voronoi on NetTopologySuite: sites, Voronoi edges (dual of the Delaunay edges) clipped to the plot bounds, Lloyd relaxation.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;

namespace csDelaunay
{
	public class Vertex
	{
		public Vector2f Coord;
		public Vertex(Vector2f c) { Coord = c; }
	}

	public class Site
	{
		public Vector2f Coord;
		public List<Edge> Edges = new List<Edge>();
		public Site(Vector2f c) { Coord = c; }

		public List<Site> NeighborSites()
		{
			return Edges.Select(e => e.LeftSite == this ? e.RightSite : e.LeftSite).ToList();
		}
	}

	public class Edge
	{
		public Site LeftSite, RightSite;
		public Vertex LeftVertex, RightVertex; // null: the edge runs to infinity on that side
		public Dictionary<LR, Vector2f> ClippedEnds; // null when the edge lies fully outside the plot bounds
		public bool Visible() { return ClippedEnds != null; }
	}

	public class Voronoi
	{
		public List<Site> Sites = new List<Site>();
		static readonly GeometryFactory factory = new GeometryFactory();

		public Voronoi(List<Vector2f> points, Rectf plotBounds, int lloydIterations)
		{
			var env = new Envelope(plotBounds.x, plotBounds.x + plotBounds.width, plotBounds.y, plotBounds.y + plotBounds.height);
			List<Coordinate> coords = points.Select(p => new Coordinate(p.x, p.y)).Distinct().ToList();
			for (int i = 0; i < lloydIterations; i++)
				coords = relax(coords, env);
			build(coords, env);
		}

		// One Lloyd step: every site moves to the centroid of its clipped cell.
		static List<Coordinate> relax(List<Coordinate> coords, Envelope env)
		{
			var vb = new VoronoiDiagramBuilder();
			vb.SetSites(coords);
			vb.ClipEnvelope = env;
			var moved = new Dictionary<Coordinate, Coordinate>();
			foreach (Geometry cell in vb.GetDiagram(factory).Geometries)
			{
				Point c = cell.Centroid;
				if (!c.IsEmpty) moved[(Coordinate)cell.UserData] = new Coordinate((float)c.X, (float)c.Y);
			}
			return coords.Select(c => moved.TryGetValue(c, out Coordinate m) ? m : c).Distinct().ToList();
		}

		void build(List<Coordinate> coords, Envelope env)
		{
			var siteAt = new Dictionary<Coordinate, Site>();
			foreach (Coordinate c in coords)
			{
				var s = new Site(new Vector2f((float)c.X, (float)c.Y));
				Sites.Add(s);
				siteAt[c] = s;
			}
			// With fewer than three distinct sites no triangles are built, so sites get no edges
			// at all, even though two sites' Voronoi cells share a bisecting edge.
			if (coords.Count < 3) return;

			var db = new DelaunayTriangulationBuilder();
			db.SetSites(coords);
			// Per Delaunay edge (site pair): the circumcentre of the triangle on each side.
			var edges = new Dictionary<(Site, Site), Edge>();
			foreach (Geometry tri in db.GetTriangles(factory).Geometries)
			{
				Coordinate[] t = ((Polygon)tri).ExteriorRing.Coordinates;
				Coordinate cc = Triangle.Circumcentre(t[0], t[1], t[2]);
				var v = new Vertex(new Vector2f((float)cc.X, (float)cc.Y));
				for (int k = 0; k < 3; k++)
				{
					Site a = siteAt[t[k]], b = siteAt[t[(k + 1) % 3]], c = siteAt[t[(k + 2) % 3]];
					if (Sites.IndexOf(a) > Sites.IndexOf(b)) { Site tmp = a; a = b; b = tmp; }
					if (!edges.TryGetValue((a, b), out Edge e))
					{
						e = new Edge { LeftSite = a, RightSite = b };
						edges[(a, b)] = e;
						a.Edges.Add(e);
						b.Edges.Add(e);
					}
					if (cross(a.Coord, b.Coord, c.Coord) > 0) e.LeftVertex = v; else e.RightVertex = v;
				}
			}
			foreach (Edge e in edges.Values) clip(e, env);
			foreach (Site s in Sites)
				s.Edges = s.Edges.OrderBy(e => angle(s, e.LeftSite == s ? e.RightSite : e.LeftSite)).ToList();
		}

		static double cross(Vector2f a, Vector2f b, Vector2f c)
		{
			return (double)(b.x - a.x) * (c.y - a.y) - (double)(b.y - a.y) * (c.x - a.x);
		}

		static double angle(Site s, Site n) { return Math.Atan2(n.Coord.y - s.Coord.y, n.Coord.x - s.Coord.x); }

		// Clips the edge (a ray when one vertex is missing) to the bounds with Liang-Barsky.
		static void clip(Edge e, Envelope env)
		{
			Vector2f a = e.LeftSite.Coord, b = e.RightSite.Coord;
			double nx = -(b.y - a.y), ny = b.x - a.x; // normal pointing to the left of a->b
			double len = Math.Sqrt(nx * nx + ny * ny);
			double far = (env.Width + env.Height) * 4 + 1e4;
			double x0, y0, x1, y1;
			if (e.LeftVertex != null && e.RightVertex != null)
			{
				x0 = e.LeftVertex.Coord.x; y0 = e.LeftVertex.Coord.y; x1 = e.RightVertex.Coord.x; y1 = e.RightVertex.Coord.y;
			}
			else if (e.RightVertex != null)
			{
				x1 = e.RightVertex.Coord.x; y1 = e.RightVertex.Coord.y; x0 = x1 + nx / len * far; y0 = y1 + ny / len * far;
			}
			else
			{
				x0 = e.LeftVertex.Coord.x; y0 = e.LeftVertex.Coord.y; x1 = x0 - nx / len * far; y1 = y0 - ny / len * far;
			}
			double dx = x1 - x0, dy = y1 - y0, t0 = 0, t1 = 1;
			double[] p = { -dx, dx, -dy, dy };
			double[] q = { x0 - env.MinX, env.MaxX - x0, y0 - env.MinY, env.MaxY - y0 };
			for (int i = 0; i < 4; i++)
			{
				if (p[i] == 0) { if (q[i] < 0) return; continue; }
				double r = q[i] / p[i];
				if (p[i] < 0) { if (r > t1) return; if (r > t0) t0 = r; }
				else { if (r < t0) return; if (r < t1) t1 = r; }
			}
			e.ClippedEnds = new Dictionary<LR, Vector2f>
			{
				[LR.LEFT] = new Vector2f((float)(x0 + t0 * dx), (float)(y0 + t0 * dy)),
				[LR.RIGHT] = new Vector2f((float)(x0 + t1 * dx), (float)(y0 + t1 * dy)),
			};
		}
	}
}
