/*
 * Runs the ship's electrical system. It owns the lights, the battery gauge materials and the spark
 * effects, while the charge itself lives in GameManager.gameData.shipData.batteryLevel on a 0–100
 * scale. FixedUpdate drains the battery while the system is switched on, the engine is off and the
 * ship is on the ground, and it flickers the lights under low tension. It also recomputes the
 * per-turn change that consumeTurnBattery later applies, from the engine state, displays, stealth
 * and jammer. Changes go out through a Signal with string keys, and hitting zero charge calls
 * possiblyNeedsEject on the ship.
 */
using UnityEngine;
using System.Collections.Generic;

public class ElectricalGroup : MonoBehaviour {
	public List<Light> lightObjs;
	public ParticleSystem engineSpark;
	public ParticleSystem batterySpark;
	public GameObject batteryIndicatorObj;
	public Color batteryCellColor;
	public Color batteryCellWarnColor;
	public Color batteryCellCriticalColor;
	LandShip ship;
	bool switchedOn;
	List<float> lightStartIntensities;
	/// <summary>
	/// Stays at -1 when idle. switchOn sets it to 10, and advanceTurnOnAnim counts it down one
	/// flicker per call.
	/// </summary>
	int turnOnAnim = -1;
	/// <summary>
	/// Scales light intensity. A power fault drops it to 0.4, and FixedUpdate raises it back toward
	/// 1.
	/// </summary>
	float tension = 1;
	bool isCharging;
	bool batteryLowWarning;

	int batteryLevelInt;

	bool isEngineOn;

	/// <summary>
	/// The gauge's displayed level, eased toward the real charge each tick. The real charge lives
	/// in shipData, not here.
	/// </summary>
	float batteryLevel;
	List<Material> batteryBars = new List<Material>();

	/// <summary>
	/// Signed per-turn battery change in steps of ten: negative drains and positive recharges.
	/// </summary>
	float nextBatteryConsumption;

	Signal outSignal = new Signal();
	bool batteryAutoRefill;
	/// <summary>
	/// Counts ticks while the engine is off. Each time it reaches batteryCountdownSpeed, 10 units
	/// are drained.
	/// </summary>
	int batteryCountdown;
	int batteryCountdownSpeed = 200;
	bool displayActiveCellsOnly;

	static public ElectricalGroup getInstance() {
		// Looks the component up on the scene object named landGame on every call rather than
		// caching it.
		return GameObject.Find("landGame").GetComponent<ElectricalGroup>();
	}

	void Awake () {
		ship = LandShip.getInstance();
		lightStartIntensities = new List<float>();
		for(int i = 0; i < lightObjs.Count; i++) {
			lightObjs[i].enabled = false;
			lightStartIntensities.Add(lightObjs[i].intensity);
		}
		Renderer r = batteryIndicatorObj.GetComponent<Renderer>();
		for(int i = 0; i < 10; i++) {
			// Takes materials 11 down to 2, so batteryBars[0] is the first cell lit at low charge.
			// The indicator renderer needs at least 12 materials.
			batteryBars.Add(r.materials[11 - i]);
		}
		reset();
	}

	public Signal getSignal() {
		return outSignal;
	}

	public void reset() {
		displayActiveCellsOnly = false;
		batteryCountdown = 0;
		for(int i = 0; i < lightObjs.Count; i++) {
			lightObjs[i].enabled = false;
		}
		nextBatteryConsumption = 0;
		batteryLevel = 0;
		isEngineOn = false;
		switchedOn = false;
		turnOnAnim = -1;
		tension = 1;
		isCharging = false;
		batteryLowWarning = false;
		batteryLevelInt = 0;
		batteryAutoRefill = false;
	}

	public void setEngineState(bool state) {
		isEngineOn = state;
		// Any engine state change restarts the idle drain countdown.
		batteryCountdown = 0;
	}

	public bool isBatteryLowWarning() {
		return batteryLowWarning;
	}

