/*
 * Keeps the state of the island being played on one lazily created instance: its procedural map, a
 * texture marking explored pixels, the spawned map objects and a count of objects taking their
 * turn. It also keeps a sky map, which is rebuilt whenever GameManager.gameData is swapped.
 * Generation runs through repeated stepProcMapGeneration calls until isProcMapGenerationDone, and
 * then finaliseMapGeneration seeds the save entry. storeIslandData copies the map, grid and
 * storable objects into the entry for currentIslandId, and rebuildIslandFromData clears the scene
 * and recreates all three from that entry. Every spawn helper takes a point from ProcMap and goes
 * through spawnMapObject, which instantiates a Resources prefab under mapWalls and registers it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

//============================
// Owns the current island (ProcMap, walls, explored grid, map objects, turns) and the sky map.
public class GameSimulator
{
	/// <summary>
	/// Created by the first getInstance call and never replaced; resetIsland swaps the map and
	/// objects but keeps settings such as worldSize and landTurnsActive.
	/// </summary>
	static GameSimulator instance;

	public float worldSize = 100f;
	/// <summary>
	/// Side of the square explored-grid texture. A pixel's save index is x + y * size, so 256 gives
	/// indices 0 to 65535, and index 513 is pixel (1, 2). Saved indices only map back to the same
	/// pixels if this value is unchanged between store and rebuild.
	/// </summary>
	public int gridTextureSize = 256;
	/// <summary>
	/// While false, startMapObjsTurn returns at once and leaves turnCounter as it was.
	/// </summary>
	public bool landTurnsActive;

	ProcMap procMap;
	SkyProcMap skyMap;
	/// <summary>
	/// The GameData object the cached sky map was generated from. getSkyMap compares it by
	/// reference, so a new GameData instance regenerates the sky map even if its content is equal.
	/// </summary>
	GameData skyMapGameData;
	Texture2D gridTexture;
	List<MapObject> mapObjs = new List<MapObject>();
	/// <summary>
	/// How many map objects started a turn in the last startMapObjsTurn; decreaseTurnCounter counts
	/// it down to 0, and resetIsland zeroes it.
	/// </summary>
	int turnCounter;

	//============================
	public static GameSimulator getInstance()
	{
		if (instance == null)
			instance = new GameSimulator();
		return instance;
	}

	//============================ island
	public ProcMap getProcMap()
	{
		if (procMap == null)
			procMap = new ProcMap();
		return procMap;
	}

	public bool isProcMapGenerationDone()
	{
		return getProcMap().isDoneGenerating();
	}

	public void stepProcMapGeneration()
	{
		try
		{
			getProcMap().stepGen();
		}
		catch (System.Exception)
		{
			// Failed gate placement: start over on a fresh ProcMap with the same settings.
			ProcMap failed = procMap;
			// The next call starts generating from scratch on this new map. Only the three
			// settings below are carried over, so any other field set on the failed map is lost.
			procMap = new ProcMap();
			procMap.mapScaleFactor = failed.mapScaleFactor;
			procMap.numGates = failed.numGates;
			procMap.safeSpawnDistFromPlayer = failed.safeSpawnDistFromPlayer;
		}
	}

	public void finaliseMapGeneration()
	{
		// The grid starts fully hidden, and the save entry gets the finished map with empty grid
		// and object lists. Objects spawned before this call reach the save only through a later
		// storeIslandData.
		setupGrid(null);
		IslandData island = getIslandData();
		island.procMapData = procMap.getData();
		island.gridData = new List<int>();
		island.mapObjsData = new List<MapObjData>();
	}

	public SkyProcMap getSkyMap()
	{
		// Built again from the save whenever the game data has been replaced (load, new save).
		if (skyMap == null || skyMapGameData != GameManager.gameData)
		{
			skyMap = new SkyProcMap();
			skyMapGameData = GameManager.gameData;
			skyMap.generate();
		}
		return skyMap;
	}

	public bool isLighouseIslandId(int islandId)
	{
		// The lighthouse island is the one appended after the regular islands.
		return islandId >= getSkyMap().getMaxIslands();
	}

	public float getWorldSize()
	{
		return worldSize;
	}

	public float getMapScaleFactor()
	{
		return getProcMap().mapScaleFactor;
	}

	public GameObject getMapContainer()
	{
		// Looked up by name on every call. GameObject.Find only sees active objects, so while
		// mapWalls is missing or inactive this returns null, and resetIsland and createMapObject
		// fail on it.
		return GameObject.Find("mapWalls");
	}

	//============================ save
	IslandData getIslandData()
	{
		// The entry for the current island is created and appended on first access, so callers
		// never get null. Find returns the first match, so a later entry with the same islandId is
		// never used.
		int islandId = GameManager.gameData.currentIslandId;
		IslandData island = GameManager.gameData.islandsData.Find(d => d.islandId == islandId);
		if (island == null)
		{
			island = new IslandData();
			island.islandId = islandId;
			GameManager.gameData.islandsData.Add(island);
		}
		return island;
	}

	public void resetIsland()
	{
		Transform container = getMapContainer().transform;
		// Runs from the last child down, so each index stays valid even if a destroy removes its
		// child immediately.
		for (int i = container.childCount - 1; i >= 0; i--)
			GameObject.Destroy(container.GetChild(i).gameObject);
		mapObjs.Clear();
		// This static list is shared across islands; without clearing it, pillars of the previous
		// island would stay in it.
		AltarPillarMapObj.pillars.Clear();
		turnCounter = 0;
		// Unlike the retry in stepProcMapGeneration, a plain new ProcMap keeps none of the old
		// map's settings.
		procMap = new ProcMap();
		setupGrid(null);
	}

	public void storeIslandData()
	{
		IslandData island = getIslandData();
		island.procMapData = getProcMap().getData();
		island.gridData = new List<int>();
		// The null check in the loop condition skips the grid entirely if setupGrid never ran.
		// Only an alpha of exactly 1 counts, which matches the white or fully clear pixels that
		// setupGrid writes.
		for (int i = 0; gridTexture != null && i < gridTextureSize * gridTextureSize; i++)
		{
			if (gridTexture.GetPixel(i % gridTextureSize, i / gridTextureSize).a == 1)
				island.gridData.Add(i);
		}
		island.mapObjsData = new List<MapObjData>();
		for (int i = 0; i < mapObjs.Count; i++)
		{
			// Objects whose canBeStored is false are dropped and do not come back on rebuild.
			if (mapObjs[i].canBeStored())
				island.mapObjsData.Add(mapObjs[i].getData());
		}
	}

	public void rebuildIslandFromData()
	{
		// Read before resetIsland, which clears only the scene and runtime lists, not this save
		// entry. procMapData is dereferenced below, so finaliseMapGeneration or storeIslandData
		// must have filled the entry first.
		IslandData island = getIslandData();
		resetIsland();
		// buildFromData appends the building offsets again.
		island.procMapData.buildingCells.Clear();
		procMap.buildFromData(island.procMapData);
		// Marks the rebuilt map as finished, so isProcMapGenerationDone is true without any
		// stepGen call.
		procMap.doneGenerating = true;
		setupGrid(island.gridData);
		// Gates saved open reopen their passage in their own initFromData.
		for (int i = 0; i < island.mapObjsData.Count; i++)
		{
			MapObjData data = island.mapObjsData[i];
			// createMapObject skips init(), leaving the object to restore itself in initFromData.
			// The saved prefab name selects the same Resources prefab the object was spawned from.
			createMapObject(data.mapObjName, data.displayName, data.pos).initFromData(data);
		}
	}

	// Explored grid: the "grid" object's texture, alpha 1 = revealed; saved as revealed pixel indices.
	void setupGrid(List<int> revealed)
	{
		// A null list means nothing is revealed. Duplicate indices collapse in the set, and an
		// index beyond size squared minus one is never looked up.
		HashSet<int> shown = new HashSet<int>(revealed ?? new List<int>());
		gridTexture = new Texture2D(gridTextureSize, gridTextureSize);
		for (int i = 0; i < gridTextureSize * gridTextureSize; i++)
			gridTexture.SetPixel(i % gridTextureSize, i / gridTextureSize, shown.Contains(i) ? Color.white : new Color(0f, 0f, 0f, 0f));
		gridTexture.Apply(false);
		GameObject.Find("grid").GetComponent<MeshRenderer>().material.mainTexture = gridTexture;
		RadarCameraDraw.shouldClearGridRef = true;
	}

	//============================ map objects
	MapObject createMapObject(string mapObjName, string displayName, Vector3 pos)
	{
		// The prefab path equals mapObjName. Resources.Load returns null for an unknown name, and
		// Instantiate then throws.
		GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>(mapObjName));
		Transform container = getMapContainer().transform;
		obj.transform.parent = container;
		// Only x and y of pos are used; z comes from the container, so every map object sits in
		// the container's plane.
		pos.z = container.position.z;
		obj.transform.position = pos;
		obj.name = displayName;
		MapObject mapObj = obj.GetComponent<MapObject>();
		mapObj.mapObjName = mapObjName;
		mapObj.setDisplayName(displayName);
		// Registering here makes the object visible to storeIslandData, the turn methods and
		// findMapObject.
		mapObjs.Add(mapObj);
		// Access points take their logs in sequence per type (StoryScript.getNextLog).
		if (mapObj is BaseAccessPointMapObj && !GameManager.gameData.mapObjTypeIds.Contains(mapObjName))
		{
			// The two lists grow together, so a type's position in mapObjTypeIds is also the
			// position of its log counter in consumedLogs. That counter starts at 0, and a type
			// already listed keeps its counter.
			GameManager.gameData.mapObjTypeIds.Add(mapObjName);
			GameManager.gameData.consumedLogs.Add(0);
		}
		return mapObj;
	}

	// reserveSpawnPoint: keep later spawns off this point (islands built from chosen points).
	public MapObject spawnMapObject(string mapObjName, string displayName, Vector3 pos, bool reserveSpawnPoint = false)
	{
		if (reserveSpawnPoint)
			getProcMap().storeTempSpawnPoint(pos);
		MapObject mapObj = createMapObject(mapObjName, displayName, pos);
		mapObj.init();
		return mapObj;
	}

	string translate(string text)
	{
		return Computer.getInstance().translateString(-1, text);
	}

	public CrystalTowerMapObj spawnCrystalTower(string displayName)
	{
		return (CrystalTowerMapObj)spawnMapObject("CrystalTowerMapObj", displayName, getProcMap().findWallSpawnPoint());
	}

	public MapObject spawnArsenal(string displayName)
	{
		return spawnMapObject("ArsenalMapObj", displayName, getProcMap().findFurtheyAwayWallSpawnPoint(getPawnPos()));
	}

	public MapObject spawnGuardian(string displayName)
	{
		return spawnMapObject("GuardianMapObj", displayName, getProcMap().findFurtheyAwayRoadSpawnPoint(getPawnPos()));
	}

	public LighthouseMapObj spawnLighthouse(string displayName)
	{
		// Deep inside the gated cells, away from the pawn outside.
		return (LighthouseMapObj)spawnMapObject("LighthouseMapObj", displayName, getProcMap().getGatedSpawnPointAwayFrom(getPawnPos()));
	}

	public GateMapObj spawnGate()
	{
		return spawnGateAt(getProcMap().getGateSpawnPoint(0));
	}

	public GateMapObj spawnGateInternal()
	{
		// Nudged toward the nearest gated cell, so it is reached from inside.
		Vector3 pos = getProcMap().getGateSpawnPoint(0);
		// Picks the gated spawn point closest to the gate and moves the gate 0.5 units toward it.
		// For example, a gate at (0, 0, 0) with the nearest point at (3, 4, 0) ends at (0.3, 0.4,
		// 0). First() throws if there are no gated spawn points.
		Vector3 inside = procMap.getData().gatedSpawnPoints.Select(p => (Vector3)p).OrderBy(p => (p - pos).magnitude).First();
		return spawnGateAt(pos + (inside - pos).normalized * 0.5f);
	}

	GateMapObj spawnGateAt(Vector3 pos)
	{
		GateMapObj gate = (GateMapObj)spawnMapObject("GateMapObj", translate("gate"), pos);
		// Both gate spawners always use gate id 0 and gate spawn point 0.
		gate.setGateId(0);
		return gate;
	}

	public void spawnLaunchChamber()
	{
		// Island 0 start: next to the pawn, inside the gated cells (addGate leaves at least 3 points).
		spawnMapObject("WreckMapObj", translate("launch chamber"), getProcMap().getGatedSpawnPointCloserTo(getPawnPos()));
	}

	public List<WreckMapObj> spawnWrecks(int n)
	{
		List<WreckMapObj> wrecks = new List<WreckMapObj>();
		for (int i = 0; i < n; i++)
			wrecks.Add((WreckMapObj)spawnMapObject("WreckMapObj", translate("wreck") + "-" + i, getProcMap().findRoadSpawnPoint()));
		return wrecks;
	}

	public WreckMapObj spawnHelperWreck(GateMapObj gate)
	{
		return (WreckMapObj)spawnMapObject("WreckMapObj", translate("wreck"), getProcMap().getGatedSpawnPointCloserTo(gate.transform.position));
	}

	public void spawnTurrets(int n)
	{
		for (int i = 0; i < n; i++)
			spawnMapObject("TurretMapObj", translate("turret") + "-" + i, getProcMap().findWallSpawnPoint());
	}

	public void spawnLandSquids(int n)
	{
		for (int i = 0; i < n; i++)
			spawnMapObject("LandSquidMapObj", translate("wildlife") + "-" + i, getProcMap().findRoadSpawnPoint());
	}

	public void spawnEnemyNauticrawls(int n)
	{
		for (int i = 0; i < n; i++)
			spawnMapObject("EnemyNauticrawlMapObj", translate("crawler") + "-" + i, getProcMap().findRoadSpawnPoint());
	}

	public List<MapObject> getMapObjs()
	{
		return mapObjs;
	}

	public MapObject findMapObject(string mapObjName)
	{
		// Returns the first object spawned from that prefab, or null if there is none; later
		// objects of the same type are never returned.
		return mapObjs.Find(m => m.mapObjName == mapObjName);
	}

	//============================ pawn
	Transform getPawn()
	{
		return GameObject.Find("mapPlayerPawn").transform;
	}

	void placePawn(Vector3 pos)
	{
		Transform pawn = getPawn();
		// Only x and y change; the pawn keeps its own z.
		pawn.position = new Vector3(pos.x, pos.y, pawn.position.z);
	}

	public Vector3 getPawnPos()
	{
		return getPawn().position;
	}

	public void placePawnInRandomStartPos()
	{
		placePawn(getProcMap().findStartSpawnPoint());
	}

	public void placePawnAwayFrom(MapObject mapObj)
	{
		placePawn(getProcMap().findFurtheyAwayRoadSpawnPoint(mapObj.transform.position));
	}

	public void placePawnInsideGatedCells(int mapObjId, GateMapObj gate)
	{
		placePawn(getProcMap().getGatedSpawnPointAwayFrom(gate.transform.position));
	}

	// The road point whose distance from 'from' is closest to dist.
	public Vector3 getSpawnPointAtDist(Vector3 from, float dist)
	{
		// For example, from the origin with dist 10 and road points 6 and 13 away, the errors are
		// 4 and 3, so the point 13 away wins. A tie keeps the earlier point, and with no road
		// points the result is from itself.
		List<Vector3Data> points = getProcMap().getData().roadSpawnPoints;
		Vector3 best = from;
		float bestError = float.MaxValue;
		for (int i = 0; i < points.Count; i++)
		{
			float error = Mathf.Abs((points[i] - from).magnitude - dist);
			if (error < bestError)
			{
				bestError = error;
				best = points[i];
			}
		}
		return best;
	}

	public void setSpawnAtDistFromPlayer(float dist)
	{
		// Set on the current map only. The new ProcMap in resetIsland drops it, while the retry in
		// stepProcMapGeneration keeps it.
		getProcMap().safeSpawnDistFromPlayer = dist;
	}

	//============================ cells and gates
	public List<GameObject> getCellWalls(int cellId)
	{
		return getProcMap().getCellWalls(cellId);
	}

	public int getRandomCellId()
	{
		return getProcMap().getRandomCellId();
	}

	public List<Vector3> getCellSpawnPoints(int cellId)
	{
		// Each Vector3Data is converted to a Vector3 in a new list.
		return getProcMap().getCellSpawnPoints(cellId).ConvertAll<Vector3>(p => p);
	}

	public int getNumWallSpawnPoints()
	{
		return getProcMap().getNumWallSpawnPoints();
	}

	public void openGate(int gateId, Vector3 gateTerminalPos)
	{
		getProcMap().getGateEntranceWall(gateId, gateTerminalPos).SetActive(false);
	}

	//============================ turns
	public void startMapObjsTurn()
	{
		if (!landTurnsActive)
			return;
		// Recounted from zero each time: with five map objects of which three have turns enabled,
		// three startTurn calls each add one.
		turnCounter = 0;
		for (int i = 0; i < mapObjs.Count; i++)
		{
			if (mapObjs[i].turnsEnabled())
			{
				mapObjs[i].startTurn();
				turnCounter++;
			}
		}
	}

	public void decreaseTurnCounter()
	{
		// Floored at 0, so extra calls cannot make the counter negative.
		if (turnCounter > 0)
			turnCounter--;
	}

	public void playerTurnOver()
	{
		// Sent to every map object, whether or not land turns are active and whether or not the
		// object takes turns.
		for (int i = 0; i < mapObjs.Count; i++)
			mapObjs[i].playerTurnOver();
	}
}
