using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

/* map controller for pirate sky */
public class SkyProcMap
{
	private float maxDist;
	private Vector3 playerPos;
	private int numDiscoveredIslands;

	private float minDist = 1f;
	private int maxIslands = 5;
	private float widthBound = 1.1f;
	private float heightBound = 1.3f;
	private float zDepth = -90f;
	private List<Vector3> islandsCoord = new List<Vector3>();
	private List<string> islandsName = new List<string>();
	private int nextIslandId = -1;

	public SkyProcMap ()
	{
		playerPos.z = zDepth;
	}
	public bool lighthouseIslandDiscovered() {
		// More entries than maxIslands means placeLastIsland has added the lighthouse, since
		// generate only ever creates maxIslands positions.
		if(islandsCoord.Count > maxIslands) {
			return true;
		}
		return false;
	}
	/* Returns list of all islands locations */
	public List<Vector3> getIslandsCoord()
	{
		return islandsCoord;
	}
	/* Sets the current players position on map */
	public void setPlayerPos(Vector3 pos)
	{
		playerPos = pos;
	}
	public int getIslandId(Vector3 islandPos) {
		return islandsCoord.IndexOf(islandPos);
	}
	public int findIslandIdFromName(string islandName) {
		return islandsName.IndexOf(islandName);
	}
	/* Returns all islands name */
	public List<string> getIslandsName()
	{
		return islandsName;
	}
	/* Returns string name of islandId */
	public string getIslandName(int islandId)
	{
		// Only guards the upper end; a negative id still throws.
		if(islandId >= islandsName.Count) {
			return "";
		}
		return islandsName[islandId];
	}
	/* Returns the total number of islands in islandsCoord list */
	public int getNumIslandCoords()
	{
		return islandsCoord.Count;
	}
	/* Number of discovered islands */
	public int getNumDiscoveredIslands()
	{
		return numDiscoveredIslands;
	}
	/* returns min distance between islands */
	public float getMinTravelDistance() 
	{
		return minDist;
	}
	/* returns max allowed distance between any islands */
	public float getMaxTravelDistance()
	{
		return maxDist;
	}
	public float getHeightBound()
	{
		return heightBound;
	}
	public float getWidthBound()
	{
		return widthBound;
	}
	public float getZDepth()
	{
		return zDepth;
	}
	/* Returns players pos on the map */
	public Vector3 getPlayerPos()
	{
		return playerPos;
	}
	/* return island name of current island we are on */
	public string getCurrentIslandName()
	{
		int curIslandId = GameManager.gameData.currentIslandId;
		return islandsName[curIslandId];
	}
	/* Returns current islands position */
	public Vector3 getCurrentIslandPos()
	{
		int curIslandId = GameManager.gameData.currentIslandId;
		return islandsCoord[curIslandId];
	}
	/* Returns the islandid of the next */
	public int getNextIslandId() {
		return nextIslandId;
	}
	/* Return the next island position */
	public Vector3 getNextIslandPos()
	{
		if(nextIslandId == -1) {
			// With no target chosen, the target is nudged 0.0001 along x from the current island,
			// so callers that build a direction from the two positions get a non-zero vector.
			return getCurrentIslandPos() + new Vector3(0.0001f, 0, 0);
		}
		return islandsCoord[nextIslandId];
	}
	/* Returns distance from travelBegin to the NextIslandPos */
	public float getTravelDistance()
	{
		Vector3 p1 = GameManager.gameData.zeppelinData.travelStartPos;
		// Assumes a target is set; with nextIslandId at -1 this indexing throws.
		Vector3 p2 = islandsCoord[nextIslandId];
		return (p1 - p2).magnitude;
	}
	private Vector3 findNewIslandPos(float forcedMinDist) {
		Vector3 nextPos = new Vector3(0, 0, zDepth);
		bool set = false;

		/* finding suitable starting coordinate */
		for(int i = 0; i < 999999; i++) {
			nextPos.x = Random.Range(-widthBound, widthBound);
			nextPos.y = Random.Range(-heightBound, heightBound);
			set = true;
			for(int j = 0; j < islandsCoord.Count; j++) {
				Vector3 p2 = islandsCoord[j];
				/* checking distances */
				if(((p2) - nextPos).magnitude < forcedMinDist) {
					set = false;
					break;
				}
			} //end model check
			if(set) { break; } // position found
		} //end placement
		return nextPos;
	}
	public void addDiscoveredIsland() {
		numDiscoveredIslands++;
	}
	private float findMaxDistance() {
		float dist;
		float max = 0;
		for(int i = 0; i < islandsCoord.Count; i++) {
			Vector3 p1 = islandsCoord[i];
			for(int j = 0; j < islandsCoord.Count; j++) {
				Vector3 p2 = islandsCoord[j];
				dist = (p1 - p2).magnitude;
				if(dist > max) {
					max = dist;
				}
			}
		}
		return max;
	}
	public void setNextIslandId(int islandId) {
		nextIslandId = islandId;
	}
	public bool isNextIslandSet() {
		if(nextIslandId == -1) {
			return false;
		}
		return true;
	}
	/* Generates a map for the No. islands */
	public void generate() 
	{
		// A saved layout is copied in as is, so a reload keeps the same islands and ids; only an
		// empty save triggers random placement, which is also written back to the save.
		if(GameManager.gameData.islandsCoord.Count > 0) {
			islandsCoord.Clear();
			for(int i = 0; i < GameManager.gameData.islandsCoord.Count; i++) {
				Vector3 pos = GameManager.gameData.islandsCoord[i];
				islandsCoord.Add(pos);
			}
		}
		else {
			GameManager.gameData.islandsCoord.Clear();
			for(int i = 0; i < maxIslands; i++) {
				Vector3 pos = findNewIslandPos(minDist);
				islandsCoord.Add(pos);
				GameManager.gameData.islandsCoord.Add(pos);
			}
		}

		/* check to see if player has found all the islands */
		int mapFoundId = Resource.findResourceByName("map", GameManager.gameData.playerData.resources);
		// Without the map resource only the first island counts as discovered and the player
		// starts on it; with it every island counts and the player is put back on the saved
		// current island.
		if(mapFoundId == -1) {
			numDiscoveredIslands = 1;
			playerPos = islandsCoord[0];
		}
		else  {
			numDiscoveredIslands = islandsCoord.Count;
			playerPos = islandsCoord[GameManager.gameData.currentIslandId];
		}
		/* find the max distance between points */
		maxDist = findMaxDistance();
		/* generate names */
		StoryScript ss = StoryScript.getInstance();
		for(int i = 0; i < islandsCoord.Count; i++) {
			string islName = ss.readText("islandNames", i);
			// Names read for each island are skipped when already present, so calling generate
			// again does not grow the list; a duplicate text also leaves fewer names than islands.
			if(!islandsName.Contains(islName)) {
				islandsName.Add(islName);
			}
		}
		/* set generate Lighthouse name lighthouse discoverd */
		if(lighthouseIslandDiscovered() == true) {
			islandsName[islandsName.Count - 1] = "Lighthouse Dock";
		}
	}
	public void updateNumDiscoveredIslands() {
		numDiscoveredIslands = islandsCoord.Count;
	}
	public int getClosestIslandId() {
		int index = 0;
		float leastNorm = float.MaxValue;
		for(int i = 0; i < islandsCoord.Count; i++) {
			float mag = (islandsCoord[i] - playerPos).magnitude;
			if(mag < leastNorm) {
				leastNorm = mag;
				index = i;
			}
		}
		return index;
	}
	public Vector3 getIslandPos(int islandId) {
		if(islandId >= islandsCoord.Count) {
			// An id past the end falls back to the last island, which is the lighthouse once it is
			// placed.
			return islandsCoord[islandsCoord.Count-1];
		}
		return islandsCoord[islandId];
	}

	/* Placed "Lighthouse dock", returns its index in the islandsCoord */
	public int placeLastIsland() {
		Vector3 nextPos = findNewIslandPos(minDist);
		islandsCoord.Add(nextPos);
		islandsName.Add("Lighthouse Dock");

		// Saved as well, so the lighthouse survives a reload and is detected by
		// lighthouseIslandDiscovered.
		GameManager.gameData.islandsCoord.Add(nextPos);

		return islandsCoord.Count - 1;
	}
	/* Dont use except for unit testing, returns max number of islands */
	public int getMaxIslands() {
		return maxIslands;
	}
}
