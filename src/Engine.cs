/*
 * Runs a turn-based vehicle engine. After ignition, idle physics ticks charge a move distance from
 * the fuel-injection rate, up to a cap set by the throttle. A forward press spends that charge as
 * a motion vector, which FixedUpdate plays out over later ticks, and when the move ends heat
 * builds up, map objects take a turn and the radar updates. Fuel is drawn from the selected tank
 * in GameManager.gameData.shipData, collision raycasts shorten a move before it hits, and state
 * changes reach other components as named signals on outSignal. Ignition starts in switchOnOff,
 * which queues a startup task; trySwitchOn adds random progress on each call and completes that
 * task when it starts the engine.
 */
using UnityEngine;
using System.Linq;
using Random=UnityEngine.Random;
using System;


public class Engine: MonoBehaviour{
	
	public float jumptStartElectricalComsumption = 0.1f;
	public float coolDownRate = 0.1f;
	public float batteryRechargeRate = 0.01f;
	/// <summary>
	/// Upper bound of the random engine damage taken at each move end while heat is above 90; the
	/// lower bound is a tenth of it.
	/// </summary>
	public float heatMaxDamage = 10f;
	/// <summary>
	/// Degrees added to rot on each FixedUpdate while a rotation flag is held, scaled by
	/// rotSpeedMult.
	/// </summary>
	public float rotSpeed = 1f;
	/// <summary>
	/// Factor on the idle charge gain when the ship reports a faulty engine; 0.5 halves it.
	/// </summary>
	public float engineFaultyPenalty = 0.5f;
	
	/// <summary>
	/// Scales the fuel cost of a move: a charge of 2 distance units costs 10 before the burn-rate
	/// and energy weights in getFuelConsumption.
	/// </summary>
	private float fuelMoveConsumption = 10f;
	/// <summary>
	/// Share of the per-tick injection rate that becomes charged distance while idle; a rate of
	/// 0.15 gains 0.105 per tick.
	/// </summary>
	private float rechargeSpeedMultiplier = 0.7f;
	
	public Transform gamePawn;
	public ParticleSystem smoke;
	
    private bool switchedOn;
    private ElectricalGroup electricalGrp;
    private GameManager game;
    private RadarComp radar;
    /// <summary>
    /// Remaining displacement of the current move; each tick a tenth of it, times the weight
    /// multiplier, is applied and subtracted, so it shrinks geometrically.
    /// </summary>
    private Vector3 moveVec = new Vector3(0, 0, 0);
    
    private float fuelLevel;
    private float fuelLevel2;
    private bool useTank1 = true;
    
    private Computer computer;
    private GameSimulator gameSim;
    private Ship ship;
    private LandShip landShip;
    
    /// <summary>
    /// Top of the range that setFuelThrottle maps its 0..1 input onto; the throttle also becomes
    /// the cap on charged distance.
    /// </summary>
    private float maxFuelThrottle = 2;
    /// <summary>
    /// Top of the range that setFuelErogationRate maps its 0..1 input onto.
    /// </summary>
    private float maxFuelErogationRate = 0.1f;
    
    /// <summary>
    /// Charged distance while idle and remaining distance while moving; it is also what getRPM
    /// shows once the engine runs.
    /// </summary>
    private float estimatedMoveDist = 0;
    private float rot = 0;
    private float fuelThrottle = 0;
    private float fuelErogationRate = 0;
    private float boostCoolDownRate = 1f;
    private float boostBurnRate = 1f;
    /// <summary>
    /// Accumulated engine heat, recomputed at each move end by produceHeat and clamped to 100
    /// there.
    /// </summary>
    private float heat = 0;
    private bool moving = false;
    /// <summary>
    /// Set when heat first passes 70 so the warning is logged once, until releaseHeat clears it.
    /// </summary>
    private bool criticalHeatPointReached = false;
    /// <summary>
    /// Per-tick copy of fuelThrottle, or 0.1 with an empty active tank; it caps the charge and
    /// bounds the forward collision check.
    /// </summary>
    private float maxMoveDist = 0f;
    private Color tankActiveColor;
    private Color tankInactiveColor;
    /// <summary>
    /// Startup progress: trySwitchOn only moves startupAnim from 0 to 1, so the random increments
    /// of startupAccum decide when ignition completes.
    /// </summary>
    private int startupAnim = 0;
	private bool wasPlayingTurnSound = false;
	private bool fuelLowWarned = false;
	private bool fuelOverWarned = false;
	private SwithEngineOnTask switchEngineOnTask;
	private Signal outSignal = new Signal();
	private bool moveAheadPressed = false;
	private bool rotLeftKeyPressed = false;
	private bool rotRightKeyPressed = false;
	/// <summary>
	/// Set once a collision has trimmed the current move. It blocks further collision checks and
	/// idle charging until endMotion or switchOff clears it.
	/// </summary>
	private bool colliding = false;
	private string lastPlayedMoveSound = "";
	/// <summary>
	/// Measures how long a full charge takes: while timingRecharge is set, rechargeTime counts
	/// seconds and timingDist sums the injection rate.
	/// </summary>
	private bool timingRecharge = false;
	private float rechargeTime = 10f;
	private float timingDist = 0f;
	/// <summary>
	/// Volume of move sounds; it drops by 0.02 per move down to 0.8, is reset to 1 at ignition, and
	/// also scales cockpit shake.
	/// </summary>
	private float moveSoundVolume = 1f;
	private bool autoRefillEnabled = false;
	/// <summary>
	/// Cleared during the guided helper checks that startEngine begins; while false, forward and
	/// rotation presses are ignored.
	/// </summary>
	private bool motionInputAllowed = true;
	private Signal bootedSignal = new Signal();
	private Signal electricalSignal = new Signal();
	/// <summary>
	/// Rotation speed factor set by the direction lever and reset to 1 when rotation is released.
	/// </summary>
	private float rotSpeedMult = 1f;
	private int raycastMask;
	private int mapObjLayer;
	private bool readyToMove;
	private int startupAccum;
	
	/// <summary>
	/// Looks up the object named landGame by name on every call and returns its Engine component.
	/// </summary>
	public static Engine getInstance(){
		return GameObject.Find("landGame").GetComponent<Engine>();
	}
	
