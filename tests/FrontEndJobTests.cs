/*
 * Plays the start menu, the pause menu and a run session through Play. The tests press menu
 * buttons and keys, then read the main and menu monitors, the save file and Unity's Screen,
 * QualitySettings and AudioListener. Save and settings persistence is tested by writing or editing
 * files with GameDataSerializer and then relaunching: a new Host reads the same folder and shares
 * the old error log. choose counts item rows so it moves straight to the target entry, and asserts
 * the selection mark landed there before selecting it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using Xunit;

// Front end and session (jobs J1-J8): start menu, menu monitor, run start, save and load,
// clear save, credits and quit, settings, pause menu.
public class FrontEndJobTests
{
	// The same folder started again: a new scene reads the save and settings files.
	static void relaunch(Play play)
	{
		// A fresh Host replaces the scene, and it shares the errors writer, so the final
		// empty-errors check covers both launches.
		play.host = new Host();
		play.host.errors = play.errors;
		play.run("wait 200");
	}

	static string menu(Play play)
	{
		return play.monitor(Computer.landMenuBuffer);
	}

	// Moves the menu selection onto the item starting with label with the menu buttons, then selects it.
	static void choose(Play play, string label)
	{
		// Item rows start with '•' or '>', while headings start with spaces and are left out, so
		// indexes are positions among selectable items only.
		List<string> items = menu(play).Split('\n').Where(l => l.StartsWith("•") || l.StartsWith(">")).ToList();
		int from = items.FindIndex(l => l.StartsWith(">"));
		// Substring(1) drops the row's mark before the label is matched as a prefix.
		int to = items.FindIndex(l => l.Substring(1).StartsWith(label));
		Assert.True(to >= 0, label + " not in:\n" + menu(play));
		// Clicks one item at a time toward the target, next when it lies below and prev when
		// above. For example, going from index 0 to index 3 takes three next clicks.
		for (int i = from; i != to; i += Math.Sign(to - from))
			play.run(to > from ? "click nextMenuButtonObj" : "click prevMenuButtonObj");
		// The leading newline makes the label match only at the start of a row, just after its
		// '>'.
		Assert.Contains("\n>" + label, "\n" + menu(play));
		play.run("click selectMenuButtonObj\nwait 2");
	}

	[Fact]
	public void LaunchReachesTheStartMenuAndAFinishedGameLocksTheEntry()
	{
		Play play = new Play();
		play.run("wait 200");
		Computer computer = Computer.getInstance();
		Assert.True(computer.isBufferEnabled(Computer.mainBuffer) && computer.isBufferEnabled(Computer.landMenuBuffer));
		Assert.False(computer.isBufferEnabled(Computer.statsBuffer));
		// With no save in the folder, the menu offers a new launch as its first entry, and the
		// stats monitor stays off in the menu.
		Assert.StartsWith("  operations\n>launch new Nauticrawl\n•clear save file\n•credits\n•quit\n  config", menu(play));
		Assert.Contains("Exterior conditions", play.monitor(Computer.mainBuffer));

		// A save marked as ended, with compatibleVersion 1, locks the first entry after a
		// relaunch. Selecting it keeps menu mode and generates no island.
		GameData ended = GameDataSerializer.load();
		ended.compatibleVersion = 1;
		ended.wasGameEnded = true;
		GameDataSerializer.save(ended);
		relaunch(play);
		Assert.StartsWith("  operations\n>entry is locked", menu(play));
		play.run("click selectMenuButtonObj\nwait 50");
		Assert.True(GameManager.getInstance().isMenuMode());
		Assert.Empty(GameManager.gameData.islandsData);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void MenuButtonsAndMonitorNavigateSelectAndScroll()
	{
		Play play = new Play();
		// Prev on the first item leaves the selection there.
		play.run("wait 200\nclick prevMenuButtonObj");
		Assert.StartsWith("  operations\n>launch new", menu(play));
		play.run("click nextMenuButtonObj\nclick nextMenuButtonObj\nclick nextMenuButtonObj\nwait 30");
		Assert.Contains(">quit", menu(play));
		Assert.Contains("Ready to shut down all systems", play.monitor(Computer.mainBuffer));
		// Ten more next clicks run past the end, and the selection stays on the last entry,
		// language, which is marked with '^'.
		for (int i = 0; i < 10; i++)
			play.run("click nextMenuButtonObj");
		Assert.EndsWith(">language ^", menu(play).TrimEnd());
		// The pointer on a row of the menu monitor highlights it; a click there selects it.
		play.run("point monitorSecondaryObj 9");
		Assert.Contains("\n>volume\n", menu(play));
		play.run("click monitorSecondaryObj\npoint monitorSecondaryObj 1");
		Assert.StartsWith("  volume\n>back\n•+\n•-", menu(play));
		play.run("click monitorSecondaryObj");
		Assert.StartsWith("  operations\n>launch new", menu(play));

		// A page longer than the monitor: the storage of a booted cockpit holding 20 items.
		play.newRun();
		play.powerOn();
		play.boot();
		for (int i = 0; i < 20; i++)
		{
			Resource scrap = ResourcesCatalogue.newScrapMetalResource();
			scrap.name = "item" + i;
			scrap.description = "about item" + i;
			LandShip.getInstance().addResource(scrap);
		}
		play.run("wait 5");
		choose(play, "storage");
		string[] rows = menu(play).Split('\n');
		// The storage page fills exactly 20 rows, with item0 on row 4 and a '▼' on the last row.
		Assert.Equal(20, rows.Length);
		Assert.Equal("•item0", rows[4]);
		Assert.Contains("▼", rows[19]);
		// A click on its bottom row scrolls.
		play.run("point monitorSecondaryObj 19\nclick monitorSecondaryObj");
		// Once scrolled, the first row becomes the '▲' marker.
		Assert.StartsWith("            ▲", menu(play));
		Func<string> selected = () => menu(play).Split('\n').FirstOrDefault(l => l.StartsWith(">")) ?? "";
		Action scrollDown = () =>
		{
			// Clicks next at most 30 times, until the list is scrolled and one of item15 to item19
			// is selected.
			for (int i = 0; i < 30 && !(menu(play).Contains("▲") && Regex.IsMatch(selected(), "^>item1[5-9]$")); i++)
				play.run("click nextMenuButtonObj");
		};
		scrollDown();
		Assert.StartsWith("            ▲", menu(play));
		Assert.Matches("^>item1[5-9]$", selected());
		// 25 prev clicks reach back to the top: back is selected and the weight header shows
		// again.
		for (int i = 0; i < 25; i++)
			play.run("click prevMenuButtonObj");
		Assert.StartsWith("  w:200Lbs", menu(play));
		Assert.Equal(">back", selected());
		scrollDown();
		string item = selected().Substring(1);
		// Selecting an item opens its page, which shows its description.
		play.run("click selectMenuButtonObj\nwait 2");
		Assert.Contains("about " + item, menu(play));
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void NewRunGeneratesTheIslandPlacesThePawnAndShowsTheChapter()
	{
		Play play = new Play();
		play.newRun();
		GameData data = GameManager.gameData;
		GameSimulator sim = GameSimulator.getInstance();
		// A finished newRun clears startingNewRun and puts the player on island 0 with a worker id
		// from 500 to 799.
		Assert.False(data.startingNewRun);
		Assert.Equal(0, data.currentIslandId);
		Assert.InRange(data.workerId, 500, 799);
		Assert.True(sim.getProcMap().isDoneGenerating());
		Assert.NotNull(Assert.Single(data.islandsData).procMapData);

		List<MapObject> objs = sim.getMapObjs();
		Transform walls = GameObject.Find("mapWalls").transform;
		// Every map object is a child of mapWalls and is active. Besides the typed objects, more
		// than 20 children carry MapWall.
		Assert.All(objs, m => Assert.True(m.transform.parent == walls && m.gameObject.activeInHierarchy));
		foreach (string type in new[] { "GateMapObj", "WreckMapObj", "CrystalTowerMapObj", "LandSquidMapObj" })
			Assert.Contains(objs, m => m.mapObjName == type);
		Assert.Contains(objs, m => m.getDisplayName() == "launch chamber");
		Assert.True(Enumerable.Range(0, walls.childCount).Count(i => walls.GetChild(i).GetComponent<MapWall>() != null) > 20);
		// The pawn stands on a spawn point that the island has taken for it.
		Vector3 pawn = GameObject.Find("mapPlayerPawn").transform.position;
		Assert.NotEqual(0f, pawn.x);
		// The pawn's x and y each match a used spawn point to within 0.01.
		Assert.Contains(data.islandsData[0].procMapData.usedSpawnPoints, p => Mathf.Abs(p.x - pawn.x) < 0.01f && Mathf.Abs(p.y - pawn.y) < 0.01f);

		// The chapter card fades in, holds, and fades out.
		Text title = GameObject.Find("titleText").GetComponent<Text>();
		// The card's text appears within 10 ticks while still fully transparent. It reaches alpha
		// 1 within 100 ticks, is still at 1 after 150 more, then fades to 0 within 200.
		play.waitFor(() => title.text != "", 10);
		Assert.Equal(0f, title.color.a);
		play.waitFor(() => title.color.a == 1f, 100);
		Assert.StartsWith("Records of fugitive worker " + data.workerId + ":\n", title.text);
		Assert.True(title.text.Length > 40);
		// show prints the card as its own section while it is visible, and the section is gone
		// once the card has faded.
		Assert.Contains("=== chapter card ===\n" + title.text + "\n", play.run("show"));
		play.run("wait 150");
		Assert.Equal(1f, title.color.a);
		play.waitFor(() => title.color.a == 0f, 200);
		Assert.DoesNotContain("=== chapter card", play.run("show"));
		Assert.False(Computer.getInstance().isBufferEnabled(Computer.mainBuffer));
		Assert.Equal("", play.errors.ToString());
	}

	/// <summary>
	/// Describes each storable map object by type, display name and position to two decimals, so
	/// the objects from before and after a reload compare as lists of strings.
	/// </summary>
	static List<string> storedObjects()
	{
		return GameSimulator.getInstance().getMapObjs().Where(m => m.canBeStored())
			.Select(m => m.mapObjName + " " + m.getDisplayName() + " " + m.transform.position.x.ToString("F2") + "," + m.transform.position.y.ToString("F2")).ToList();
	}

	/// <summary>
	/// Finds the gate's entrance wall from the gate id and its position. The test opens the gate in
	/// the save, then expects this wall to be inactive after loading.
	/// </summary>
	static bool gateWallActive()
	{
		GateMapObj gate = (GateMapObj)GameSimulator.getInstance().findMapObject("GateMapObj");
		return GameSimulator.getInstance().getProcMap().getGateEntranceWall(gate.getGateId(), gate.transform.position).activeSelf;
	}

	[Fact]
	public void SaveAndReturnToMenuThenLoadRebuildsTheIslandWithItsOpenGate()
	{
		Play play = new Play();
		// The last worker's data was picked up: this run's worker wreck holds it, a signal with it.
		play.run("wait 200");
		ZeppelinSignal signal = new ZeppelinSignal();
		signal.encounterClassName = "InformerEncounter";
		// previousDataPicked and one Informer signal are set before newRun. The run's worker wreck
		// then carries that signal, in the save and again after loading.
		GameManager.gameData.previousDataPicked = true;
		GameManager.gameData.previousPlayerData.zeppelinSignals.Add(signal);
		play.newRun();
		play.run("wait 300");
		List<string> objects = storedObjects();
		Vector3 pawn = GameObject.Find("mapPlayerPawn").transform.position;
		Assert.True(gateWallActive());
		play.run("key escape");
		// The pause menu's save entry writes the file and returns to the menu, whose first entry
		// then becomes load previous game.
		choose(play, "save and return to menu");
		Assert.True(GameManager.getInstance().isMenuMode());
		Assert.StartsWith("  operations\n>load previous game", menu(play));

		// The save file holds the island as it was; its gate is opened there.
		GameData saved = GameDataSerializer.load();
		IslandData island = Assert.Single(saved.islandsData);
		// The saved objects keep the order and types of the live storable ones.
		Assert.Equal(objects.Select(o => o.Split(' ')[0]), island.mapObjsData.Select(d => d.mapObjName));
		Assert.Equal(pawn, (Vector3)saved.playerPos);
		Assert.Equal("InformerEncounter", Assert.Single(island.mapObjsData.Single(d => d.wreckIsPreviousPlayer).zeppelinSignals).encounterClassName);
		// The save is edited directly: the gate is opened and the first turret's integrity is set
		// to 0, then the file is written back.
		island.mapObjsData.Single(d => d.mapObjName == "GateMapObj").isOpen = true;
		// A turret destroyed before the save stays down once loaded.
		MapObjData turret = island.mapObjsData.First(d => d.mapObjName == "TurretMapObj");
		turret.integrity = 0f;
		GameDataSerializer.save(saved);

		relaunch(play);
		Assert.StartsWith("  operations\n>load previous game", menu(play));
		play.run("click selectMenuButtonObj");
		// Loading counts as done once menu mode has ended and mouse clicks are enabled again.
		play.waitFor(() => !GameManager.getInstance().isMenuMode() && GameManager.getInstance().isMouseClickEnabled());
		Assert.Equal(objects, storedObjects());
		Assert.Equal(pawn, GameObject.Find("mapPlayerPawn").transform.position);
		Assert.False(gateWallActive());
		WreckMapObj worker = (WreckMapObj)GameSimulator.getInstance().getMapObjs().Single(m => m is WreckMapObj && ((WreckMapObj)m).isPreviousPlayer);
		Assert.Equal("InformerEncounter", Assert.Single(worker.getData().zeppelinSignals).encounterClassName);
		// The turret is found by its saved display name and no longer takes turns.
		Assert.False(GameObject.Find(turret.displayName).GetComponent<MapObject>().turnsEnabled());
		Assert.Equal(saved.workerId, GameManager.gameData.workerId);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void ClearSaveFileAsksThenStartsOver()
	{
		Play play = new Play();
		GameData progress = new GameData();
		// A save with progress, startingNewRun false and 2 game overs, makes the menu start at
		// load previous game. The first next click lands on clear save file.
		progress.compatibleVersion = 1;
		progress.startingNewRun = false;
		progress.numGameOvers = 2;
		GameDataSerializer.save(progress);
		relaunch(play);
		play.run("click nextMenuButtonObj\nwait 20");
		Assert.Contains("Clearing your save file", play.monitor(Computer.mainBuffer));
		play.run("click selectMenuButtonObj\nwait 2");
		Assert.StartsWith("  Are you sure?\n>confirm\n•cancel", menu(play));
		// Cancel returns to the operations menu and leaves the file untouched, still at 2 game
		// overs.
		choose(play, "cancel");
		Assert.StartsWith("  operations\n>load previous game", menu(play));
		Assert.Equal(2, GameDataSerializer.load().numGameOvers);

		choose(play, "clear save file");
		// Confirm resets both the in-memory data and the file to a new-run state with 0 game
		// overs.
		choose(play, "confirm");
		Assert.StartsWith("  operations\n>launch new Nauticrawl", menu(play));
		Assert.Equal(0, GameManager.gameData.numGameOvers);
		GameData cleared = GameDataSerializer.load();
		Assert.True(cleared.startingNewRun);
		Assert.Equal(0, cleared.numGameOvers);
		play.run("click nextMenuButtonObj\nwait 20");
		Assert.Contains("Your save file is brand new.", play.monitor(Computer.mainBuffer));
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void CreditsShowTheVersionAndQuitEndsTheSession()
	{
		Play play = new Play();
		// Two next clicks reach credits, which print the game's version on a line of their own.
		play.run("wait 200\nclick nextMenuButtonObj\nclick nextMenuButtonObj\nwait 30");
		string credits = play.monitor(Computer.mainBuffer);
		Assert.StartsWith("credits\n", credits);
		Assert.Contains("\nV" + GameManager.version + "\n", credits);
		// The settings file is not yet written before quit and exists once quit has been selected.
		Assert.False(File.Exists("nauticrawlGameSettings"));
		play.run("click nextMenuButtonObj\nwait 20");
		Assert.Contains("Ready to shut down all systems", play.monitor(Computer.mainBuffer));
		Assert.False(play.host.isQuitRequested());
		play.run("click selectMenuButtonObj");
		Assert.True(play.host.isQuitRequested());
		Assert.True(File.Exists("nauticrawlGameSettings"));
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void SettingsChangeScreenQualityBrightnessVolumeLanguageAndComeBackOnLaunch()
	{
		Play play = new Play();
		play.run("wait 200");
		choose(play, "screen resolution");
		// The stored mode, full screen by default, applies at launch.
		Assert.StartsWith("  screen\n>back\n•switch to windowed\n  resolutions\n•1280X720 60Hz <<<\n•1920X1080 60Hz\n", menu(play) + "\n");
		choose(play, "switch to windowed");
		Assert.False(Screen.fullScreen);
		// With no resolution chosen, quit and a new launch bring the chosen mode back.
		choose(play, "back");
		// Quitting stores the windowed mode. The test then forces full screen and relaunches, and
		// windowed mode comes back.
		choose(play, "quit");
		Screen.fullScreen = true;
		relaunch(play);
		Assert.False(Screen.fullScreen);
		choose(play, "screen resolution");
		choose(play, "switch to full screen");
		Assert.True(Screen.fullScreen);
		Assert.Contains(">switch to windowed", menu(play));
		choose(play, "1920X1080");
		Assert.Equal(1920, Screen.width);
		Assert.Contains(">1920X1080 60Hz <<<", menu(play));
		choose(play, "back");
		choose(play, "quality");
		Assert.Contains("•High <<<", menu(play));
		choose(play, "Low");
		Assert.Contains(">Low <<<", menu(play));
		choose(play, "back");
		choose(play, "brightness");
		Assert.Contains("•low <<<", menu(play));
		choose(play, "strong");
		Assert.Contains(">strong <<<", menu(play));
		choose(play, "back");
		choose(play, "volume");
		// Volume shows as '@' followed by a bar of ')': 16 marks at the start and 14 after one '-'
		// press, with AudioListener.volume at 0.6.
		Assert.Contains("\n@" + new string(')', 16) + "\n", menu(play) + "\n");
		choose(play, "-");
		Assert.Contains("\n@" + new string(')', 14) + "\n", menu(play) + "\n");
		Assert.Equal(0.6f, AudioListener.volume, 3);
		choose(play, "back");
		choose(play, "language");
		Assert.Contains("•english <", menu(play));
		choose(play, "english");

		// A new launch applies the stored settings.
		Screen.SetResolution(1280, 720, false);
		QualitySettings.SetQualityLevel(2);
		relaunch(play);
		var screen = (Screen.width, Screen.height, Screen.fullScreen);
		int quality = QualitySettings.GetQualityLevel();
		Screen.SetResolution(1280, 720, false);
		QualitySettings.SetQualityLevel(2);
		Assert.Equal((1920, 1080, true), screen);
		Assert.Equal(0, quality);
		Assert.Equal(2, GameManager.gameSettings.brightLevel);
		Assert.Equal(0.6f, AudioListener.volume, 3);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void PauseMenuFreezesTheRunListsTheKeysAndContinues()
	{
		Play play = new Play();
		// Escape in the start menu does not pause: the operations menu stays.
		play.run("wait 200\nkey escape\nwait 2");
		Assert.StartsWith("  operations", menu(play));
		play.newRun();
		play.run("key escape\nwait 2");
		Assert.StartsWith("  system frozen\n>continue game\n•save and return to menu\n•unlock eject\n•keyboard\n  config\n•screen resolution", menu(play));
		Assert.True(GameManager.getInstance().isGamePaused());
		// Pausing disables the Engine, LandShip and ElectricalGroup components, and continue game
		// enables them again.
		Assert.False(Engine.getInstance().enabled || LandShip.getInstance().enabled || ElectricalGroup.getInstance().enabled);
		choose(play, "keyboard");
		play.run("wait 20");
		string keys = play.monitor(Computer.mainBuffer);
		Assert.StartsWith("external controls:\nmove forward: w\nrotate left: a\nrotate right: d\n", keys);
		Assert.Contains("pause menu: escape\nmouseWheel: zoom", keys);
		choose(play, "volume");
		// back from the volume page opened during the pause returns to the pause menu, not the
		// operations menu.
		choose(play, "back");
		Assert.StartsWith("  system frozen", menu(play));
		choose(play, "continue game");
		Assert.False(GameManager.getInstance().isMenuMode());
		Assert.True(Engine.getInstance().enabled && LandShip.getInstance().enabled && ElectricalGroup.getInstance().enabled);
		// Unpowered cockpit: the menu monitor goes dark again.
		Assert.False(Computer.getInstance().isBufferEnabled(Computer.landMenuBuffer));
		play.run("key escape\nwait 2");
		Assert.True(GameManager.getInstance().isGamePaused());
		// A second escape ends the pause, so escape toggles it.
		play.run("key escape\nwait 2");
		Assert.False(GameManager.getInstance().isGamePaused());
		Assert.Equal("", play.errors.ToString());
	}
}
