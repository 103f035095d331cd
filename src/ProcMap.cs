/*
 * Builds a walled arena from a Voronoi diagram and then answers queries for spawn positions on it.
 * Generation runs through stepGen, one stage per call. The stages are random sites and the
 * diagram, then a perimeter grown out from the site nearest the origin, then an optional gated
 * cave of linked cells, then building outlines for the other cells. After the last stage
 * buildFromData creates the wall objects. Geometry that must persist goes into a ProcMapData, so
 * buildFromData can also rebuild walls from outside data; the cell outlines used by wall-spawn
 * queries are filled only during generation. Spawn queries share tempSpawnPoints,
 * data.usedSpawnPoints and the point chosen by findStartSpawnPoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using csDelaunay;

public class ProcMap{
	// random
	public bool doneGenerating = false;
	/// <summary>
	/// Counts stepGen calls. Values 0 to 3 select a stage; later calls only keep incrementing it.
	/// </summary>
	public int genSteps = 0;

	// voronoi
	private csDelaunay.Voronoi voronoi;
	/// <summary>
	/// Every site of the diagram, including those outside the map circle.
	/// </summary>
	private List<csDelaunay.Site> voronoiSites;
	/// <summary>
	/// Sites kept inside the map by the perimeter flood fill. An index into this list is the site
	/// id used by boundaryCells, gatedCells and containedCells.
	/// </summary>
	private List<csDelaunay.Site> sites = new List<csDelaunay.Site>();
	
	// containers (objects)
	private GameObject mapWallsContainer;
	
	// prefabs
	private GameObject wallPrefab;
	
	// generation based variables
	public float mapScaleFactor = 1f; // don't go too small
	/// <summary>
	/// step2 builds the cave only when this is above zero, and addGate builds at most one.
	/// </summary>
	public int numGates = 1;
	/// <summary>
	/// Minimum distance from playerSpawnPoint that checkSafeDistFromPlayer demands.
	/// </summary>
	public float safeSpawnDistFromPlayer = 2f;

	// map details
	private int numCells = 100;
	/// <summary>
	/// Fraction of each vertex's distance from the cell center kept for a building outline; 0.7
	/// pulls a vertex 10 units out to 7.
	/// </summary>
	private float cellShrinkFactor = 0.7f;
	/// <summary>
	/// addBuildings closes a cell when a 0..99 roll is above this value.
	/// </summary>
	private int openCellChance = 35; // percent
	/// <summary>
	/// Used as the x scale of every traced wall and, plus 0.1, as the push-out applied to wall
	/// spawn points.
	/// </summary>
	private float wallThickness = 0.4f;
	
	/// <summary>
	/// Shrunken outline of each non-gated site in visit order, so its index is not a site id.
	/// </summary>
	private List<List<Vector3>> cells = new List<List<Vector3>>();
	/// <summary>
	/// Parallel to cells: the vertex average of each outline.
	/// </summary>
	private List<Vector3> cellCenters = new List<Vector3>();
	/// <summary>
	/// Site ids of closed cells that are not on the boundary.
	/// </summary>
	private List<int> containedCells = new List<int>();
	/// <summary>
	/// One site id per perimeter edge, so a site with several outer edges appears several times.
	/// </summary>
	private List<int> boundaryCells = new List<int>();
	/// <summary>
	/// Indices into cells, not site ids.
	/// </summary>
	private List<int> openCells = new List<int>();
	/// <summary>
	/// Site ids that make up the gated cave; addBuildings skips them.
	/// </summary>
	private List<int> gatedCells = new List<int>();
	
	/// <summary>
	/// Entrance point per gate, indexed by gate id.
	/// </summary>
	private List<Vector3> gateSpawnPoints = new List<Vector3>();
	
	/// <summary>
	/// Every wall object created. A wall id is its index here; the list is only appended to, so ids
	/// stay valid.
	/// </summary>
	private List<GameObject> walls = new List<GameObject>();
	/// <summary>
	/// Keyed by building index (order in data.buildingNumPoints), giving that building's wall ids.
	/// </summary>
	private Dictionary<int, List<int>> wallsByCell = new Dictionary<int, List<int>>();
	/// <summary>
	/// Wall ids of the gate outline in trace order. Entry k is the wall from gate point k to point
	/// k+1.
	/// </summary>
	private List<int> gateWalls = new List<int>();
	
	// smart placement
	private List<Vector3> tempSpawnPoints = new List<Vector3>();
	/// <summary>
	/// Minimum spacing from data.usedSpawnPoints for wall spawn points.
	/// </summary>
	private float minDistCheck = 1.7f;
	
	/// <summary>
	/// Persistent map description that generation writes and buildFromData reads.
	/// </summary>
	private ProcMapData data = new ProcMapData();

	/// <summary>
	/// Looks up the scene object named mapWalls and the wall prefab. Every wall is parented to that
	/// container and placed at its z.
	/// </summary>
	public ProcMap(){
		mapWallsContainer = GameObject.Find("mapWalls");
	  	wallPrefab = Resources.Load<GameObject>("mapWallPrefab");
	}
	
	/// <summary>
	/// Uniform points in a square of side bounds centered on the origin; bounds 60 gives
	/// coordinates in [-30, 30].
	/// </summary>
	private List<Vector2f> createRandomPoints(int numPoints, float bounds){
		List<Vector2f> points = new List<Vector2f>();
		
		for(int i=0; i<numPoints; i++){
			points.Add(new Vector2f(UnityEngine.Random.Range(-bounds*0.5f, bounds*0.5f), UnityEngine.Random.Range(-bounds*0.5f, bounds*0.5f)));
		}
		
		return points;
	}
	
	/// <summary>
	/// Debug marker at the container's z, half size, not parented.
	/// </summary>
	private void addTestPoint(Vector3 pos){
		GameObject mapTestPoint = GameObject.Instantiate(Resources.Load<GameObject>("mapTestPointPrefab"));
		pos.z = mapWallsContainer.transform.position.z;
		mapTestPoint.transform.position = pos;
		mapTestPoint.transform.localScale = new Vector3(0.5f, 0.5f, 1);
		mapTestPoint.transform.localEulerAngles = new Vector3(0,0,0);
		mapTestPoint.name = "debug";
	}
	
	/// <summary>
	/// Places a square wall of the given size rotated about z and returns its new wall id. Pillars
	/// use it.
	/// </summary>
	private int addWall(Vector3 pos, float rot=0f, float size=0.5f){
		GameObject wall = GameObject.Instantiate(wallPrefab);
		wall.transform.parent = mapWallsContainer.transform;
		pos.z = mapWallsContainer.transform.position.z;
		wall.transform.position = pos;
		wall.transform.localScale = new Vector3(size, size, 1);
		wall.transform.localEulerAngles = new Vector3(0,0,rot);
		
		int wallId = walls.Count;
		walls.Add(wall);
		
		return wallId;
	}
	
	/// <summary>
	/// One wall piece spanning p1 to p2. It sits at the midpoint and LookRotation aims local z
	/// along the segment with world forward as up, so the z scale is the length. For p1 (0,0) and
	/// p2 (3,4) the center is (1.5,2) and the z scale is 5 * 1.1 = 5.5.
	/// </summary>
	private int addPerimeterWall(Vector3 p1, Vector3 p2){
		GameObject wall = GameObject.Instantiate(wallPrefab);
		wall.transform.parent = mapWallsContainer.transform;
		
		float zPos = mapWallsContainer.transform.position.z;
		p1.z = zPos;
		p2.z = zPos;
		Vector3 dir = p2 - p1;
		float dist = dir.magnitude * 1.1f; //lil extra overlap
		
		wall.transform.localScale = new Vector3(wallThickness, 1, dist);
		wall.transform.position = p1 + dir * 0.5f;
		wall.transform.rotation = Quaternion.LookRotation(dir, Vector3.forward); 
		
		int wallId = walls.Count;
		walls.Add(wall);
		
		return wallId;
	}
	
	private Vector3 make3dVec(Vector2f vec2d){
		return new Vector3(vec2d.x, vec2d.y, 0f);
	}

	/// <summary>
	/// Moves each vertex toward the vertex average by the factor. A factor of 1 keeps the points;
	/// 0.5 halves every vertex's distance to the center.
	/// </summary>
	private List<Vector3> shrinkCellPoints(List<Vector3> voronoiCellPoints, float shrinkFactor){
		List<Vector3> shrankPoints = new List<Vector3>();
		
		Vector3 centerPoint = getPointsCenter(voronoiCellPoints);
		
		for(int i=0; i<voronoiCellPoints.Count; i++){
			Vector3 ptPos = voronoiCellPoints[i];
			
			Vector3 dir = ptPos - centerPoint;
			dir *= shrinkFactor;
			Vector3 newPtPos = centerPoint + dir;
		
			shrankPoints.Add(newPtPos);
		}
		return shrankPoints;
	}
	
	/// <summary>
	/// Records the wall ids under cellId; buildFromData passes the building index.
	/// </summary>
	private void traceCellWallsPerimeter(int cellId, List<Vector3Data> points){
		List<int> cellWalls = traceWallsPerimeter(points);
		wallsByCell[cellId] = cellWalls;
	}
	
	/// <summary>
	/// Closes a polygon with walls: n points give n walls. Result entry k joins point k to k+1, and
	/// the last entry joins the last point back to the first. getGateEntranceWall depends on this
	/// order.
	/// </summary>
	private List<int> traceWallsPerimeter(List<Vector3Data> points){
		List<int> indeces = new List<int>();
		
		int wallId = -1;
		for(int i=1; i<points.Count;i++){
			wallId = addPerimeterWall(points[i-1], points[i]);
			if(wallId > -1) 
				indeces.Add(wallId);
		}
		
		// link to first
		wallId = addPerimeterWall(points[0], points[points.Count-1]);
		if(wallId > -1) 
			indeces.Add(wallId);
		
		return indeces;
	}
	
	/// <summary>
	/// Linear scan for the nearest point's index; ties keep the earlier one, and an empty list
	/// yields 0.
	/// </summary>
	private int findClosestPoint(Vector3 point, List<Vector3> points){
		float minDist = 10000000000f;
		int closestId = 0;
		for(int i=0; i<points.Count; i++){
			float dist = (points[i] - point).magnitude;
			if(dist < minDist){
				minDist = dist;
				closestId = i;
			}
		}
		return closestId;
	}
	
	/// <summary>
	/// Moves each point a fixed distance, shrinkFactor units, toward its nearest center, since dir
	/// is normalized. A point 5 units away ends 4 away with factor 1. The list is changed in place
	/// and also returned.
	/// </summary>
	private List<Vector3> setupGatePerimeterPoints(List<Vector3> points, float shrinkFactor, List<Vector3> cellsCenter){
		for(int i=0; i<points.Count; i++){
			Vector3 point = points[i];
			// shrink to closest center
			int closestCellId = findClosestPoint(point, cellsCenter);
			Vector3 dir = cellsCenter[closestCellId] - point;
			dir.Normalize(); dir *= shrinkFactor;
			points[i] = point + dir;
		}
		return points;
	}
	
	/// <summary>
	/// Sign test with scaled barycentric coordinates: s and t are the weights of p2 and p1 times
	/// twice the signed area A.
	/// </summary>
	private bool pointInTriangle(Vector3 p, Vector3 p0, Vector3 p1, Vector3 p2)
	{
	    // Points where s and t differ in sign lie on opposite sides of an edge and are rejected at
	    // once.
	    var s = p0.y * p2.x - p0.x * p2.y + (p2.y - p0.y) * p.x + (p0.x - p2.x) * p.y;
	    var t = p0.x * p1.y - p0.y * p1.x + (p0.y - p1.y) * p.x + (p1.x - p0.x) * p.y;
	
	    if ((s < 0) != (t < 0))
        	return false;
	
	    // A negative A means clockwise winding. Flipping all three signs lets one test serve both
	    // windings.
	    var A = -p1.y * p2.x + p0.y * (p2.x - p1.x) + p0.x * (p1.y - p2.y) + p1.x * p2.y;
	    if (A < 0.0)
	    {
	        s = -s;
	        t = -t;
	        A = -A;
	    }
	    // Strict s > 0 and t > 0 treat points on two of the edges as outside.
	    return s > 0 && t > 0 && (s + t) <= A;
	}
	
	
	/// <summary>
	/// Splits the polygon into a fan of triangles from vertex 0: (0,1,2), (0,2,3), and so on. Fewer
	/// than three vertices give no triangle and return false.
	/// </summary>
	private bool checkPointInsidePolygon(Vector3 point, List<Vector3Data> polygon){
		for(int i= 0; i<polygon.Count-2; i++){
			if(pointInTriangle(point, polygon[0], polygon[i+1], polygon[i+2])){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// True only if every point is inside; an empty list returns true.
	/// </summary>
	private bool checkPointsInsidePolygon(List<Vector3> points, List<Vector3Data> polygon){
		for(int i=0; i<points.Count; i++){
			if(!checkPointInsidePolygon(points[i], polygon)){
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// A cell counts as boundary when any of its points falls outside the map outline.
	/// </summary>
	private bool isBoundaryCell(List<Vector3> cellPoints){
		if(!checkPointsInsidePolygon(cellPoints, data.boundaryPoints)){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Stores the cell's vertex average as a pillar position; buildFromData later turns it into a
	/// wall.
	/// </summary>
	private void addPillar(List<Vector3> points){
		Vector3 center = getPointsCenter(points);
		
		Vector3 dir = points[0] - center;
		dir *= 0.5f; // palf way
		dir = center + dir;
		
		data.pillarPoints.Add(center);
	}
	
	/// <summary>
	/// Plain average of the vertices, not an area centroid. An empty list divides by zero.
	/// </summary>
	private Vector3 getPointsCenter(List<Vector3> points){
		Vector3 center = new Vector3(0,0,0);
		for(int i=0; i<points.Count; i++){
			center += points[i];
		}
		center /= points.Count;
		return center;
	}
	
	/// <summary>
	/// False when the point is within 0.5 of any boundary vertex. Only vertices are checked, not
	/// the segments between them.
	/// </summary>
	private bool checkDistFromBoundaries(Vector3 point){
		for (int i = 0; i < data.boundaryPoints.Count; i++){
			if(Vector3.Distance(point, data.boundaryPoints[i]) < 0.5f){
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Stores raw Voronoi vertices, taken before shrinking, that are new and away from the
	/// boundary. They lie in the gaps left between shrunken building outlines.
	/// </summary>
	private void collectroadSpawnPoints(List<Vector3> voronoiSitePoints){
		for (int i = 0; i < voronoiSitePoints.Count; i++){
			Vector3 spawnPoint = voronoiSitePoints[i];
			if(!data.roadSpawnPoints.Contains(spawnPoint) && checkDistFromBoundaries(spawnPoint)){
				data.roadSpawnPoints.Add(spawnPoint);
			}
		}
	}
	
	/// <summary>
	/// Keeps only visible edges, which carry clipped ends, and chains them into a vertex loop. It
	/// may collect road points from the unshrunk loop before returning the shrunken one.
	/// </summary>
	private List<Vector3> makeCellPoints(Site site, float shrinkFactor, bool collectRoadSpawnPoints=false){
		List<csDelaunay.Edge> visibleEdges = new List<csDelaunay.Edge>();
		for(int n=0; n<site.Edges.Count; n++){
		  Edge edge = site.Edges[n];
		  if(edge.Visible()){
		    visibleEdges.Add(edge);
		  }
		}
		
		List<Vector3> voronoiCellPoints = getOrderedPointsFromEdges(visibleEdges);
		if(collectRoadSpawnPoints)
			collectroadSpawnPoints(voronoiCellPoints);
		
		return shrinkCellPoints(voronoiCellPoints, shrinkFactor);
	}
	
	/// <summary>
	/// A neighbour outside sites has IndexOf -1, which gatedCells never holds, so it never counts.
	/// </summary>
	private bool siteIsGateNeighbour(Site site){
		List<Site> neighbours = site.NeighborSites();
		for(int i=0; i<neighbours.Count; i++){
			int siteId = sites.IndexOf(neighbours[i]);
			if(gatedCells.Contains(siteId))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Builds one outline per non-gated site and decides whether it becomes a walled building or an
	/// open cell. It must run after addGate so gated sites and their neighbours are already known.
	/// </summary>
	private void addBuildings(){
		// inner buildings
		
		// set some cells as open
		int maxCellNum = 1;
		
		// j is a site id, while cells.Count grows only for non-gated sites.
		for (int j = 0; j < sites.Count; j++){
			int cellId = j;
			if(!gatedCells.Contains(cellId)){
				Site site = sites[cellId];
				bool boundary = false;
				
				if(boundaryCells.Contains(cellId)){
					// will have to go its own cell
					boundary = true;
				}
				
				// Boundary cells use 0.7 * 0.7 = 0.49; after the random 0.9..1.1 factor they span
				// 0.441 to 0.539.
				float shrink = cellShrinkFactor;
				if(boundary)
					shrink *= 0.7f;
				
				// make sure everything ain't full size!
				shrink = shrink * UnityEngine.Random.Range(0.9f, 1.1f);
				
				// Vertices of cells next to the cave are not offered as road spawn points.
				bool collectRoadPoints = true;
				
				// get smaller if neighbour of gated node
				if(siteIsGateNeighbour(site)){
					// Replaces the random factor entirely, so every cave neighbour is a small 0.3
					// outline.
					shrink = 0.3f;
					collectRoadPoints = false;
				}
				
				List<Vector3> cellPoints = makeCellPoints(site, shrink, collectRoadPoints);
				Vector3 cellCenter = getPointsCenter(cellPoints);
				
				cells.Add(cellPoints);
				cellCenters.Add(cellCenter);
				
				// Boundary cells are always closed.
				bool closeCell = false;
				if(boundary){
					// will have to go its own cell
					closeCell = true;
					
				}else{
					
					int chance = openCellChance;
					
					// make sure at least maxCellNum of them are open
					if(maxCellNum > 0){
						// The first non-boundary cell visited is always open: Range(0,100) is
						// never above 100. After that, a cell stays open only when the roll is at
						// most 35, about 36 in 100.
						chance = 100; // make it open
						maxCellNum -= 1;
					}
					
					// some percent of cells
					if(UnityEngine.Random.Range(0, 100) > chance){
						closeCell = true;
					}else{
						closeCell = false;
					}
				}
				
				
				if(closeCell){
				
					// Buildings are stored flat: a count in buildingNumPoints plus the points
					// appended to buildingPoints. buildFromData slices them back in this order.
					data.buildingNumPoints.Add(cellPoints.Count);
					for (int i = 0; i < cellPoints.Count; i++){
						data.buildingPoints.Add(cellPoints[i]);
					}
					
					if(!boundary)
						containedCells.Add(cellId);
						
				}else{
					
					// add pillar
					if(UnityEngine.Random.Range(0, 100) > 50){
						// Range(0, 100) > 50 passes for 51..99, so about 49 in 100 open cells get
						// a pillar.
						addPillar(cellPoints);
					}
					
					// Index of the cell just added to cells.
					openCells.Add(cells.Count-1);
				}
				
			} // else gated node!
		}
	}
	
	/// <summary>
	/// Looks for the edge of siteA that has siteB on either side and returns the distance between
	/// its clipped ends. It returns 0 if the sites share no edge.
	/// </summary>
	private float findCommonEdgeLen(Site siteA, Site siteB){
		for(int i=0; i<siteA.Edges.Count; i++){
			Edge edge = siteA.Edges[i];
			if((edge.LeftSite == siteB && edge.RightSite == siteA) || (edge.LeftSite == siteA && edge.RightSite == siteB)){
				return (edge.ClippedEnds[LR.LEFT] - edge.ClippedEnds[LR.RIGHT]).magnitude;
			}
		}
		return 0f;
	}
	
	/// <summary>
	/// Random walk of up to caveSize steps. Each step scans the current site's neighbours from a
	/// random offset and moves to the first that is in sites, not yet in the cave, not a boundary
	/// cell, and shares an edge longer than 2. When none qualifies the step is spent without
	/// moving, so fewer sites can come back. The start site joins only if the walk returns to it.
	/// </summary>
	private List<Site> growCave(Site site, int caveSize){
		List<Site> caveSites = new List<Site>();
		for(int grow=0; grow<caveSize; grow++){
			
			List<Site> neighbours = site.NeighborSites();
			int randomStart = UnityEngine.Random.Range(0, neighbours.Count);
			for(int j=0; j<neighbours.Count; j++){
				int i = (randomStart + j) % neighbours.Count;
				
				Site neighbour = neighbours[i];
				// -1 for neighbours outside the map; the Contains check below filters them.
				int siteId = sites.IndexOf(neighbour);
				
				if(sites.Contains(neighbour)){
					
					if(!caveSites.Contains(neighbour)){
						
						if(!boundaryCells.Contains(siteId)){
							
							if(findCommonEdgeLen(site, neighbour) > 2f){
								
								site = neighbour;
								caveSites.Add(site);
								break;
							}
						}
					}
				}
			}
		}
		return caveSites;
	}
		
	/// <summary>
	/// Builds the single gated cave and its outline. It returns false when the walk finds fewer
	/// than 3 sites or the outline has no points, and step2 then throws. The start is the first
	/// non-boundary site in sites order.
	/// </summary>
	private bool addGate(){
		
		Site siteToGate = null;
		
		for(int i =0; i<sites.Count; i++){
			if(!boundaryCells.Contains(i)){
				siteToGate = sites[i];
				break;
			}
		}
		
		List<Vector3> gateSpawns = new List<Vector3>();
		
		// grow around some random inner voronoi point
		// grow cave
		List<Site> caveSites = growCave(siteToGate, 5);
		if(caveSites.Count < 3){
			return false;
		}
		
		// add all cave sites
		for(int i=0; i<caveSites.Count; i++){
			Site caveSite = caveSites[i];
			// Each cave site is marked gated, and its full-size outline center (factor 1) becomes
			// a gated spawn point.
			int siteId = sites.IndexOf(caveSite);
			
			// add to these
			gatedCells.Add(siteId);
			
			float fulSize = 1;
			List<Vector3> cellPoints = makeCellPoints(caveSite, fulSize);
			Vector3 cellCenter = getPointsCenter(cellPoints);
			
			data.gatedSpawnPoints.Add(cellCenter);
			
			// data
			gateSpawns.Add(cellCenter);
		}
		
		
		// add gate wall
		
		List<Edge> caveEdges = new List<Edge>();
		// An edge belongs to the cave outline when at least one side is not a cave site. Edges
		// inside the cave are dropped.
		for(int i=0; i<caveSites.Count; i++){
			Site caveSite = caveSites[i];
			for(int j=0; j<caveSite.Edges.Count; j++){
				Edge edge = caveSite.Edges[j];
				if(edge.Visible()){
					if(!caveSites.Contains(edge.LeftSite) || !caveSites.Contains(edge.RightSite)){
						caveEdges.Add(edge);
					}
				}
			}
		}
		
		List<Vector3> caveEdgesOrdered = getOrderedPointsFromEdges(caveEdges);
		
		if(caveEdgesOrdered.Count == 0){
			return false;
		}
		
		// Pulls each outline vertex 1 unit toward its nearest cave center, so the gate wall sits
		// inside the cave cells.
		List<Vector3> gateWallPoints = setupGatePerimeterPoints(caveEdgesOrdered, 1f, gateSpawns);
		
		data.gatePerimeterPoints = new List<Vector3Data>();
		for(int i=0; i<gateWallPoints.Count; i++){
			data.gatePerimeterPoints.Add(gateWallPoints[i]);
		}
		
		// find entrance
		for(int i=1; i<gateWallPoints.Count; i++){
			// Finds the first point from index 1 whose next point, wrapping to 0, is more than 2
			// units away. Index i matches gateWalls[i], the wall spanning that gap. If no gap
			// qualifies, no entrance is recorded.
			Vector3 prev = gateWallPoints[i-1];
			Vector3 cur = gateWallPoints[i];
			Vector3 next = gateWallPoints[(i+1) % gateWallPoints.Count];
			float distPrevCur = (prev - cur).magnitude;
			float distLinkPieces = (next - cur).magnitude;
			
			if(distLinkPieces > 2f){
				gateSpawnPoints.Add(gateWallPoints[i]);
				
				data.gateEntrancePointId.Add(i);
				
				break;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Maps the gate's entrance point id to its wall id and wall object. If that wall is more than
	/// 4 units from gateTerminalPos, it takes the last gate wall within 4 units whose length scale
	/// exceeds 1.2; otherwise it keeps the first choice.
	/// </summary>
	public GameObject getGateEntranceWall(int gateId, Vector3 gateTerminalPos){
		int gateWallPointId = data.gateEntrancePointId[gateId];
		int gateWallPieceId = gateWalls[gateWallPointId];
		
		
		GameObject gateWall = walls[gateWallPieceId];
		
		if( (gateWall.transform.position - gateTerminalPos).magnitude > 4){
			
			// not same gate
			for(int j=0; j<gateWalls.Count; j++){
				int gateWallId = gateWalls[j];
				GameObject checkWall = walls[gateWallId];
				if( (checkWall.transform.position - gateTerminalPos).magnitude < 4 && checkWall.transform.localScale.z > 1.2f){
					gateWall = checkWall;
				}
			}
			
		
		}
		
		return gateWall;
	}
	
	/// <summary>
	/// EdgeReorderer chains the edges so that consecutive ones share a vertex. The orientation
	/// picks the leading clipped end of each edge, and exact repeats are skipped, giving one loop
	/// of vertices.
	/// </summary>
	private List<Vector3> getOrderedPointsFromEdges(List<Edge> edges){
		List<Vector3> boundaryPoints = new List<Vector3>();
		
		EdgeReorderer edgereorderer = new EdgeReorderer(edges, typeof(Vertex));
 	 	edges = edgereorderer.Edges;
    	List<LR> orientations = edgereorderer.EdgeOrientations;
    	edgereorderer.Dispose();
    	
    	for(int i=0; i<edges.Count; i++){
	      	Edge edge = edges[i];
	      	LR orientation = orientations[i];
	      	
	      	Vector3 ptPos = make3dVec(edge.ClippedEnds[orientation]);
	      	
	      	if(!boundaryPoints.Contains(ptPos)){
		      	boundaryPoints.Add(ptPos);
		    }
    	}
	    
	    return boundaryPoints;
	}
	
	/// <summary>
	/// Recursive flood fill. A site joins when its coordinate lies within bounds of the origin and
	/// it is not yet collected, and only sites that joined spread to their neighbours. With
	/// boundsSize 40 the radius is 20. Recursion depth can reach the number of sites.
	/// </summary>
	private void growPerimeterToBounds(Site currentSite, float bounds, ref List<Site> collectedSites){
		bool addedCurrentSite = false;
		if(currentSite.Coord.magnitude < bounds && 
		   !collectedSites.Contains(currentSite)){
			   
			collectedSites.Add(currentSite);
			addedCurrentSite = true;
		}
		
		if(!addedCurrentSite)
			return;
			
		List<Site> neighbors = currentSite.NeighborSites();
		for(int i=0; i<neighbors.Count; i++){
			Site neighbor = neighbors[i];
			growPerimeterToBounds(neighbor, bounds, ref collectedSites);
		}
	}
		
	/// <summary>
	/// Grows the map from the site nearest the origin, then takes every visible edge between a
	/// collected and an uncollected site as the outer outline. It must run before addGate and
	/// addBuildings, which read boundaryCells.
	/// </summary>
	private void addPerimeter(){
		float minDist = 100000000000000000f;
		Site closestToCenterSite = null;
		for(int i=0; i<voronoiSites.Count; i++){
			Site site = voronoiSites[i];
			float dist = site.Coord.magnitude;
			if(dist < minDist){
				minDist = dist;
				closestToCenterSite = site;
			}
		}
		
		growPerimeterToBounds(closestToCenterSite, data.boundsSize * 0.5f, ref sites);
		
		List<Edge> perimeterEdges = new List<Edge>();
		
		for(int i=0; i<sites.Count; i++){
			Site site = sites[i];
			for(int j=0; j<site.Edges.Count; j++){
				Edge edge = site.Edges[j];
				if(edge.Visible()){
					if(!sites.Contains(edge.LeftSite) || !sites.Contains(edge.RightSite)){
						// between one of our points and an unused point
						perimeterEdges.Add(edge);
						boundaryCells.Add(i);
					}
				}
			}
		}
		
		// The ordered outline is copied into data.boundaryPoints for wall tracing and inside
		// tests.
		List<Vector3> perimeterEdgesOrdered = getOrderedPointsFromEdges(perimeterEdges);
		data.boundaryPoints  = new List<Vector3Data>();
		for(int i=0; i<perimeterEdgesOrdered.Count; i++){
			data.boundaryPoints.Add(perimeterEdgesOrdered[i]);
		}
	}
	
	private void step0(){
		
		// With mapScaleFactor 0.5, boundsSize is 20 and numCells truncates to 50.
		data.boundsSize = 40f * mapScaleFactor;
		numCells = (int)(100 * mapScaleFactor);
		
		// Sites spread over 1.5 times the map size. At scale 1 they span [-30, 30] while the map
		// circle has radius 20, so outer cells exist beyond the perimeter.
		float voronoiBounds = data.boundsSize*1.5f;
		
		List<Vector2f> points = createRandomPoints(numCells, voronoiBounds); 
		Rectf bounds = new Rectf(-voronoiBounds*0.5f, -voronoiBounds*0.5f, voronoiBounds, voronoiBounds);
		
		// Zero relaxation passes keep the raw random sites.
		int lloydRelax = 0; // lloyds relaxation
		voronoi = new Voronoi(points, bounds, lloydRelax);
		voronoiSites = voronoi.Sites;
	}
	
	private void step1(){
		addPerimeter();
	}
	
	private void step2(){
		// The exception escapes before genSteps++, so a later stepGen call runs this stage again.
		if(numGates > 0 && !addGate()){
			throw new Exception();
		} 
	}
	
	private void step3(){
		addBuildings();
	}
	
	/// <summary>
	/// Runs one stage per call in the fixed order diagram, perimeter, gate, buildings. The last
	/// stage also builds the walls; further calls only increment genSteps.
	/// </summary>
	public void stepGen(){
		if(genSteps == 0){
			step0();
		}else if (genSteps == 1){
			step1();
		}else if (genSteps == 2){
			step2();
		}else if (genSteps == 3){
			step3();
			doneGenerating = true;
			buildFromData(data);
		}
		genSteps++;
	}
	
	private void debugShowSpawnPoints(){
		// for debugging only
		for(int i=0; i<data.roadSpawnPoints.Count; i++){
			addTestPoint(data.roadSpawnPoints[i]);
		}
	}
	
	/// <summary>
	/// True when the point is at least minDist from every other point; an empty list passes.
	/// </summary>
	private bool checkMinDistance(Vector3 point, List<Vector3Data> otherPoints, float minDist){
		for(int i=0; i<otherPoints.Count; i++){
			if(Vector3.Distance(point, otherPoints[i]) < minDist){
				return false;
			}
		}
		return true;
	}
	
	private bool checkMinDistance(Vector3 point, List<Vector3> otherPoints, float minDist){
		for(int i=0; i<otherPoints.Count; i++){
			if(Vector3.Distance(point, otherPoints[i]) < minDist){
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Stays (0,0,0) until findStartSpawnPoint runs, and checkSafeDistFromPlayer measures from it.
	/// </summary>
	private Vector3 playerSpawnPoint;
	/// <summary>
	/// Scans road points from a random offset and takes the first at least 1 unit from every used
	/// and reserved point, reserving it. If none qualifies, (0,0,0) becomes the player spawn.
	/// </summary>
	public Vector3 findStartSpawnPoint(){
		int randomStart = UnityEngine.Random.Range(0, data.roadSpawnPoints.Count-1);
		Vector3 pos = new Vector3();
		for(int i=0; i<data.roadSpawnPoints.Count; i++){
			int ind = (i + randomStart) % data.roadSpawnPoints.Count;
			Vector3 spawnPoint = data.roadSpawnPoints[ind];
			if(checkMinDistance(spawnPoint, data.usedSpawnPoints, 1f) && checkMinDistance(spawnPoint, tempSpawnPoints, 1f)){
				tempSpawnPoints.Add(spawnPoint);
				pos = spawnPoint;
				break;
			}
		}
		playerSpawnPoint = pos;
		return pos;
	} 
	
	/// <summary>
	/// Picks the road point farthest from point among those at least 0.9 from reserved points. The
	/// result is reserved even when it is the (0,0,0) fallback.
	/// </summary>
	public Vector3 findFurtheyAwayRoadSpawnPoint(Vector3 point){
		float currentMaxDist = 0f;
		Vector3 pos = new Vector3();
		for(int i=0; i<data.roadSpawnPoints.Count; i++){
			Vector3 spawnPoint = data.roadSpawnPoints[i];
			float dist = (point - spawnPoint).magnitude;
			if(dist > currentMaxDist){
				
				if(checkMinDistance(spawnPoint, tempSpawnPoints, 0.9f)){
					currentMaxDist = dist;
					pos = spawnPoint;
				}
			}
		}
		tempSpawnPoints.Add(pos);
		return pos;
	}
	
	/// <summary>
	/// Same as the farthest search but keeps the nearest qualifying road point. The result, or the
	/// (0,0,0) fallback, is reserved.
	/// </summary>
	public Vector3 findClosestRoadSpawnPoint(Vector3 point){
		float currentMinDist = 1000000000000f;
		Vector3 pos = new Vector3();
		for(int i=0; i<data.roadSpawnPoints.Count; i++){
			Vector3 spawnPoint = data.roadSpawnPoints[i];
			float dist = (point - spawnPoint).magnitude;
		
			if(dist < currentMinDist){
				
				if(checkMinDistance(spawnPoint, tempSpawnPoints, 0.9f)){
					currentMinDist = dist;
					pos = spawnPoint;
				}
			}
		}
		tempSpawnPoints.Add(pos);
		return pos;
	}
	
	/// <summary>
	/// Counts all wall objects created so far.
	/// </summary>
	public int getNumWallSpawnPoints(){
		return walls.Count;
	}
	
	/// <summary>
	/// Every reservation lowers this by one, including points added through storeTempSpawnPoint.
	/// </summary>
	public int getNumRoadSpawnPointsAvailable(){
		return data.roadSpawnPoints.Count - tempSpawnPoints.Count;
	}
	
	private bool checkSafeDistFromPlayer(Vector3 point){
		if( (point - playerSpawnPoint).magnitude < safeSpawnDistFromPlayer ){
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Reserves an outside point so later road queries keep 0.9 away from it.
	/// </summary>
	public void storeTempSpawnPoint(Vector3 point){
		tempSpawnPoints.Add(point);
	}
	
	/// <summary>
	/// Checks distance from the player spawn and 0.9 spacing from reservations. The (0,0,0)
	/// fallback is not reserved.
	/// </summary>
	public Vector3 findRoadSpawnPoint(){
		// assume proximity checking done by function caller
		
		int randomStart = UnityEngine.Random.Range(0, data.roadSpawnPoints.Count-1);
		for(int i=0; i<data.roadSpawnPoints.Count; i++){
			int ind = (i + randomStart) % data.roadSpawnPoints.Count;
			Vector3 spawnPoint = data.roadSpawnPoints[ind];
			if(checkSafeDistFromPlayer(spawnPoint) && checkMinDistance(spawnPoint, tempSpawnPoints, 0.9f)){
				tempSpawnPoints.Add(spawnPoint);
				return spawnPoint;
			}
		}
		return new Vector3(0,0,0);
	} 
	
	/// <summary>
	/// Tests one vertex per cell, cycling cells from a random offset. A vertex passes if it is away
	/// from the player, spaced from used points, and within maxDistFromPoint. Checks use the raw
	/// vertex, which is then pushed wallThickness + 0.1 = 0.5 away from the cell center, just
	/// outside the building outline.
	/// </summary>
	public Vector3 findWallSpawnPointWithin(Vector3 fromPoint, float maxDistFromPoint){
		// random cell
		
		int randomCellStart = UnityEngine.Random.Range(0, cells.Count-1);
		for(int i=0; i<cells.Count;i++){
			int cellInd = (randomCellStart + i) % cells.Count;
			List<Vector3> cellPoints = cells[cellInd];
			
			// random cell point
			int randomStart = UnityEngine.Random.Range(0, cellPoints.Count-1);
			
			Vector3 point = cellPoints[randomStart];
			if(checkSafeDistFromPlayer(point) && checkMinDistance(point, data.usedSpawnPoints, minDistCheck) && Vector3.Distance(fromPoint, point) < maxDistFromPoint){
				
				// push out a little from the cell center
				Vector3 cellCenter = cellCenters[cellInd];
				Vector3 dir = point - cellCenter;
				dir.Normalize(); 
				dir *= wallThickness+0.1f;
				point = point + dir;
				
				data.usedSpawnPoints.Add(point);
				return point;
			}
		}
		
		Debug.Log("invalid findWallSpawnPointWithin");
		return new Vector3(0,0,0);
	}
	
	/// <summary>
	/// Keeps the farthest passing candidate, testing one vertex per cell. If none passes, a copy of
	/// fromPoint is returned and is still marked used.
	/// </summary>
	public Vector3 findFurtheyAwayWallSpawnPoint(Vector3 fromPoint){
		float maxFoundDist = 0;
		Vector3 foundPoint = new Vector3(fromPoint.x, fromPoint.y, fromPoint.z);
		
		// random cell
		int randomCellStart = UnityEngine.Random.Range(0, cells.Count-1);
		for(int i=0; i<cells.Count;i++){
			int cellInd = (randomCellStart + i) % cells.Count;
			List<Vector3> cellPoints = cells[cellInd];
			
			// random cell point
			int randomStart = UnityEngine.Random.Range(0, cellPoints.Count-1);
			
			Vector3 point = cellPoints[randomStart];
			float dist = Vector3.Distance(fromPoint, point);
			if(dist > maxFoundDist && checkSafeDistFromPlayer(point) && checkMinDistance(point, data.usedSpawnPoints, minDistCheck)){
				
				// push out a little from the cell center
				Vector3 cellCenter = cellCenters[cellInd];
				Vector3 dir = point - cellCenter;
				dir.Normalize(); 
				dir *= wallThickness+0.1f;
				point = point + dir;
				
				foundPoint = point;
				maxFoundDist = dist;
			}
		}
		
		// default
		data.usedSpawnPoints.Add(foundPoint);
		return foundPoint;
	}
	
	/// <summary>
	/// Returns the first candidate farther than minDistFromPoint, pushed out 0.5 like the other
	/// wall queries.
	/// </summary>
	public Vector3 findWallSpawnPointAway(Vector3 fromPoint, float minDistFromPoint){
		// random cell
		
		int randomCellStart = UnityEngine.Random.Range(0, cells.Count-1);
		for(int i=0; i<cells.Count;i++){
			int cellInd = (randomCellStart + i) % cells.Count;
			List<Vector3> cellPoints = cells[cellInd];
			
			// random cell point
			int randomStart = UnityEngine.Random.Range(0, cellPoints.Count-1);
			
			Vector3 point = cellPoints[randomStart];
			if(checkSafeDistFromPlayer(point) && 
			   checkMinDistance(point, data.usedSpawnPoints, minDistCheck) 
			   && Vector3.Distance(fromPoint, point) > minDistFromPoint
			   ){
				// push out a little from the cell center
				Vector3 cellCenter = cellCenters[cellInd];
				Vector3 dir = point - cellCenter;
				dir.Normalize(); 
				dir *= wallThickness + 0.1f;
				point = point + dir;
				
				data.usedSpawnPoints.Add(point);
				return point;
			}
		}
		
		Debug.Log("invalid findWallSpawnPointAway");
		return new Vector3(0,0,0);
	} 
	
	/// <summary>
	/// Tries every vertex of each cell, not just one. It returns the raw vertex with no push-out.
	/// </summary>
	public Vector3 findWallSpawnPoint(){
		// random cell
		int randomCellStart = UnityEngine.Random.Range(0, cells.Count-1);
		for(int i=0; i<cells.Count;i++){
			int cellInd = (randomCellStart + i) % cells.Count;
			List<Vector3> cellPoints = cells[cellInd];
			
			// random cell point
			int randomStart = UnityEngine.Random.Range(0, cellPoints.Count-1);
			for(int j=0; j<cellPoints.Count;j++){
				int ptInd = (randomStart + j) % cellPoints.Count;
				Vector3 point = cellPoints[ptInd];
				if(checkSafeDistFromPlayer(point) && checkMinDistance(point, data.usedSpawnPoints, minDistCheck)){
					data.usedSpawnPoints.Add(point);
					return point;
				}
			}
		}
		Debug.Log("invalid findWallSpawnPoint");
		return new Vector3(0,0,0);
	}
	
	// for gate
	
	public int getNumGates(){
		return numGates;
	}
	
	/// <summary>
	/// Returns the gate's entrance point and marks it used; it stays available for later calls.
	/// </summary>
	public Vector3 getGateSpawnPoint(int gateId){
		Vector3 spawnPoint = gateSpawnPoints[gateId];
		data.usedSpawnPoints.Add(spawnPoint);
		return spawnPoint;
	}
	
	/// <summary>
	/// Each gated getter removes one point, so this counts those left.
	/// </summary>
	public int getNumGatedSpawnPointsLeft(){
		return data.gatedSpawnPoints.Count;
	}
	
	/// <summary>
	/// Takes the gated point nearest closerTo, moves it off any gate wall, marks it used and
	/// removes it. At least one point must remain.
	/// </summary>
	public Vector3 getGatedSpawnPointCloserTo(Vector3 closerTo){
		float closestDist = 99999;
		int foundId = 0;
		for(int i=0; i<data.gatedSpawnPoints.Count; i++){
			float dist = (data.gatedSpawnPoints[i] - closerTo).magnitude;
			if(dist < closestDist){
				closestDist = dist;
				foundId = i;
			}
		}
		Vector3 point = data.gatedSpawnPoints[foundId];
		point = checkAndFixGatedSpawnPoint(point);
		
		data.usedSpawnPoints.Add(point);
		removePointFromDataList(point, data.gatedSpawnPoints);
		return point;
	}
	
	/// <summary>
	/// Removes only the first entry within 0.01 of point; nothing changes if none matches.
	/// </summary>
	private void removePointFromDataList(Vector3 point, List<Vector3Data> dataList){
		for(int i=0; i<dataList.Count; i++){
			if( (dataList[i] - point).magnitude < 0.01f){
				dataList.RemoveAt(i);
				break;
			}
		}
	}
	
	/// <summary>
	/// Sets the point to the first gate wall's z so the flat point can hit the colliders.
	/// BoxCollider bounds are world axis-aligned boxes. Returns an index into gateWalls, or -1;
	/// gateWalls must not be empty.
	/// </summary>
	private int getGateWallIntersection(Vector3 point){
		Vector3 checkPosition = point;
		checkPosition.z = walls[gateWalls[0]].transform.position.z;
		for(int i=0; i<gateWalls.Count; i++){
			int gateWall = gateWalls[i];
			if(walls[gateWall].GetComponent<BoxCollider>().bounds.Contains(checkPosition)){
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Keeps the point unless it lies in a gate wall's bounds. It then takes the first remaining
	/// gated point that does not, or keeps the original if all do.
	/// </summary>
	private Vector3 checkAndFixGatedSpawnPoint(Vector3 point){
		Vector3 result = point;
		
		if(getGateWallIntersection(point) != -1){
			
			for(int i=0; i<data.gatedSpawnPoints.Count; i++){
				Vector3 tempPoint = data.gatedSpawnPoints[i];
				// try again
				if(getGateWallIntersection(tempPoint) == -1){
					result = tempPoint;
					break;	
				}
			}
			
		}
		
		return result;
	}
	
	/// <summary>
	/// Farthest gated point from awayFromPoint, falling back to entry 0, so the list must not be
	/// empty.
	/// </summary>
	public Vector3 getGatedSpawnPointAwayFrom(Vector3 awayFromPoint){
		float furtheyDist = 0;
		Vector3 foundPoint = data.gatedSpawnPoints[0];
		for(int i=0; i<data.gatedSpawnPoints.Count; i++){
			Vector3 point = data.gatedSpawnPoints[i];
			float dist = (point - awayFromPoint).magnitude;
			if(dist > furtheyDist){
				furtheyDist = dist;
				foundPoint = point;
			}
		}
		foundPoint = checkAndFixGatedSpawnPoint(foundPoint);
		
		data.usedSpawnPoints.Add(foundPoint);
		removePointFromDataList(foundPoint, data.gatedSpawnPoints);
		return foundPoint;
	}
	
	
	
	/// <summary>
	/// Uniform pick over all remaining gated points, then the same wall check, marking and removal
	/// as the other gated getters.
	/// </summary>
	public Vector3 getGatedSpawnPoint(int gateId){
		Vector3 point = data.gatedSpawnPoints[UnityEngine.Random.Range(0, data.gatedSpawnPoints.Count)];
		point = checkAndFixGatedSpawnPoint(point);
		
		data.usedSpawnPoints.Add(point);
		removePointFromDataList(point, data.gatedSpawnPoints);
		return point;
	}
	
	public bool isDoneGenerating(){
		return doneGenerating;
	}
	
	public float getBoundsSize(){
		return data.boundsSize;
	}
	
	public ProcMapData getData(){
		return data;
	}
	
	/// <summary>
	/// Instantiates walls from the given data, so a stored map can be rebuilt. Boundary wall ids go
	/// to no list, gate wall ids go to gateWalls, and each building's ids go to wallsByCell.
	/// </summary>
	public void buildFromData(ProcMapData data){
		this.data = data;
		
		// sets walls
		traceWallsPerimeter(this.data.boundaryPoints);
		
		// sets gateWalls
		if(this.data.gatePerimeterPoints.Count > 0){
			gateWalls = traceWallsPerimeter(this.data.gatePerimeterPoints);
		}
		
		// create each cell
		
		
		int pointPos = 0;
		// Slices the flat point list by the counts. Counts [5, 6] give ranges [0,5) and [5,11),
		// and buildingCells gets the start offsets 0 and 5.
		for(int i=0; i<this.data.buildingNumPoints.Count; i++){
			int numPoints = this.data.buildingNumPoints[i];
			
			List<Vector3Data> points = this.data.buildingPoints.GetRange(pointPos, numPoints);
			traceCellWallsPerimeter(i, points);
			
			this.data.buildingCells.Add(pointPos);
			
			pointPos += numPoints;
		}
		
		// add pillars
		for(int i=0; i<this.data.pillarPoints.Count; i++){
			// Pillars become 0.7-size walls with a random z rotation.
			addWall(this.data.pillarPoints[i], UnityEngine.Random.Range(1f, 360f), 0.7f);
		}
		
		// Inverts step0's boundsSize = 40 * mapScaleFactor; boundsSize 40 gives back 1.
		mapScaleFactor = this.data.boundsSize * 0.025f;
	}
	
	/// <summary>
	/// Returns a building index valid for getCellSpawnPoints and getCellWalls.
	/// </summary>
	public int getRandomCellId(){
		return UnityEngine.Random.Range(0, data.buildingCells.Count);
	}
	
	/// <summary>
	/// Returns the building's outline points by start offset and count, and marks them all used.
	/// </summary>
	public List<Vector3Data> getCellSpawnPoints(int cellId){
		int startIndex = data.buildingCells[cellId];
		int numPoints = data.buildingNumPoints[cellId];
		
		List<Vector3Data> points = data.buildingPoints.GetRange(startIndex, numPoints);
		
		// not neccessary will still look cool
		for(int i=0; i<points.Count; i++){
			data.usedSpawnPoints.Add(points[i]);
		}
		
		return points;
	}
	
	/// <summary>
	/// Needs buildFromData to have run, since wallsByCell is filled there.
	/// </summary>
	public List<GameObject> getCellWalls(int cellId){
		List<int> wallIds = wallsByCell[cellId];
		List<GameObject> cellWalls = new List<GameObject>();
		
		for(int i=0; i<wallIds.Count; i++){
			int wallId = wallIds[i];
			cellWalls.Add(walls[wallId]);
		}
		
		return cellWalls;
	}
	
}
