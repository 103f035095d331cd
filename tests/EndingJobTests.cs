using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Tutorial checks, enemies and alerts, eject and game over, the final room (jobs J36-J39).
public class EndingJobTests
{
	const int main = Computer.mainBuffer;
	const int menu = Computer.landMenuBuffer;

	[Fact]
	public void TutorialChecksRunAtEngineStartsAcrossBootsAndRuns()
	{
		Play play = new Play();
		play.newRun();
		play.powerOn();
		play.boot();
		Assert.Equal(0, GameManager.gameData.helperCheck);
		play.startEngine();
		play.see(main, "system check 1/4: motion");
		play.waitFor(() => GameManager.gameData.helperCheck == 1);

		// Check 2 comes due with the next boot and runs at the next engine start: heat preset, motion locked.
		reboot(play);
		Assert.Equal(2, GameManager.gameData.helperCheck);
		restartEngine(play);
		play.see(main, "system check 2/4: cloak");
		play.see(main, "release engine heat: pending");
		Vector3 pawn = GameObject.Find("mapPlayerPawn").transform.position;
		play.run("drag forwardLeverObj 0 -40\nwait 100");
		Assert.Equal(pawn, GameObject.Find("mapPlayerPawn").transform.position);
		play.run("drag heatReleasePuller 0 -100");
		play.see(main, "release engine heat: ok");
		play.run("drag cloakTapObj 60 0");
		play.see(main, "optimized cloak");
		play.waitFor(() => GameManager.gameData.helperCheck == 3);

		reboot(play);
		restartEngine(play);
		play.see(main, "system check 3/4: radar");
		play.waitFor(() => GameManager.gameData.helperCheck == 5);

		// Pause "unlock eject", then eject: the next run's island 0 starts the turns tutorial.
		play.run("key escape\nclick nextMenuButtonObj\nclick nextMenuButtonObj\nclick selectMenuButtonObj");
		play.waitFor(() => Host.findObject("ejectLidObj").GetComponent<BigSwitchComp>().getRot() == -30f, 400);
		play.run("click ejectButtonObj");
		play.waitFor(() => play.monitor(menu).Contains(">launch new"), 600);
		play.newRun();
		Assert.Equal(6, GameManager.gameData.helperCheck);
		Assert.Contains(GameSimulator.getInstance().getMapObjs(), m => m is LandSquidMapObj && m.getDisplayName() == "intruder");

		// Check 4 waits for the radio: engine switch-off and motion are refused until it is opened.
		play.powerOn();
		play.boot();
		play.startEngine();
		play.see(main, "system check 4/4: radio");
		play.see(menu, "Incoming radio broadcast");
		pawn = GameObject.Find("mapPlayerPawn").transform.position;
		play.run("click engineButtonObj\ndrag forwardLeverObj 0 -40\nwait 100");
		Assert.True(Engine.getInstance().isSwitchedOn());
		Assert.Equal(pawn, GameObject.Find("mapPlayerPawn").transform.position);
		play.run("click intercomObj");
		play.see(main, "system checks complete");
		Assert.Equal(7, GameManager.gameData.helperCheck);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void GuardiansLockOnAttackAndRaiseTheHullAlert()
	{
		Play play = new Play();
		play.newRun();
		play.powerOn();
		play.boot();
		play.startEngine();
		// Full power ahead until a wall stops the pawn: each further move then ends a turn in place.
		play.run("drag throttleTapObj 40 0");
		Transform pawn = GameObject.Find("mapPlayerPawn").transform;
		Vector3 last;
		do
		{
			// The engine burns only its active tank, tank 1 here (about 7.5 a move), and stops once it is empty: kept full,
			// it lets no long walk run dry before the moves below.
			GameManager.gameData.shipData.fuelTank1 = 100;
			last = pawn.position;
			play.run("drag forwardLeverObj 0 -40\nwait 200");
		} while ((pawn.position - last).magnitude > 0.2f);
		// Guardians on the open ground around the pawn (the two freest of eight headings), through GameSimulator
		// as StoryScript spawns map objects. At 2.8 a turn's walk (2 units) can't take one within the radar's
		// reach of the still pawn (rays starting inside its box miss it), where it would stop unseen for good.
		List<MapObject> guardians = new List<MapObject>();
		foreach (Vector3 ground in Enumerable.Range(0, 8).Select(i => Quaternion.AngleAxis(i * 45f, Vector3.forward) * Vector3.up)
			.Select(d => d * (Physics.Raycast(new Ray(pawn.position, d), out RaycastHit hit, 4f, (1 << Scene.wallLayer) | (1 << Scene.mapObjLayer)) ? hit.distance : 4f))
			.OrderBy(v => v.magnitude).TakeLast(2))
			guardians.Add(GameSimulator.getInstance().spawnMapObject("GuardianMapObj", "guardian",
				pawn.position + ground.normalized * Math.Min(2.8f, ground.magnitude - 0.6f)));

		// Each move ends a turn: a guardian locks on in one turn and attacks in the next.
		moveUntil(play, () => guardians.Exists(g => g.isTrackingPlayer()), 6);
		play.see(main, "guardian target locked", 5);
		// Its attack (then it scouts again) wrecks a part and the hull reading is logged (an alert may clear the
		// log's "guardian attacked"); bumps and attacks bring the hull down to the alert.
		MapObject hunter = guardians.Find(g => g.isTrackingPlayer());
		moveUntil(play, () => !hunter.isTrackingPlayer(), 4);
		Assert.Contains(Ship.getInstance().getParts(), p => p.integrity == 0);
		play.see(main, "hit: hull integrity", 30);
		moveUntil(play, () => play.monitor(menu).Contains("Hull Integrity Critical"), 15);
		Assert.True(LandShip.getInstance().getHullIntegrity() < 30);
		play.run("click selectMenuButtonObj\nwait 5");
		Assert.DoesNotContain("Hull Integrity Critical", play.monitor(menu));
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void DeadBatteryEjectGameOverReportSaveAndNextWorker()
	{
		Play play = new Play();
		play.newRun();
		play.powerOn();
		play.boot();
		play.startEngine();
		play.run("drag forwardLeverObj 0 -40\nwait 200\nclick engineButtonObj");
		Assert.True(GameManager.gameData.wasEngineEverTurnedOn);
		int worker = GameManager.gameData.workerId;

		// Engine off, the battery runs down: alert, then the eject lid opens.
		play.see(main, "Battery Level Critical", 2000);
		play.waitFor(() => GameManager.gameData.lastDeath == "battery", 1000);
		BigSwitchComp lid = Host.findObject("ejectLidObj").GetComponent<BigSwitchComp>();
		Assert.False(lid.isLocked());
		// A click lands on the lid while it is shut; once it is open, on the button.
		play.run("click ejectButtonObj");
		Assert.Null(GameManager.getInstance().findTaskByType<EjectingTask>());
		play.waitFor(() => lid.getRot() == -30f, 500);
		play.run("click ejectButtonObj");

		// Back at the start menu with the report; the save holds the game over.
		play.see(menu, ">launch new", 600);
		play.see(main, "Incident report on worker-" + worker + ". Battery drained.");
		Assert.DoesNotContain("never started", play.monitor(main));
		GameData save = GameDataSerializer.load();
		Assert.Equal(1, save.numGameOvers);
		Assert.Equal(1, save.numGameOversPastEngineTurnOn);
		Assert.Equal(worker, save.previousPlayerData.workerId);
		Assert.Equal(worker + 1, save.workerId);
		Assert.Equal("", save.lastDeath);
		Assert.True(save.startingNewRun);

		// A worker lost six times since the engine first ran, and still short of the radio check:
		// the next run hides a helper wreck inside the gate.
		GameManager.gameData.numGameOversPastEngineTurnOn = 6;
		GameManager.gameData.helperCheck = 6;
		play.newRun();
		play.run("wait 5");
		Assert.Contains("worker " + (worker + 1) + ":", GameObject.Find("titleText").GetComponent<Text>().text);
		Assert.Contains(GameSimulator.getInstance().getMapObjs(), m => m is WreckMapObj && m.getResources().Exists(r => r.name == "battery auto-charge"));
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void FinalRoomSwitchesMorseThrustersAndRadioEndTheGame()
	{
		// The save as the game holds it once the crystal's hypercharge is full, in flight.
		Play play = savedFlight(data => data.hyperdriveCharge = 100f);
		play.run("drag migrationLeverObj 0 -60");
		play.see(main, "migration protocol unlocked");
		Assert.True(FinalRoom.getInstance().shouldFinalPanelBeOpen());
		play.run("click finalMigrationButtonObj");
		Assert.True(ZeppelinShip.getInstance().enabled);
		play.run("drag finalPanelObj 0 60");
		Assert.True(Host.findObject("finalMigrationButtonObj").GetComponent<ButtonComp>().isLightOn());
		play.run("click finalMigrationButtonObj");
		play.see(main, "migration protocol activated", 1000);

		play.run("click sequenceSwitch2");
		play.see(main, "wrong activation order");
		play.run("click sequenceSwitch1\nwait 120\nclick sequenceSwitch2\nwait 120\nclick sequenceSwitch3\nwait 120\nclick sequenceSwitch4");
		play.see(main, "broadcast trail message to other migrants");
		play.run(string.Concat(Enumerable.Repeat("click morseKeyObj\n", 22)));
		play.see(main, "balance fusion drives");
		play.run("key escape");
		Assert.False(GameManager.getInstance().isGamePaused());

		// One lever alone unbalances its side: every control goes back to off.
		string switches = "click thrusterSwitchTopLeft\nclick thrusterSwitchBottomLeft\nclick thrusterSwitchTopRight\nclick thrusterSwitchBottomRight";
		play.run(switches + "\ndrag thrusterTopLeft 100 0");
		play.see(main, "thrusters out of balance");
		play.see(main, "launch sequence reset");
		play.run(switches);
		for (int i = 0; i < 5; i++)
			play.run("drag thrusterTopLeft 20 0\ndrag thrusterBottomLeft 20 0\ndrag thrusterTopRight 20 0\ndrag thrusterBottomRight 20 0");
		play.see(main, "full thrust reached");
		play.see(main, "god-speed fusion: achieved", 600);
		play.see(main, "incoming broadcast", 3000);
		play.run("click finalRadioButtonObj");
		play.see(main, "you are not supposed to be here");

		// The end: the start entry is locked and the last bulletin shows, also after a reload.
		play.waitFor(() => GameManager.gameData.wasGameEnded, 200);
		play.see(menu, ">entry is locked");
		play.see(main, "The fugitive reached the lighthouse.");
		Assert.True(GameDataSerializer.load().wasGameEnded);
		play.run("click selectMenuButtonObj\nwait 20");
		Assert.True(GameManager.getInstance().isMenuMode());
		Assert.Equal("", play.errors.ToString());
	}

	// Computer lever off, then on with the startup code.
	static void reboot(Play play)
	{
		play.run("click computerSwitchObj");
		play.boot();
	}

	static void restartEngine(Play play)
	{
		play.run("click engineButtonObj\nclick engineButtonObj");
		play.waitFor(() => Engine.getInstance().isSwitchedOn(), 600);
	}

	// Forward moves, one at a time, until the condition holds.
	static void moveUntil(Play play, Func<bool> condition, int maxMoves)
	{
		for (int move = 0; move < maxMoves; move++)
		{
			GameManager.gameData.shipData.fuelTank1 = 100;
			play.run("drag forwardLeverObj 0 -40");
			for (int i = 0; i < 250; i++)
			{
				if (condition())
					return;
				play.host.tick();
			}
		}
		Assert.Fail("not after " + maxMoves + " moves:\n" + play.monitor(main) + "\n" + play.monitor(menu));
	}

	// A saved flight over the sky map: the run starts in the air and the startup code is entered.
	static Play savedFlight(Action<GameData> save)
	{
		Play play = new Play();
		play.run("wait 200");
		GameManager.gameData.zeppelinMode = true;
		GameManager.gameData.islandsCoord = new List<Vector3Data> {
			new Vector3(-0.5f, -1, -90), new Vector3(0.5f, -1, -90), new Vector3(-0.5f, 0.2f, -90),
			new Vector3(0.5f, 0.2f, -90), new Vector3(0, 1.2f, -90) };
		save(GameManager.gameData);
		play.newRun();
		play.waitFor(() => play.monitor(main).Contains("startup code:"));
		string code = Regex.Match(play.monitor(main), @"startup code: (\d+)").Groups[1].Value;
		foreach (char digit in code)
			play.run(string.Concat(Enumerable.Repeat("click nextMenuButtonObj\n", digit - '0')) + "click selectMenuButtonObj");
		play.waitFor(() => play.monitor(Computer.zeppMenuBuffer).Contains("zeppelin menu"));
		return play;
	}
}