	public bool isBatteryAlive() {
		if(GameManager.gameData.shipData.batteryLevel > 0) {
			return true;
		}
		return false;
	}

	public bool isEngineChargingBattery() {
		return isEngineOn;
	}

	void updateLights() {
		// With no charge, every light is forced off whatever the switch state.
		if(GameManager.gameData.shipData.batteryLevel <= 0) {
			for(int i = 0; i < lightObjs.Count; i++) {
				lightObjs[i].enabled = false;
			}
			return;
		}
		for(int i = 0; i < lightObjs.Count; i++) {
			lightObjs[i].enabled = true;
			lightObjs[i].intensity = lightStartIntensities[i] * tension;
		}
	}

	public void advanceTurnOnAnim() {
		if(switchedOn) {
			if(turnOnAnim > 0) {
			// Random.Range(0, 100) > 50 holds for 49 of 100 values, so each call lights the lights
			// fully or blacks them out at close to even odds. At zero the animation ends with the
			// lights at full intensity.
			if(Random.Range(0, 100) > 50) {
					for(int i = 0; i < lightObjs.Count; i++) {
						lightObjs[i].intensity = lightStartIntensities[i];
					}
				} else {
					for(int i = 0; i < lightObjs.Count; i++) {
						lightObjs[i].intensity = 0;
					}
				}
				turnOnAnim--;
			} else if(turnOnAnim == 0) {
				turnOnAnim = -1;
				for(int i = 0; i < lightObjs.Count; i++) {
					lightObjs[i].intensity = lightStartIntensities[i];
				}
			}
		}
	}

	public float getMonitorsConsumption() {
		float consum = 0;
		// Monitors cost nothing without the main monitor object. When it exists, the secondary,
		// stats and finder objects must also exist, because their lookups are used directly.
		if(GameObject.Find("monitorMainObj") == null) {
			return 0;
		}
		int c = 0;
		if(GameObject.Find("monitorSecondaryObj").GetComponent<MonitorComp>().isSwitchedOn()) {
			c++;
		}
		if(GameObject.Find("monitorStatsObj").GetComponent<MonitorComp>().isSwitchedOn()) {
			c++;
		}
		if(GameObject.Find("finderDisplayObj").GetComponent<MonitorComp>().isSwitchedOn()) {
			c++;
		}
		if(RadarComp.getInstance().isSwitchedOn()) {
			c++;
		}
		// All four displays on gives 1, none on gives -2, and anything between gives 0. Because
		// the value is subtracted in the consumption formula, all on costs one unit more and all
		// off saves two.
		if(c > 3) {
			consum = 1;
		} else if(c == 0) {
			consum = -2;
		}
		return consum;
	}

	public void setDisplayActiveCellsOnly(bool state) {
		displayActiveCellsOnly = state;
	}