	/// <summary>
	/// Caches the singletons, subscribes to computer boot and electrical switch changes by their
	/// signal paths, builds the raycast mask and resets state; reset needs gamePawn and smoke to be
	/// assigned.
	/// </summary>
	private void Awake(){
		electricalGrp = ElectricalGroup.getInstance();
		game = GameManager.getInstance();
		computer = Computer.getInstance();
		gameSim = GameSimulator.getInstance();
		ship = Ship.getInstance();
		landShip = LandShip.getInstance();
		radar = GameObject.Find("radarObj").GetComponent<RadarComp>();
		
		bootedSignal.connect("game.Computer.isBooted", this.computerBooted);
		electricalSignal.connect("landGame.ElectricalGroup.isSwitchedOn", this.electricalSwitched);
		
		// Raycasts test only layers 9 and 10, so the mask is 512 | 1024 = 1536.
		mapObjLayer = 9;
		int islandObjLayer = 10;
		raycastMask = (1 << mapObjLayer) | (1 << islandObjLayer);
		
		reset();
	}
	
	public Signal getSignal(){
		return outSignal;
	}
	
	/// <summary>
	/// Returns every motion, heat, tank-selection and warning field to its start value and stops
	/// the smoke; tank levels in gameData are left unchanged.
	/// </summary>
	public void reset(){
		rotSpeedMult = 1f;
		startupAccum = 0;
		readyToMove = false;
		autoRefillEnabled = false;
		motionInputAllowed = true;
		moveSoundVolume = 1f;
		switchedOn = false;
		moveVec = new Vector3(0, 0, 0);
		estimatedMoveDist = 0;
		rot = 0;
		fuelThrottle = 0;
		fuelErogationRate = 0;
		heat = 0;
		moving = false;
		criticalHeatPointReached = false;
		useTank1 = true;
		maxMoveDist = 0;
		startupAnim = 0;
		wasPlayingTurnSound = false;
		maxFuelThrottle = 2;
		maxFuelErogationRate = 0.1f;
		boostCoolDownRate = 1f;
		boostBurnRate = 1f;
		fuelLowWarned = false;
		fuelOverWarned = false;
		moveAheadPressed = false;
		rotLeftKeyPressed = false;
		rotRightKeyPressed = false;
		colliding = false;
		lastPlayedMoveSound = "";
		
		timingRecharge = false;
		rechargeTime = 10f;
		timingDist = 0f;
		
		gamePawn.rotation = Quaternion.AngleAxis(0, Vector3.forward);
		
		smoke.Clear();
		smoke.Stop();
	}
	
	/// <summary>
	/// Announces that the start condition may now hold, so listeners can query
	/// shouldEngineBeStarted.
	/// </summary>
	private void computerBooted(){
		outSignal.emit("shouldEngineBeStarted");
	}
	
	/// <summary>
	/// Ignored while off the ground. Otherwise it refreshes the fuel LEDs and shuts the engine down
	/// when electrical power goes off.
	/// </summary>
	private void electricalSwitched(){
		if(landShip.isZeppelingOffGround()){return;}
		updateFuelLed();
		if(!electricalGrp.isSwitchedOn()){
			switchOff();
		}
	}
	
	/// <summary>
	/// Runs each tick before the pawn moves. It casts along moveVec for its full length and, on a
	/// blocking hit, trims the move to stop short of the obstacle. Example: a hit 5 units away
	/// leaves a move of length 4.5; a hit under 1 unit cancels the move.
	/// </summary>
	private void modifyMoveVecToCollisions(){
		if(colliding){return;}
		RaycastHit hit;
		if(Physics.Raycast( new Ray(gamePawn.position, moveVec),  out hit,  moveVec.magnitude, raycastMask)){

			bool doCollide=false;
			// Layer-9 objects block only while their integrity is above 0; a hit on any other
			// masked layer always blocks.
			if(hit.collider.gameObject.layer == mapObjLayer){
				if(hit.collider.gameObject.GetComponent<MapObject>().getIntegrity() > 0){
					doCollide = true;
				}
			} else {
				doCollide = true;
			}
			if(doCollide){
				moveVec.Normalize();
				if(hit.distance < 1){
					moveVec *= 0;
				} else {
					moveVec *= hit.distance * 0.9f;
				}
				// Damage is taken once per move, because colliding now skips this check until the
				// move ends.
				landShip.takeCollisionDamage();
				colliding = true;
			}
		}
	}
	
	/// <summary>
	/// Only a faulty engine with energy below 0.8 misbehaves: each tick has a 2-in-100 chance of
	/// cutting the charged distance to 50-90% and a 1-in-1000 chance of sparks.
	/// </summary>
	private void handleFaults(){
		if(landShip.isEngineFaulty() && landShip.getEngineEnergy() < 0.8f){
			if(Random.Range(0, 100) < 2){
				estimatedMoveDist *= Random.Range(0.5f, 0.9f);
			}
			if(Random.Range(0, 1000) < 1){
				electricalGrp.emitEngineSparks();
			}
		}
	}
	
	public bool isReadyToMove(){
		return readyToMove;
	}
	
	/// <summary>
	/// While the engine is on, advances the pawn by a tenth of the remaining move scaled by the
	/// weight multiplier, and once the move is spent, charges estimatedMoveDist toward maxMoveDist.
	/// Example: injection 0.1 at full engine energy gives a rate of 0.15, so each idle tick adds
	/// 0.105 and a cap of 2 is reached after 20 ticks.
	/// </summary>
	private void updateMoveDist(){
		if(!switchedOn){return;}

		maxMoveDist = fuelThrottle;
		// With the active tank empty, the cap drops to 0.1 whatever the throttle.
		if(getActiveTankFuelLevel() == 0){
			maxMoveDist = 0.1f;
		}
		float fromMoveVecToVectorMult = 0.1f;
		float weightToEngineMult = landShip.getWeightToEngineMultiplier();
		// A weight multiplier below 1 shrinks each step, so the move lasts more ticks; with
		// multiplier 1, a move of 2 falls to 0.1 or less after 29 ticks.
		Vector3 moveStep = moveVec*fromMoveVecToVectorMult*weightToEngineMult;
		gamePawn.position = gamePawn.position + moveStep;
		moveVec -= moveStep;

		// Charging happens only when no move remains and no collision is pending; any remainder
		// under 0.1 is discarded.
		if(moveVec.magnitude <= 0.1f && !colliding){
			moveVec = new Vector3(0, 0, 0);
			float gainRate = getFuelErogationRate();
			if(landShip.isEngineFaulty()){
				gainRate *= engineFaultyPenalty;
			}
			estimatedMoveDist += gainRate * rechargeSpeedMultiplier;
			
			// Crossing the cap clamps the charge and emits isReadyToMove once; handleInputToMove
			// clears readyToMove when the charge is spent.
			if(estimatedMoveDist > maxMoveDist){
				estimatedMoveDist = maxMoveDist;
				if(!readyToMove){
					readyToMove = true;
					outSignal.emit("isReadyToMove");
				}
			}
		} else {
			// During a move the charge mirrors the remaining distance, so getRPM falls as the pawn
			// travels.
			estimatedMoveDist = moveVec.magnitude;
		}
	}
	
