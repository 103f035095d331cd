using UnityEngine;
using Xunit;

// Inventory, records, radio, weapon and instruments (jobs J26-J30, J40).
public class InventoryJobTests
{
	// Moves the menu selection (">") to the entry with this label with the menu buttons, then selects it.
	static void choose(Play play, string label)
	{
		for (int i = 0; i < 40; i++)
		{
			string[] lines = play.monitor(Computer.landMenuBuffer).Split('\n');
			int at = Array.FindIndex(lines, l => l.TrimStart().StartsWith(">"));
			int want = Array.FindIndex(lines, l => l.Trim().Length > 1 && l.Trim().Substring(1) == label);
			Assert.True(want >= 0, "no entry " + label + " in:\n" + string.Join("\n", lines));
			if (at == want)
			{
				play.run("click selectMenuButtonObj\nwait 5");
				return;
			}
			play.run(at < want ? "click nextMenuButtonObj" : "click prevMenuButtonObj");
		}
		Assert.Fail("could not select " + label);
	}

	static string menu(Play play) { return play.monitor(Computer.landMenuBuffer); }

	// A monitor's text with wrapped lines joined.
	static string text(Play play, int bufferId) { return System.Text.RegularExpressions.Regex.Replace(play.monitor(bufferId), @"\s+", " "); }

	static Play booted()
	{
		Play play = new Play();
		play.newRun();
		play.powerOn();
		play.boot();
		play.waitFor(() => play.monitor(Computer.mainBuffer).Contains("boot complete"));
		return play;
	}

	[Fact]
	public void StorageMountUnmountAndDiscard()
	{
		Play play = booted();
		LandShip land = LandShip.getInstance();
		// Loot as an access point hands it over (SystemMenu.gettingResourceDone -> LandShip.addResource).
		land.addResource(ResourcesCatalogue.newCloakBoostResource());
		land.addResource(ResourcesCatalogue.newScrapMetalResource());
		Assert.True(GameManager.gameData.shipData.hasNewResource);
		choose(play, "storage");
		Assert.Contains("w:20Lbs max:900Lbs", menu(play));
		Assert.False(GameManager.gameData.shipData.hasNewResource);

		choose(play, "cloak boost");
		Assert.Contains("reduce battery consumption", text(play, Computer.landMenuBuffer));
		choose(play, "mount");
		play.waitFor(() => menu(play).Contains("mounted Components:"));
		Assert.Contains("•cloak boost", menu(play).Substring(menu(play).IndexOf("mounted Components:")));
		Assert.True(land.isStealthBoosted());

		choose(play, "cloak boost");
		choose(play, "unmount");
		play.waitFor(() => menu(play).Contains("mounted Components:"));
		Assert.DoesNotContain("cloak boost", menu(play));
		Assert.False(land.isStealthBoosted());

		choose(play, "storage");
		choose(play, "scrap metal");
		choose(play, "discard");
		Assert.Contains("confirm discard?", menu(play));
		choose(play, "discard");
		Assert.Contains("w:10Lbs", menu(play));
		Assert.Equal(new[] { "cloak boost" }, GameManager.gameData.playerData.resources.ConvertAll(r => r.name));
		Assert.Equal("", play.errors.ToString());
	}

	static void use(Play play, string item)
	{
		choose(play, "storage");
		choose(play, item);
		choose(play, "use");
	}