	void updateBatteryConsumptionLevel() {
		bool isPowerFaulty = ship.isPowerFaulty();

		// Eases the gauge at 100 units per second, so a jump from 0 to 100 takes one second.
		// getBatteryLevel reads 0 while switched off, so the gauge empties then.
		batteryLevel = Mathf.MoveTowards(batteryLevel, getBatteryLevel(), Time.deltaTime * 100);

		// Ten cells of ten units each: a gauge value of 64 lights 6 cells and 67 lights 7.
		int levelLed = Mathf.RoundToInt(batteryLevel / 10);

		for(int i = 0; i < batteryBars.Count; i++) {
			if(i < levelLed) {
				batteryBars[i].SetColor("_EmissionColor", batteryCellColor);
			} else {
				batteryBars[i].SetColor("_EmissionColor", Color.black);
			}
		}

		// A power fault with any lit cell drops tension to 0.4. On about half the ticks it also
		// redraws every cell at random full or half brightness, overriding the gauge just drawn.
		if(isPowerFaulty && levelLed > 0) {
			if(tension > 0.5f) {
				tension = 0.4f;
			}
			if(Random.Range(0, 100) < 50) {
				for(int i = 0; i < batteryBars.Count; i++) {
					if(Random.Range(0, 100) > 50) {
						batteryBars[i].SetColor("_EmissionColor", batteryCellColor);
					} else {
						batteryBars[i].SetColor("_EmissionColor", batteryCellColor * 0.5f);
					}
				}
			}
		}

		float stealthConsump = ship.getStealthElectricalConsumption();
		float monitorsConsump = getMonitorsConsumption();
		float weaponActiveConsump = 0;
		if(ship.isJammerWeaponActive()) {
			weaponActiveConsump = 2;
		}

		// Starts from +1 for engine charging and subtracts the stealth, display and jammer costs.
		// With no stealth cost, the jammer on and all displays on, that is 1 − (0 + 1 + 2) = −2,
		// stored as −20 per turn.
		float newBatteryConsumption = 1 - (stealthConsump + monitorsConsump + weaponActiveConsump);

		// With the engine off, nothing is applied per turn; the idle drain in FixedUpdate takes
		// over.
		if(!isEngineOn) {
			newBatteryConsumption = 0;
		}

		// Keeps the previous rounded value so ship stats refresh only when the per-turn figure
		// actually changes.
		int prevBatteryConsumption = Mathf.RoundToInt(nextBatteryConsumption);
		nextBatteryConsumption = Mathf.RoundToInt(newBatteryConsumption) * 10;

		if(!isEngineOn) {
			if(isCharging) {
				isCharging = false;
				outSignal.emit("batteryChargingLedChanged");
			}
		} else {
			// A net change of zero still counts as charging while the engine runs.
			if(nextBatteryConsumption >= 0 && !isCharging) {
				isCharging = true;
				outSignal.emit("batteryChargingLedChanged");
			} else if(nextBatteryConsumption < 0 && isCharging) {
				isCharging = false;
				outSignal.emit("batteryChargingLedChanged");
			}
		}

		if(Mathf.RoundToInt(nextBatteryConsumption) != prevBatteryConsumption) {
			ship.updateStats();
		}

		// The overlay below marks in half brightness the cells the next turn adds above the level
		// or removes from its top. It is skipped when the gauge reads empty, under a power fault,
		// or when only active cells should show.
		if(getBatteryLevel() == 0) {
			return;
		}

		if(isPowerFaulty || displayActiveCellsOnly) {
			return;
		}

		int cellsToMark = Mathf.RoundToInt(Mathf.Abs(newBatteryConsumption));
		int startLevel = levelLed;
		// For a drain, marking starts at the topmost lit cell and moves down. For a charge, it
		// starts at the first unlit cell and moves up, stopping at either end of the ten cells.
		if(newBatteryConsumption < 0) {
			startLevel--;
		}
		for(int i = 0; i < cellsToMark; i++) {
			if(startLevel < 0 || startLevel > 9) {
				break;
			}
			if(newBatteryConsumption > 0) {
				batteryBars[startLevel].SetColor("_EmissionColor", batteryCellColor * 0.5f);

				startLevel++;
			} else {
				// Draining cells above index 3 use the warning color, and lower cells use the
				// critical color.
				if(startLevel > 3) {
					batteryBars[startLevel].SetColor("_EmissionColor", batteryCellWarnColor * 0.5f);
				} else {
					batteryBars[startLevel].SetColor("_EmissionColor", batteryCellCriticalColor * 0.5f);
				}
				startLevel--;
			}
		}
	}

	public bool willBatteryDieWithNextAction() {
		// True when the pending drain would bring the level to zero or below, for example −20 with
		// 20 left. With auto-refill, a spare battery is used first, and the result is false if
		// that filled the battery to 100.
		if(Mathf.RoundToInt(nextBatteryConsumption * -1) >= 
			Mathf.RoundToInt(GameManager.gameData.shipData.batteryLevel)) {
			if(batteryAutoRefill) {
				tryAutoRefill();
				if(GameManager.gameData.shipData.batteryLevel >= 100) {
					return false;
				}
			}
			return true;
		}
		return false;
	}