	/// <summary>
	/// Returns -1 while a measurement is running; otherwise it returns the last measured seconds,
	/// which is 10 when the engine was faulty or had a zero cap.
	/// </summary>
	public float getRechargeRateTime(){
		if(timingRecharge){return -1;}
		return rechargeTime;
	}
	
	public void startTimingRechargeRate(){
		rechargeTime = 0;
		timingRecharge = true;
		timingDist = 0;
	}
	
	/// <summary>
	/// Each tick adds the current injection rate, without the 0.7 charge factor or the fault
	/// penalty, and adds the tick time. A faulty engine or a zero cap forces 10 seconds, which ends
	/// timing at once because it exceeds 5. Otherwise timing stops when the summed rate reaches
	/// maxMoveDist or after 5 seconds, and stats are then refreshed.
	/// </summary>
	private void updateRechargeTime(){
		if(!timingRecharge){return;}
		timingDist += getFuelErogationRate();
		rechargeTime += Time.deltaTime;
		if(landShip.isEngineFaulty() || maxMoveDist == 0){
			rechargeTime = 10;
		}
		if(timingDist >= maxMoveDist || rechargeTime > 5){
			timingRecharge = false;
			landShip.updateStats();
		}
	}
	
	/// <summary>
	/// Deducts the cost of the move just launched from the selected tank, clamping at 0. It then
	/// raises warnings, may auto-refill, and may flag an eject when both tanks are empty.
	/// </summary>
	private void consumeMotionFuel(){
		float cons = getFuelConsumption();
		float fuelTankLevel = GameManager.gameData.shipData.fuelTank1;
		if(!useTank1){
			fuelTankLevel = GameManager.gameData.shipData.fuelTank2;
		}
		// An already empty tank switches the engine off, but the deduction and the checks below
		// still run.
		if(fuelTankLevel == 0){
			switchOff();
		}
		
		float newFuelTankLevel =0;
		int tankOrdnal = 1;
		if(useTank1){
			GameManager.gameData.shipData.fuelTank1 -= cons;
			if(GameManager.gameData.shipData.fuelTank1 < 0){
				GameManager.gameData.shipData.fuelTank1 = 0;
			}
			newFuelTankLevel = GameManager.gameData.shipData.fuelTank1;
		} else {
			tankOrdnal = 2;
			GameManager.gameData.shipData.fuelTank2 -= cons;
			if(GameManager.gameData.shipData.fuelTank2 < 0){
				GameManager.gameData.shipData.fuelTank2 = 0;
			}
			newFuelTankLevel = GameManager.gameData.shipData.fuelTank2;
		}
		
		// The low-fuel warning fires once per tank selection, when the level lands between 0 and
		// 20; switchTank and refillActiveTank re-arm it.
		if(!fuelLowWarned && newFuelTankLevel > 0 && newFuelTankLevel < 20f){//fuelLow
			fuelLowWarned = true;
			computer.sendLogWarn(computer.translateString(Computer.mainBuffer, "tank ") + tankOrdnal + computer.translateString(Computer.mainBuffer, " fuel low"));
			updateFuelLed();
			// A critical warning is added only when both tanks are under 20 and no fuel refill
			// resource is on board.
			if(GameManager.gameData.shipData.fuelTank1 < 20f && GameManager.gameData.shipData.fuelTank2 < 20f && !shipHasFuelResource()){
				landShip.displayFuelLowCriticalWarning();
			}
		}
			
		// Marks the transition to empty, when this move drained the last fuel.
		if(!fuelOverWarned && newFuelTankLevel == 0 && fuelTankLevel > 0){
			fuelOverWarned = true;
			updateFuelLed();
		}
		
		// Auto-refill uses up one fuel refill resource and fills the active tank to 100, which
		// also keeps the tank-empty warning below from firing.
		if(newFuelTankLevel == 0 && autoRefillEnabled && shipHasFuelResource()){
			autoRefillFuel();
		}
		if(fuelTankLevel > 0 && getActiveTankFuelLevel() == 0){
			landShip.displayTankEmptyCriticalWarning();
		}
		
		if(GameManager.gameData.shipData.fuelTank1 == 0 && GameManager.gameData.shipData.fuelTank2 == 0){
			landShip.possiblyNeedsEject();
		}
	}
	
	/// <summary>
	/// Emits LED signal names for each tank from its level: above 20, three signals including
	/// green; between 0 and 20, red and yellow; at 0, the same two in the other order.
	/// </summary>
	public void updateFuelLed(){
		float level1 = GameManager.gameData.shipData.fuelTank1;
		if(level1 > 20f){
			outSignal.emit("fuelLedRed1");
			outSignal.emit("fuelLedYellow1");
			outSignal.emit("fuelLedGreen1");
		} else if(level1 >0 && level1 < 20f){
			outSignal.emit("fuelLedRed1");
			outSignal.emit("fuelLedYellow1");
		} else if(level1 == 0){
			outSignal.emit("fuelLedYellow1");
			outSignal.emit("fuelLedRed1");
		}
		
		float level2 = GameManager.gameData.shipData.fuelTank2;
		if(level2 > 20f){
			outSignal.emit("fuelLedRed2");
			outSignal.emit("fuelLedYellow2");
			outSignal.emit("fuelLedGreen2");
		} else if(level2 >0 && level2 < 20f){
			outSignal.emit("fuelLedRed2");
			outSignal.emit("fuelLedYellow2");
		} else if(level2 == 0){
			outSignal.emit("fuelLedYellow2");
			outSignal.emit("fuelLedRed2");
		}
	}
	
