using System.Reflection;
using UnityEngine;
using Xunit;

// Sky: zeppelin (jobs J31-J35).
public class ZeppelinJobTests
{
	[Fact]
	public void MountTheCrystalAndTakeOff()
	{
		Play play = new Play();
		play.newRun();
		// The save's storage holds a crystal, as taken from a crystal tower.
		GameManager.gameData.playerData.resources.Add(ResourcesCatalogue.newCrystalResource());
		play.powerOn();
		play.boot();
		play.waitFor(() => play.monitor(Computer.landMenuBuffer).Contains("storage"));
		choose(play, Computer.landMenuBuffer, "storage", "crystal", "use");
		play.waitFor(() => play.monitor(Computer.landMenuBuffer).Contains("main menu"));
		play.run("click zeppelinSwitch2");
		play.see(Computer.mainBuffer, "wrong zeppelin activation sequence");
		play.run("click zeppelinSwitch1");
		play.see(Computer.mainBuffer, "crystal reaching temperature");
		play.run("wait 350\nclick zeppelinSwitch1");
		play.see(Computer.mainBuffer, "zeppelin module deployed");
		play.run("wait 400\nclick zeppelinSwitch2");
		play.see(Computer.mainBuffer, "reaching sail altitude");
		play.waitFor(() => play.monitor(Computer.landMenuBuffer).Contains("sail altitude:100%"));
		play.run("wait 50\nclick zeppelinSwitch3");
		play.see(Computer.mainBuffer, "switching to zeppelin sky sail");
		play.waitFor(() => GameManager.gameData.zeppelinMode);
		play.see(Computer.zeppMenuBuffer, "zeppelin menu");
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void FlyTheZeppelinShieldThrustAltitudeAnchor()
	{
		// The save holds a flight whose course was set (with the map) at the first island.
		Play play = savedFlight(data =>
		{
			data.playerData.resources.Add(ResourcesCatalogue.newMapResource());
			data.zeppelinData.islandCourseSet = StoryScript.getInstance().readText("islandNames", 1);
			data.zeppelinData.zeppelinPos = data.islandsCoord[0];
		});
		Vector3 start = GameManager.gameData.zeppelinData.zeppelinPos;
		play.run("drag zeppShieldLeverObj 100 0");
		play.see(Computer.mainBuffer, "radiation shield: 100%");
		play.see(Computer.mainBuffer, "no solar radiation");
		play.run("drag anchorLeverZeppObj 0 60");
		play.see(Computer.mainBuffer, "anchor retrieved");
		Assert.DoesNotContain("anchorLeverZeppObj", play.lit());
		// Shield and thrust share the crystal's power; thrust moves the ship and sinks it.
		play.run("drag zeppEngineLeverObj 100 0\nwait 300");
		play.see(Computer.mainBuffer, "thrust: 50%");
		Assert.NotEqual(start, (Vector3)GameManager.gameData.zeppelinData.zeppelinPos);
		play.see(Computer.mainBuffer, "altitude: 9");
		play.run("drag zeppAltitudeLeverObj 100 0\nwait 300");
		play.see(Computer.mainBuffer, "altitude: 100ft");
		play.run("drag anchorLeverZeppObj 0 -60");
		play.see(Computer.mainBuffer, "anchor deployed");
		Assert.Contains("anchorLeverZeppObj", play.lit());
		play.run("drag zeppEngineLeverObj 100 0");
		play.see(Computer.mainBuffer, "thrusters locked while anchored");

		// Once the zeppelin has landed twice the wind blows. The anchor raised late in a wind spell
		// still lets the wind change after the calm stretch.
		ZeppelinShip zeppelin = ZeppelinShip.getInstance();
		GameManager.gameData.numZeppelinSessions = 2;
		FieldInfo tick = typeof(ZeppelinShip).GetField("windChangeTick", BindingFlags.NonPublic | BindingFlags.Instance);
		FieldInfo check = typeof(ZeppelinShip).GetField("windTickCheck", BindingFlags.NonPublic | BindingFlags.Instance);
		play.waitFor(() => zeppelin.getWindSpeed() > 0 && (int)tick.GetValue(zeppelin) >= 400 && (int)check.GetValue(zeppelin) > (int)tick.GetValue(zeppelin) + 50, 10000);
		float windDir = zeppelin.getWindDir();
		play.run("drag anchorLeverZeppObj 0 60");
		Assert.False(zeppelin.isAnchorDeployed());
		play.waitFor(() => zeppelin.getWindDir() != windDir, 1000);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void FlyToAnotherIslandAndLand()
	{
		// The save holds a flight anchored at the first island, with the map.
		Play play = savedFlight(data => data.playerData.resources.Add(ResourcesCatalogue.newMapResource()));
		string island = StoryScript.getInstance().readText("islandNames", 1);
		choose(play, Computer.zeppMenuBuffer, "map coordinates", island, "ok");
		play.see(Computer.mainBuffer, "island course set");
		// Thrust balanced by altitude thrust, so the ship neither sinks nor strains the crystal.
		play.run("drag anchorLeverZeppObj 0 60\ndrag zeppEngineLeverObj 90 0\ndrag zeppAltitudeLeverObj 45 0");
		play.see(Computer.mainBuffer, "time to target:");
		play.waitFor(() => play.monitor(Computer.mainBuffer).Contains("time to target: 00m:00s"), 5000);
		play.run("drag zeppEngineLeverObj -100 0\ndrag anchorLeverZeppObj 0 -60");
		play.see(Computer.mainBuffer, "anchor deployed");
		choose(play, Computer.zeppMenuBuffer, "start landing", "ok");
		play.waitFor(() => !GameManager.gameData.zeppelinMode);
		play.see(Computer.mainBuffer, "landing site name: " + island);
		Assert.Equal(1, GameManager.gameData.currentIslandId);
		// The computer was switched off and on by the landing: it boots again on the new island.
		play.enterStartupCode();
		play.see(Computer.landMenuBuffer, "main menu");
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void BroadcastASignalMeetTheMerchantTradeAndTalk()
	{
		// The save holds a flight anchored at the first island, with 20 Lbs of salt.
		Play play = savedFlight(data => data.playerData.salt = 20);
		for (int i = 1; i <= 5; i++)
			play.run("click zeppMatrixButtonPrefab#" + i);
		play.see(Computer.zeppMenuBuffer, "0.1.2.3.4");
		choose(play, Computer.zeppMenuBuffer, "ok");
		play.see(Computer.mainBuffer, "unknown signal emitted");
		play.see(Computer.mainBuffer, "unknown entity entered radar space");
		// The merchant comes near, shows who it is and hooks up.
		play.waitFor(() => play.monitor(Computer.mainBuffer).Contains("nauticlass: merchant"), 20000);
		play.waitFor(() => play.monitor(Computer.zeppMenuBuffer).Contains("communication"), 1000);
		play.see(Computer.mainBuffer, "Name: Spare Parts Oasis");
		// Trade: fuel for 3 Lbs of salt.
		choose(play, Computer.zeppMenuBuffer, "buy", "fuel refill", "buy");
		play.waitFor(() => play.monitor(Computer.zeppMenuBuffer).Contains("stored salt:17Lbs"), 1000);
		Assert.Contains(GameManager.gameData.playerData.resources, r => r.name == "fuel refill");
		// Talk: asked about the lighthouse, the merchant uploads its map, given on leaving.
		choose(play, Computer.zeppMenuBuffer, "back", "ask", "the lighthouse");
		play.see(Computer.mainBuffer, "I upload it to you.");
		play.see(Computer.zeppMenuBuffer, "enquiries");
		choose(play, Computer.zeppMenuBuffer, "back", "leave");
		play.see(Computer.zeppMenuBuffer, "zeppelin menu");
		play.see(Computer.mainBuffer, "added map coordinates");
		Assert.Contains(GameManager.gameData.playerData.resources, r => r.name == "map");
		Assert.Contains(GameManager.gameData.playerData.fieldNotes, n => n.header == "the lighthouse" && n.filled);
		Assert.Equal("0.1.2.3.4", GameManager.gameData.playerData.zeppelinSignals[0].codeStr);
		// "signals" lists it; selecting it lights its pattern (dimly) on the button matrix.
		choose(play, Computer.zeppMenuBuffer, "signals", "Spare Parts Oasis");
		play.see(Computer.zeppMenuBuffer, "0.1.2.3.4");
		List<ButtonComp> matrix = ZeppelinShip.getInstance().getMatrixButtons();
		Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Enumerable.Range(0, matrix.Count).Where(i =>
			matrix[i].button.GetComponent<Renderer>().material.GetColor("_EmissionColor") == matrix[i].emissionColorOn * 0.4f));
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void HyperchargeTheCrystalWithSaltAndRevealTheLighthouse()
	{
		// The save holds a flight, a crystal charged to 94.5% in earlier flights, 100 Lbs of salt
		// and the lighthouse record (from the merchant's map).
		Play play = savedFlight(data =>
		{
			data.hyperdriveCharge = 94.5f;
			data.playerData.salt = 100;
			data.playerData.records.Add(Ship.getInstance().makeRecord(ResourcesCatalogue.recordLighthouse));
		});
		play.run("drag migrationLeverObj 0 -60");
		play.see(Computer.mainBuffer, "Hypercharge crystal");
		play.see(Computer.mainBuffer, "salt available: 100 Lbs");
		// Held down, the charger spends a pound of salt a tick for 0.1%; from 95% it tops up.
		play.run("drag hyperdriveChargerLever 0 -60");
		play.see(Computer.mainBuffer, "current hypercharge: 100%");
		play.see(Computer.mainBuffer, "migration protocol unlocked");
		Assert.InRange(GameManager.gameData.playerData.salt, 90, 99);
		Assert.True(FinalRoom.getInstance().shouldFinalPanelBeOpen());
		// The full charge shows the lighthouse island on the sky map at the next flight.
		play.run("key escape");
		choose(play, Computer.landMenuBuffer, "save and return to menu", "load previous game");
		play.enterStartupCode();
		play.see(Computer.mainBuffer, "lighthouse coordinates added");
		Assert.Equal(6, GameManager.gameData.islandsCoord.Count);
		Assert.Equal("", play.errors.ToString());
	}

	// A saved flight: "load previous game" starts in the air with the computer off, and the
	// startup code is entered with the menu buttons.
	static Play savedFlight(System.Action<GameData> save)
	{
		Play play = new Play();
		play.run("wait 200");
		GameManager.gameData.zeppelinMode = true;
		GameManager.gameData.islandsCoord = islands;
		save(GameManager.gameData);
		play.newRun();
		play.enterStartupCode();
		play.waitFor(() => play.monitor(Computer.zeppMenuBuffer).Contains("zeppelin menu"));
		return play;
	}

	// The save's sky map: five islands, a unit apart as the map generator places them.
	static List<Vector3Data> islands => new List<Vector3Data> {
		new Vector3(-0.5f, -1, -90), new Vector3(0.5f, -1, -90), new Vector3(-0.5f, 0.2f, -90),
		new Vector3(0.5f, 0.2f, -90), new Vector3(0, 1.2f, -90) };

	// Walks a menu down to each entry in turn (read off the monitor) and selects it.
	static void choose(Play play, int buffer, params string[] labels)
	{
		foreach (string label in labels)
		{
			for (int i = 0; !play.monitor(buffer).Contains(">" + label); i++)
			{
				Assert.True(i < 20, label + " not in menu:\n" + play.monitor(buffer));
				play.run("click nextMenuButtonObj");
			}
			play.run("click selectMenuButtonObj\nwait 5");
		}
	}
}