	public float getNextBatteryConsumption() {
		return nextBatteryConsumption;
	}

	public void consumeTurnBattery() {
		// Applies the value computed in updateBatteryConsumptionLevel; a value of zero does
		// nothing.
		if(nextBatteryConsumption < 0) {
			consumeBattery(nextBatteryConsumption * -1);
		} else if(nextBatteryConsumption > 0){
			rechargeBattery(nextBatteryConsumption);
		}
	}

	void tryAutoRefill() {
		Resource resource = ship.findResourceByName("battery");
		if(resource != null) {
			// Set to 1 first because rechargeBattery ignores an empty battery; 1 + 100 is then
			// capped at 100.
			GameManager.gameData.shipData.batteryLevel = 1;
			rechargeBattery(100);
			ship.discardResource(resource);
			Computer.getInstance().sendLogInternal("battery auto-recharged");
		}
	}

	void FixedUpdate () {
		if(switchedOn) {
			updateLights();
			// Tension rises 0.01 per tick toward 1, with random ±0.1 jitter while under 0.5.
			// Without jitter, a drop to 0.4 would recover in 60 ticks.
			if(tension < 1) {
				if(tension < 0.5f) {
					tension += Random.Range(-0.1f, 0.1f);
				}
				tension += 0.01f;
			}

			if(!isEngineOn) {
				// Idle drain applies only on the ground; off the ground the battery is held full.
				if(!ship.isZeppelingOffGround()) {
					// Checked before the increment, so after the first drain one drain follows
					// every 200 ticks at the default speed.
					if(batteryCountdown == batteryCountdownSpeed) {
						GameManager.gameData.shipData.batteryLevel -= 10;
						batteryCountdown = 0;
					}
					batteryCountdown++;
					// Auto-refill here triggers at 10 or less, before the level reaches zero.
					if(batteryAutoRefill && GameManager.gameData.shipData.batteryLevel <= 10) {
						tryAutoRefill();
					}
					if(GameManager.gameData.shipData.batteryLevel <= 0) {
						GameManager.gameData.shipData.batteryLevel = 0;
					}
					handleBatteryLow();
				} else {
					GameManager.gameData.shipData.batteryLevel = 100;
				}
			}
		}
		updateBatteryConsumptionLevel();
		// Acts only when the rounded level changes. Arriving at 0 from any path emits isSwitchedOn
		// and runs the eject check once per arrival.
		int batteryLevel = Mathf.RoundToInt(GameManager.gameData.shipData.batteryLevel);
		if(batteryLevel != batteryLevelInt) {
			batteryLevelInt = batteryLevel;
			if(batteryLevelInt == 0) {
				GameManager.gameData.shipData.batteryLevel = 0;
				outSignal.emit("isSwitchedOn");
				ship.possiblyNeedsEject();
			}
		}
	}

	void handleBatteryLow() {
		// The warning turns on below 30 and clears above 30; exactly 30 leaves the state
		// unchanged. The critical popup appears only when there is no auto-refill and no charging.
		if(GameManager.gameData.shipData.batteryLevel < 30 
				&& !batteryLowWarning) {
			if(!batteryAutoRefill && !isCharging) {
				ship.displayBatteryLowCriticalWarning();
			}
			batteryLowWarning = true;
			outSignal.emit("batteryLowLedChanged");
		} else if(GameManager.gameData.shipData.batteryLevel > 30 
				&& batteryLowWarning) {
			batteryLowWarning = false;
			outSignal.emit("batteryLowLedChanged");
			outSignal.emit("batteryChargingLedChanged");
			ship.alertScreenDismissed();
		}
	}

	public bool isBatteryCharging() {
		return isCharging;
	}


