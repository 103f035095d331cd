using System.Reflection;
using UnityEngine;
using Xunit;

// GameSimulator: world turns, island generation restart, the sky map (issues 5, 2).
public class SimulatorTests
{
	// A saved flight launched from the start menu: the zeppelin cockpit is entered from the save.
	internal static Play flight(System.Action<GameData> save)
	{
		Play play = new Play();
		play.run("wait 200");
		GameManager.gameData.zeppelinMode = true;
		save(GameManager.gameData);
		play.newRun();
		return play;
	}

	static int turnsLeft()
	{
		return (int)typeof(GameSimulator).GetField("turnCounter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameSimulator.getInstance());
	}

	[Fact]
	public void WorldTurnEndsWhenEveryObjectHasTakenItsTurnAndPlayerTurnOverReachesThem()
	{
		Play play = new Play();
		play.newRun();
		play.powerOn();
		play.boot();
		GameSimulator sim = GameSimulator.getInstance();
		List<MapObject> turning = sim.getMapObjs().FindAll(m => m.turnsEnabled());
		LandSquidMapObj squid = (LandSquidMapObj)turning.Find(m => m is LandSquidMapObj);
		// Turns as Engine starts them after a move: every object with turns takes one, and the world
		// turn ends once each has told the simulator. A squid beside the pawn, in the radar's sight,
		// sees it at the end of its turn (unless it has walked out of sight: then again, another side).
		Vector3[] sides = { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up };
		for (int i = 0; !squid.isTrackingPlayer(); i++)
		{
			Assert.True(i < 8, "the squid never saw the pawn");
			squid.transform.position = sim.getPawnPos() + sides[i % 4] * 1.5f;
			play.run("wait 5");
			if (!squid.isVisibleInRadar())
				continue;
			sim.startMapObjsTurn();
			Assert.Equal(turning.Count, turnsLeft());
			play.run("wait 1");
			Assert.All(turning, m => Assert.True(m.isTurnInProgress()));
			play.run("wait 100");
			Assert.Equal(0, turnsLeft());
			Assert.All(turning, m => Assert.False(m.isTurnInProgress()));
		}
		// The player's turn over makes the tracking squid attack.
		Assert.Contains("aggressive activity", play.monitor(Computer.mainBuffer));
		sim.playerTurnOver();
		Assert.Equal(MapObject.stateAttacking, squid.getState());

		// A turret that locks on beside the pawn attacks in its next turn; its shot ends that turn
		// there, with nothing more of it to run. The pawn is put by one that sees it past its wall.
		Transform pawn = GameObject.Find("mapPlayerPawn").transform;
		TurretMapObj turret = (TurretMapObj)turning.First(m => m is TurretMapObj && SensorAndNethookJobTests.walkTo(m) == pawn
			&& Physics.Raycast(new Ray(m.transform.position + Vector3.forward, Vector3.Scale(pawn.position - m.transform.position, new Vector3(1, 1, 0))), out RaycastHit hit, 5f, 7 << 9)
			&& hit.collider.transform == pawn);
		for (int i = 0; turret.getState() != MapObject.stateAttacking; i++)
		{
			Assert.True(i < 6, "the turret never locked on");
			sim.startMapObjsTurn();
			play.run("wait 101");
			sim.playerTurnOver();
		}
		float hull = LandShip.getInstance().getHullIntegrity();
		sim.startMapObjsTurn();
		play.waitFor(() => turret.getState() != MapObject.stateAttacking, 100);
		Assert.True(LandShip.getInstance().getHullIntegrity() < hull);
		Assert.False(turret.isTurnInProgress());

		// Sentinels summoned while a world turn runs take no part in it until the next one starts.
		sim.startMapObjsTurn();
		int left = turnsLeft();
		MapObject sentinel = sim.spawnMapObject("sentinelMapObj", "sentinel-0", sim.getPawnPos() + Vector3.right * 3f);
		play.run("wait 1");
		Assert.Equal(left, turnsLeft());
		Assert.False(sentinel.isTurnInProgress());
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void FailedGatePlacementStartsTheIslandOverAndItStillFinishes()
	{
		Play play = new Play();
		play.newRun();
		GameSimulator sim = GameSimulator.getInstance();
		sim.resetIsland();
		// The gate step reached on a map with no cells: addGate throws.
		ProcMap broken = sim.getProcMap();
		broken.genSteps = 2;
		IslandGenTask task = new IslandGenTask();
		task.gameSim = sim;
		task.islandSize = 1f;
		task.numGates = 1;
		GameManager.getInstance().addTask(task);
		play.waitFor(() => task.isDone, 100);
		ProcMap map = sim.getProcMap();
		Assert.NotSame(broken, map);
		Assert.True(map.isDoneGenerating());
		Assert.Equal(1, map.numGates);
		Assert.NotEmpty(map.getData().gatedSpawnPoints);
		Assert.NotNull(map.getGateEntranceWall(0, map.getGateSpawnPoint(0)));
		Assert.Same(map.getData(), GameManager.gameData.islandsData.Find(d => d.islandId == 0).procMapData);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void SkyMapPlacesTheIslandsAndAppendsTheLighthouseIsland()
	{
		// The lighthouse record and a full hyper-charge reveal the lighthouse island on entering the zeppelin.
		Play play = flight(d =>
		{
			d.hyperdriveCharge = 100f;
			d.playerData.records.Add(Ship.getInstance().makeRecord(ResourcesCatalogue.recordLighthouse));
		});
		play.waitFor(() => play.monitor(Computer.mainBuffer).Contains("lighthouse coordinates added"), 400);
		GameSimulator sim = GameSimulator.getInstance();
		SkyProcMap sky = sim.getSkyMap();
		int lighthouse = sky.getMaxIslands();
		Assert.Equal(lighthouse + 1, sky.getNumIslandCoords());
		List<Vector3> coords = sky.getIslandsCoord();
		Assert.Equal(coords, GameManager.gameData.islandsCoord.ConvertAll(v => (Vector3)v));
		Assert.All(coords, c => Assert.True(Mathf.Abs(c.x) <= sky.getWidthBound() && Mathf.Abs(c.y) <= sky.getHeightBound() && c.z == sky.getZDepth()));
		Assert.True(sim.isLighouseIslandId(lighthouse));
		Assert.False(sim.isLighouseIslandId(lighthouse - 1));
		Assert.Equal(new[] { "Ashen Shelf", "Salt Reach", "Cinder Flats", "Gray Hollow", "Rust Plain", "Lighthouse Dock" }, sky.getIslandsName());

		// Reloaded, the same islands come back from the save, the lighthouse still last.
		GameDataSerializer.save(GameManager.gameData);
		GameManager.gameData = GameDataSerializer.load();
		SkyProcMap reloaded = sim.getSkyMap();
		Assert.NotSame(sky, reloaded);
		Assert.Equal(coords, reloaded.getIslandsCoord());
		Assert.True(reloaded.lighthouseIslandDiscovered());
		Assert.Equal("Lighthouse Dock", reloaded.getIslandName(lighthouse));
		Assert.Equal("", play.errors.ToString());
	}
}
