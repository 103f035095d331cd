/*
 * Drives the land cockpit through scripted clicks, drags, keys and waits on a Play session, then
 * checks what the monitors, lights, gauges and the engine, ship and computer singletons report.
 * Most tests start from booted(), which starts a new run, powers the cockpit and boots the
 * computer; tests that need the engine running then call startEngine. Every test ends by asserting
 * that play.errors stayed empty, so any error logged during the script fails it. The choose helper
 * pages through the menu monitor until the wanted entry carries the '>' selection mark, then
 * selects it.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Land cockpit: power, boot, drive (jobs J9-J18).
public class CockpitJobTests
{
	// Next on the menu monitor until the entry is selected (">label"), then select.
	static void choose(Play play, string label)
	{
		// Pages at most 30 times, checking before each click, so an entry that is already selected
		// is not passed over and a missing label cannot loop forever.
		for (int i = 0; i < 30 && !play.monitor(Computer.landMenuBuffer).Contains(">" + label); i++)
			play.run("click nextMenuButtonObj");
		// The 20-tick wait gives the selected page time to draw before the caller reads a monitor
		// again.
		play.run("click selectMenuButtonObj\nwait 20");
	}

	/// <summary>
	/// Shared start for the cockpit tests: a new run, power, boot, then 300 ticks so the boot
	/// messages have printed before any test reads the monitors.
	/// </summary>
	static Play booted()
	{
		Play play = new Play();
		play.newRun();
		play.powerOn();
		play.boot();
		play.run("wait 300");
		return play;
	}

	[Fact]
	public void PowerOnEnterTheStartupCodeAndBoot()
	{
		Play play = new Play();
		play.newRun();
		// Counts isBooted emissions through a connection made by object path. Booting emits once
		// and switching the computer off emits again, hence the expected 1 and then 2 below.
		int emitted = 0;
		new Signal().connect("game.Computer.isBooted", () => emitted++);
		// Before power is switched on, no light is lit.
		Assert.Empty(play.lit());
		play.powerOn();
		Assert.True(ElectricalGroup.getInstance().isSwitchedOn());
		Assert.True(GameObject.Find("cockpitLight1").GetComponent<Light>().enabled);

		play.run("click computerSwitchObj");
		// The startup code is read off the main monitor with a regex, and group 1 holds only the
		// digits.
		string code = Regex.Match(play.monitor(Computer.mainBuffer), @"startup code: (\d+)").Groups[1].Value;
		Assert.Equal(3, code.Length);
		// The wrong code is the shown one plus 1, modulo 1000, padded to three digits, so it
		// always differs from the right one: 999 gives 000 and 042 gives 043.
		play.enterCode(((int.Parse(code) + 1) % 1000).ToString("000"));
		Assert.Contains("wrong code", play.monitor(Computer.mainBuffer));
		Assert.False(Computer.getInstance().isBooted());

		play.enterCode(code);
		play.waitFor(() => Computer.getInstance().isBooted());
		Assert.Equal(1, emitted);
		// 600 more ticks let the whole boot log print, including the heraldry error line and 'boot
		// complete', before the monitors are read.
		play.run("wait 600");
		string main = play.monitor(Computer.mainBuffer);
		Assert.Contains("error: no heraldry found", main);
		Assert.Contains("boot complete", main);
		Assert.Contains(">storage", play.monitor(Computer.landMenuBuffer));
		// The monitors draw on the battery while the engine is off.
		float battery = play.gauge("batteryGaugeObj");
		// The test only needs a drop over 200 ticks to show that the monitors draw power; it
		// assumes no exact rate.
		play.run("wait 200");
		Assert.True(play.gauge("batteryGaugeObj") < battery);

		// The same switch turns the computer off. The boot flag clears, a second isBooted emission
		// arrives, 'boot complete' is gone and the menu monitor is blank.
		play.run("click computerSwitchObj");
		Assert.False(Computer.getInstance().isBooted());
		Assert.Equal(2, emitted);
		Assert.DoesNotContain("boot complete", play.monitor(Computer.mainBuffer));
		Assert.Equal("", play.monitor(Computer.landMenuBuffer).Trim());
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void PeripheralsSwitchOnAndOff()
	{
		Play play = new Play();
		play.newRun();
		Computer computer = Computer.getInstance();
		// The battery switch is dragged, not clicked. The 50-tick wait comes before the monitor,
		// radar and finder switches are clicked.
		play.run("drag batterySwitchObj 0 -60\nwait 50\nclick monitorMainSwitchObj\nclick radarSwitchObj\nclick finderSwitchObj\nwait 20");
		Assert.True(computer.isBufferEnabled(Computer.mainBuffer));
		Assert.Contains("radar On", play.monitor(Computer.mainBuffer));
		Assert.Contains("finder On", play.monitor(Computer.mainBuffer));
		Assert.True(RadarComp.getInstance().isSwitchedOn());
		Assert.True(computer.isBufferEnabled(Computer.finderBuffer));
		// The stats monitor has its own switch and stays off until that switch is clicked.
		Assert.False(computer.isBufferEnabled(Computer.statsBuffer));

		play.run("click monitorStatsSwitchObj\nclick monitorSecondarySwitchObj");
		play.boot();
		play.run("wait 300");
		// The stats line reads 'monitors: -1' with radar and finder on, and turns to 'monitors:
		// -0' once both are switched off.
		Assert.Contains("monitors: -1", play.monitor(Computer.statsBuffer));
		play.run("click radarSwitchObj\nclick finderSwitchObj\nwait 20");
		Assert.False(RadarComp.getInstance().isSwitchedOn());
		Assert.False(computer.isBufferEnabled(Computer.finderBuffer));
		Assert.Contains("monitors: -0", play.monitor(Computer.statsBuffer));
		play.run("click monitorStatsSwitchObj\nwait 5");
		Assert.False(computer.isBufferEnabled(Computer.statsBuffer));
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void StartStopAndJumpStartTheEngine()
	{
		Play play = booted();
		Engine engine = Engine.getInstance();
		play.run("click engineButtonObj");
		play.waitFor(() => engine.isSwitchedOn());
		play.run("wait 300");
		Assert.Contains("engine started", play.monitor(Computer.mainBuffer));
		// Dragging both the throttle and injection taps 60 to the right lets the engine charge a
		// move within 100 ticks.
		play.run("drag throttleTapObj 60 0\ndrag injectionTapObj 60 0\nwait 100");
		Assert.True(engine.isReadyToMove());
		play.run("click engineButtonObj\nwait 20");
		Assert.False(engine.isSwitchedOn());
		Assert.Contains("engine is off", play.monitor(Computer.mainBuffer));
		// Switching off drops the charged move.
		Assert.False(engine.isReadyToMove());

		// With the engine off the battery runs dead; the jump-start gives it 10 and the engine starts again.
		play.waitFor(() => GameManager.gameData.shipData.batteryLevel == 0);
		// Once the battery is flat, a click on the engine button leaves the engine off.
		play.run("wait 20\nclick engineButtonObj\nwait 200");
		Assert.False(engine.isSwitchedOn());
		// The jump-start sets the battery level to exactly 10, which is enough for the engine to
		// start again.
		play.run("click jumpStartButtonObj\nwait 20");
		Assert.Equal(10, GameManager.gameData.shipData.batteryLevel);
		play.run("click engineButtonObj");
		play.waitFor(() => engine.isSwitchedOn());
		// The restarted engine charges its move afresh.
		play.run("wait 2");
		// Two ticks after the restart the move is not yet charged. The waitFor that follows allows
		// up to 300 ticks for it to charge.
		Assert.False(engine.isReadyToMove());
		play.waitFor(() => engine.isReadyToMove(), 300);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void ThrottleAndFuelInjection()
	{
		Play play = booted();
		play.startEngine();
		string main = play.monitor(Computer.mainBuffer);
		// startEngine leaves throttle and injection so that the monitor prints 59% for each.
		Assert.Contains("engine power: 59%", main);
		Assert.Contains("fuel injection: 59%", main);
		Engine engine = Engine.getInstance();
		// Precision 2 accepts any ratio that rounds to 0.60, such as 0.595.
		Assert.Equal(0.6f, engine.getFuelThrottle() / engine.getMaxFuelThrottle(), 2);
		Assert.True(engine.isReadyToMove());
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void MoveForwardAndTurn()
	{
		Play play = booted();
		play.startEngine();
		Transform pawn = GameObject.Find("mapPlayerPawn").transform;
		Vector3 start = pawn.position;
		// The island is random: a wall straight ahead stops a step with a collision report instead.
		Func<bool> stepped = () => Vector3.Distance(start, pawn.position) > 0.5f || play.monitor(Computer.mainBuffer).Contains("collision");
		// Pushing the forward lever 40 down starts one step, and the 200 ticks let that turn
		// finish.
		play.run("drag forwardLeverObj 0 -40\nwait 200");
		Assert.True(stepped(), "pawn still at " + pawn.position);
		// The turn ended: the move built engine heat.
		Assert.True(Engine.getInstance().getHeat() > 0);
		Assert.True(GameManager.gameData.wasEngineEverTurnedOn);

		float rot = Engine.getInstance().getPlayerRot();
		// Key a raises playerRot, and dragging the direction lever left lowers it, so the two
		// controls turn in opposite directions.
		play.run("key a\nwait 5");
		Assert.True(Engine.getInstance().getPlayerRot() > rot);
		rot = Engine.getInstance().getPlayerRot();
		play.run("drag directionLeverObj -40 0\nwait 5");
		Assert.True(Engine.getInstance().getPlayerRot() < rot);
		start = pawn.position;
		// The 200 ticks before w let the earlier turn end. stepped is measured again from the new
		// start position.
		play.run("wait 200\nkey w\nwait 200");
		Assert.True(stepped());
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void ReleaseEngineHeat()
	{
		Play play = booted();
		play.startEngine();
		play.run("drag forwardLeverObj 0 -40\nwait 200");
		Assert.True(Engine.getInstance().getHeat() > 0);
		// Full throttle and injection: a few more steps heat the engine past 70, which lights the heat LED.
		play.run("drag throttleTapObj 40 0\ndrag injectionTapObj 40 0");
		// Takes at most eight more steps, 300 ticks each, and stops as soon as the heat LED is
		// lit.
		for (int i = 0; i < 8 && !play.lit().Contains("heatLedObj"); i++)
			play.run("drag forwardLeverObj 0 -40\nwait 300");
		Assert.Contains("heatLedObj", play.lit());
		// Pressed at rest and let go a little higher: a click, which keeps the heat.
		play.run("drag heatReleasePuller 0 5\nwait 20");
		Assert.True(Engine.getInstance().getHeat() > 0);
		Assert.DoesNotContain("engine heat released", play.monitor(Computer.mainBuffer));
		// A 60-unit pull down is a full release. Heat drops to exactly 0, the LED goes out and the
		// monitor reports the release.
		play.run("drag heatReleasePuller 0 -60\nwait 20");
		Assert.Equal(0, Engine.getInstance().getHeat());
		// The handle has sprung back to rest, and is drawn there.
		Assert.Equal(0f, GameObject.Find("heatReleasePuller.puller").transform.localPosition.y);
		Assert.DoesNotContain("heatLedObj", play.lit());
		Assert.Contains("engine heat released", play.monitor(Computer.mainBuffer));
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void SwitchAndRefillFuelTanks()
	{
		Play play = booted();
		Engine engine = Engine.getInstance();
		// Tank 2 is emptied directly in the game data before the switch, so switching to it lights
		// its red fuel LED.
		GameManager.gameData.shipData.fuelTank2 = 0;
		// From the start tank, one click on the tank switch makes tank 2 the active tank.
		play.run("click tankSwitchObj\nwait 10");
		Assert.Equal(2, engine.getActiveTankId());
		Assert.Contains("switching to fuel tank 2", play.monitor(Computer.mainBuffer));
		Assert.Contains("fuelLedRed2Obj", play.lit());

		// An empty tank 2 and a fuel refill in storage: "use" fills the active tank.
		GameManager.gameData.playerData.resources.Add(ResourcesCatalogue.newFuelResource());
		choose(play, "storage");
		choose(play, "fuel refill");
		choose(play, "use");
		// After 'use', tank 2 holds 100, the refill is used up so the ship no longer finds it by
		// name, and the LED turns from red to green.
		play.run("wait 200");
		Assert.Equal(100, GameManager.gameData.shipData.fuelTank2);
		Assert.Null(Ship.getInstance().findResourceByName("fuel refill"));
		Assert.Contains("tank 2 refilled", play.monitor(Computer.mainBuffer));
		Assert.Contains("fuelLedGreen2Obj", play.lit());
		Assert.DoesNotContain("fuelLedRed2Obj", play.lit());
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void CloakPower()
	{
		Play play = booted();
		play.startEngine();
		// Dragging the cloak tap 60 to the right gives a stealth power of 60, shown as 60% on the
		// monitor. Precision 0 compares whole numbers.
		play.run("drag cloakTapObj 60 0\nwait 20");
		LandShip land = LandShip.getInstance();
		Assert.Contains("cloak field: 60%", play.monitor(Computer.mainBuffer));
		Assert.Equal(60, land.getStealthPower(), 0);
		Assert.True(land.getStealthLevel() > 0);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void EnergyFlowPanelAndLevers()
	{
		// A save with a faulty engine: entering the cockpit unlocks the panel and warns on every monitor.
		Play play = new Play();
		// The first wait brings up the start-menu scene and its game data. The faulty flag is set
		// there, before newRun, and the new run's engine reports faulty.
		play.run("wait 200");
		GameManager.gameData.shipData.enginePart.faulty = true;
		play.newRun();
		play.powerOn();
		play.boot();
		play.run("wait 300");
		LandShip land = LandShip.getInstance();
		Assert.True(land.isEngineFaulty());

		// Dragging the panel 60 down opens the energy flow panel, and the stats monitor then lists
		// faulty components.
		play.run("drag energyPanelObj 0 -60\nwait 50");
		Assert.Contains("energy flow panel active", play.monitor(Computer.mainBuffer));
		Assert.Contains("faulty components", play.monitor(Computer.statsBuffer));

		// Cloak and nethook levers down: the whole flow goes to the engine, which hides its fault.
		play.run("drag energyLever2Obj 0 -100\ndrag energyLever3Obj 0 -100\nwait 50");
		Assert.Equal(0, land.getStealthEnergy());
		Assert.Equal(1.5f, land.getEngineEnergy(), 2);
		Assert.False(land.isEngineFaulty());
		string main = play.monitor(Computer.mainBuffer);
		Assert.Contains("energy flows redirected:", main);
		Assert.Contains("engine 150%", main);
		Assert.Contains("reduced fuel burn", play.monitor(Computer.statsBuffer));
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void PageTheStatsMonitor()
	{
		Play play = booted();
		Assert.Contains("expected charge", play.monitor(Computer.statsBuffer));
		// The next button and key e both page forward, and the prev button and key q both page
		// back, so two steps forward and two back return to the first screen.
		play.run("click statsNextButtonObj\nwait 20");
		Assert.Contains("move dist", play.monitor(Computer.statsBuffer));
		play.run("key e\nwait 20");
		Assert.Contains("engine noise", play.monitor(Computer.statsBuffer));
		play.run("click statsPrevButtonObj\nwait 20\nkey q\nwait 20");
		Assert.Contains("expected charge", play.monitor(Computer.statsBuffer));
		// Back from the first screen wraps to the last, the hull.
		play.run("key q\nwait 20");
		Assert.Contains("integrity:", play.monitor(Computer.statsBuffer));
		Assert.Equal("", play.errors.ToString());
	}
}
