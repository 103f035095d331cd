/*
 * Runs the game's scripted story. It loads the English game text JSON, picks and builds each
 * island's layout and creatures, moves the story point forward on player events, times radio
 * messages and lighthouse horns, and composes logs, bulletins and game-over text. buildNewIsland
 * queues an IslandGenTask whose callback is one of the buildIsland methods. Those methods spawn
 * objects through GameSimulator and register finder targets on LandShip. Progress lives in
 * GameManager.gameData: the story point, received radio messages, log cursors and note counters.
 * The event methods below read and update it. The constructor must run before getInstance returns
 * anything, and nearly every method reads text through readText.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using SimpleJSON;
using Random = UnityEngine.Random;


public class StoryScript
{
	 /// <summary>
	 /// Set by the constructor, so getInstance returns null until a StoryScript is built, and the
	 /// most recently built one after that.
	 /// </summary>
	 static StoryScript globalInstance;
	public static StoryScript getInstance()
	{
		return globalInstance;
	}

	/// <summary>
	/// Parsed game text; every readText, getGameTextInt and getTextChildCount lookup walks this
	/// tree.
	/// </summary>
	protected JSONNode gameTextTree;
	/// <summary>
	/// Id of the radio message waiting to be delivered, or -1 for none; engineMoveAhead counts
	/// moves only while it is set.
	/// </summary>
	int pendingRadioMessage = -1;
	LandShip landShip;
	/// <summary>
	/// One move counter shared by two uses: the radio countdown and, when no message is pending on
	/// a lighthouse island, the horn timer.
	/// </summary>
	int movedTimes = 0;
	/// <summary>
	/// Moves needed before the pending message is sent. It is set to -1 after a delivery, so every
	/// later move retries the send until pendingRadioMessageReceived clears the id.
	/// </summary>
	int radioMessageMovesRequired = 0;
	/// <summary>
	/// Set by enteredLandCockpit; it switches engineMoveAhead to horn timing and lets
	/// connectedToMapObject offer the final migration note.
	/// </summary>
	bool isLighthouseIsland = false;

	public StoryScript()
	{
		globalInstance = this;

		TextAsset gameTextContents = Resources.Load<TextAsset>("gameText_eng");
		string gameTextFileContents = gameTextContents.text;
		
		//fix issue where json parser chokes on a double quote followed by an exlamation mark in text strings
		gameTextFileContents = gameTextFileContents.Replace("\"!", "\"");
		gameTextTree = JSON.Parse(gameTextFileContents);

		landShip = LandShip.getInstance();
	}

	/// <summary>
	/// Story points advance only through the event methods below: 0 to 1 on leaving a worker wreck,
	/// 1 to 2 on leaving the crystal tower, 2 to 3 and 7 to 8 on entering the zeppelin, 3 to 4 and
	/// 6 to 7 on landing, 4 to 5 on leaving the arsenal, 5 to 6 on leaving the altar terminal.
	/// </summary>
	void setStoryPoint(int value)
	{
		GameManager.gameData.storyAdvance = value;
		// In the editor only, the chapter text for the new point is logged; the value is then
		// always reported to Tracker.
		if (Application.isEditor)
		{
			Debug.Log("new story point: " + readText("chapters", GameManager.gameData.storyAdvance));
		}
		Tracker.storyAdvance(value);
	}

	/// <summary>
	/// Spawns creatures by island id, and int Random.Range excludes its upper bound. Id 0 gets 3 or
	/// 4 land squids, id 1 gets 8 to 14 squids and 5 to 9 crawls, id 2 gets 0 to 9 squids, and any
	/// other id gets nothing.
	/// </summary>
	public void populateIsland(int islandId)
	{
		if (islandId == 0)
		{
			populateIsland1();
		}
		else if (islandId == 1)
		{
			populateIsland2();
		}
		else if (islandId == 2)
		{
			populateIsland3();
		}
		else
		{
			populateGenericIsland();
		}
	}

	/// <summary>
	/// Records only the first island visited: once visitedIslandsNote has an entry this does
	/// nothing. buildNewIsland later compares that entry's header with the current island name.
	/// </summary>
	void addVisitedIslandFieldNote(int islandId)
	{
		string islandName = readText("islandNames", islandId);
		if (GameManager.gameData.visitedIslandsNote.Count == 0)
		{
			FieldNote fieldNote = new FieldNote();
			fieldNote.header = islandName;
			fieldNote.filled = true;
			fieldNote.text = readText("fieldNotes.visitedIsland1", -1);
			GameManager.gameData.visitedIslandsNote.Add(fieldNote);
		}
	}

	public void buildNewIsland()
	{
		// The count of islands already in islandsData picks the layout: 0 gives the starting
		// island, 1 the altar island, more a generic island. A lighthouse island id overrides all
		// of these.
		int numIslands = GameManager.gameData.islandsData.Count;
		if (numIslands == 1)
		{
			//extreme case: player woke up on first island and got out, and reinserted the game without returning to the ship
			string currentIslandName = readText("islandNames", GameManager.gameData.currentIslandId);
			// If the one recorded visited island is not the current one, 999 sends this build to
			// the generic branch below, unless the current id is a lighthouse island.
			if (GameManager.gameData.visitedIslandsNote.Count > 0 && GameManager.gameData.visitedIslandsNote[0].header != currentIslandName)
			{
				//force call to island 1
				numIslands = 999;
			}
		}
		else if (numIslands > 1 && GameManager.gameData.visitedIslandsNote.Count > 0)
		{
			//in case player visited more than one island and then reinserted game without commiting the current one
			string currentIslandName = readText("islandNames", GameManager.gameData.currentIslandId);
			// A match with the first visited island's name means the player is back on that
			// island, so 1 rebuilds the altar layout; addVisitedIslandFieldNote then adds nothing
			// because the list is not empty.
			if (GameManager.gameData.visitedIslandsNote[0].header == currentIslandName)
			{
				//force call to island 0
				numIslands = 1;
			}
		}

		GameSimulator gameSim = GameSimulator.getInstance();
		// The chosen build method is stored as the task callback, together with size and gate
		// count. The task is handed to GameManager.addTask rather than run here.
		IslandGenTask task = new IslandGenTask();
		task.gameSim = gameSim;

		if (gameSim.isLighouseIslandId(GameManager.gameData.currentIslandId))
		{
			task.islandSize = 1.0f;
			task.numGates = 1;
			task.callback = buildIsland2;
		}
		else if (numIslands == 0)
		{
			task.islandSize = 1.0f;
			task.numGates = 1;
			task.callback = buildIsland0;
		}
		else if (numIslands == 1)
		{
			task.islandSize = 1.5f;
			task.numGates = 0;
			task.callback = buildIsland1;
			addVisitedIslandFieldNote(GameManager.gameData.currentIslandId);
		}
		else
		{
			//generic island
			task.islandSize = 0.7f;
			task.numGates = 0;
			task.callback = buildIslandGeneric;
		}

		GameManager.getInstance().addTask(task);
	}


	//spawn npcs
	void populateIsland1()
	{
		GameSimulator gameSim = GameSimulator.getInstance();
		gameSim.spawnLandSquids(Random.Range(3, 5));
	}

	void populateIsland2()
	{
		GameSimulator gameSim = GameSimulator.getInstance();
		gameSim.spawnLandSquids(Random.Range(8, 15));
		gameSim.spawnEnemyNauticrawls(Random.Range(5, 10));
	}

	void spawnWrecksIsland0(GameSimulator gameSim)
	{
		Computer pcComp = Computer.getInstance();
		int resLow = 3;
		// The first spawned wreck carries the previous run's identity and story items; the rest
		// get random resources only.
		int numWrecks = Random.Range(3, 5);
		List<WreckMapObj> newWrecks = gameSim.spawnWrecks(numWrecks);
		for (int i = 0; i < newWrecks.Count; i++)
		{
			WreckMapObj wreckMapObj = newWrecks[i];
			if (i == 0)
			{
				//first wreck: should have player data
				landShip.addFinderTarget(wreckMapObj, false);

				//signal that this is a special wreck
				wreckMapObj.isPreviousPlayer = true;

				// The previous run's data is merged only if it was picked and that run either
				// ended on island 0 or held the towing service resource.
				bool mergeSuccess = false;
				if (GameManager.gameData.previousDataPicked)
				{
					if (GameManager.gameData.previousPlayerData.lastVisitedIslandId != 0)
					{
						if (Resource.findResourceByName("towing service", GameManager.gameData.previousPlayerData.resources) != -1)
						{
							mergeSuccess = true;
						}
					}
					else
					{
						mergeSuccess = true;
					}
				}
				// Cleared so the picked data is considered by one island-0 build only.
				GameManager.gameData.previousDataPicked = false;
				if (!mergeSuccess)
				{
					// Without a merge, the wreck shows a fresh worker number from 0 to 99 instead
					// of the previous one.
					GameManager.gameData.previousPlayerData.workerId = Random.Range(0, 100);
				}

				wreckMapObj.setDisplayName(pcComp.translateString(-1, "worker") + "-" + GameManager.gameData.previousPlayerData.workerId);
				wreckMapObj.setPetsciiFlag("stolenWarningPetscii");
				wreckMapObj.setLog(readText("WreckMapObj.fugitiveWarn", -1));
				wreckMapObj.setIcon("workerMapObjTexture");

				// A merge copies the full previous player data. Otherwise, if that run ended on a
				// non-lighthouse island other than 0, only the first visited island note is
				// copied.
				if (mergeSuccess)
				{
					//build a wreck with the player's previous data
					PlayerData prevData = GameManager.gameData.previousPlayerData;
					wreckMapObj.transferPlayerData(prevData);
				}
				else if (GameManager.gameData.previousPlayerData.lastVisitedIslandId != 0
					&& !gameSim.isLighouseIslandId(GameManager.gameData.previousPlayerData.lastVisitedIslandId)
					&& GameManager.gameData.visitedIslandsNote.Count > 0)
				{
					//auto-fill in visited first island note
					FieldNote fieldNote = GameManager.gameData.visitedIslandsNote[0];
					wreckMapObj.addFieldNote(fieldNote);
				}

				//auto-fill in lighthouse note
				FieldNote lighthouseFieldNote = new FieldNote();
				// This note gets a header only and is left unfilled, unlike the coat of arms note
				// below.
				lighthouseFieldNote.header = "the lighthouse";
				wreckMapObj.addFieldNote(lighthouseFieldNote);

				wreckMapObj.addResource(ResourcesCatalogue.newHeraldry1Resource());
				wreckMapObj.addResource(ResourcesCatalogue.newFuelResource());
				wreckMapObj.addResource(ResourcesCatalogue.newBatteryResource());
				int numSalts = Random.Range(5, 10);
				wreckMapObj.addResource(ResourcesCatalogue.newSaltResource(numSalts));
				Record crystalRecord = Ship.getInstance().makeRecord(ResourcesCatalogue.recordFirstCrystal);
				wreckMapObj.addRecord(crystalRecord);

				//Working link to a pirate site
				if (FieldNote.findFieldNoteByName("coat of arms", GameManager.gameData.previousPlayerData.fieldNotes) == -1)
				{
					// Skipped when the previous run's notes already hold the coat of arms entry.
					FieldNote fieldNote = new FieldNote();
					fieldNote.header = "coat of arms";
					fieldNote.text = readText("fieldNotes.coat of arms", -1);
					fieldNote.filled = true;
					wreckMapObj.addFieldNote(fieldNote);
				}
			}
			else
			{
				// Other wrecks only get random resources, with 3 as the low value.
				wreckMapObj.addRandomResources(resLow);
			}
		}
	}

	void spawnWrecksIsland1(GameSimulator gameSim)
	{
		int numWrecks = Random.Range(3, 5);
		List<WreckMapObj> newWrecks = gameSim.spawnWrecks(numWrecks);
		// Int Random.Range excludes its maximum, so this is a valid index whenever the list is
		// non-empty.
		int fugitiveIndex = Random.Range(0, newWrecks.Count);
		WreckMapObj fugitiveWreck = newWrecks[fugitiveIndex];
		fugitiveWreck.setDisplayName("worker-" + Random.Range(0, 100));
		fugitiveWreck.setPetsciiFlag("stolenWarningPetscii");
		fugitiveWreck.setLog(readText("WreckMapObj.fugitiveWarn", -1));
		fugitiveWreck.setIcon("workerMapObjTexture");

		//give player record of the altar
		if (Record.findRecordById(ResourcesCatalogue.recordAltar, GameManager.gameData.playerData.records) == -1)
		{
			// Given only while the player's own records lack the altar.
			Record altarRecord = Ship.getInstance().makeRecord(ResourcesCatalogue.recordAltar);
			fugitiveWreck.addRecord(altarRecord);
		}

		//to help player navigate back to worker
		landShip.addFinderTarget(fugitiveWreck, false);
		// Every wreck, the fugitive included, gets random resources with 5 as the low value.
		int resLow = 5;
		for (int i = 0; i < newWrecks.Count; i++)
		{
			WreckMapObj wreckMapObj = newWrecks[i];
			wreckMapObj.addRandomResources(resLow);
		}
	}
	
	void populateGenericIsland()
	{
	}

	void buildIslandGeneric()
	{
		GameSimulator gameSim = GameSimulator.getInstance();
		Computer pcComp = Computer.getInstance();

		// The tower holds a crystal and becomes a finder target, so the ship's finder can point to
		// it.
		CrystalTowerMapObj tower = gameSim.spawnCrystalTower(pcComp.translateString(-1, "crystalTower"));
		tower.addResource(ResourcesCatalogue.newCrystalResource());
		tower.setShouldMakeCrystal();
		landShip.addFinderTarget(tower, false);

		//spawn turrets
		int numTurretSpawn = gameSim.getNumWallSpawnPoints() / 10;
		// The turret count is random, from half of a tenth of the wall spawn points up to but
		// excluding that tenth. For example, 45 points give 4, so 2 or 3 turrets.
		gameSim.spawnTurrets(Random.Range(numTurretSpawn / 2, numTurretSpawn));

		//player can start near tower instead of the ship
		gameSim.placePawnInRandomStartPos();
	}

	void buildIsland1()
	{
		// Pillars register in a static list, so pillars left from an earlier island are cleared
		// before new ones spawn.
		AltarPillarMapObj.pillars.Clear();

		Computer pcComp = Computer.getInstance();
		GameSimulator gameSim = GameSimulator.getInstance();

		//distribute gate/altar around a random cell: gate must connect to it directly
		int randomCellId = gameSim.getRandomCellId();
		List<Vector3> cellSpawnPoints = gameSim.getCellSpawnPoints(randomCellId);

		Vector3 avgPoint = new Vector3(0, 0, 0);
		Vector3 lastPoint = new Vector3(0, 0, 0);
		int numUniquePoints = 0;
		for (int i = 0; i < cellSpawnPoints.Count; i++)
		{
			// Only points more than 0.5 from the last accepted point get a pillar, which drops
			// consecutive near-duplicates; the first point is compared against the origin. Pillar
			// names use the raw index, so their numbers can skip.
			if ((cellSpawnPoints[i] - lastPoint).magnitude > 0.5f)
			{
				AltarPillarMapObj pillar = (AltarPillarMapObj)gameSim.spawnMapObject("AltarPillarMapObj", pcComp.translateString(-1, "pillar") + i, cellSpawnPoints[i], true);
				pillar.setCellId(randomCellId);
				avgPoint += cellSpawnPoints[i];
				lastPoint = cellSpawnPoints[i];
				numUniquePoints++;
			}
		}

		// avgPoint becomes the centroid of the accepted pillar points, and the terminal is placed
		// there.
		avgPoint /= numUniquePoints;

		MapObject terminal = gameSim.spawnMapObject("AltarTerminalMapObj", pcComp.translateString(-1, "altarTerminal"), avgPoint, true);
		terminal.setShouldMakeCrystal();
		landShip.addFinderTarget(terminal, false);
		// The pawn is placed only after the terminal exists, because its position is chosen away
		// from the terminal.
		gameSim.placePawnAwayFrom(terminal);

		MapObject arsenal = gameSim.spawnArsenal(pcComp.translateString(-1, "royalArsenal"));
		landShip.addFinderTarget(arsenal, false);

		spawnWrecksIsland1(gameSim);

		//spawn turrets
		int numTurretSpawn = gameSim.getNumWallSpawnPoints() / 10;
		gameSim.spawnTurrets(Random.Range(numTurretSpawn / 2, numTurretSpawn));

		//spawn squids and uncloaking crawls
		populateIsland2();
	}

	void populateIsland3()
	{
		GameSimulator gameSim = GameSimulator.getInstance();
		gameSim.spawnLandSquids(Random.Range(0, 10));
	}

	/// <summary>
	/// Lighthouse layout: the pawn gets a random start, then a keyed gate, the lighthouse and a
	/// guardian are spawned, and all three become finder targets.
	/// </summary>
	void buildIsland2()
	{
		Computer pcComp = Computer.getInstance();
		GameSimulator gameSim = GameSimulator.getInstance();

		//spawn player, gate and lighthouse
		gameSim.placePawnInRandomStartPos();
		GateMapObj gate = gameSim.spawnGate();
		gate.setRequiresKey(true);
		gate.setIcon("lighthouseGateMapObjTexture");
		gate.setLog(readText("LighthouseMapObj.gateLog", -1));
		landShip.addFinderTarget(gate, false);

		LighthouseMapObj lighthouse = gameSim.spawnLighthouse(pcComp.translateString(-1, "lighthouse"));
		lighthouse.setLog(readText("LighthouseMapObj.log", -1));
		lighthouse.setShouldMakeCrystal();
		landShip.addFinderTarget(lighthouse, false);

		//secret guardian
		MapObject guardian = gameSim.spawnGuardian(pcComp.translateString(-1, "guardian"));
		landShip.addFinderTarget(guardian, false);



		//wrecks
		List<WreckMapObj> newWrecks = gameSim.spawnWrecks(Random.Range(5, 10));
		// The special-item counter starts at 0, 1 or 2 and rises by one per wreck. Only the first
		// wrecks get an engine boost, cloak boost or hull deflector, in that order from the start
		// value; later wrecks get a battery or repair kit. For example, start 1 with 6 wrecks
		// gives cloak, deflector, then four battery-or-kit wrecks.
		int otherResIt = Random.Range(0, 3);
		for (int i = 0; i < newWrecks.Count; i++)
		{
			int randId = Random.Range(0, 100);
			WreckMapObj wreckMapObj = newWrecks[i];
			wreckMapObj.setDisplayName("worker-" + randId);
			wreckMapObj.setIcon("workerMapObjTexture");
			wreckMapObj.setShouldDisplayLog(false);


			if (otherResIt == 0)
			{
				wreckMapObj.addResource(ResourcesCatalogue.newEngineBoostResource());
			}
			else if (otherResIt == 1)
			{
				wreckMapObj.addResource(ResourcesCatalogue.newCloakBoostResource());
			}
			else if (otherResIt == 2)
			{
				wreckMapObj.addResource(ResourcesCatalogue.newHullDeflectorResource());
			}
			else
			{
				//49% chance to spawn a battery, 51% chance a repair kit
				if (Random.Range(0, 100) > 50)
				{
					wreckMapObj.addResource(ResourcesCatalogue.newBatteryResource());
				}
				else
				{
					wreckMapObj.addResource(ResourcesCatalogue.newRepairKitResource());
				}
			}
			// Random resources are still added on top of the chosen item, with 0 as the low value.
			int lowRes = 0;
			wreckMapObj.addRandomResources(lowRes);
			otherResIt++;
		}

		//spawn npcs
		populateIsland3();
	}

	/// <summary>
	/// The helper wreck holds an auto-charging battery, 2 or 3 fuel, 1 or 2 batteries and a repair
	/// kit.
	/// </summary>
	void spawnHelperWreck(GateMapObj gate)
	{
		//spawn a wreck inside lighthouse gate to help player
		WreckMapObj helperWreck = GameSimulator.getInstance().spawnHelperWreck(gate);

		helperWreck.addResource(ResourcesCatalogue.newBatteryAutoChargeResource());

		int numFuel = Random.Range(2, 4);
		for (int i = 0; i < numFuel; i++)
		{
			helperWreck.addResource(ResourcesCatalogue.newFuelResource());
		}
		
		int numBatteries = Random.Range(1, 3);
		for (int i = 0; i < numBatteries; i++)
		{
			helperWreck.addResource(ResourcesCatalogue.newBatteryResource());
		}
		helperWreck.addResource(ResourcesCatalogue.newRepairKitResource());
	}

	void buildIsland0()
	{
		Computer pcComp = Computer.getInstance();
		GameSimulator gameSim = GameSimulator.getInstance();

		//spawn player and mission success gate
		GateMapObj gateInternal = gameSim.spawnGateInternal();
		gateInternal.setRequiresKey(false);

		int mapObjId = 0;
		// The pawn starts inside the cells closed off by the internal gate, which needs no key.
		gameSim.placePawnInsideGatedCells(mapObjId, gateInternal);


		//wreck launch chamber
		gameSim.spawnLaunchChamber();

		// On a first run, objects spawn at distance 7 from the player and a new worker number from
		// 500 to 799 is drawn. After a game over the distance is 0 and the number is kept.
		if (GameManager.gameData.numGameOvers == 0)
		{
			gameSim.setSpawnAtDistFromPlayer(7);
			GameManager.gameData.workerId = Random.Range(500, 800);
		}
		else
		{
			gameSim.setSpawnAtDistFromPlayer(0);
		}




		//spawn wrecks
		spawnWrecksIsland0(gameSim);

		//hint of previous worker: spawn a helper wreck (helperCheck is > 5 only after dying many times without even turning engine on)
		if (GameManager.gameData.numGameOversPastEngineTurnOn > 5
			&& GameManager.gameData.numZeppelinSessions == 0
			&& GameManager.gameData.helperCheck > 5)
		{
			spawnHelperWreck(gateInternal);
		}

		//turret
		int numTurretSpawn = gameSim.getNumWallSpawnPoints() / 10;
		gameSim.spawnTurrets(Random.Range(numTurretSpawn / 2, numTurretSpawn));
		
		CrystalTowerMapObj tower = gameSim.spawnCrystalTower(pcComp.translateString(-1, "crystalTower"));
		tower.setShouldMakeCrystal();
		landShip.addFinderTarget(tower, false);


		//npcs
		populateIsland1();

		//inform the player it's a good idea to turn the engine on
		if (GameManager.gameData.helperCheck == 5)
		{
			// helperCheck at exactly 5 starts the tutorial once and moves to 6, which lets the
			// helper wreck check above pass on later builds.
			startTurnsTutorial();
			GameManager.gameData.helperCheck = 6;
		}
	}

	public JSONNode getGameTextTree()
	{
		return gameTextTree;
	}

	JSONNode findGameTextTreeNode(string entry)
	{
		// The entry is a dot-separated path with one key per level; for example, "fieldNotes.coat
		// of arms" reads key "coat of arms" under "fieldNotes". A single key cannot contain a dot.
		string[] entryString = entry.Split('.');
		
		JSONNode tNode = gameTextTree;
		for (int i = 0; i < entryString.Length; i++)
		{
			// Escaped newline sequences in a key segment are turned into real newline characters
			// before lookup.
			string treeEntry = entryString[i].Replace("\\r\\n", "\n").Replace("\\n", "\n");
			tNode = tNode[treeEntry];
		}
		return tNode;
	}

	public int getGameTextInt(string entry)
	{
		JSONNode tNode = findGameTextTreeNode(entry);
		int retVal = 0;
		// A null node reads as 0.
		if (tNode != null)
		{
			retVal = tNode.AsInt;
		}
		return retVal;
	}

	public int getTextChildCount(string entry)
	{
		JSONNode tNode = findGameTextTreeNode(entry);
		return tNode.Count;
	}

	//reads text entry and cleans it up
	public string readText(string entry, int element = -1)
	{
		JSONNode tNode = findGameTextTreeNode(entry);

		// A non-negative element picks an array child, for lists such as chapters, islandNames or
		// radioMessages.
		if (element > -1)
		{
			tNode = tNode[element];
		}

		if (tNode.IsNull)
		{
			Debug.Log("StoryScript.readText could not find entry:" + entry);
			return "";
		}
		// ToString gives the JSON form of the value, quotes and escapes included, so the outer two
		// characters are cut and escaped quotes and newlines are restored.
		string text = tNode.ToString();
		string cleanString = text.Substring(1, text.Length - 2);
		cleanString = cleanString.Replace("\\\"", "\"");
		cleanString = cleanString.Replace("\\r\\n", "\n").Replace("\\r", "\n").Replace("\\n", "\n");
		// Cutting the outer characters from the text null leaves "ul", so a null value also
		// returns empty text.
		if (cleanString == "ul")
		{
			return "";
		}
		return cleanString;
	}


	void emitLighthouseHorn()
	{
		GameSimulator gameSim = GameSimulator.getInstance();
		Vector3 lighthousePos = gameSim.findMapObject("LighthouseMapObj").transform.position;
		float dist = (gameSim.getPawnPos() - lighthousePos).magnitude;
		float minVol = 0.4f;
		// Volume falls from 1.2 toward 0.1 as the pawn goes from 0 to 5 units from the lighthouse,
		// and it is floored at 0.4.
		float lightHouseHornVolume = GameUtils.remap(dist, 0, 5, 1.2f, 0.1f);

		if (lightHouseHornVolume < minVol)
		{
			lightHouseHornVolume = minVol;
		}
		landShip.playSound("lighthouseHorn", lightHouseHornVolume);
	}

	void startTurnsTutorial()
	{
		Computer pcComp = Computer.getInstance();
		GameSimulator gameSim = GameSimulator.getInstance();

		Vector3 newPos = gameSim.getSpawnPointAtDist(gameSim.getPawnPos(), 2.0f);
		// A squid is placed at a spawn point 2 units from the pawn, and the porthole is partly
		// occluded after the 200 delay.
		gameSim.spawnMapObject("LandSquidMapObj", pcComp.translateString(-1, "intruder"), newPos, true);

		GameManager.getInstance().addTimedCallback(200, occludePortholeCallback);
	}

	void occludePortholeCallback()
	{
		landShip.occludePortHole(0.7f);
	}

	public void enteredLandCockpit()
	{
		// Turns off the start-menu bulletin and drops any pending message before choosing one for
		// this island.
		GameManager.gameData.showBulletin = -1;
		GameSimulator gameSim = GameSimulator.getInstance();


		pendingRadioMessage = -1;
		if (GameManager.gameData.currentIslandId == 0)
		{
			if (!GameManager.gameData.wasEngineEverTurnedOn)
			{
				// On island 0 before the engine has ever run, message 3 comes after 3 or 4 moves;
				// otherwise message 0 comes after 10 to 19.
				setPendingRadioMessage(3, 3, 5);
			}
			else
			{
				setPendingRadioMessage(0, 10, 20);
			}

		}
		else if (GameManager.gameData.currentIslandId == 1)
		{
			setPendingRadioMessage(1, 10, 20);
		}
		else if (gameSim.isLighouseIslandId(GameManager.gameData.currentIslandId))
		{
			//first time stepping on a lighthouse island
			setPendingRadioMessage(2, 5, 10);
		}

		// Lighthouse islands sound the horn after the 200 delay and again later from
		// engineMoveAhead.
		if (gameSim.isLighouseIslandId(GameManager.gameData.currentIslandId))
		{
			GameManager.getInstance().addTimedCallback(200, emitLighthouseHorn);
			isLighthouseIsland = true;
		}
		else
		{
			isLighthouseIsland = false;
		}
	}

	void setPendingRadioMessage(int messageId, int minTurns = 10, int maxTurns = 20)
	{
		// Already received ids are skipped, which leaves nothing pending, so each message is
		// delivered once across runs.
		if (!GameManager.gameData.receivedRadioMessages.Contains(messageId))
		{
			pendingRadioMessage = messageId;
			radioMessageMovesRequired = Random.Range(minTurns, maxTurns);
		}
	}

	public void pendingRadioMessageReceived()
	{
		if (pendingRadioMessage != -1)
		{
			//store ids to not repeat them even in consecutive game runs
			if (!GameManager.gameData.receivedRadioMessages.Contains(pendingRadioMessage))
			{
				GameManager.gameData.receivedRadioMessages.Add(pendingRadioMessage);
			}

			// The id is copied before clearing so the rule below can still check it; receiving
			// message 3 queues message 0 for 10 to 19 moves.
			int messageId = pendingRadioMessage;
			pendingRadioMessage = -1;

			//actions depending on the message received
			if (messageId == 3)
			{
				//guaranteed the player has turned on the engine and receveived a message: can queue a follow up message now
				setPendingRadioMessage(0, 10, 20);
			}
		}
	}

	public void engineMoveAhead()
	{
		GameManager.gameData.wasEngineEverTurnedOn = true;

		if (pendingRadioMessage != -1)
		{
			// Moves are counted even while the ship cannot receive, so a message can arrive on the
			// first move where reception is possible.
			movedTimes++;

			if (!landShip.canReceiveRadioMessage())
			{
				return;
			}

			if (movedTimes >= radioMessageMovesRequired)
			{
				if (SystemMenu.getInstance().isShowingRadioMessage())
				{
					//don't step on existing menu text
					return;
				}

				bool visible = true;
				// Ids 3 and above are sent with visible set to false.
				if (pendingRadioMessage >= 3)
				{
					visible = false;
				}
				landShip.receiveRadioMessage(readText("radioMessages", pendingRadioMessage), visible);

				radioMessageMovesRequired = -1;
				movedTimes = 0;
			}
		}
		else if (isLighthouseIsland)
		{
			movedTimes++;
			// A fresh threshold of 3 to 9 is drawn on each move, so the gap between horns varies.
			if (movedTimes > Random.Range(3, 10))
			{
				emitLighthouseHorn();
				movedTimes = 0;
			}
		}
	}

	public void startMapGen()
	{
		ProcMap procMap = GameSimulator.getInstance().getProcMap();
		procMap.mapScaleFactor = 1.0f;
		procMap.numGates = 1;
	}

	/// <summary>
	/// An access point gets a story log only the first time, while its log is still empty.
	/// </summary>
	public void consumedAccessPointLog(BaseAccessPointMapObj mapObj)
	{
		if (mapObj.getLog() == "")
		{
			string log = getNextLog(mapObj.mapObjName);
			mapObj.setLog(log);
		}
	}



	public string getChapter()
	{
		Computer pcComp = Computer.getInstance();
		string retval = pcComp.translateString(-1, "Records of fugitive worker") + " " + GameManager.gameData.workerId + ":\n";
		retval += pcComp.translateString(-1, readText("chapters", GameManager.gameData.storyAdvance));
		return retval;
	}

	public void gameOver()
	{
		movedTimes = 0;
		pendingRadioMessage = -1;
	}

	string getNextLog(string mapObjName)
	{
		//first check if there is a log to consume in map obj logs (which are chronological) or unique logs
		//get consumed element id for mapObjName
		int logListIndex = GameManager.gameData.mapObjTypeIds.IndexOf(mapObjName);
		int itemId = GameManager.gameData.consumedLogs[logListIndex];

		//get unconsumed log
		string log = readText(mapObjName + ".logs", itemId);

		//advance iterator: use unique logs chain if current is the last one
		int numLogs = getTextChildCount(mapObjName + ".logs");
		// After the last log the cursor jumps to uniqueLogs, so the tail repeats. For example,
		// with 3 logs and uniqueLogs 1 the order is 0, 1, 2, 1, 2, 1.
		itemId++;
		if (itemId == numLogs)
		{
			itemId = getGameTextInt(mapObjName + ".uniqueLogs");
		}

		GameManager.gameData.consumedLogs[logListIndex] = itemId;
		return log;
	}

	public void connectedToMapObject(BaseAccessPointMapObj mapObj)
	{
		if (mapObj == null)
		{
			Debug.Log("storyScript.connectedToMapObject: map obj is null");
			return;
		}

		if (mapObj.mapObjName == "WreckMapObj")
		{
			WreckMapObj wreck = (WreckMapObj)mapObj;
			Ship ship = Ship.getInstance();
			// Ordinary wrecks hand out tech notes 1 to 4 in order, one per connection, with the
			// count kept in game data.
			if (wreck.isPreviousPlayer == false)
			{
				if (GameManager.gameData.numTechNotesCollected < 4)
				{
					string techNoteName = "tech note " + (GameManager.gameData.numTechNotesCollected + 1);
					FieldNote fieldNote = new FieldNote();
					fieldNote.header = techNoteName;
					fieldNote.text = readText("fieldNotes." + techNoteName, -1);
					fieldNote.filled = true;
					wreck.addFieldNote(fieldNote);
					GameManager.gameData.numTechNotesCollected++;
				}
			}
			// These checks look at the player's records and notes, not the wreck's. The arsenal
			// record on island 1, or the final migration note on a lighthouse island, is offered
			// until the player holds it.
			if (GameManager.gameData.currentIslandId == 1
				&& Record.findRecordById(ResourcesCatalogue.recordArsenal, GameManager.gameData.playerData.records) == -1)
			{
				Record arsenalRecord = ship.makeRecord(ResourcesCatalogue.recordArsenal);
				wreck.addRecord(arsenalRecord);
			}
			else if (isLighthouseIsland
				&& FieldNote.findFieldNoteByName("final migration", GameManager.gameData.playerData.fieldNotes) == -1)
			{
				string noteName = "final migration";
				FieldNote fieldNote = new FieldNote();
				fieldNote.header = noteName;
				fieldNote.text = readText("fieldNotes." + noteName, -1);
				fieldNote.filled = true;
				wreck.addFieldNote(fieldNote);
			}

			// The sky pirates record needs the map resource on the ship and a wreck that is not
			// the previous player's.
			if (ship.findResourceByName("map") != null
				&& !wreck.isPreviousPlayer
				&& Record.findRecordById(ResourcesCatalogue.recordSkyPirates, GameManager.gameData.playerData.records) == -1)
			{
				Record piratesRecord = ship.makeRecord(ResourcesCatalogue.recordSkyPirates);
				wreck.addRecord(piratesRecord);
			}
		}
	}

	public void disconnectedFromMapObject(BaseAccessPointMapObj mapObj)
	{
		if (GameManager.gameData.storyAdvance == 0)
		{
			// Matches any display name starting with "worker", as the wrecks named in the spawn
			// code above are.
			if (mapObj.getDisplayName().StartsWith("worker"))
			{
				setStoryPoint(1);
			}
		}
		else if (GameManager.gameData.storyAdvance == 1)
		{
			if (mapObj.mapObjName == "CrystalTowerMapObj")
			{
				setStoryPoint(2);
			}
		}
		else if (GameManager.gameData.storyAdvance == 4)
		{
			if (mapObj.mapObjName == "ArsenalMapObj")
			{
				setStoryPoint(5);
			}
		}
		else if (GameManager.gameData.storyAdvance == 5)
		{
			if (mapObj.mapObjName == "AltarTerminalMapObj")
			{
				setStoryPoint(6);
			}
		}
	}

	public string decideZeppelinEncounter(ZeppelinSignal signal)
	{
		//called when zeppelin lands by choice=null or signal chosen
		if (signal == null)
		{
			// With no chosen signal, any broadcasted signal means no encounter. Otherwise the
			// count of held signals decides: 0 gives the informer, 1 the pirates, and more gives
			// pirates when a roll of 0 to 99 is above 50, otherwise none.
			if (GameManager.gameData.broadcastedSignals.Count > 0)
			{
				return "";
			}


			//automatic encounters
			if (GameManager.gameData.playerData.zeppelinSignals.Count == 0)
			{
				return "InformerEncounter";
			}
			else if (GameManager.gameData.playerData.zeppelinSignals.Count == 1)
			{
				return "PiratesEncounter";
			}
			else if (Random.Range(0, 100) > 50)
			{
				return "PiratesEncounter";
			}
		}
		else
		{
			
			// Once more than two islands exist, an informer signal becomes pirates if exactly one
			// signal is held, and no encounter otherwise.
			if (GameManager.gameData.islandsData.Count > 2 && signal.encounterClassName == "InformerEncounter")
			{
				if (GameManager.gameData.playerData.zeppelinSignals.Count == 1)
				{
					return "PiratesEncounter";
				}
				else
				{
					return "";
				}
			}

			return signal.encounterClassName;
		}
		return "";
	}

	public void enteredZeppelin()
	{
		//shows new lighthouse location at this point
		if (GameManager.gameData.storyAdvance == 2)
		{
			setStoryPoint(3);
		}
		//finished hack shows up first crystal on computer's screen
		else if (GameManager.gameData.storyAdvance == 7)
		{
			setStoryPoint(8);
		}
	}

	public void landedOnIsland()
	{
		// Point 3 moves on only when exactly two islands exist, and point 6 only on a lighthouse
		// island.
		if (GameManager.gameData.storyAdvance == 3
			&& GameManager.gameData.islandsData.Count == 2)
		{
			setStoryPoint(4);
		}
		else if (GameManager.gameData.storyAdvance == 6
			&& GameSimulator.getInstance().isLighouseIslandId(GameManager.gameData.currentIslandId))
		{
			setStoryPoint(7);
		}

		enteredLandCockpit();
	}
	
	public string getGameOverText()
	{
		Computer pc = Computer.getInstance();
		// The @ in the opening line is replaced by workerId minus one.
		string messageEntry = pc.translateString(-1, readText("gameoverReport.msgStart", -1)).Replace("@", "" + (GameManager.gameData.workerId - 1)) + "\n";
		// Death causes map to entries of gameoverReport.deaths: hull 0, battery 1 (or 4 when the
		// engine never ran), fuel 2, fuel and battery 3, suicide 5. Any other cause adds no line.
		if (GameManager.gameData.lastDeath == "hull")
		{
			messageEntry += pc.translateString(-1, readText("gameoverReport.deaths", 0));
		}
		else if (GameManager.gameData.lastDeath == "battery")
		{
			if (!GameManager.gameData.wasEngineEverTurnedOn)
			{
				messageEntry += pc.translateString(-1, readText("gameoverReport.deaths", 4));
			}
			else
			{
				messageEntry += pc.translateString(-1, readText("gameoverReport.deaths", 1));
			}
		}
		else if (GameManager.gameData.lastDeath == "fuel")
		{
			messageEntry += pc.translateString(-1, readText("gameoverReport.deaths", 2));
		}
		else if (GameManager.gameData.lastDeath == "fuelAndBattery")
		{
			messageEntry += pc.translateString(-1, readText("gameoverReport.deaths", 3));
		}
		else if (GameManager.gameData.lastDeath == "suicide")
		{
			messageEntry += pc.translateString(-1, readText("gameoverReport.deaths", 5));
		}
		// Runs that kept the towing service get the middle and end lines; a picked run that ended
		// on island 0 gets only the end line.
		messageEntry += "\n";

		//only add towing message when player started by the zeppelin, otherwise his body disappeared
		if (GameManager.gameData.previousPlayerData.lastVisitedIslandId != 0
			&& Resource.findResourceByName("towing service", GameManager.gameData.previousPlayerData.resources) != -1)
		{
			messageEntry += pc.translateString(-1, readText("gameoverReport.msgMid", -1)) + "\n";
			messageEntry += pc.translateString(-1, readText("gameoverReport.msgEnd", -1));
		}
		else if (GameManager.gameData.previousDataPicked
			&& GameManager.gameData.previousPlayerData.lastVisitedIslandId == 0)
		{
			messageEntry += pc.translateString(-1, readText("gameoverReport.msgEnd", -1));
		}
		return messageEntry;
	}

	public List<string> getStartMenuText()
	{
		Computer pc = Computer.getInstance();
		List<string> messages = new List<string>();
		bool addDefaultText = true;
		// A finished game forces the bulletin on, and the code below shows message 6.
		if (GameManager.gameData.wasGameEnded)
		{
			GameManager.gameData.showBulletin = 6;
		}

		if (GameManager.gameData.showBulletin != -1)
		{
			int it = GameManager.gameData.bulletinMessageIt;
			// The last bulletin message is held back unless the game was ended, which raises the
			// limit and uses index 6. For example, with 7 messages, normal runs show indexes 0 to
			// 5 and an ended game shows 6.
			int numMessages = getTextChildCount("bulletin.messages") - 1;
			if (GameManager.gameData.wasGameEnded)
			{
				numMessages++;
				it = 6;
			}
			if (it < numMessages)
			{
				messages.Add(pc.translateString(-1, readText("bulletin.header", -1)));
				messages.Add("-----------------------------");
				messages.Add(pc.translateString(-1, readText("bulletin.messages", it)));
				messages.Add("-----------------------------");
				addDefaultText = false;
			}
			// The iterator advances on every bulletin visit, even past the last message; after
			// that the default text shows.
			GameManager.gameData.bulletinMessageIt++;
		}
		if (addDefaultText)
		{
			messages.Add(pc.translateString(-1, "Exterior conditions:"));
			messages.Add(pc.translateString(-1, "air quality: toxic"));
			messages.Add(pc.translateString(-1, "radiation: high"));
			// Pressure is 20000 to 20998, printed with a group separator, for example 20,512.
			messages.Add(pc.translateString(-1, "pressure:") + " " + Random.Range(20000, 20999).ToString("00,000") + " Atm");
			messages.Add("@" + pc.translateString(-1, "life support outside Nauticrawl: not sustainable"));
		}

		return messages;
	}
}