	[Fact]
	public void UseDecrypterEncryptedItemRepairKitBatteryAndFuel()
	{
		Play play = booted();
		LandShip land = LandShip.getInstance();
		List<Resource> storage = GameManager.gameData.playerData.resources;
		// Loot as an access point hands it over (SystemMenu.gettingResourceDone -> LandShip.addResource).
		foreach (Resource r in new[] { ResourcesCatalogue.newDecryptResource(), ResourcesCatalogue.newEncryptedResource(),
			ResourcesCatalogue.newRepairKitResource(), ResourcesCatalogue.newBatteryResource(), ResourcesCatalogue.newFuelResource() })
			land.addResource(r);

		// Loot's random picks (wrecks', turrets') bring decrypters as well as encrypted items.
		List<string> picks = Enumerable.Range(0, 300).Select(i => ResourcesCatalogue.instanciateRandomResource().name).ToList();
		Assert.Contains("decrypter", picks);
		Assert.Contains("encrypted item", picks);

		// The decrypter opens the decrypt menu; both items give way to one of fuel, battery or repair kit.
		use(play, "decrypter");
		Assert.Contains("decrypt menu", menu(play));
		choose(play, "encrypted item");
		play.waitFor(() => menu(play).Contains("item decrypted:"));
		Assert.Equal(4, storage.Count);
		Assert.DoesNotContain(storage, r => r.name == "decrypter" || r.name == "encrypted item");
		choose(play, "back");

		// An encrypted item used directly decrypts itself but makes the computer faulty.
		land.addResource(ResourcesCatalogue.newEncryptedResource());
		use(play, "encrypted item");
		Assert.True(GameManager.gameData.shipData.computerPart.faulty);
		play.waitFor(() => menu(play).Contains("item decrypted:"));
		choose(play, "back");
		int kits = storage.FindAll(r => r.name == "repair kit").Count;
		use(play, "repair kit");
		Assert.Contains("repair menu", menu(play));
		choose(play, "computer faulty");
		play.waitFor(() => menu(play).Contains("main menu"));
		Assert.False(GameManager.gameData.shipData.computerPart.faulty);
		Assert.Equal(kits - 1, storage.FindAll(r => r.name == "repair kit").Count);

		// A full battery and a full tank refuse the refill.
		use(play, "battery");
		Assert.Contains("battery ions level is not critical.", text(play, Computer.landMenuBuffer));
		choose(play, "back");
		use(play, "fuel refill");
		Assert.Contains("is not low on fuel.", text(play, Computer.landMenuBuffer));
		choose(play, "back");

		// Low as a save holds them, both refills work and are used up.
		ShipData data = GameManager.gameData.shipData;
		data.batteryLevel = 20;
		data.fuelTank1 = data.fuelTank2 = 10;
		int items = storage.Count;
		use(play, "battery");
		play.waitFor(() => menu(play).Contains("battery recharged"));
		Assert.True(data.batteryLevel > 80); // 100, less a turn's use
		play.waitFor(() => menu(play).Contains("main menu"));
		use(play, "fuel refill");
		play.waitFor(() => menu(play).Contains("tank refilled"));
		Assert.Equal(110, data.fuelTank1 + data.fuelTank2);
		play.waitFor(() => menu(play).Contains("main menu"));
		Assert.Equal(items - 2, storage.Count);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void ReadRecordsFieldNotesAndKnots()
	{
		Play play = booted();
		Ship ship = Ship.getInstance();
		LandShip land = LandShip.getInstance();
		ShipData shipData = GameManager.gameData.shipData;
		// What a crystal tower's download and log hand over (doAutoDownload, consumedAccessPointLog), a knot as
		// the arsenal transfers it, and the field note that the cloak system check fills in.
		Record record = ship.makeRecord(ResourcesCatalogue.recordFirstCrystal);
		record.downloadedFrom = "crystalTower";
		ship.addRecord(record);
		land.extractFieldNoteData(StoryScript.getInstance().readText("CrystalTowerMapObj.logs", 0));
		land.addFieldNoteOptimizedCloak();
		WeaponCode knot = ResourcesCatalogue.newWeaponCode1();
		land.addWeaponCode(knot);
		play.run("wait 60");
		Assert.Single(shipData.unreadRecords);
		Assert.Equal(2, shipData.unreadFieldNotes.Count);

		choose(play, "records");
		choose(play, "First crystal");
		Assert.Contains("data acquired from: crystalTower Crystal towers hold the crystal that lifts the zeppelin. status:in progress", text(play, Computer.landMenuBuffer));
		Assert.Empty(shipData.unreadRecords);
		choose(play, "back");
		choose(play, "back");

		choose(play, "field-notes");
		choose(play, "skyways");
		Assert.Contains("data is still insufficient to resolve meaning.", text(play, Computer.landMenuBuffer));
		choose(play, "back");
		choose(play, "optimized cloak");
		Assert.Contains("The cloak works best with little energy.", text(play, Computer.landMenuBuffer));
		Assert.Equal(new List<string> { "optimized cloak" }, GameManager.gameData.fieldNotesAchievement);
		Assert.Empty(shipData.unreadFieldNotes);
		choose(play, "back");
		choose(play, "back");

		// The knot-matrix entry shows once a second knot is owned.
		choose(play, "knot-matrix");
		choose(play, "Single hitch");
		Assert.Contains("A short range shot. knot-matrix: " + knot.codeStr, text(play, Computer.landMenuBuffer));
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void RadioBroadcastArrivesAfterMovesAndIsReceived()
	{
		Play play = booted();
		play.startEngine();
		LandShip land = LandShip.getInstance();
		// On the first island, with the engine never on before, the broadcast comes after 3 or 4 moves.
		for (int i = 0; i < 5 && !land.isRadioEnabled(); i++)
			play.run("drag forwardLeverObj 0 -40\nwait 200");
		Assert.True(land.isRadioEnabled());
		Assert.Contains("Incoming radio broadcast awaiting.", text(play, Computer.landMenuBuffer));

		play.run("click intercomObj");
		play.waitFor(() => menu(play).Contains("security broadcast"));
		Assert.Contains("Squids react to motion . Keep still when they are near.", text(play, Computer.landMenuBuffer));
		Assert.False(land.isRadioEnabled());
		// The '@' in the message discovers its field note.
		play.run("wait 120");
		Assert.Contains(GameManager.gameData.playerData.fieldNotes, n => n.header == "react to motion" && n.filled);
		choose(play, "dismiss");
		Assert.Contains("main menu", menu(play));
		Assert.Equal(new List<int> { 3 }, GameManager.gameData.receivedRadioMessages);
		Assert.Equal("", play.errors.ToString());
	}

	// Drags a knot-matrix plug from the screen centre to a socket (4x4 grid, 30 pixels apart).
	static void plug(Play play, int plugId, int socket)
	{
		play.run("drag weaponPlug" + (plugId + 1) + " " + socket % 4 * 30 + " " + -(socket / 4) * 30);
	}

	[Fact]
	public void KnotMatrixConfiguredChargedAndFired()
	{
		Play play = booted();
		LandShip land = LandShip.getInstance();
		int[] matrix = GameManager.gameData.weaponMatrixCode;
		// The arsenal's knot and accumulator (ArsenalMapObj), the accumulator mounted from storage.
		land.addResource(ResourcesCatalogue.newWeaponAccumulatorResource());
		WeaponCode knot = ResourcesCatalogue.newWeaponCode1();
		land.addWeaponCode(knot);
		choose(play, "storage");
		choose(play, "knots accumulator");
		choose(play, "mount");
		play.waitFor(() => menu(play).Contains("mounted Components:"));
		play.run("click weaponButtonObj\nwait 100");
		Assert.True(land.isWeaponCoverOpen());

		// Plugs off the knot's sockets go to the free ones; the order does not count.
		List<int> missing = new List<int>(knot.code).FindAll(c => Array.IndexOf(matrix, c) < 0);
		for (int p = 0; p < 4; p++)
			if (Array.IndexOf(knot.code, matrix[p]) < 0)
			{
				plug(play, p, missing[0]);
				missing.RemoveAt(0);
			}
		Assert.Equal(knot.code.OrderBy(c => c), matrix.OrderBy(c => c));
		Assert.Contains("knot-matrix engaged", play.monitor(Computer.mainBuffer));

		// A squid one unit off, where no wall is in between, spawned as the turns tutorial spawns its intruder;
		// the charged knot targets it and the nethook button fires.
		GameSimulator sim = GameSimulator.getInstance();
		Vector3 pawn = sim.getPawnPos();
		Vector3 open = new[] { Vector3.up, Vector3.right, -Vector3.up, -Vector3.right }.First(d => !Physics.Raycast(new Ray(pawn, d), out RaycastHit hit, 1.5f, 1 << Scene.wallLayer));
		MapObject squid = sim.spawnMapObject("LandSquidMapObj", "intruder", pawn + open, true);
		play.run("click jammerSwitchObj");
		Assert.Contains("deploying knot:\nSingle hitch", play.monitor(Computer.mainBuffer));
		play.waitFor(() => land.getJammedMapObject() == squid, 600);
		play.run("click jammerButtonObj\nwait 60");
		Assert.Contains("intruder has been hit", play.monitor(Computer.mainBuffer));
		Assert.InRange(squid.getIntegrity(), 0, 65);
		Assert.Equal(0, land.getWeaponLevel());

		// A plug moved off the knot: an unknown configuration hurts the ship's own nethook.
		plug(play, 0, Enumerable.Range(4, 12).First(c => Array.IndexOf(matrix, c) < 0));
		play.run("click jammerButtonObj\nwait 10");
		Assert.Contains("unknown knot caused damage", play.monitor(Computer.mainBuffer));
		Assert.True(GameManager.gameData.shipData.jammerPart.integrity < 100);

		// More knots than the matrix can keep apart at every position still get a code to plug.
		for (int id = 8; id < 26; id++)
			land.addWeaponCode(new WeaponCode { id = id, type = WeaponCode.SimpleShootType });
		Assert.Equal(20, land.getWeaponCodes().Count);
		Assert.All(land.getWeaponCodes(), c => Assert.Equal(8, c.codeStr.Length));
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void CockpitInstrumentsAndEngineHumFollowTheShip()
	{
		Play play = new Play();
		play.newRun();
		// One cockpit decoration shows: the one the save keeps.
		Assert.Equal(new[] { GameManager.gameData.decoObjId }, Enumerable.Range(0, 3).Where(i => Host.findObject("decoration" + (i + 1)).activeSelf));
		LedComp batteryLed = GameObject.Find("mainLightObj").GetComponent<LedComp>();
		Material led = batteryLed.ledObject.GetComponent<Renderer>().materials[0];
		Assert.Equal(new Color(0, 0, 0), led.GetColor("_EmissionColor"));
		play.powerOn();
		play.run("wait 250");
		Assert.Equal(batteryLed.colorIsMoreThan, led.GetColor("_EmissionColor"));

		play.boot();
		play.startEngine();
		AudioSource hum = Ship.getInstance().getEngineSound();
		Assert.True(hum.isPlaying && hum.clip.name == "engineSound" && hum.volume > 0.5f);
		// The compass wheel turns with the pawn's heading.
		Transform pawn = GameObject.Find("mapPlayerPawn").transform;
		Transform wheel = GameObject.Find("compassObj").GetComponent<CompassComp>().compassWheel;
		play.run("drag directionLeverObj 40 0\nwait 300");
		Assert.NotEqual(0, pawn.localEulerAngles.z);
		Assert.InRange(Mathf.DeltaAngle(wheel.localEulerAngles.y, pawn.localEulerAngles.z), -0.2f, 0.2f);

		// Off, the hum fades out but keeps its source.
		play.run("click engineButtonObj");
		play.waitFor(() => hum.volume == 0, 300);
		Assert.True(hum.isPlaying);
		Assert.Equal("", play.errors.ToString());
	}
}