	private bool shipHasFuelResource(){
		if(ship.findResourceByName("fuel refill") != null){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Its one caller here checks shipHasFuelResource first, so a refill resource exists when it is
	/// discarded.
	/// </summary>
	private void autoRefillFuel(){
		Resource refill = ship.findResourceByName("fuel refill");
		ship.discardResource(refill);
		refillActiveTank();
		computer.sendLogInternal("tank auto-refilled");
	}
	
	/// <summary>
	/// The per-tick order matters. The move-end check reads moveVec before this tick's step, and
	/// collisions trim moveVec before updateMoveDist applies it. The rotation is written before
	/// handleInputToMove changes rot, so a turn shows on the following tick.
	/// </summary>
	private void FixedUpdate () {
		if(!switchedOn){
			if(wasPlayingTurnSound){
				landShip.stopSound("turningContinueSound");
			}
		}
		computer.updateGps(gamePawn.position, gamePawn.up);
		if(moving && moveVec.magnitude <= 0.1f){
			endMotion();
		}
		if(moving){
			// Shake strength follows moveSoundVolume: 1 maps to 1 and the floor of 0.8 maps to
			// 0.1.
			ship.shake(GameUtils.remap(moveSoundVolume, 0.8f, 1f, 0.1f, 1f), "cockpitTrembleSound");
		}
		modifyMoveVecToCollisions();
		updateMoveDist();
		updateRechargeTime();
		gamePawn.rotation = Quaternion.AngleAxis(rot, Vector3.forward);
		handleFaults();
		handleInputToMove();
	}
	
	public float getPlayerRot(){
		return rot;
	}
	
	/// <summary>
	/// A held forward press takes priority over rotation, and it launches a move only once the
	/// charge is full. readyToMove is cleared before the signal is emitted, so listeners see the
	/// drop.
	/// </summary>
	private void handleInputToMove(){
		if(moveAheadPressed){
			if(readyToMove){
				readyToMove = false;
				outSignal.emit("isReadyToMove");
				moveAhead();
			}
		} else {
			if(rotLeftKeyPressed){
				rotate(rotSpeed * rotSpeedMult);
			} else if(rotRightKeyPressed){
				rotate(-rotSpeed * rotSpeedMult);
			}
		}
	}
	
	/// <summary>
	/// Only one PullAnimTask may exist at a time; further clicks are dropped while one is queued.
	/// </summary>
	public void heatReleaseClicked(){
		if(game.findTaskByType<PullAnimTask>() != null){
			return;
		}
		PullAnimTask pullTask = new PullAnimTask();
		pullTask.pullerObj = GameObject.Find("heatReleasePuller");
		game.addTask(pullTask);
	}
	
	/// <summary>
	/// Steam volume follows the heat being vented, so heat 70 plays at 0.7; clearing the critical
	/// flag re-arms the warning at 70.
	/// </summary>
	public void releaseHeat(){
		if(heat == 0){return;}
		if(!landShip.soundIsPlaying("steamSound2")){
			landShip.playSound("steamSound2", heat / 100f, false, 0);
		}
		
		heat = 0;
		criticalHeatPointReached = false;
		if(smoke.isPlaying){
			smoke.Stop();
		}
		outSignal.emit("heatLedChanged");
	}
	
	/// <summary>
	/// True only when the engine is off, the ship is on the ground, the computer is booted and
	/// electrical power is on.
	/// </summary>
	public bool shouldEngineBeStarted(){
		if(switchedOn || landShip.isZeppelingOffGround()){return false;}
		if(computer.isBooted() && electricalGrp.isSwitchedOn() && !switchedOn){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Zeroes heat and stops the smoke, without the sound and LED signal of releaseHeat; during
	/// helper check 2 it shows that check's next display.
	/// </summary>
	public void releaseHeatDone(){
		heat = 0;
		computer.sendLogInternal("engine heat released");
		smoke.Stop();
		if(GameManager.gameData.helperCheck == 2){
			computer.displayHelperCheck2();
		}
	}
	
	/// <summary>
	/// Predicts heat after the next move. Injected power is throttle times the share of maximum
	/// injection times 10, weighted from 1.5 at zero engine energy down to 0.5 at full; it is added
	/// to current heat and the sum is scaled by boostCoolDownRate. Example: heat 0, throttle 2,
	/// full injection and energy 1 give 2*1*10*0.5 = 10.
	/// </summary>
	public float getExpectedHeatValue(){
		if(!switchedOn){ return 0f;}
		float iPowerMaxRate = fuelErogationRate / maxFuelErogationRate;
		float iPowerVal = fuelThrottle * iPowerMaxRate * 10;
		float iPowerWeight = GameUtils.remap(landShip.getEngineEnergy(), 0f, 1f, 1.5f, 0.5f);
		return (heat + iPowerVal * iPowerWeight) * boostCoolDownRate;
	}
	
	/// <summary>
	/// Cost grows with the charged distance at 10 per 2 units. It is then multiplied by a burn-rate
	/// weight (0.9 at boost 1.2, 0.5 at boost 2) and an energy weight (1 at zero energy, 0.5 at
	/// full). Example: distance 2, boost 1.2 and energy 1 give 10*0.9*0.5 = 4.5.
	/// </summary>
	private float getFuelConsumption(){
		float paceMult = 2f;
		
		float condBase = fuelMoveConsumption*(getEstimatedMoveDist()/paceMult);
		
		float iBurnRateVal = GameUtils.remap(boostBurnRate, 1.2f, 2f, 0.9f, 0.5f);
		
		float engineEnergy = landShip.getEngineEnergy();
		
		float ieWeight = GameUtils.remap(engineEnergy, 0f, 1f, 1f, 0.5f);
		
		return condBase * iBurnRateVal * ieWeight;
	}
	
	/// <summary>
	/// Tank 1 level after the next move, or its current level when tank 2 is selected; the level
	/// reads 0 while the engine is off.
	/// </summary>
	public float getExpectedFuelLevel1(){
		float predTank1Level = getFuelLevel() - getFuelConsumption();
		if(!useTank1){
			predTank1Level = getFuelLevel();
		}
		return predTank1Level;
	}
	
	/// <summary>
	/// Bands the predicted heat: below 10 is low, below 18 is good, anything else is high; the
	/// example in getExpectedHeatValue lands exactly on good.
	/// </summary>
	public string getExpectedHeat(){
		float heatVal = getExpectedHeatValue();
		string retVal = "";
		if(heatVal < 10f){
			retVal = computer.translateString(-1, "low");
		} else if(heatVal < 18f){
			retVal = computer.translateString(-1, "good");
		} else {
			retVal = computer.translateString(-1, "high");
		}
		return retVal;
	}
	
	/// <summary>
	/// Starts smoke and steam only when the smoke is not already playing, so repeated calls do not
	/// restart it.
	/// </summary>
	public void releaseSmoke(){
		if(!smoke.isPlaying){
			smoke.Play();
			if(!landShip.soundIsPlaying("steamSound")){
				landShip.playSound("steamSound", 0.5f, false, 0);
			}
		}
	}
	
	public void stopSmoke(){
		if(smoke.isPlaying){
			smoke.Stop();
		}
	}
	
	/// <summary>
	/// Runs at each move end, so heat becomes the prediction and builds up move by move. Above 90
	/// it is capped at 100, and each such move end deals random engine damage; between 70 and 90, a
	/// single warning is logged.
	/// </summary>
	private void produceHeat(){
		heat = getExpectedHeatValue();
		
		if(heat > 90){
			if(heat > 100){
				heat = 100;
			}
			releaseSmoke();
			bool ignoreMessage = true;
			landShip.takeDamage("engine", Random.Range(heatMaxDamage*0.1f, heatMaxDamage), ignoreMessage);
			computer.sendLogDanger("engine damaged from heat");
		} else if(heat > 70 && !criticalHeatPointReached){
			criticalHeatPointReached = true;
			computer.sendLogWarn("heat level too high!");
			outSignal.emit("heatLedChanged");
		}
	}
	
	/// <summary>
	/// Turns the charged distance into a move along the pawn's up axis. Fuel is charged here,
	/// before updateMoveDist starts replacing estimatedMoveDist with the remaining distance, so the
	/// cost uses the full charge.
	/// </summary>
	private void moveAhead(){
		moveVec = gamePawn.up * estimatedMoveDist;
		consumeMotionFuel();
		
		landShip.stopSound(lastPlayedMoveSound);
		landShip.engineMoveStart();
		// An integer Range(0, 2) yields 0 or 1, which picks one of two move sound variants.
		string soundToPlay = "moveUnderwaterSound" + UnityEngine.Random.Range(0, 2);
		landShip.playSound(soundToPlay, moveSoundVolume);
		if(moveSoundVolume > 0.8f){
			moveSoundVolume -= 0.02f;
			if(moveSoundVolume < 0.8f){
				moveSoundVolume = 0.8f;
			}
		}
		lastPlayedMoveSound = soundToPlay;
		moving = true;
		game.storyScript.engineMoveAhead();
		
		if(landShip.getWeightToEngineMultiplier() < 1){
			computer.sendLogWarn("storage weight exceeding limit");
			computer.sendLogWarn("engine efficiency compromised");
		}
	}
	
	public void setPlayerRot(float value){
		rot = value;
		gamePawn.rotation = Quaternion.AngleAxis(rot, Vector3.forward);
	}
	
	/// <summary>
	/// Called on each tick that a rotation flag is held; the looping sound starts once and plays
	/// until rotateKeyReleased, or a tick with the engine off, stops it.
	/// </summary>
	private void rotate(float amount){
		rot += amount;
		ship.shake(GameUtils.remap(moveSoundVolume, 0.8f, 1f, 0.1f, 0.5f), "cockpitTrembleSound");
		playTurningSound();
	}
	
	public void setMotionInputAllowed(bool state){
		motionInputAllowed = state;
	}
	
	/// <summary>
	/// The checks run in order. A press that would drain the battery is refused even while input is
	/// locked, and locked input then clears the flag. An engine that is off only warns here, but
	/// getFuelThrottle then returns 0, so the press is cancelled as low pressure. Energy below 0.2,
	/// a throttle below 0.2 (input 0.1), or an injection rate below 0.01 also cancel it.
	/// </summary>
	public void moveAheadKeyPressed(bool pressed){
		if(pressed && electricalGrp.willBatteryDieWithNextAction()){
			computer.sendLogWarn("battery insufficient");
			computer.sendLogWarn("reduce consumption");
			computer.sendLogWarn("action aborted");
			moveAheadPressed = false;
			return;
		}
		if(!motionInputAllowed){
			moveAheadPressed = false;
			return;
		}
		
		moveAheadPressed = pressed;
		
		if(pressed){
			if(!switchedOn){
				computer.sendLogWarn("engine is off");
			}
			float engineEnergy = landShip.getEngineEnergy();
			if(engineEnergy < 0.2f){
				computer.sendLogWarn("engine energy flow low");
				moveAheadPressed = false;
				return;
			}
			
			if(getFuelThrottle() < 0.2f || getFuelErogationRate() < 0.01f){
				computer.sendLogWarn("engine pressure low");
				moveAheadPressed = false;
				return;
			}
		}
	}
	
	/// <summary>
	/// Animates the lever that matches the current press flags, so it reflects whichever press
	/// handler ran before it. Forward wins over rotation; left drives the direction lever toward
	/// half of limitOff and right toward half of limitOn. A release springs both levers back.
	/// </summary>
	public void movePhysicalLevers(bool keyPressed, string keyDown){
		if(keyPressed){
			if(moveAheadPressed){
				MovementLeverAnimTask forwardTask = new MovementLeverAnimTask();
				forwardTask.lever = GameObject.Find("forwardLeverObj").GetComponent<MovementLeverComp>();
				forwardTask.targetValue = forwardTask.lever.limitOn * 0.5f;
				forwardTask.keyDown = keyDown;
				game.addTask(forwardTask);
			} else if(rotLeftKeyPressed){
				MovementLeverAnimTask rotationTask = new MovementLeverAnimTask();
				rotationTask.lever = GameObject.Find("directionLeverObj").GetComponent<MovementLeverComp>();
				rotationTask.targetValue = rotationTask.lever.limitOff * 0.5f;
				rotationTask.keyDown = keyDown;
				game.addTask(rotationTask);
			} else if(rotRightKeyPressed){
				MovementLeverAnimTask rotationTask = new MovementLeverAnimTask();
				rotationTask.lever = GameObject.Find("directionLeverObj").GetComponent<MovementLeverComp>();
				rotationTask.targetValue = rotationTask.lever.limitOn * 0.5f;
				rotationTask.keyDown = keyDown;
				game.addTask(rotationTask);
			}
		} else {
			GameObject.Find("forwardLeverObj").GetComponent<MovementLeverComp>().springBack();
			GameObject.Find("directionLeverObj").GetComponent<MovementLeverComp>().springBack();
		}
	}
	
	/// <summary>
	/// Refused while input is locked or the engine is off; setting one flag clears the other, so
	/// only one direction turns.
	/// </summary>
	public void rotateLeftKeyPressed(){
		if(!motionInputAllowed){return;}
		if(!switchedOn){
			computer.sendLogWarn("engine is off");
			return;
		}
		rotLeftKeyPressed = true;   
		rotRightKeyPressed = false;
	}
	
	public void rotateRightKeyPressed(){
		if(!motionInputAllowed){return;}
		if(!switchedOn){
			computer.sendLogWarn("engine is off");
			return;
		}
		rotLeftKeyPressed = false;
		rotRightKeyPressed = true;
	}
	
	/// <summary>
	/// Rechecks the forward path as well, because the new heading may face an obstacle.
	/// </summary>
	public void rotateKeyReleased(){
		rotSpeedMult = 1f;
		rotLeftKeyPressed = false;
		rotRightKeyPressed = false;
		if(wasPlayingTurnSound){
			landShip.stopSound("turningContinueSound");
			wasPlayingTurnSound = false;
		}
		checkImminentCollision();
	}
	
	/// <summary>
	/// Casts forward along the pawn's up axis for maxMoveDist with the same blocking rule as
	/// modifyMoveVecToCollisions, and tells the radar whether a full move would hit.
	/// </summary>
	private void checkImminentCollision(){
		Ray r = new Ray(gamePawn.position, gamePawn.up);
		RaycastHit hit;
		bool emitSignal = false;
		if(Physics.Raycast(r, out hit, maxMoveDist, raycastMask)){
			if(hit.collider.gameObject.layer == mapObjLayer){
				if(hit.collider.gameObject.GetComponent<MapObject>().getIntegrity() > 0){
					emitSignal = true;
				}
			} else {
				emitSignal = true;
			}
		}
		radar.setImminentCollision(emitSignal);
	}
	
	private void playTurningSound(){
		if(!wasPlayingTurnSound){
			landShip.playSound("turningContinueSound", moveSoundVolume * 1.1f, true);
			wasPlayingTurnSound = true;
		}
	}
	
	/// <summary>
	/// Fills the selected tank up to 100. With tank 1 selected, the excess spills into tank 2,
	/// which is also capped at 100. Example: tank 1 at 90 plus 30 leaves tank 1 at 100 and adds 20
	/// to tank 2.
	/// </summary>
	public void increaseFuel(float amount){
		int tankOrdnal = 1;
		if(useTank1){
			GameManager.gameData.shipData.fuelTank1 += amount;
			if(GameManager.gameData.shipData.fuelTank1 > 100f){
				GameManager.gameData.shipData.fuelTank2 += GameManager.gameData.shipData.fuelTank1-100f;
				if(GameManager.gameData.shipData.fuelTank2 > 100f){
					GameManager.gameData.shipData.fuelTank2 = 100f;
				}
				GameManager.gameData.shipData.fuelTank1 = 100f;
			}
		} else {
			tankOrdnal = 2;
			GameManager.gameData.shipData.fuelTank2 += amount;
			if(GameManager.gameData.shipData.fuelTank2 > 100f){
				GameManager.gameData.shipData.fuelTank2 = 100f;
			}
		}
		computer.sendLogInternal("tank"+tankOrdnal+" refilled");
	}
	
	/// <summary>
	/// Each call while the computer is booted, power is on and the engine is off adds a random
	/// -4..7 to startupAccum and keeps the startup sound, shake and signal going. Once the sum
	/// reaches 100, the engine is started and the pending startup task is marked done; at an
	/// average gain of 1.5, that takes about 67 calls.
	/// </summary>
	public void trySwitchOn(){
		if(!computer.isBooted()){
			return;
		}
		if(!switchedOn && electricalGrp.isSwitchedOn()){
			if(startupAnim == 100 || startupAccum >= 100){
				startEngine();
				startupAccum = 0;
				startupAnim = 0;
				if(switchEngineOnTask != null){
					switchEngineOnTask.isDone = true;
					switchEngineOnTask = null;
				}
			} else {
				int animStartup =0;
				if(startupAnim == 0){
					animStartup = 1;
				}
				startupAccum += UnityEngine.Random.Range(-4, 8);
				startupAnim+= animStartup;
				if(startupAnim > 100){
					startupAnim = 100;
				}
				 
				electricalGrp.setTension(0.1f);
				ship.shake(0.9f, "cockpitTrembleSound");
				if(!landShip.soundIsPlaying("atomicEngineStartBeginSound")){
					landShip.playSound("atomicEngineStartBeginSound", 0.5f);
				}
				outSignal.emit("tryingEngineStart");
			}
		}
		
	}
	
	/// <summary>
	/// Starts only with fuel in the active tank and otherwise returns silently. On success it
	/// begins the recharge measurement, notifies listeners, starts a map-object turn, and logs the
	/// first five bound keys, so getBindedKeys must hold at least five entries.
	/// </summary>
	private void startEngine(){
		if(getActiveTankFuelLevel() > 0){
			switchedOn = true;
			startTimingRechargeRate();
			outSignal.emit("shouldEngineBeStarted");
			outSignal.emit("isSwitchedOn");	
			landShip.updateStats();
			startupAnim = 0;
			landShip.playSound("atomicEngineStartSound", 0.5f);
			gameSim.startMapObjsTurn();
			
			landShip.resetMaxEngineVolume();
			moveSoundVolume = 1f;
			
			computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "engine ignition")+": 100%");
			
			computer.sendLogInternal("engine started");
			computer.sendLogInternal("exploration controls:");
			
			for(int i=0; i<5; i++){
				string key = game.getBindedKeys().ElementAt(i).Key;
				string log = key;
				log = log + ": " + game.getBindedKeyForAction(key);
				computer.skipTranslation(Computer.mainBuffer);
				computer.sendLogInternal(log);
			}
			
			computer.sendLogInternal("battery connected to engine");
			
			Tracker.engineStarted();
			
			// Helper-check stages 0, 2, 4 and 6 lock motion input and the electrics; stage 2 also
			// presets heat to 70, the level at which produceHeat warns.
			if(GameManager.gameData.helperCheck == 0){
				computer.startHelperCheck1();
				motionInputAllowed = false;
				landShip.setElectricalLocked(true);
			} else if(GameManager.gameData.helperCheck == 2){
				heat = 70;
				computer.startHelperCheck2();
				motionInputAllowed = false;
				landShip.setElectricalLocked(true);
			} else if(GameManager.gameData.helperCheck == 4){
				computer.startHelperCheck3();
				motionInputAllowed = false;
				landShip.setElectricalLocked(true);
			} else if(GameManager.gameData.helperCheck == 6){
				computer.startHelperCheck4();
				motionInputAllowed = false;
				landShip.setElectricalLocked(true);
				landShip.receiveRadioMessage(StoryScript.getInstance().readText("radioMessages", 4), false);
			}
			
		}
	}
	
	/// <summary>
	/// True from the first trySwitchOn call until ignition completes or the engine is switched off.
	/// </summary>
	public bool tryingEngineStart(){
		if(startupAnim > 0){return true;}
		return false;
	}
	
	/// <summary>
	/// Closes a move: map objects take their turn, collision state clears so the next move is
	/// checked again, heat is produced, and the forward path is rechecked.
	/// </summary>
	private void endMotion(){
		radar.engineMoved();
		gameSim.startMapObjsTurn();
		moving = false;
		colliding = false;
		landShip.engineMoved();
		produceHeat();
		checkImminentCollision();
	}

	/// <summary>
	/// Does nothing while the computer waits for a helper check, so the engine stays on during a
	/// guided step. Otherwise it drops any move and charge, tells the electrical group the engine
	/// is off, and may flag an eject when the battery is dead.
	/// </summary>
	public void switchOff(){
		if(computer.isWaitingForCheck()){
			return;
		}
		if(switchedOn){
			landShip.playSound("engineShutdown", 1f, false, 0.8f);
		}
		moving = false;
		colliding = false;
		moveVec = new Vector3(0, 0, 0);
		estimatedMoveDist = 0;
		readyToMove = false;
		switchedOn = false;
		electricalGrp.setEngineState(false);
		startupAnim = 0;
		computer.sendLogInternal("engine is off");
		outSignal.emit("isSwitchedOn");
		outSignal.emit("isReadyToMove");
		landShip.updateStats();
		if(!electricalGrp.isBatteryAlive()){
			landShip.possiblyNeedsEject();
		}
	}
	
	/// <summary>
	/// Requires a nonzero battery level and fuel in the selected tank.
	/// </summary>
	public bool canBeTurnedOn(){
		if(electricalGrp.getBatteryLevel() == 0){
			return false;
		} 
		if(getActiveTankFuelLevel() == 0){
			return false;
		}
		return true;
	}
	
	public void interruptSwitchOn(){
	}

	/// <summary>
	/// Toggles the engine. Starting needs a booted computer and fuel in the selected tank, and
	/// neither direction works off the ground. A new startup task is queued only when none is
	/// pending, so repeated presses during startup add nothing.
	/// </summary>
	public void switchOnOff(){
		if(!switchedOn){
			if(!computer.isBooted()){
				return;
			}
			if(getActiveTankFuelLevel() == 0){
				computer.sendLogWarn (computer.translateString(Computer.mainBuffer, "tank") + getActiveTankId() + " " + computer.translateString(Computer.mainBuffer, "fuel over"));
				return;
			}
		}
		
		if(landShip.isZeppelingOffGround()){
			computer.sendLogInternal("engine disabled while off ground");
			return;
		}
		
		if (!switchedOn){
			if(switchEngineOnTask == null || switchEngineOnTask.isDone){
				electricalGrp.setEngineState(true);
					switchEngineOnTask = new SwithEngineOnTask();
					switchEngineOnTask.engine = this;
					game.addTask(switchEngineOnTask);
			}
		} else {
			switchOff();
		}
	}
	
	public bool isSwitchedOn(){
		return switchedOn;
	}
	
	public bool isFuelTank1Over(){
		if(GameManager.gameData.shipData.fuelTank1 == 0){
			return true;
		}
		return false;
	}
	
	public bool isFuelTank2Over(){
		if(GameManager.gameData.shipData.fuelTank2 == 0){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Reads 0 while the engine is off, which also zeroes the base of getExpectedFuelLevel1.
	/// </summary>
	public float getFuelLevel(){
		if(switchedOn){
			return GameManager.gameData.shipData.fuelTank1;
		}
		return 0;
	}
	
	public float getFuelLevel2(){
		if(switchedOn){
			return GameManager.gameData.shipData.fuelTank2;
		}
		return 0;
	}
	
	public bool isFuelTank1Low(){
		if(GameManager.gameData.shipData.fuelTank1 > 0 && GameManager.gameData.shipData.fuelTank1 < 20f){
			return true;
		}
		return false;
	}
	
	public bool isFuelTank2Low(){
		if(GameManager.gameData.shipData.fuelTank2 > 0 && GameManager.gameData.shipData.fuelTank2 < 20f){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// A selected tank that is empty does not count as active.
	/// </summary>
	public bool isTank1Active(){
		if(GameManager.gameData.shipData.fuelTank1 == 0){
			return false;
		}
		return useTank1;
	}
	
	public bool isTank2Active(){
		if(GameManager.gameData.shipData.fuelTank2 == 0){
			return false;
		}
		if(!useTank1){
			return true;
		}
		return false;
	}
	
	public int getActiveTankId(){
		if(useTank1){return 1;} 
		return 2; 
	}
	public float getActiveTankFuelLevel(){
		if(useTank1){ return GameManager.gameData.shipData.fuelTank1;} 
		return GameManager.gameData.shipData.fuelTank2;
	}
	
	public float getMaxMoveDist(){
		if(!switchedOn){return 0;}
		return maxMoveDist;
	}
	
	public bool isRotating(){
		if(rotLeftKeyPressed || rotRightKeyPressed){
			return true;
		}
		return false;
	}
	
	public bool isMoving(){
		if(moveVec.magnitude > 0){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// While off, shows startup progress once startupAccum is positive, so startupAnim 1 and
	/// startupAccum 49 read 1.5. While on, it reads the charged or remaining distance.
	/// </summary>
	public float getRPM(){
		if(!switchedOn){
			float ret = 0f;
			if(startupAccum > 0){
				ret = 1f + (startupAnim+startupAccum)/100f;
			}
			return ret;
		}
		return estimatedMoveDist;
	}
	
	public float getEstimatedMoveDist(){
		if(!switchedOn){return 0;}
		return estimatedMoveDist;
	}
	
	public float getCurrentMotionSpeed(){
		return moveVec.magnitude;
	}
	
	/// <summary>
	/// Maps input 0..1 onto 0..maxFuelThrottle, so input 0.5 gives throttle 1; raising it resets
	/// the ship's maximum engine volume, and updateMoveDist picks up the new cap on the next tick.
	/// </summary>
	public void setFuelThrottle(float value){
		float throttle = GameUtils.remap(value, 0, 1, 0, maxFuelThrottle);
		
		if(throttle > fuelThrottle){
			landShip.resetMaxEngineVolume();
		}
		
		fuelThrottle = throttle;
		landShip.updateStats();
	}
	
	public void setFuelThrottleVerbose(float value){
		setFuelThrottle(value);
		if(switchedOn){
			int percent = (int)(100f*(fuelThrottle/maxFuelThrottle));
			computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "engine power") + ": " + percent + "%");
		} else {
			computer.sendLogWarn("engine is off");
		}
		// maxMoveDist still holds last tick's value here, because updateMoveDist copies the new
		// throttle only on the next tick.
		checkImminentCollision();
	}
	
	public float getFuelThrottle(){
		if(!switchedOn){return 0;}
		return fuelThrottle;
	}
	
	public float getMaxFuelThrottle(){
		return maxFuelThrottle;
	}
	
	/// <summary>
	/// Maps input 0..1 onto 0..maxFuelErogationRate, so input 0.25 gives 0.025.
	/// </summary>
	public void setFuelErogationRate(float value){
		fuelErogationRate = GameUtils.remap(value, 0, 1, 0, maxFuelErogationRate);
		landShip.updateStats();
	}
	
	/// <summary>
	/// Changing injection discards any move in progress and the charge, clears readiness and
	/// restarts the recharge measurement, so charging begins again at the new rate.
	/// </summary>
	public void setFuelErogationRateVerbose(float value){
		setFuelErogationRate(value);
		moveVec *= 0;
		estimatedMoveDist = 0;
		
		startTimingRechargeRate();
		landShip.updateStats();
		readyToMove = false;
		outSignal.emit("isReadyToMove");
		outSignal.emit("fuelErogationChanged");
		if(switchedOn){
			int percent = (int)(100f*(fuelErogationRate/maxFuelErogationRate));
			computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "fuel injection") + ": " + percent + "%");
			if(GameManager.gameData.helperCheck == 2){
				computer.displayHelperCheck2();
			}
		} else {
			computer.sendLogInternal("engine is off");
		}
	}
	
	public float getMaxFuelErogationRate(){
		return maxFuelErogationRate;
	}
	
	/// <summary>
	/// Scales the set rate by engine energy, from 0 at zero energy to 1.5 at full; passing false
	/// returns the raw setting. The result is 0 while the engine is off.
	/// </summary>
	public float getFuelErogationRate(bool multEnergyFlow = true){
		if(!switchedOn){ return 0f;}
		float multiplier = fuelErogationRate;
		if(multEnergyFlow){
			multiplier *= GameUtils.remap(landShip.getEngineEnergy(), 0f, 1f, 0f, 1.5f);
		}
		return multiplier;
	}
	
	public float getHeat(){
		if(!switchedOn){return 0;}
		return heat;
	}
	
	/// <summary>
	/// The tank flips and the warnings re-arm even with a dead battery; only the LEDs, log and
	/// sound are skipped then.
	/// </summary>
	public void switchTank(bool dummyArg){
		useTank1 = !useTank1;
		fuelLowWarned = false;
		fuelOverWarned = false;
		if(electricalGrp.getBatteryLevel() == 0){return;}
		updateFuelLed();
		computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "switching to fuel tank") + " " + getActiveTankId());
		landShip.playSound("servoMotorSound", 0.5f);
	}
	
	public void setAutoRefill(bool state){
		autoRefillEnabled = state;
	}
	
	public void setBoostBurnRate(float amount){
		boostBurnRate = amount;
	}
	
	public float getBoostBurnRate(){
		return boostBurnRate;
	}
	
	public void setBoostCoolDownRate(float amount){
		boostCoolDownRate = amount;
	}
	
	public float getBoostCooldownRate(){
		return boostCoolDownRate;
	}
	
	/// <summary>
	/// Fills only the selected tank to 100 and re-arms its warnings.
	/// </summary>
	public void refillActiveTank(){
		if(useTank1){
			GameManager.gameData.shipData.fuelTank1 = 100;
		} else {
			GameManager.gameData.shipData.fuelTank2 = 100;
		}
		fuelLowWarned = false;
		fuelOverWarned = false;
		computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "tank ") + getActiveTankId() + computer.translateString(Computer.mainBuffer, " refilled"));
		updateFuelLed();
		landShip.playSound("pumpSound", 0.5f);
	}
	
	/// <summary>
	/// Only a positive lever value counts as a forward press, while a release always clears it.
	/// </summary>
	public void forwardLeverPressed(float leverVal){
		if(leverVal > 0f){
			moveAheadKeyPressed(true);
		}
	}
	
	public void forwardLeverReleased(object dummy){
		moveAheadKeyPressed(false);
	}
	
	/// <summary>
	/// The multiplier is stored before dispatch so rotate uses it; a lever value of 0 selects no
	/// direction.
	/// </summary>
	public void directionLeverPressed(float leverVal, float multiplier){
		rotSpeedMult = multiplier;
		if(leverVal < 0){
			rotateLeftKeyPressed();
		} else if(leverVal > 0){
			rotateRightKeyPressed();
		}
	}
	
	public void directionLeverReleased(object dummy){
		rotateKeyReleased();
	}
}
