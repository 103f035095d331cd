// Stand-in for csDelaunay's EdgeReorderer: chains edges end to end through shared vertices and tells for each edge
// whether it is walked LEFT (left vertex first) or RIGHT. Like csDelaunay, any edge running to infinity gives no edges.
using System;
using System.Collections.Generic;

namespace csDelaunay
{
	public class EdgeReorderer
	{
		public List<Edge> Edges = new List<Edge>();
		public List<LR> EdgeOrientations = new List<LR>();

		// criterion: only typeof(Vertex) (chain by shared vertices) is used by the game.
		public EdgeReorderer(List<Edge> origEdges, Type criterion)
		{
			foreach (Edge e in origEdges)
				if (e.LeftVertex == null || e.RightVertex == null) return;
			if (origEdges.Count == 0) return;
			var done = new bool[origEdges.Count];
			Edges.Add(origEdges[0]);
			EdgeOrientations.Add(LR.LEFT);
			done[0] = true;
			Vertex first = origEdges[0].LeftVertex, last = origEdges[0].RightVertex;
			for (bool progress = true; progress && Edges.Count < origEdges.Count; )
			{
				progress = false;
				for (int i = 1; i < origEdges.Count; i++)
				{
					if (done[i]) continue;
					Edge e = origEdges[i];
					if (e.LeftVertex == last) { last = e.RightVertex; Edges.Add(e); EdgeOrientations.Add(LR.LEFT); }
					else if (e.RightVertex == first) { first = e.LeftVertex; Edges.Insert(0, e); EdgeOrientations.Insert(0, LR.LEFT); }
					else if (e.LeftVertex == first) { first = e.RightVertex; Edges.Insert(0, e); EdgeOrientations.Insert(0, LR.RIGHT); }
					else if (e.RightVertex == last) { last = e.LeftVertex; Edges.Add(e); EdgeOrientations.Add(LR.RIGHT); }
					else continue;
					done[i] = progress = true;
				}
			}
		}

		public void Dispose() { Edges = null; EdgeOrientations = null; }
	}
}
