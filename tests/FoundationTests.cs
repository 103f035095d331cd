/*
 * Tests the save serializer, Signal path wiring and ProcMap island generation on their own,
 * without a Play session. The tests change the current directory, GameObject.sceneObjects and
 * Resources, all of which are shared. The assembly attribute turns off parallel test runs.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The save format, the signal wiring and the island generator that the jobs rest on.
public class FoundationTests
{
	[Fact]
	public void SaveRoundTripAndBinderRefusesForeignTypes()
	{
		// The save goes into a fresh temporary folder that is made the current directory, so the
		// bare save file name resolves there. With no file present yet, load returns data whose
		// helperCheck is -1.
		string dir = Directory.CreateTempSubdirectory().FullName;
		Directory.SetCurrentDirectory(dir);
		Assert.Equal(-1, GameDataSerializer.load().helperCheck);

		GameData data = new GameData();
		data.storyAdvance = 3;
		data.playerPos = new Vector3(1, 2, 3);
		IslandData island = new IslandData();
		island.procMapData = new ProcMapData();
		island.procMapData.roadSpawnPoints.Add(new Vector3(4, 5, 0));
		data.islandsData.Add(island);
		GameDataSerializer.save(data);
		GameData loaded = GameDataSerializer.load();
		Assert.Equal(3, loaded.storyAdvance);
		Assert.Equal(new Vector3(1, 2, 3), (Vector3)loaded.playerPos);
		// Spawn points come back as Vector3Data, so the expected point is wrapped in one for the
		// comparison.
		Assert.Contains(new Vector3Data(new Vector3(4, 5, 0)), loaded.islandsData[0].procMapData.roadSpawnPoints);

		// A save holding a type from outside the game is refused whole: a fresh GameData comes back.
		using (Stream stream = File.Create("nauticrawlGameData"))
			new BinaryFormatter().Serialize(stream, new Dictionary<string, int> { { "storyAdvance", 3 } });
		// The load that fails on the foreign dictionary yields storyAdvance 0.
		Assert.Equal(0, GameDataSerializer.load().storyAdvance);
		// BindToType maps assembly and type names to a type. A framework type such as Uri throws
		// SerializationException, while a list of the game's MapObjData resolves to that list
		// type.
		SerializationBinder binder = new SaveDataBinder();
		Assert.Throws<SerializationException>(() => binder.BindToType(typeof(Uri).Assembly.FullName, typeof(Uri).FullName));
		Assert.Equal(typeof(List<MapObjData>), binder.BindToType(typeof(List<MapObjData>).Assembly.FullName, typeof(List<MapObjData>).FullName));
	}

	/// <summary>
	/// A minimal component that owns one Signal, so the test can emit on a known object path.
	/// </summary>
	public class Emitter : MonoBehaviour
	{
		Signal signal = new Signal();
		public Signal getSignal() { return signal; }
	}

	[Fact]
	public void SignalConnectsByPathAndEmitsOnlyItsSlot()
	{
		// Clearing the scene objects first means only this test's emitter carries the name used in
		// the path.
		GameObject.sceneObjects.Clear();
		Emitter emitter = new GameObject("emitterObj").AddComponent<Emitter>();
		int calls = 0;
		// The path names the object, the component type and the slot. Only the emit with the
		// matching slot name calls the handler, so 'otherSlot' leaves calls at 1.
		new Signal().connect("emitterObj.Emitter.isBooted", () => calls++);
		emitter.getSignal().emit("isBooted");
		emitter.getSignal().emit("otherSlot");
		Assert.Equal(1, calls);
	}

	[Fact]
	public void ProcMapGeneratesAnIslandWithWallsSpawnPointsAndAGate()
	{
		GameObject.sceneObjects.Clear();
		Resources.clear();
		GameObject walls = new GameObject("mapWalls");
		GameObject wallPrefab = new GameObject("mapWallPrefab");
		wallPrefab.AddComponent<BoxCollider>();
		// The wall prefab is registered under 'mapWallPrefab' with a BoxCollider. mapWalls is
		// created beforehand as the parent whose children are counted below.
		Resources.addPrefab("mapWallPrefab", wallPrefab);

		ProcMap map = null;
		// Up to 20 failed attempts are tolerated. On the 21st failure, attempt is 20 and the
		// assertion inside the catch fails.
		for (int attempt = 0; map == null || !map.isDoneGenerating(); attempt++)
		{
			// A failed gate placement throws; the island is then started over, as GameSimulator does.
			map = new ProcMap();
			map.numGates = 1;
			// Calls stepGen repeatedly until the map reports that generation is done.
			try { while (!map.isDoneGenerating()) map.stepGen(); }
			catch (System.Exception) { Assert.True(attempt < 20); map = null; }
		}
		ProcMapData data = map.getData();
		Assert.NotEmpty(data.boundaryPoints);
		Assert.NotEmpty(data.buildingCells);
		Assert.True(map.getNumWallSpawnPoints() > 0);
		Assert.NotEmpty(data.gatedSpawnPoints);
		Assert.NotNull(map.getGateEntranceWall(0, map.getGateSpawnPoint(0)));
		Assert.True(GameObject.sceneObjects.Count(o => o.transform.parent == walls.transform) > data.boundaryPoints.Count);
		Vector3 start = map.findStartSpawnPoint();
		// The start spawn point lies within boundsSize of the origin.
		Assert.True(start.magnitude < data.boundsSize);
	}
}