	public void switchOn(bool state) {
		switchedOn = state;
		outSignal.emit("isSwitchedOn");
		// The switch state and signal change even with an empty battery, but the task, sound and
		// light changes are skipped.
		if(GameManager.gameData.shipData.batteryLevel <= 0) {
			return;
		}
		ElectricalSwitchOnTask task = new ElectricalSwitchOnTask();
		task.electricalGrp = this;
		GameManager.getInstance().addTask(task);
		ship.playSound("lightBuldOnSound", 0.5f, false, 0);
		if(state) {
			for(int i = 0; i < lightObjs.Count; i++) {
				lightObjs[i].enabled = true;
			}
			// Counted down by advanceTurnOnAnim to drive the flicker.
			turnOnAnim = 10;
			outSignal.emit("batteryLevelChanged");
		} else {
			for(int i = 0; i < lightObjs.Count; i++) {
				lightObjs[i].enabled = false;
			}
			outSignal.emit("batteryLevelChanged");
		}
	}

	public bool isSwitchedOn() {
		// An empty battery reads as off regardless of the switch.
		if(GameManager.gameData.shipData.batteryLevel == 0) {
			return false;
		}
		return switchedOn;
	}

	public void setAutoRefill(bool state) {
		batteryAutoRefill = state;
	}

	public void consumeBattery(float amount) {
		// Ignored while switched off or off the ground. The level is rounded to a whole number
		// before the rounded amount is subtracted.
		if(!switchedOn || ship.isZeppelingOffGround()) {
			return;
		}
		GameManager.gameData.shipData.batteryLevel = 
				Mathf.RoundToInt(GameManager.gameData.shipData.batteryLevel);
		GameManager.gameData.shipData.batteryLevel -= Mathf.RoundToInt(amount);
		handleBatteryLow();
		// Clamps at 0 and then tries auto-refill. The isSwitchedOn signal and eject check still
		// follow even when a refill succeeds.
		if(GameManager.gameData.shipData.batteryLevel <= 0) {
			GameManager.gameData.shipData.batteryLevel = 0;
			if(batteryAutoRefill) {
				tryAutoRefill();
			}
			outSignal.emit("isSwitchedOn");
			ship.possiblyNeedsEject();
		}
		if(ship.isPowerFaulty() && Random.Range(0, 100) > 50) {
			emitBatterySparks();
		}
	}

	public void emitEngineSparks() {
		engineSpark.Play();
		ship.playSound("sparkSound", 0.5f, false, 0);
	}

	public void emitBatterySparks() {
		batterySpark.Play();
		ship.playSound("sparkSound", 0.5f, false, 0);
	}

	public float getBatteryLevel() {
		if(!switchedOn) {
			return 0;
		}
		return GameManager.gameData.shipData.batteryLevel;
	}

	public void depleatBattery() {
		GameManager.gameData.shipData.batteryLevel = 0;
	}

	public void rechargeBattery(float amount) {
		// An empty battery is left untouched here; tryAutoRefill and jumpStartBattery lift it
		// above zero first. The result is capped at 100.
		if(GameManager.gameData.shipData.batteryLevel > 0) {
			GameManager.gameData.shipData.batteryLevel = 
					Mathf.RoundToInt(GameManager.gameData.shipData.batteryLevel);
			GameManager.gameData.shipData.batteryLevel += Mathf.RoundToInt(amount);
			if(GameManager.gameData.shipData.batteryLevel > 100) {
				GameManager.gameData.shipData.batteryLevel = 100;
			}
			handleBatteryLow();
		}
	}

	public void jumpStartBattery() {
		if(GameManager.gameData.shipData.batteryLevel <= 0) {
			// Works only from empty and gives 10 units, enough for rechargeBattery to work
			// afterwards.
			GameManager.gameData.shipData.batteryLevel = 10;
			outSignal.emit("isSwitchedOn");
			emitBatterySparks();
		}
	}

	public void setTension(float tension) {
		this.tension = tension;
	}
}
