/*
 * Runs the ship's land cockpit. Start gathers the scene objects and shared subsystems (ship,
 * engine, electrical group, computer, system menu, radar), subscribes to the boot, power and
 * weapon-plug signals, and then calls reset. After that, FixedUpdate advances engine sound,
 * stealth level, nethook (jammer) signal and porthole lighting on every physics step. Player
 * actions arrive as public calls from switches, buttons and resource menus. They change shared
 * state: the energy-flow split, weapon cover and charge, the jammed map object and its lock,
 * zeppelin take-off stages and the warning-light level. Each change is announced by name on
 * outSignal, so indicators can query the matching bool method. Resources are equipped or used
 * through reflection on method names stored in the resource.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using System.Reflection;

public class LandShip : MonoBehaviour {
	public GameObject mainLightObj;
	public Color warningLightColor;
	public Color batteryWarningLightColor;

	public GameObject ejectLidObj;
	public GameObject batterySwitchObj;
	public GameObject intercomObj;

	public Light    volumetricLight;
	public Light    windowLight;
	public Light    exteriorLight;
	public Light    crystalControlsLight;
	public GameObject portholeOcclusionObj;

	public GameObject weaponCoverObj;
	public GameObject weaponMatrixAnchorParent;
	public List<WeaponCableHandleComp> weaponMatrixPlugs;
	public GameObject energyPanelObj;
	public List<GameObject> weaponCoverMarks;
	public List<ParticleSystem> waterDripParticles;
	public List<GameObject> weaponCables;
	public GameObject       enginePanelObj;

	/// <summary>
	/// stealthMaxElectricalConsumption is the drain at 100% stealth power. Half of the engine heat
	/// is subtracted from the stealth level. The multipliers scale the normalized energy shares: a
	/// balanced share of 0.5 gives a stealth factor of 1 and a nethook factor of 2.
	/// </summary>
	const float stealthMaxElectricalConsumption = 3F;
	const float engineHeatStealthContribution = 0.5F;
	const float stealthEnergyMultiplier = 2;
	const float jammerEnergyMultiplier = 4;
	/// <summary>
	/// jammerLevel rises by this rate times the jammer multiplier on each FixedUpdate. At a
	/// balanced flow that is 0.003 * 2 = 0.006 per step, so it takes about 167 steps to go from 0
	/// to 1.
	/// </summary>
	public float jammerSignalIncrRate = 0.003F;
	public float jammerElectricalConsumption = 5;

	/// <summary>
	/// The fuel erogation ratio (current / max) at or below FUEL_EROG_TRESHOLD counts as a quiet
	/// engine for stealth. A system whose energy share is above ENERGY_REDIRECT_TRESHOLD counts as
	/// redirected, and a redirected system's fault is masked by the is*Faulty methods.
	/// </summary>
	const float FUEL_EROG_TRESHOLD = 0.55F;
	const float ENERGY_REDIRECT_TRESHOLD = 0.5F;

	/// <summary>
	/// Ids used by updateStats and by the next/prev cycling. STATS_SCREENS_MAX is the last id
	/// (energy flow), after which nextStatsScreen wraps to power.
	/// </summary>
	const int STATS_SCREEN_POWER = 0;
	const int STATS_SCREEN_ENGINE = 1;
	const int STATS_SCREEN_STEALTH = 2;
	const int STATS_SCREEN_JAMMER = 3;
	const int STATS_SCREEN_HULL = 4;
	const int STATS_SCREEN_ENERGY_FLOW = 5;
	const int STATS_SCREENS_MAX = 5;

	/// <summary>
	/// Warning-light levels. canReceiveRadioMessage compares them numerically, so any level above
	/// LIGHT_NORMAL blocks incoming radio.
	/// </summary>
	const int LIGHT_NORMAL = 0;
	const int LIGHT_STEALTH = 1;
	const int LIGHT_BATTERY = 2;

	/// <summary>
	/// Upper bound on resources equipped at the same time, checked by equipSlotsAvailable.
	/// </summary>
	int maxEquip = 4;

	/// <summary>
	/// updateEnergyFlow scales the three normalized shares by this value, so together they sum to
	/// 1.5 rather than 1.
	/// </summary>
	float energyMaxVal = 1.5F;
	/// <summary>
	/// The minimum threshold is applied to the camera bloom on reset. The maximum is handed to
	/// EjectingTask for the eject effect.
	/// </summary>
	public static float bloomMaxThreshold = -25;
	public static float bloomMinThreshold = 0.26F;

	/// <summary>
	/// outSignal carries everything this class announces. The other three are subscriptions made in
	/// Start.
	/// </summary>
	Signal outSignal = new Signal();
	Signal bootedSignal = new Signal();
	Signal electricalOnSignal = new Signal();
	Signal weaponMatrixPlugSignal = new Signal();

	Ship        ship;
	Engine      engine;
	ElectricalGroup electricalGrp;
	RadarComp   radar;
	GameManager game;
	Computer    computer;

	/// <summary>
	/// stealthLevel is recomputed every step in the range 0..100. stealthPower is the player's
	/// 0..100 setting. boostStealthRate is 1, or 2 while the stealth boost is equipped.
	/// </summary>
	float       stealthLevel = 100;
	float       boostStealthRate = 1;
	float       stealthPower;
	bool        jammerActive;
	float       jammerLevel;
	public float wallHitMaxDamage = 50;
	/// <summary>
	/// jammedMapObject is the current nethook candidate. jammedMapObjectLock turns true once a
	/// connection is attempted or forced, and stays true until unhookJammedTarget.
	/// weaponTargetMapObj is captured when the weapon fires.
	/// </summary>
	MapObject   jammedMapObject;
	bool        jammedMapObjectLock;
	MapObject   weaponTargetMapObj;

	/// <summary>
	/// -1 means no stats screen is selected yet, and updateStats then draws nothing. computerBooted
	/// switches it to the power screen.
	/// </summary>
	int             statsScreenId = -1;
	/// <summary>
	/// weaponType is decided by validateWeaponMatrixCode. Each shot or matrix effect subtracts
	/// weaponLevelConsumption from weaponLevel, so a full accumulator of 1 covers five uses.
	/// </summary>
	int             weaponType = WeaponCode.NullConfigType;
	float           weaponLevelConsumption = 0.2F;
	string          weaponName = "";
	float           maxEngineVolume = 2;
	Color           mainLightColor;
	/// <summary>
	/// Name of the field-note method that execFieldNoteDiscovery runs after a delay. It is filled
	/// by parseFieldNote callers.
	/// </summary>
	string          fieldNoteMethodStr = "";
	/// <summary>
	/// Multiplies incoming damage in takeDamage: 1 normally, 0.2 with the hull boost equipped.
	/// </summary>
	float           hullIntegrityBost = 1;

	/// <summary>
	/// The *EnergyIn fields hold the raw lever inputs. The un-suffixed fields are the normalized,
	/// scaled shares computed in updateEnergyFlow.
	/// </summary>
	float           engineEnergyIn;
	float           stealthEnergyIn;
	float           jammerEnergyIn;
	float           engineEnergy;
	float           stealthEnergy;
	float           jammerEnergy;

	bool            shouldEject;
	Bloom           cameraBloom;

	/// <summary>
	/// crystalLevel marks the zeppelin stages: 0 means no crystal, 100/3 after mounting, 70 after
	/// switch 0, 100 after switch 1 and 150 after switch 2. zeppelinSwitches records which of the
	/// three switches are engaged.
	/// </summary>
	float           crystalLevel;
	bool[]          zeppelinSwitches;
	SystemMenu      sysMenu;

	string          radioMessage;
	Camera          radarCamera;
	/// <summary>
	/// Looks up the object named landGame in the scene on every call instead of caching the
	/// component.
	/// </summary>
	public static LandShip getInstance() {
		return GameObject.Find ("landGame").GetComponent<LandShip> ();
	}
	
	bool			radioEnabled;
	float           zeppelinProgress;
	float           zeppelinAltitude;
	LedComp         crystalSwitchLed;
	bool            crystalSwitchReadySoundPlayed;
	Vector3         startVolumetricLightRot;
	float           volumetricLightRange;
	bool			zeppelinOffGround;
	AudioSource     backgroundSound;
	AudioSource     engineSound;
	/// <summary>
	/// portHoleOcclusion moves toward portHoleOcclusionTarget by Time.deltaTime per step in
	/// updateWindowLight (0 = open, 1 = closed).
	/// </summary>
	float           portHoleOcclusionTarget;
	float           portHoleOcclusion;
	/// <summary>
	/// While warningLightLocked is set, setWarning ignores every call. warningLightLevel is the
	/// last level applied, used to skip repeats.
	/// </summary>
	bool            warningLightLocked;
	int             warningLightLevel;
	/// <summary>
	/// weaponLevel is the accumulator charge in 0..1, consumed per shot. weaponLevelIncrRate is
	/// copied from the equipped accumulator's power. While it is 0, the weapon cover cannot open.
	/// </summary>
	float           weaponLevel;
	bool			weaponActive;
	float           weaponCharge;
	bool			chargingWeapon;
	AudioSource     weaponSound;
	float           weaponLevelIncrRate;
	/// <summary>
	/// energyPanelRequired is set by unlockEnergyPanel. It gates the energy-flow stats screen and
	/// the panel signal.
	/// </summary>
	bool            energyPanelRequired;
	int             heraldryLevel;
	bool            energyPanelActive;
	float           batteryConsumptionLevel;
	bool            hullIntegrityWarned;

	float weaponMaxDist = 0;
	float weaponFirePower = 0;
	float weaponPrecision = 0;
	bool enemiesTrackingPlayer;
	bool isTrailMessage;
	bool weaponFireInProgress;
	bool showingAlert;
	/// <summary>
	/// Order matters here: every reference that reset touches (menu, LEDs, bloom, lights) is
	/// fetched first, and reset runs last.
	/// </summary>
	void Start () {
		
		game = GameManager.getInstance ();

		ship = Ship.getInstance ();
		engine = Engine.getInstance ();
		electricalGrp = ElectricalGroup.getInstance ();
		computer = Computer.getInstance ();
		sysMenu = SystemMenu.getInstance ();
		cameraBloom = GameObject.Find ("landCamera").GetComponent<Bloom> ();
		// Keeps the first cockpit light's starting color as the normal color that
		// setWarning(LIGHT_NORMAL) restores after warning tints.
		mainLightColor = electricalGrp.lightObjs[0].color;
		zeppelinSwitches = new bool[3];
		crystalSwitchLed = GameObject.Find ("crystalLevelObj").GetComponent<LedComp> ();
		// Saves the spotlight's starting rotation so resetPortholeOcclusion and cleanupZeppelin
		// can undo the tilt applied during the zeppelin ascent.
		startVolumetricLightRot = volumetricLight.transform.localEulerAngles;
		skyMat = GameObject.Find ("outsideDebris").GetComponent<Renderer> ().material;
		radar = GameObject.Find ("radarObj").GetComponent<RadarComp>();
		radarCamera = radar.getCamera ();

		// Subscribes by signal path, so computerBooted runs when the computer reports booting and
		// electricalSwitched runs when the electrical group toggles.
		bootedSignal.connect ("game.Computer.isBooted", computerBooted);

		electricalOnSignal.connect ("landGame.ElectricalGroup.isSwitchedOn", electricalSwitched);

		// The object named game must carry at least two AudioSources: index 0 is used as
		// background sound and index 1 as engine sound.
		backgroundSound = GameObject.Find ("game").GetComponents<AudioSource> () [0];
		engineSound = GameObject.Find ("game").GetComponents<AudioSource> ()[1];

		// Each weapon-matrix plug's plugUpdated signal is routed to updateWeaponMatrix, which
		// re-reads every plug.
		for(int ii = 0; ii < weaponMatrixPlugs.Count; ii++)
		{
			WeaponCableHandleComp plug = weaponMatrixPlugs[ii];
			weaponMatrixPlugSignal.connect(plug.getSignal(), "plugUpdated", updateWeaponMatrix);
		}
		reset();
	}
	
	public Signal getSignal()
	{
		return outSignal;
	}
	public void reset() {
		weaponTargetMapObj = null;
		// Gives the engine panel texture a small random offset per reset, up to 0.02 horizontally
		// and 0.04 vertically.
		enginePanelObj.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(Random.Range(-0.02f, 0.02f), Random.Range(0f, 0.04f)));
		showingAlert = false;
		weaponCables[0].SetActive(false);
		weaponCables[1].SetActive(false);
		weaponFireInProgress = false;
		isTrailMessage = false;
		enemiesTrackingPlayer = false;
		hullIntegrityBost = 1;
		weaponMaxDist = 0;
		weaponFirePower = 0;
		weaponPrecision = 0;
		hullIntegrityWarned = false;
		batteryConsumptionLevel = 0;
		fieldNoteMethodStr = "";
		energyPanelActive = false;
		heraldryLevel = 0;
		// The energy panel starts locked. Only unlockEnergyPanel, triggered by a core fault or the
		// panel unlocker resource, opens it.
		energyPanelObj.GetComponent<BigSwitchComp>().setLocked(true);
		energyPanelRequired = false;
		resetMaxEngineVolume();
		weaponName = "";
		weaponLevelIncrRate = 0;
		weaponType = WeaponCode.NullConfigType;
		if(weaponSound != null)
		{
			weaponSound.Stop();
			weaponSound = null;
		}
		// Passing true snaps the cover animation to frame 0 at once instead of queuing the
		// reverse-play task.
		closeWeaponCover(true);
		chargingWeapon = false;
		weaponCharge = 0;
		weaponActive = false;
		weaponLevel = 0;
		crystalControlsLight.enabled = false;
		volumetricLightRange = 1;
		stealthLevel = 100;
		stealthPower = 0;
		jammerActive = false;
		jammerLevel = 0;
		jammedMapObject = null;
		jammedMapObjectLock = false;
		engineEnergyIn = 0;
		stealthEnergyIn = 0;
		jammerEnergyIn = 0;
		engineEnergy = 0;
		stealthEnergy = 0;
		jammerEnergy = 0;
		energyMaxVal = 1.5F;
		shouldEject = false;
		boostStealthRate = 1;
		radioMessage = "";
		crystalLevel = 0;
		zeppelinProgress = 0;
		zeppelinAltitude = 0;
		crystalSwitchReadySoundPlayed = false;
		zeppelinOffGround = false;
		maxEquip = 4;
		crystalSwitchLed.setLedColor(Color.black);
		statsScreenId = -1;
		// The eject lid stays locked until possiblyNeedsEject or forceUnlockEject opens it. The
		// battery switch starts usable.
		ejectLidObj.GetComponent<BigSwitchComp>().setLocked(true);
		batterySwitchObj.GetComponent<BigSwitchComp>().setLocked(false);
		// The light lock is released first so setWarning is allowed to run. setWarning still skips
		// the repaint when warningLightLevel already equals LIGHT_NORMAL.
		warningLightLocked = false;
		setWarning(LIGHT_NORMAL);

		cameraBloom.bloomThreshold = bloomMinThreshold;
	
		enableRadio(false);
		// Zeroes the three lever inputs, recomputes shares (all 0) and puts the physical levers
		// back to their reset positions.
		resetEnergyFlow();
		resetPortholeOcclusion();
		GameObject.Find ("landCameraParent").GetComponent<Animation> ().enabled = false;
		sysMenu.displayMainMenu ();
		stopWaterDrip();
		if (soundIsPlaying ("jammerSound")) {
			stopSound ("jammerSound");
		}
		if (soundIsPlaying ("weaponSound"))
		{
			stopSound("weaponSound");
		}
	}
	/// <summary>
	/// Restores the spotlight, window and exterior light values, and the zero-width occluder, that
	/// the porthole and zeppelin animations change.
	/// </summary>
	void resetPortholeOcclusion()
	{
		volumetricLight.spotAngle = 30;
		volumetricLight.range = 1;
		volumetricLight.transform.localEulerAngles = startVolumetricLightRot;
		windowLight.intensity = 0.58F;
		exteriorLight.intensity = 5;
		portHoleOcclusion = 0;
		portHoleOcclusionTarget = 0;
		Vector3 s = portholeOcclusionObj.transform.localScale;
		s.x = 0;
		portholeOcclusionObj.transform.localScale = s;
	}
	public void setElectricalLocked(bool state)
	{
		batterySwitchObj.GetComponent<BigSwitchComp>().setLocked(state);
	}
	/// <summary>
	/// Rebuilds cockpit state from saved player data on entry. It guarantees at least one weapon
	/// code (a default WeaponCode), equips resources flagged as equipped and restarts radar. Saved
	/// faulty parts are replayed through setPartFaulty so radar glitches, computer glitches and the
	/// energy-panel unlock match the saved state. The weapon-matrix plugs are restored from
	/// gameData.weaponMatrixCode and validated before the screens are cleared.
	/// </summary>
	public void enteredCockpit() {
		ship.updateFromPlayerData ();
		if (ship.getPlayerData ().weaponCodes.Count == 0) {
			addWeaponCode (new WeaponCode ());
		}
		equipResourcesFromPlayerData ();

		GameSimulator.getInstance ().landTurnsActive = true;

		ship.changeBackgroundSound ("backgroundSound");
		ship.getBackgroundSound ().loop = true;
		ship.getBackgroundSound ().pitch = 1;
		ship.getBackgroundSound ().volume = 0.5F;

		radar.reset ();
		radar.init ();
		radar.enabled = true;

		List<ShipPart> parts = ship.getParts ();
		for (int ii = 0; ii < parts.Count; ii++) {
			ShipPart part = parts [ii];
			if (part.faulty) {
				setPartFaulty (part);
			}
		}

		updateStats ();

		for (int ii = 0; ii < weaponCoverMarks.Count; ii++) {
			// Random.Range(0, 100) on ints returns 0..99, so each cover mark is hidden when the
			// roll is 51..99, about a 49% chance.
			if(Random.Range(0, 100) > 50)
			{
				weaponCoverMarks [ii].SetActive(false);
			}
		}
		GameObject.Find ("decorationObj").GetComponent<PhysComp>().changeObject();

		StoryScript.getInstance ().enteredLandCockpit ();
		// Relies on weaponMatrixCode holding at least as many entries as there are plugs.
		for (int ii = 0; ii < weaponMatrixPlugs.Count; ii++) {
			int code = GameManager.gameData.weaponMatrixCode [ii];
			weaponMatrixPlugs[ii].setCurrentPlugId(code);
		}
		validateWeaponMatrixCode ();
		List<Resource> equippedResources = getEquippedResources ();
		foreach(Resource resource in equippedResources)
		{
			equipResource (resource);
		}

		computer.setStartLogRow (0);
		computer.clearBuffer (Computer.mainBuffer);
		computer.bufferUpdateComplete (Computer.mainBuffer);

		engineSound.volume = 0;
		ship.changeEngineSound ("engineSound");
		updateWaterDrip ();

		computer.clearBuffer (Computer.landMenuBuffer);
		computer.bufferUpdateComplete (Computer.landMenuBuffer);
	}

	/// <summary>
	/// Called when a landing finishes. It drops the spent crystal resource if one is still carried,
	/// then logs the island name from the sky map and silences the engine sound.
	/// </summary>
	public void landingSequenceDone()
	{
		Resource crystal = findResourceByName("crystal");
		if(crystal != null)
		{
			discardResource(crystal);
		}
		ship.playSound ("steamSound2", 0.5F, false, 0.5F);
		ship.timedShake (5, 1);
		computer.clearBuffer (Computer.mainBuffer);
		computer.sendLogInternal ("exhausted crystal discarded");
		computer.sendLogInternal ("landing sequence completed");
		computer.sendLogWarn ("landing site name:");
		string islandName = GameSimulator.getInstance ().getSkyMap ().getCurrentIslandName ();
		computer.sendLogWarn (islandName);
		
		engineSound.volume = 0;
		ship.changeEngineSound ("engineSound");
	}

	void equipResourcesFromPlayerData() {
		List<Resource> resources = ship.getResources ();
		for (int ii = 0; ii < resources.Count; ii++) {
			Resource resource = resources [ii];
			if(resource.equipped)
			{
				equipResource(resource);
			}
		}
	}

	public void enableRadar(bool state)
	{
		radar.clear();
		radar.enabled = state;
	}

	public List<ShipPart> getParts() {
		return ship.getParts ();
	}

	/// <summary>
	/// Ignored while airborne as a zeppelin. Otherwise it selects the power stats screen and, if a
	/// radio message was stored while the computer was off, turns the radio on and shows its alert.
	/// </summary>
	public void computerBooted() {
		if (zeppelinOffGround) {
			return;
		}
		statsScreenId = STATS_SCREEN_POWER;
		updateStats ();
		if (weaponLevelIncrRate > 0) {
			outSignal.emit ("isWeaponButtonReadyToOpen");
		}

		if (radioMessage != "" && computer.isSwitchedOn ()) {
			enableRadio(true);
			displayRadioMessageAlert();
		}
	}

	/// <summary>
	/// Runs on every electrical toggle. A pending eject is cancelled once the battery is alive
	/// again: lastDeath is cleared, the ShouldEjectTask is marked done and the lid is animated shut
	/// and locked. The energy flow is recomputed because shares drop to zero with a dead battery.
	/// Power off tears down nethook, radio and the weapon cover. Power on asks indicators to query
	/// again.
	/// </summary>
	void electricalSwitched() {
		if (zeppelinOffGround) {
			return;
		}

		if (shouldEject && electricalGrp.isBatteryAlive ()) {
			shouldEject = false;
			GameManager.gameData.lastDeath = "";
			BaseTask task = game.findTaskByType<ShouldEjectTask>();
			if(task != null)
			{
				task.isDone = true;
			}
			BigSwitchAnim switchAnim = new BigSwitchAnim ();
			switchAnim.bigSwitch = ejectLidObj.GetComponent<BigSwitchComp> ();
			switchAnim.targetRot = ejectLidObj.GetComponent<BigSwitchComp> ().limitOn;
			switchAnim.execAction = false;
			game.addTask (switchAnim);
			ejectLidObj.GetComponent<BigSwitchComp>().setLocked(true);
		}

		updateEnergyFlow ();

		if (!electricalGrp.isSwitchedOn ()) {
			unhookJammedTarget ();
			bool execAction = false;
			GameObject.Find ("jammerSwitchObj").GetComponent<SwitchComp> ().forceSwitch (false, execAction);
			setJammerActive(false);
			if (radioEnabled) {
				enableRadio(false);
			}
			if (isWeaponCoverOpen ()) {
				closeWeaponCover (false);
			}
		} else {
			if (energyPanelRequired) {
				outSignal.emit ("shouldEnergyPanelBeOpen");
			}
			outSignal.emit ("isStealthPowered");
			engine.getSignal().emit("isSwitchedOn");
		}
	}

	/// <summary>
	/// Test helper that grants a full weapon level, an accumulator (equipped), two catalogue weapon
	/// codes and a crystal.
	/// </summary>
	public void debug_test()
	{
		weaponLevel = 1;
		addWeaponCode (new WeaponCode ());
		Resource weaponAccum = ResourcesCatalogue.newWeaponAccumulatorResource ();
		addResource (weaponAccum);
		equipResource (weaponAccum);
		WeaponCode weaponCode1 = ResourcesCatalogue.newWeaponCode1 ();
		addWeaponCode (weaponCode1);
		WeaponCode weaponCode2 = ResourcesCatalogue.newWeaponCode2 ();
		addWeaponCode (weaponCode2);
		addResource (ResourcesCatalogue.newCrystalResource ());
	}

	int getNumEquippedResources() {
		int count = 0;
		List<Resource> resources = ship.getResources ();
		for (int ii = 0; ii < resources.Count; ii++) {
			if(resources [ii].equipped)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// True while fewer than maxEquip resources are equipped. For example, 3 equipped with maxEquip
	/// 4 leaves a slot.
	/// </summary>
	public bool equipSlotsAvailable() {
		if (getNumEquippedResources () < maxEquip) {
			return true;
		}
		return false;
	}

	public void addResource(Resource resource) {
		ship.addResource (resource);
	}

	/// <summary>
	/// Calls the public LandShip method named by resource.useMethod, passing the resource as its
	/// single argument. GetMethod returns null for a name that is not a public method, and Invoke
	/// then throws.
	/// </summary>
	public void useResource(Resource resource) {
		MethodInfo method = typeof(LandShip).GetMethod (resource.useMethod);
		method.Invoke (this, new object[]{resource});
	}
	/// <summary>
	/// Resources not held by the ship are ignored. equipMethod must name a public method taking
	/// (Resource, bool). It is called with true before the equipped flag is set.
	/// </summary>
	public void equipResource(Resource resource) {
		if (!ship.getResources ().Contains (resource)) {
			return;
		}
		MethodInfo method = typeof(LandShip).GetMethod (resource.equipMethod);
		method.Invoke (this, new object[]{resource, true});
		resource.equipped = true;
		updateStats ();
	}
	/// <summary>
	/// Same reflection call with false. Unlike equipResource, it does not check that the ship holds
	/// the resource.
	/// </summary>
	public void unequipResource(Resource resource) {
		MethodInfo method = typeof(LandShip).GetMethod (resource.equipMethod);
		method.Invoke (this, new object[]{resource, false});
		resource.equipped = false;
		updateStats ();
	}

	public void discardResource(Resource resource) {
		ship.discardResource (resource);
	}

	public void discardEquippedResource(Resource resource) {
		ship.discardResource (resource);
	}

	/// <summary>
	/// A share counts as redirected only above 0.5. The balanced share of exactly 0.5 does not
	/// count, while a lone full lever gives 1.5.
	/// </summary>
	public bool isEngineEnergyRedirected()
	{
		if (engineEnergy > ENERGY_REDIRECT_TRESHOLD) {
			return true;
		}
		return false;
	}
	public bool isStealthEnergyRedirected()
	{
		if (stealthEnergy > ENERGY_REDIRECT_TRESHOLD) {
			return true;
		}
		return false;
	}
	public bool isJammerEnergyRedirected()
	{
		if (jammerEnergy > ENERGY_REDIRECT_TRESHOLD) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Redirecting more than half of the flow to the engine hides its fault. Otherwise the ship's
	/// part state decides.
	/// </summary>
	public bool isEngineFaulty()
	{
		if (engineEnergy > ENERGY_REDIRECT_TRESHOLD) {
			return false;
		}
		return ship.isEngineFaulty ();
	}

	public bool isComputerFaulty()
	{
		return ship.isComputerFaulty ();
	}

	public bool isStealthFaulty()
	{
		if (stealthEnergy > ENERGY_REDIRECT_TRESHOLD) {
			return false;
		}
		return ship.isStealthFaulty ();
	}

	public bool isPowerFaulty()
	{
		return ship.isPowerFaulty ();
	}
	public bool isRadarFaulty()
	{
		return ship.isRadarFaulty ();
	}
	public bool isJammerFaulty()
	{
		if (jammerEnergy > ENERGY_REDIRECT_TRESHOLD) {
			return false;
		}
		return ship.isJammerFaulty ();
	}

	public void setStealthPower(float value) {
		stealthPower = value;
		updateStats ();
	}

	public bool isStealthPowered()
	{
		if (stealthPower > 0) {
			return true;
		}
		return false;
	}

	public float getStealthPower() {
		return stealthPower;
	}

	/// <summary>
	/// Used by the player control. It logs the cloak power truncated to an int, warns when the
	/// stealth share is under 0.2 while the cloak is powered, and advances helper check 2 when that
	/// check is pending.
	/// </summary>
	public void setStealthPowerVerbose(float value) {
		setStealthPower (value);
		outSignal.emit ("isStealthPowered");
		int stealthVal = (int)stealthPower;
		computer.sendLogInternal (computer.translateString (Computer.mainBuffer, "cloak field") + ": " + stealthVal + "%");
		if (stealthEnergy < 0.2F && stealthPower > 0) {
			computer.sendLogWarn("cloak energy flow is too low");
		}
		if (GameManager.gameData.helperCheck == 2) {
			computer.displayHelperCheck2 ();
		}
	}

	/// <summary>
	/// Recomputes stealthLevel once per FixedUpdate. For example, with power 80, a quiet engine
	/// (ratio at or below 0.55, multiplier 1) and heat 20, the level is 80 - 10 = 70. A balanced
	/// stealth share then multiplies by 1 and no boost multiplies by 1, giving 70. At full
	/// erogation the multiplier drops to 0.2, which gives 16 - 10 = 6.
	/// </summary>
	void updateStealthLevel() {
		// The warning light is chosen from the previous step's stealthLevel, before this step
		// recomputes it.
		if (enemiesTrackingPlayer && stealthLevel < 50) {
			setWarning (LIGHT_STEALTH);
		} else {
			setWarning (LIGHT_NORMAL);
		}

		// Taken through getStealthLevel so the change check compares against the value reported to
		// others, which is 100 when the battery is empty.
		float stealthOld = getStealthLevel ();

		stealthLevel = 0;
		if (!electricalGrp.isSwitchedOn ()) {
			notifyStealthThreshold (stealthOld);
			return;
		}
		stealthLevel = stealthPower;

		// The erogation ratio is floored at the threshold, so any quiet engine yields the same
		// multiplier of 1. Full erogation (ratio 1) yields 0.2.
		float erogRate = engine.getFuelErogationRate (true) / engine.getMaxFuelErogationRate ();
		
		if (erogRate < FUEL_EROG_TRESHOLD) {
			erogRate = FUEL_EROG_TRESHOLD;
		}
		float erogRateMul = GameUtils.remap (erogRate, FUEL_EROG_TRESHOLD, 1, 1, 0.2F);
		stealthLevel *= erogRateMul;
		stealthLevel -= engine.getHeat () * engineHeatStealthContribution;

		// Floor for a quiet, cool engine with more than 40 power. It is applied before the fault
		// and energy multipliers, so those can still lower it below 55.
		if (erogRate <= FUEL_EROG_TRESHOLD && stealthPower > 40 && engine.getHeat () < 30 && stealthLevel < 55) {
			stealthLevel = 55;
		}

		if (isStealthFaulty ()) {
			// A faulty cloak is rescaled by a new random 10..50% on every step, so the level
			// flickers.
			stealthLevel *= Random.Range (0.1F, 0.5F);
		}

		stealthLevel *= getStealthEnergyMultiplied ();
		stealthLevel *= boostStealthRate;

		if (stealthLevel > 100) {
			stealthLevel = 100;
		} else if (stealthLevel < 0) {
			stealthLevel = 0;
		}
		notifyStealthThreshold (stealthOld);
	}
	/// <summary>
	/// Emits only when the reported stealth value changed. It also refreshes the stats screen,
	/// which redraws whenever stealth moves.
	/// </summary>
	void notifyStealthThreshold(float oldStealth)
	{
		float stealth = getStealthLevel ();

		if (oldStealth != stealth) {
			updateStats ();
			outSignal.emit ("isStealthNeeded");
			outSignal.emit ("stealthLedChanged");
		}
	}
	public bool isStealthNeeded()
	{
		if (enemiesTrackingPlayer && computer.isBooted () && stealthLevel < 50) {
			return true;
		}
		return false;
	}
	public bool stealthNeedsLessHeat()
	{
		if (stealthLevel > 0 && engine.getHeat() > 0) {
			return true;
		}
		return false;
	}
	public bool stealthNeedsLessErogation()
	{
		float erogRate = engine.getFuelErogationRate (true) / engine.getMaxFuelErogationRate ();
		if (stealthLevel > 0 && erogRate > FUEL_EROG_TRESHOLD) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Only a change of tracking state emits, and only while stealth is under 50.
	/// </summary>
	public void setEnemiesTrackingPlayer(bool state)
	{
		if (state != enemiesTrackingPlayer) {
			enemiesTrackingPlayer = state;
			if(stealthLevel < 50)
			{
				outSignal.emit ("isStealthNeeded");
			}
		}
	}
	public bool isJammerHooked()
	{
		return jammedMapObjectLock;
	}
	/// <summary>
	/// The announcement depends on the weapon cover: with it closed the nethook button and
	/// connection indicators update, with it open the fire-ready indicator updates.
	/// </summary>
	public void setJammedMapObject(MapObject mapObj)
	{
		if (jammedMapObject != mapObj) {
			jammedMapObject = mapObj;
			if (!weaponActive) {
				outSignal.emit ("jammerButtonShouldBlink");
				outSignal.emit ("isJammerConnectionReady");
			} else {
				outSignal.emit ("isWeaponReadyToFire");
			}
		}
	}

	public MapObject getJammedMapObject() {
		return jammedMapObject;
	}
	public List<Resource> getResources() {
		return ship.getResources ();
	}

	public Resource findResourceByName(string name) {
		return ship.findResourceByName (name);
	}

	/// <summary>
	/// The candidate is always cleared. Exiting the PETSCII screen, returning to the main menu and
	/// notifying the story happen only when a connection lock was held.
	/// </summary>
	public void unhookJammedTarget() {
		MapObject target = jammedMapObject;
		jammedMapObject = null;
		if (jammedMapObjectLock) {
			computer.exitPetsciiMode (Computer.mainBuffer);
			sysMenu.displayMainMenu ();
			jammedMapObjectLock = false;
			if(target != null)
			{
				target.setConnected(false);
				target.disconnected();
				game.storyScript.disconnectedFromMapObject((BaseAccessPointMapObj)target);
				computer.sendLogInternal("target unhooked");
			}
			updateStats ();
		}
	}
	/// <summary>
	/// While locked, the connection drops if the computer stops booting or the ship moves more than
	/// 4 GPS units away from the target.
	/// </summary>
	void updateJammerSignal() {
		if (isJammerHooked ()) {
			if (!computer.isBooted ()) {
				unhookJammedTarget ();
			}else if (engine.isMoving ()) {
				if((jammedMapObject.getGpsPosition () - computer.getGpsPosition()).magnitude > 4)
				{
					unhookJammedTarget();
				}
			}
		}

		if (jammerActive) {
			if(!electricalGrp.isSwitchedOn())
			{
				return;
			}
			jammerLevel += jammerSignalIncrRate * getJammerEnergyMultiplied ();
			
			if(isJammerFaulty())
			{
				// Only reached when the jammer share is 0.5 or less, because a higher share masks
				// the fault. A share of 0.2 gives 50 - 10 = 40, a 40% chance per step to lose a
				// random 0..1 of level.
				int faultChance = 50 - (int)(50 * jammerEnergy);
				
				if(Random.Range(0, 100) < faultChance)
				{
					jammerLevel -= Random.Range(0F, 1F);
					if(jammerLevel < 0)
					{
						jammerLevel = 0;
					}
				}
			}
			// Lowers the electrical group's tension as the nethook charges: level 0.3 gives
			// tension 0.7.
			electricalGrp.setTension(1 - jammerLevel);
			if (jammerLevel > 0.4F) {
				ship.shake (jammerLevel * 0.1F, "cockpitTrembleSound");
			}
			updateStats ();
		} else if(jammerLevel > 0) {
			jammerLevel -= 0.01F;
			updateStats();
		}
		if (jammerLevel > 1) {
			jammerLevel = 1;
		} else if(jammerLevel < 0) {
			jammerLevel = 0;
		}
		// With a configured weapon, the charge is capped at that weapon's maxDist, so weaker codes
		// cannot charge fully.
		if (isWeaponConfigured () && jammerLevel > weaponMaxDist) {
			jammerLevel = weaponMaxDist;
		}
	}

	public void resetMaxEngineVolume() {
		maxEngineVolume = 2;
	}
	/// <summary>
	/// Called every FixedUpdate. When the engine switches on, volume and pitch rise by 0.01 per
	/// step and the method returns early until volume passes 0.5, then both are pinned to 0.5.
	/// Switching off fades both down by 0.01 per step to 0. In steady running the volume follows
	/// throttle and the pitch follows erogation.
	/// </summary>
	void updateEngineSound() {
		float startVolume = 0.5F;
		if (engine.isSwitchedOn () && engineSound.volume < startVolume) {
			engineSound.volume += 0.01F;
			engineSound.pitch += 0.01F;
			if(engineSound.volume > startVolume)
			{
				engineSound.volume = startVolume;
				engineSound.pitch = startVolume;
			}else
			{
				return;
			}
		} else if (!engine.isSwitchedOn () && engineSound.volume > 0) {
			engineSound.volume -= 0.01F;
			engineSound.pitch -= 0.01F;
			if(engineSound.volume < 0)
			{
				engineSound.volume = 0;
				engineSound.pitch = 0;
			}
			return;
		}
		// Throttle 0..2 is mapped onto 0.1..maxEngineVolume. maxEngineVolume shrinks with each
		// move in engineMoved, so the engine sound quietens over time. An empty tank fixes the
		// target at 0.2.
		float targetVolume = GameUtils.remap (engine.getFuelThrottle (), 0, 2F, 0.1F, maxEngineVolume);
		if (engine.getActiveTankFuelLevel () == 0) {
			targetVolume = 0.2F;
		}
		engineSound.volume = Mathf.MoveTowards (engineSound.volume, targetVolume, 0.01F);

		engineSound.pitch = Mathf.MoveTowards (engineSound.pitch, GameUtils.remap (engine.getFuelErogationRate (true), 0, 0.1F, 0.5F, 2), 0.01F);
		
	}

	/// <summary>
	/// Below a full crystal, the switch is ready once zeppelinProgress has caught up with
	/// crystalLevel. From 100 upward, it waits for the altitude to reach 100.
	/// </summary>
	public bool crystalSwitchReady()
	{
		bool ready = true;
		if (crystalLevel < 100) {
			if (zeppelinProgress < crystalLevel) {
				ready = false;
			}
		} else {
			if(zeppelinAltitude < 100)
			{
				ready = false;
			}
		}
		return ready;
	}
	/// <summary>
	/// Clears the played flag whenever the switch is not ready, so the beep sounds once each time
	/// readiness is regained.
	/// </summary>
	void playCrystalSound() {
		if (crystalLevel < 100) {
			if (zeppelinProgress < crystalLevel) {
				crystalSwitchReadySoundPlayed = false;
			}
		}
		else{
			if (zeppelinAltitude < 100) {
				crystalSwitchReadySoundPlayed = false;
			}
		}
		if (!crystalSwitchReadySoundPlayed) {
			crystalSwitchReadySoundPlayed = true;
			playSound ("beepSound", 1F, false, 0.8F);
		}
	}

	/// <summary>
	/// Drives the take-off. Below 150, progress moves toward crystalLevel at 5 units per second and
	/// the crystal LED follows crystalSwitchReady. When progress sits exactly at 150, the switch
	/// animation starts. Progress is then incremented by one per call, so later calls enter the
	/// shaking and fading branch. When the background volume reaches 0.2, that branch marks
	/// ZeppelinTakeOffTask done.
	/// </summary>
	public void updateZeppelingModule() {
		float minCrystalLevel = 150;
		if (zeppelinProgress < minCrystalLevel) {
			zeppelinProgress = Mathf.MoveTowards(zeppelinProgress, crystalLevel, Time.deltaTime * 5);
			if(crystalSwitchReady())
			{
				crystalSwitchLed.switchOn();
				if(!crystalSwitchReadySoundPlayed)
				{
					crystalSwitchReadySoundPlayed = true;
					playSound ("beepSound", 1F, false, 0.8F);
				}
			}
			else
			{
				crystalSwitchReadySoundPlayed = false;
				crystalSwitchLed.switchOff();
			}
		} else {
			if(zeppelinProgress == minCrystalLevel)
			{
				game.startZeppelingSwitchAnim();
			}else
			{
				ship.setShakingAmount( Mathf.MoveTowards(ship.getShakingAmount(), 0, Time.deltaTime * 0.1F) );
				ship.shake (ship.getShakingAmount(), "cockpitTrembleSound");
				backgroundSound.volume = Mathf.MoveTowards(backgroundSound.volume, 0.2F, Time.deltaTime * 0.1F);
				if(backgroundSound.volume == 0.2F)
				{
					BaseTask task = game.findTaskByType<ZeppelinTakeOffTask>();
					task.isDone = true;
				}
			}
			zeppelinProgress ++;
			return;
		}

		// Updates the large-screen readout only on calls where the integer part of
		// zeppelinProgress is even.
		if (crystalLevel >= 100) {
			//update monitor part on large screen
			if((int)zeppelinProgress % 2 == 0)
			{
				sysMenu.updateZeppelinProgress(zeppelinProgress, zeppelinAltitude);
			}
		}

		if (crystalLevel < 100) {
			return;
		}

		zeppelinAltitude = Mathf.MoveTowards(zeppelinAltitude, 100, Time.deltaTime * 5); //zeppelin rises

		// Below 50% hull the drip is re-evaluated because it fades with altitude.
		if (getHullIntegrity () < 50) {
			updateWaterDrip();
		}

		radarCamera.orthographicSize = Mathf.MoveTowards (radarCamera.orthographicSize, 100, Time.deltaTime * 0.5f);
		volumetricLight.spotAngle = Mathf.MoveTowards (volumetricLight.spotAngle, 35, Time.deltaTime * 0.2f);
		volumetricLight.range = Mathf.MoveTowards (volumetricLight.range, 4, Time.deltaTime * 0.2f);
		windowLight.intensity = Mathf.MoveTowards (windowLight.intensity, 10, Time.deltaTime);
		float xAngle = Mathf.MoveTowards (volumetricLight.transform.localEulerAngles.x, 0, Time.deltaTime);
		volumetricLight.transform.localEulerAngles = new Vector3 (xAngle, -53, 0);
		// The shake grows with progress: at progress 400 with a current amount of 0.1, it shakes
		// with (0.4 - 0.1) * 0.5 = 0.15.
		ship.shake ((zeppelinProgress / 1000F - ship.getShakingAmount ()) * 0.5F, "cockpitTrembleSound");
		
		backgroundSound.volume = Mathf.MoveTowards(backgroundSound.volume, 5F, Time.deltaTime * 0.3F);
		backgroundSound.pitch = Mathf.MoveTowards(backgroundSound.pitch, 5F, Time.deltaTime * 0.3F);
	}

	/// <summary>
	/// 1 closes the porthole fully and 0 opens it. The spotlight range target is the complement:
	/// occludePortHole(0.25) aims for range 0.75.
	/// </summary>
	public void occludePortHole(float amount = 1)
	{
		portHoleOcclusionTarget = amount;
		volumetricLightRange = 1 - amount;
	}
	/// <summary>
	/// Skipped when airborne with an open porthole, so the zeppelin light animation in
	/// updateZeppelingModule is not overwritten. The visuals use the occlusion value from before
	/// this step's MoveTowards, so they lag the target by one step.
	/// </summary>
	void updateWindowLight()
	{
		if (zeppelinOffGround && portHoleOcclusion == 0) {
			return;
		}
		// Occlusion 0..1 becomes occluder width 0..10, exterior light 5.82..2.5 and window light
		// 0.58..0.
		float occScale = GameUtils.remap (portHoleOcclusion, 0, 1, 0, 10);
		Vector3 s = portholeOcclusionObj.transform.localScale;
		s.x = occScale;
		portholeOcclusionObj.transform.localScale = s;
		
		exteriorLight.intensity = GameUtils.remap(portHoleOcclusion, 0, 1, 5.82F, 2.5F);
		
		windowLight.intensity = GameUtils.remap (portHoleOcclusion, 0, 1, 0.58F, 0);

		volumetricLight.range = Mathf.MoveTowards (volumetricLight.range, volumetricLightRange, Time.deltaTime * 0.1f);

		portHoleOcclusion = Mathf.MoveTowards (portHoleOcclusion, portHoleOcclusionTarget, Time.deltaTime);

		skyTextureOffset.y += 0.001F;
		skyTextureOffset.x += 0.0001F;
		skyMat.SetTextureOffset ("_MainTex", skyTextureOffset);
		// While mostly open and the spotlight has reached its target range, there is a 1 in 100
		// chance per step to pick a new random range in 0.2..1, which gives a slow flicker.
		if (portHoleOcclusion < 0.5F && volumetricLight.range == volumetricLightRange) {
			if(Random.Range(0, 100) == 0)
			{
				volumetricLightRange = Random.Range(0.2F, 1);
			}
		}
	}
	/// <summary>
	/// Engine sound first, then stealth, which reads engine heat and erogation, then the nethook
	/// signal and the window lighting.
	/// </summary>
	void FixedUpdate() {
		updateEngineSound ();
		updateStealthLevel ();
		updateJammerSignal ();
		updateWindowLight ();
	}

	/// <summary>
	/// A battery at 0 reports full stealth, regardless of the computed level.
	/// </summary>
	public float getStealthLevel() {
		if (electricalGrp.getBatteryLevel () == 0) {
			return 100;
		}
		return stealthLevel;
	}

	/// <summary>
	/// Averages integrity over all parts: 100, 50, 0 and 50 give 50. With no parts, or a total of
	/// 0, it returns 0 without dividing.
	/// </summary>
	public float getHullIntegrity() {
		float integrity = 0;
		List< ShipPart> parts = ship.getParts ();
		for (int ii = 0; ii < parts.Count; ii++) {
			ShipPart part = parts [ii];
			integrity += part.integrity;
		}
		if (integrity > 0) {
			integrity /= parts.Count;
		} else if (integrity < 0) {
			integrity = 0;
		}
		return integrity;
	}

	/// <summary>
	/// One row per part, showing faulty or ok. The deflector row appears only while the hull boost
	/// reduces damage.
	/// </summary>
	void showHullStats()
	{
		computer.clearBuffer (Computer.statsBuffer);
		
		int row = 0;
		computer.drawLabel (Computer.statsBuffer, row, "hull");

		string integretyStr = Mathf.RoundToInt(getHullIntegrity ()) + "%";

		row++;
		computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "integrity:") + " " + integretyStr);
		List<ShipPart> parts = ship.getParts();
		for (int ii = 0; ii < parts.Count; ii++) 
		{
			ShipPart part = parts[ii];
			row++;
			if(part.faulty)
			{
				computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString(Computer.statsBuffer, part.name) + ": " + computer.translateString(Computer.statsBuffer, "faulty"));
			}
			else
			{
				computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString(Computer.statsBuffer, part.name) + ": ok");
			}
		}
		if(hullIntegrityBost < 1)
		{
			row++;
			computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString(Computer.statsBuffer, "deflector") + ": " + 50 + "%");
		}

		row++;
		computer.drawRect (Computer.statsBuffer, 0, row, 19, row+1, 69);

		computer.bufferUpdateComplete (Computer.statsBuffer);
	}

	/// <summary>
	/// Maps power 0..100 onto 0..3. The stealth boost halves it. While the level is 50 or more, the
	/// drain is at least 2. Power 40 gives 1.2, or 0.6 when boosted, and 2 if stealth is at least
	/// 50.
	/// </summary>
	public float getStealthElectricalConsumption() {
		float consumption = GameUtils.remap (stealthPower, 0, 100, 0, stealthMaxElectricalConsumption);
		if (boostStealthRate > 1) {
			consumption *= 0.5F; //improves efficiency
		}
		if (stealthLevel >= 50 && consumption < 2) {
			consumption = 2;
		}
		return consumption;
	}

	public float getBatteryConsumptionLevel() {
		return batteryConsumptionLevel;
	}

	/// <summary>
	/// Shows fixed per-system figures: engine +1 when on and nethook -2 while active or charging.
	/// </summary>
	void showPowerStats()
	{
		computer.clearBuffer (Computer.statsBuffer);
		
		int row = 0;
		computer.drawLabel (Computer.statsBuffer, row, "battery");
		
		int stealthVal = Mathf.RoundToInt (getStealthElectricalConsumption ());
		int monitorsVal = Mathf.RoundToInt (electricalGrp.getMonitorsConsumption());
		int engineVal = 1;
		if (!engine.isSwitchedOn ()) {
			engineVal = 0;
		}
		int jammerWeaponVal = 0;
		if (isJammerWeaponActive ()) {
			jammerWeaponVal = 2;
		}

		// Integer division truncates toward zero: 27.4 rounds to 27 and shows 2, while -15 shows
		// -1. The sign of this figure picks the status line below.
		int expectedCharge = Mathf.RoundToInt(electricalGrp.getNextBatteryConsumption ()) / 10;
		row++;
		computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "cloak") + ": " + "-" + stealthVal);
		
		row++;
		computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "monitors") + ": " + "-" + monitorsVal);
		
		row++;
		computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "nethook") + ": " + "-" + jammerWeaponVal);
		
		row++;
		computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "engine") + ": " + "+" + engineVal);

		row++;
		row = computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "expected charge") + ": "+ expectedCharge);


		computer.drawLabel (Computer.statsBuffer, row, "status");
		
		// Status precedence: a power fault first, then the engine-start advice, then balanced,
		// charging or draining by the sign of expectedCharge.
		if (ship.isPowerFaulty ()) {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "faulty! battery indicator unreliable, requires RepairKit", out row); //unstable, cuts the battery level out of the power drainage equation
		}else if (engine.shouldEngineBeStarted ()) {
			if (engine.shouldEngineBeStarted ()) {
				row++;
				computer.sendMessage(Computer.statsBuffer, row, "advise starting engine", out row);
			}
		}else if (expectedCharge == 0) {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "balanced", out row);
		}else if (expectedCharge > 0) {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "charging", out row);
		}else if (expectedCharge < 0) {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "excessive drain", out row);
		}
		
		row++;
		computer.drawRect (Computer.statsBuffer, 0, row, 20, row+1, 69);
		
		computer.bufferUpdateComplete (Computer.statsBuffer);
	}

	/// <summary>
	/// Power is the throttle as a percent of max, truncated. The estimated move distance is shown
	/// times 5 in metres. A pressure time above 5 shows as ? and a negative time as the ...
	/// placeholder. The status block sets exit for any problem so that engine running appears only
	/// when none was found.
	/// </summary>
	public void showEngineStats() {
		
		computer.clearBuffer (Computer.statsBuffer);
		
		int row = 0;
		computer.drawLabel (Computer.statsBuffer, row, "engine");
		
		int pow = (int)(100 * (engine.getFuelThrottle() / engine.getMaxFuelThrottle()));
		row++;
		computer.drawLabel (Computer.statsBuffer, row, computer.translateString (Computer.statsBuffer, "power") + ": " + pow + "%");
		
		int dist = (int)(engine.getEstimatedMoveDist () * 5F);
		row++;
		row = computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString(Computer.statsBuffer, "move dist") + ": " + dist + "m");

		bool boostEnabled = false; //Set false to display a consistant value otherwise it will look as the erogation drops while charging
		int eros = (int)(100 * (engine.getFuelErogationRate (boostEnabled) / engine.getMaxFuelErogationRate ()));
		computer.drawLabel (Computer.statsBuffer, row, computer.translateString (Computer.statsBuffer, "injection") + ": " + eros + "%");
		
		row++;
		float time = engine.getRechargeRateTime ();
		string str = time.ToString ("0.0") + "s";
		if (time > 5) {
			str = "?";
		} else if (time < 0) {
			str = "...";
		}
		row = computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "pressure time") + ": " + str);
		
		computer.drawLabel (Computer.statsBuffer, row, "heat");
		
		string heat = engine.getExpectedHeat ();
		
		row++;
		row = computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "emission") + ": " + heat);
		
		computer.drawLabel (Computer.statsBuffer, row, "status");
		
		bool exit = false;
		if (!engine.isSwitchedOn ()) {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "engine is off, battery depleting!", out row);
			exit = true;
		} else if (ship.isEngineFaulty ()) {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "faulty! reduced pressure, requires RepairKit", out row);
			exit = true;
		} else {
			if (time > 5) {
				row++;
				computer.sendMessage(Computer.statsBuffer, row, "low pressure", out row);
				exit = true;
			}
			// With the active tank empty, the other tank is reported: active tank 1 shows tank 2's
			// level, and any other id shows tank 1's.
			if (engine.getActiveTankFuelLevel() == 0) {
				int tankId = engine.getActiveTankId();
				row++;
				computer.sendMessage(Computer.statsBuffer, row, computer.translateString(Computer.statsBuffer, "tank") + " " + tankId + " " + computer.translateString(Computer.statsBuffer, "out of fuel"), out row);
				int otherLevel = 0;
				if(tankId == 1)
				{
					tankId = 2;
					otherLevel = (int)engine.getFuelLevel2();
				}else
				{
					tankId = 1;
					otherLevel = (int)engine.getFuelLevel();
				}
				if(otherLevel > 0)
				{				
					row++;
					computer.sendMessage(Computer.statsBuffer, row, computer.translateString(Computer.statsBuffer, "tank") + " " + tankId + ": " + otherLevel + "%" , out row);
				}else
				{
					row++;
					computer.sendMessage(Computer.statsBuffer, row, "all tanks empty", out row);
				}
				exit = true;
			}else if (engine.getActiveTankFuelLevel() < 30) {
				row++;
				computer.sendMessage(Computer.statsBuffer, row, "fuel level low!", out row);
				exit = true;
			}
		}
		if (!exit) {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "engine running", out row);
		}
		row++;
		computer.drawRect (Computer.statsBuffer, 0, row, 20, row+1, 69);
		computer.bufferUpdateComplete (Computer.statsBuffer);
	}

	/// <summary>
	/// The noise and heat labels use the same thresholds (0.55 ratio, heat 30) as the stealth floor
	/// in updateStealthLevel. The stealth figure comes from getStealthLevel, so an empty battery
	/// shows 100%.
	/// </summary>
	public void showStealthStats() {
		computer.clearBuffer (Computer.statsBuffer);
		
		int row = 0;
		computer.drawLabel (Computer.statsBuffer, row, "cloak field");
		
		int power = (int)stealthPower;
		row++;
		computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "power") + ": " + power + "%");
		
		float erogRate = engine.getFuelErogationRate (true) / engine.getMaxFuelErogationRate ();
		string str = "high";
		if (erogRate <= FUEL_EROG_TRESHOLD) {
			str = "low";
		}
		row++;
		row = computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "engine noise") + ": " + computer.translateString (Computer.statsBuffer, str));

		str = "high";
		if (engine.getHeat () < 30) {
			str = "low";
		}
		row = computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "engine heat") + ": " + computer.translateString (Computer.statsBuffer, str));
		
		row = computer.sendMessage(Computer.statsBuffer, 0, row, computer.translateString (Computer.statsBuffer, "stealth") + ": " + Mathf.RoundToInt (getStealthLevel()) + "%");
		
		computer.drawLabel (Computer.statsBuffer, row, "status");
		
		if (ship.isStealthFaulty ()) {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "faulty! unstable, requires RepairKit", out row); //unstable, power and stealth levels jump around more frequently
		}else if (getStealthLevel() < 50) {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "insufficient, detectable!", out row);
		}else {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "stable, cloaked", out row);
		}
		
		row++;
		computer.drawRect (Computer.statsBuffer, 0, row, 20, row+1, 69);
		
		computer.bufferUpdateComplete (Computer.statsBuffer);
	}

	/// <summary>
	/// When the jammer is off, it shows the connected target or not connected. When on, a jammer
	/// share above 0.1 shows scanning and anything lower shows insufficient flow. The fault line
	/// appears only when the nethook is idle and unlocked.
	/// </summary>
	public void showNehookStats() {
		
		computer.clearBuffer (Computer.statsBuffer);
		
		int row = 0;
		computer.drawLabel (Computer.statsBuffer, row, "nethook");
		
		row++;
		computer.drawLabel (Computer.statsBuffer, row, "status");
		if (!isJammerOn ()) {
			if (jammedMapObjectLock) {
				row++;
				computer.sendMessage(Computer.statsBuffer, row, computer.translateString (Computer.statsBuffer, "connected to") + " " + jammedMapObject.getDisplayName(), out row);
			}else {
				row++;
				computer.sendMessage(Computer.statsBuffer, row, "not connected", out row);
			}
		} else if (jammerEnergy > 0.1F) {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, computer.translateString (Computer.statsBuffer, "scanning") + "...", out row);
		} else {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "insufficient energy flow", out row);
		}

		if (ship.isJammerFaulty () && !isJammerOn () && !jammedMapObjectLock) {
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "faulty! weak signal", out row); //weak signal (can still use it after near charging)
		}
		
		row++;
		computer.drawRect (Computer.statsBuffer, 0, row, 20, row+1, 69);
		
		computer.bufferUpdateComplete (Computer.statsBuffer);
	}

	/// <summary>
	/// True only when all three shares lie in 0.4..0.6. Equal inputs give 0.5 each. Inputs 1, 1 and
	/// 2 give 0.375, 0.375 and 0.75, which is not balanced.
	/// </summary>
	bool isEnergyFlowBalanced()
	{
		int count = 0;
		if (engineEnergy >= 0.4F && engineEnergy <= 0.6F) {
			count++;
		}
		if (stealthEnergy >= 0.4F && stealthEnergy <= 0.6F) {
			count++;
		}
		if (jammerEnergy >= 0.4F && jammerEnergy <= 0.6F) {
			count++;
		}
		if(count == 3){
			return true;
		}
		return false;
	}
	/// <summary>
	/// When unbalanced, it lists every system with a share above 0.6 and its benefit. The fault
	/// status block is added only when the flows are balanced.
	/// </summary>
	void showEnergyFlowStats() {
		
		computer.clearBuffer (Computer.statsBuffer);
		
		int row = 0;
		computer.drawLabel (Computer.statsBuffer, row, "energy flow");
		
		bool balanced = false;
		if (isEnergyFlowBalanced()) {
			balanced = true;
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "flows balanced", out row);
		}else
		{
			row++;
			computer.sendMessage(Computer.statsBuffer, row, "energy redirected to the following systems:", out row);
			if(engineEnergy > 0.6F)
			{
				row++;
				computer.drawLabel (Computer.statsBuffer, row, "engine");
				row++;
				computer.sendMessage(Computer.statsBuffer, row, "reduced fuel burn", out row);
				row++;
				computer.sendMessage(Computer.statsBuffer, row, "faster pressure", out row);
				row++;
				computer.sendMessage(Computer.statsBuffer, row, "reduced heat", out row);
			}
			if(stealthEnergy > 0.6F)
			{
				row++;
				computer.drawLabel (Computer.statsBuffer, row, "cloak");
				row++;
				computer.sendMessage(Computer.statsBuffer, row, "more coverage", out row);
			}
			if(jammerEnergy > 0.6F)
			{
				row++;
				computer.drawLabel (Computer.statsBuffer, row, "nethook");
				row++;
				computer.sendMessage(Computer.statsBuffer, row, "faster scanning", out row);
			}
		}

		if (balanced) {
			if(ship.isEngineFaulty() || ship.isStealthFaulty() || ship.isJammerFaulty())
			{
				row++;
				computer.drawLabel (Computer.statsBuffer, row, "status");
				row++;
				computer.sendMessage(Computer.statsBuffer, row, "faulty components detected!", out row);
				if(!energyPanelActive)
				{
					row++;
					computer.sendMessage(Computer.statsBuffer, row, "energy flow panel ready", out row);
				}
				else
				{
					row++;
					computer.sendMessage(Computer.statsBuffer, row, "redirect flow to faulty parts", out row);
				}
			}
		}

		row++;
		computer.drawRect (Computer.statsBuffer, 0, row, 20, row+1, 69);
		
		computer.bufferUpdateComplete (Computer.statsBuffer);
		
	}
	
	/// <summary>
	/// Central redraw for the stats monitor, called after most state changes. It does nothing
	/// before Start has set computer, while the stats buffer is disabled, or before a screen is
	/// selected. The energy-flow screen falls back to power, and stays there, unless the panel is
	/// required. A faulty computer overwrites the screen with error! about half the time.
	/// </summary>
	public void updateStats() {
		if (computer == null) {
			return;
		}
		if (!computer.isBufferEnabled (Computer.statsBuffer)) {
			return;
		}
		if (statsScreenId == -1) {
			return;
		}
		if (statsScreenId == STATS_SCREEN_POWER) {
			showPowerStats ();
		} else if (statsScreenId == STATS_SCREEN_ENGINE) {
			showEngineStats ();
		} else if (statsScreenId == STATS_SCREEN_STEALTH) {
			showStealthStats ();
		} else if (statsScreenId == STATS_SCREEN_JAMMER) {
			showNehookStats ();
		} else if (statsScreenId == STATS_SCREEN_HULL) {
			showHullStats ();
		} else if (statsScreenId == STATS_SCREEN_ENERGY_FLOW) {
			if (energyPanelRequired) {
				showEnergyFlowStats ();
			} else {
				statsScreenId = STATS_SCREEN_POWER;
				showPowerStats ();
			}
		}

		if (isComputerFaulty () && Random.Range (0, 100) > 50) {
			computer.clearBuffer (Computer.statsBuffer);
			computer.sendMessage (Computer.statsBuffer, 0, 10, "error!");
			computer.bufferUpdateComplete(Computer.statsBuffer);
		}
	}
	
	/// <summary>
	/// From -1 (nothing selected) the next screen is power. After 5 it wraps back to 0. The scroll
	/// animation calls updateStats when it finishes.
	/// </summary>
	public void nextStatsScreen() {
		statsScreenId++;
		if (statsScreenId > STATS_SCREENS_MAX) {
			statsScreenId = STATS_SCREEN_POWER;
		}
		ScrollScreenTask task = new ScrollScreenTask();
		task.bufferId = Computer.statsBuffer;
		task.forth = true;
		task.callback = updateStats;
		game.addTask (task);
	}
	
	/// <summary>
	/// Going back from power wraps to the hull screen (4). The energy-flow screen is reached only
	/// by moving forward or through logEnergyFlow and energyPanelFlipped.
	/// </summary>
	public void prevStatsScreen() {
		statsScreenId--;
		if (statsScreenId < STATS_SCREEN_POWER) {
			statsScreenId = STATS_SCREEN_HULL;
		}
		ScrollScreenTask task = new ScrollScreenTask();
		task.bufferId = Computer.statsBuffer;
		task.back = true;
		task.callback = updateStats;
		game.addTask (task);
	}

	public List<Resource> getEquippedResources() {
		List<Resource> lst = new List<Resource> ();
		List<Resource> resources = ship.getResources ();
		for (int ii = 0; ii < resources.Count; ii++) {
			Resource resource = resources [ii];
			if(resource.equipped)
			{
				lst.Add(resource);
			}
		}
		return lst;
	}

	/// <summary>
	/// The probe index advances by ii each pass, so with 5 parts and a start of 2 it checks parts
	/// 2, 3, 0, 3 and 2. The first probed part above 0 integrity takes the whole damage and the
	/// loop stops. If every probed part is at 0, nothing is applied.
	/// </summary>
	public void takeRandomPartDamage(float damage) {
		List<ShipPart> parts = ship.getParts ();
		int startIndex = Random.Range (0, parts.Count);
		for (int ii = 0; ii < parts.Count; ii++) {
			//not safe, but more real

			startIndex = (startIndex + ii) % parts.Count;
			ShipPart part = parts [startIndex];
			
			if (part.integrity > 0) {
				takeDamage(part.name, damage);
				damage -= part.integrity;
				break;
			}
			else if (damage <= 0) {
				break;
			}
		}
	}

	/// <summary>
	/// The damage is a random value from half of wallHitMaxDamage up to the full amount: 25..50
	/// with the default of 50.
	/// </summary>
	public void takeCollisionDamage() {
		computer.sendLogWarn ("hull collision detected");
		takeRandomPartDamage(Random.Range(wallHitMaxDamage * 0.5F, wallHitMaxDamage));
	}

	/// <summary>
	/// Besides the flag, a faulty radar or computer switches on its glitch mode. The first time the
	/// engine, stealth or nethook part is faulty, the energy panel unlocks with an alert. After
	/// that, energyPanelRequired suppresses repeats.
	/// </summary>
	void setPartFaulty(ShipPart part) {
		part.faulty = true;
		if (part.name == "radar") {
			radar.setFaulty(true);
		}else if(part.name == "computer") {
			computer.setForcedGlitches(true);
		}
		outSignal.emit("faultyComponentLedChanged");
		computer.sendLogWarn (computer.translateString (Computer.mainBuffer, part.name) + " " + computer.translateString(Computer.mainBuffer, "faulty"));
		if (!energyPanelRequired) { //ignore condition if panel was needed
			if (ship.isEngineFaulty () || ship.isStealthFaulty () || ship.isJammerFaulty ()) {
				unlockEnergyPanel(true);
			}
		}
	}

	void updateWaterDrip()
	{
		// This value is the damage fraction. Hull at 40 gives 0.6, so the first
		// stream emits 6/s and the second 12/s. The second stream only starts above 0.7 damage,
		// and below 0.5 both stop.
		float damage = (100 - getHullIntegrity()) / 100;

		// Airborne, the leak fades with altitude: hull 20 gives 0.8, which at altitude 50 becomes
		// 0.4, so both streams stop.
		if (zeppelinOffGround) {
			float altitudeFactor = (100 - zeppelinAltitude) / 100;
			damage *= altitudeFactor;
		}

		if (damage < 0.5F) {
			if(waterDripParticles[0].isPlaying){
				waterDripParticles[0].Stop();
				stopSound("waterDrip1");
			}
			if(waterDripParticles[1].isPlaying){
				waterDripParticles[1].Stop();
				stopSound("waterDrip2");
			}
		}else {
			var em = waterDripParticles[0].emission;
			var em2 = waterDripParticles[1].emission;

			em.rateOverTime = Mathf.RoundToInt(10 * damage);
			em2.rateOverTime = Mathf.RoundToInt(20 * damage);

			// A particle stream starts only if its looped sound actually started. Starting the
			// second stream stops the first stream's sound, so only one drip loop is heard.
			if(!waterDripParticles[0].isPlaying)
			{
				AudioSource waterDripSource = playSound("waterDrip1", 1, true); //must be looped
				if(waterDripSource != null)
				{
					waterDripParticles[0].Play();
				}
			}
			if(damage > 0.7F && !waterDripParticles[1].isPlaying)
			{
				AudioSource waterDripSource = playSound("waterDrip2", 1, true); //must be looped
				if(waterDripSource != null)
				{
					waterDripParticles[1].Play();
					stopSound("waterDrip1");
				}
			}
		}
	}

	/// <summary>
	/// Damage is scaled first by the hull boost: 50 becomes 10 with the boost. Only the first part
	/// with a matching name is hit. An unknown name still shakes, plays a sound and re-evaluates
	/// the drip. A part reaching 0 becomes faulty, and one under 50 has a 30% chance to. The
	/// critical-hull warning fires once below 30. An average of exactly 0 starts the full shutdown
	/// and the eject check.
	/// </summary>
	public void takeDamage(string partName, float damage, bool internalDamage = false) {
		damage *= hullIntegrityBost;
		ship.timedShake (Random.Range (0.5F, 0.8F), 1);
		float attackDamageSoundVol = 0.7f;
		if (internalDamage) {
			attackDamageSoundVol = 0.4f;
		}
		// Integer Random.Range excludes its upper bound, so this picks attackDamage1Sound or
		// attackDamage2Sound.
		int damageNum = Random.Range (1, 3);
		playSound ("attackDamage" + damageNum + "Sound", attackDamageSoundVol);
		List<ShipPart> parts = ship.getParts ();
		for (int ii = 0; ii < parts.Count; ii++) {
			ShipPart part = parts [ii];
			if (part.name == partName) {
				part.integrity -= damage;
				if(part.integrity <= 0)
				{
					part.integrity = 0;
					setPartFaulty (part);
				}else if(part.integrity < 50 && Random.Range(0, 100) < 30 && !part.faulty){
					setPartFaulty(part);
				}
				int hullIntegrity = Mathf.RoundToInt (getHullIntegrity ());
				computer.sendLogInternal (computer.translateString (Computer.mainBuffer, "hit: hull integrity") + " " + hullIntegrity + "%");
				updateStats();
				break;
			}
		}
		updateWaterDrip ();
		float integrity = getHullIntegrity ();
		if (integrity < 30 && !hullIntegrityWarned) {
			displayHullLowCriticalWarning ();
			hullIntegrityWarned = true;
		}
		if (integrity == 0) {
			ship.setShakeTime (0);
			electricalGrp.depleatBattery ();
			engine.switchOff ();
			electricalGrp.emitEngineSparks ();
			electricalGrp.emitBatterySparks ();
			engine.releaseSmoke ();
			CockpitDownTask task = new CockpitDownTask ();
			task.gameManager = game;
			task.waterDrip = waterDripParticles [1].gameObject.transform;
			game.addTask (task);
			playSound ("steamSound", 0.5F);

			possiblyNeedsEject ();
		}
	}

	public void displayRepairMenu(Resource repairKitResource) {
		sysMenu.displayRepairMenu (repairKitResource);
	}

	/// <summary>
	/// partId indexes ship.getParts(). The part returns to full integrity with its radar or
	/// computer glitch effects cleared, and the indicators, stats and water drip are refreshed.
	/// </summary>
	public void repairDamagedPart(int partId) {
		List<ShipPart> parts = ship.getParts ();
		ShipPart part = parts [partId];
		part.faulty = false;
		part.integrity = 100;

		if (part.name == "radar") {
			radar.setFaulty (false);
		}else if(part.name == "computer") {
			computer.fixGlitchedMainBuffer();
			computer.setForcedGlitches(false);
			sysMenu.refresh();
		}
		outSignal.emit("faultyComponentLedChanged");
		playSound ("repairSound", 0.5f);
		updateStats ();
		updateWaterDrip ();
	}

	/// <summary>
	/// Turning off clears the jammer state and stops both sounds before any check. The unlocked
	/// candidate is dropped, and the weapon target is dropped unless a shot is in flight. Turning
	/// on is refused during a radio message, an existing lock, zeppelin or crystal stages, a dead
	/// battery or an unbooted computer, or a jammer share of 0.0025 or less (multiplied, 0.01). The
	/// return value is the new state, so a successful switch-off also returns false.
	/// </summary>
	public bool setJammerActive(bool state) {
		if (computer.isWaitingForCheck ()) {
			return false;
		}
		if (!state)//turn off
		{
			if (soundIsPlaying ("jammerSound")) {
				stopSound ("jammerSound");
			}
			if (soundIsPlaying ("weaponSound"))
			{
				stopSound ("weaponSound");
			}
			if(!jammedMapObjectLock)
			{
				jammedMapObject = null;
			}
			if(!weaponFireInProgress)
			{
				weaponTargetMapObj = null;
			}
			jammerActive = false;
			outSignal.emit("isJammerWeaponActive");
		}

		if (radar.isShowingMap()) {
			radar.hideMap();
		}

		if (sysMenu.isShowingRadioMessage ()) {
			computer.sendLogWarn("radio interference");
			computer.sendLogWarn ("dismiss radio message");
			return false;
		}

		if (jammedMapObjectLock) {
			if (weaponActive) {
				computer.sendLogWarn("knot-matrix interference");
			}
			computer.sendLogWarn ("nethook busy");
			return false;
		}

		if (zeppelinOffGround || crystalLevel > 0) {
			jammerActive = false;
			outSignal.emit ("isJammerConnectionReady");
			return false;
		}
		if (!electricalGrp.isBatteryAlive () || !computer.isBooted()) {
			jammerActive = false;
			outSignal.emit ("isJammerConnectionReady");
			return false;
		}

		string switchAudioClip = "jammerSound";

		if (isWeaponConfigured () & state) {
			// A configured weapon needs accumulator charge to deploy. With charge present, it
			// swaps the jammer loop for the weapon loop.
			if(weaponLevel <= 0)
			{
				computer.sendLogWarn("low knots accumulator energy");
				return false;
			}
			computer.sendLogInternal("deploying knot:");
			computer.sendLogInternal(weaponName);
			switchAudioClip = "weaponSound";
		}

		if (state) {
			if(getJammerEnergyMultiplied() > 0.01F)
			{
				computer.sendLogInternal("nethook charging");
			}else
			{
				computer.sendLogWarn("low nethook energy flow");
				jammerActive = false;
				return false;
			}
			if(isJammerFaulty() && getJammerEnergy() <= ENERGY_REDIRECT_TRESHOLD)
			{
				computer.sendLogWarn("faulty nethook, redirect flow");
			}
			if (!soundIsPlaying (switchAudioClip)) {
				playSound (switchAudioClip, 1F, true);
			}
		}
		jammerActive = state;
		outSignal.emit ("isJammerWeaponActive");
		outSignal.emit ("isJammerConnectionReady");
		outSignal.emit ("isWeaponReadyToFire"); //if we are charging weapon and jammer clashed we need to stop the charge
		return state;
	}

	public bool isJammerConnectionReady ()
	{
		if (jammedMapObject != null && jammerLevel > 0) {
			return true;
		}
		return false;
	}

	public bool isJammerOn() {
		return jammerActive;
	}

	/// <summary>
	/// A battery that would die from the next action aborts first. With the weapon cover open and
	/// no lock, the button fires instead of beaming. Beaming ends the turn, locks onto the
	/// candidate and starts the connection progress, which calls attemptJammerConnection. In every
	/// beaming case the jammer switch is then forced off.
	/// </summary>
	public void jammerButtonPressed() {
		if (electricalGrp.willBatteryDieWithNextAction ()) {
			computer.sendLogWarn("battery insufficient");
			computer.sendLogWarn("reduce consumption");
			computer.sendLogWarn("action aborted");
			return; //return, let player inset a battery then retry
		}
		
		if (weaponActive && !jammedMapObjectLock) {
			if (!weaponFireInProgress) {
				fireWeapon ();
			}
			return;
		}
		
		if (!jammerActive) {
			computer.sendLogWarn("nethook not charged");
			return;
		}

		completeTurn ();

		computer.sendLogInternal ("nethook beamed");

		if (jammedMapObject != null) {
			playSound("crystalBuzz", 1F, false, 0.5F);
			jammedMapObjectLock = true;
			sysMenu.startProgress (100, "connecting", jammedMapObject.getDisplayName(), "connected", attemptJammerConnection);
		} else {
			computer.sendLogInternal ("no hooks within range");
		}
		bool execAction = false;
		GameObject.Find ("jammerSwitchObj").GetComponent<SwitchComp> ().forceSwitch (false, execAction);
		setJammerActive (false);
		outSignal.emit ("jammerButtonShouldBlink");
	}
	/// <summary>
	/// Asks the target for clearance as untrusted. The result picks which screen runs after the
	/// change-screen animation: refused, open (jammerConnected) or monitored (untrusted prompt).
	/// Any other result queues the animation without a callback.
	/// </summary>
	void attemptJammerConnection(object arg)
	{
		//await access grant
		jammedMapObjectLock = true;
		sysMenu.skipRefresh ();
		ChangeScreenAnimTask task = new ChangeScreenAnimTask ();
		task.computer = computer;
		task.bufferId = Computer.landMenuBuffer;
		bool trusted = false;
		int result = jammedMapObject.obtainConnectionClearance (this, trusted);
		if (result == MapObject.connectionRefused) {
			task.callback = connectionRefused;
			playSound("beepSound", 1F, false, 0.5F);
		}else if (result == MapObject.connectionOpen) {
			task.callback = jammerConnected;
			playSound("beepSound", 1F, false, 1F);
		}else if (result == MapObject.connectionMonitored) {
			task.callback = connectionUntrusted;
			playSound("beepSound", 1F, false, 0.5F);
		}
		game.addTask (task);
	}
	/// <summary>
	/// The connection ends at once if the candidate vanished meanwhile. Otherwise any pending radio
	/// alert is hidden, the story is notified, an optional PETSCII image is shown and the target
	/// name is added to the nethook catalogue once. That catalogue entry stops
	/// jammerButtonShouldBlink from inviting this target again.
	/// </summary>
	void jammerConnected() {
		if (jammedMapObject == null) {
			unhookJammedTarget ();
			return; //connected to silent MapObject (turret from underwater)
		}
		if (radioMessage != "") {
			sysMenu.setShowingAlertScreen(false, "", true);
		}
		game.storyScript.connectedToMapObject ((BaseAccessPointMapObj)jammedMapObject);
		string petsciiFlag = jammedMapObject.getPetsciiFlag ();
		if (petsciiFlag != "") {
			computer.showPetscii (petsciiFlag, Computer.mainBuffer);
		}
		sysMenu.displayJammerMenu ();
		jammedMapObject.connected ();
		if (!GameManager.gameData.nethookCatalogue.Contains (jammedMapObject.mapObjName)) {
			GameManager.gameData.nethookCatalogue.Add(jammedMapObject.mapObjName);
		}
	}

	/// <summary>
	/// Lets an enemy open the link itself, on land with a booted computer and no current candidate.
	/// It skips the clearance check and goes straight to jammerConnected after the screen
	/// animation.
	/// </summary>
	public void forceNethookConnection(EnemyNauticrawlMapObj enemy) {
		if (zeppelinOffGround || !computer.isBooted ()) {
			return;
		}
		if (jammedMapObject != null) {
			return;
		}
		jammedMapObjectLock = true;
		jammedMapObject = enemy;
		ChangeScreenAnimTask task = new ChangeScreenAnimTask ();
		task.computer = computer;
		task.bufferId = Computer.landMenuBuffer;
		task.callback = jammerConnected;
		game.addTask (task);
		playSound("beepSound", 1F, false, 0.5F);
	}
	void refusedUntrustedConnection(object arg) {
		unhookJammedTarget ();
	}
	void acceptedUntrustedConnection(object arg) {
		jammerConnected ();
	}
	/// <summary>
	/// The target is marked connected before the player answers. Cancelling goes through
	/// refusedUntrustedConnection, which unhooks it again.
	/// </summary>
	void connectionUntrusted() {
		jammedMapObject.setConnected (true);
		sysMenu.setCustomMessageScreen ("connection untrusted",
		                                "Pilot's Coat Of Arms found but not recognized, this connection will attempt a further scan and might take countermeasures.",
		                                "ok", "cancel", acceptedUntrustedConnection, refusedUntrustedConnection);
	}
	void connectionRefused() {
		sysMenu.setCustomMessageScreen ("connection refused",
		                                jammedMapObject.getDisplayName () + computer.translateString(Computer.landMenuBuffer, " failed to read pilot's Coat Of Arms, this connection has been closed."),
		                                "cancel", "", refusedUntrustedConnection, null);
	}

	public float getJammerWeaponLevel() {
		return jammerLevel + weaponCharge;
	}

	public bool isJammerWeaponActive() {
		if (jammerActive || chargingWeapon) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Unlike isJammerOn, this also reports false while the electrical system is off.
	/// </summary>
	public bool isJammerActive() {
		if (!electricalGrp.isSwitchedOn ()) {
			return false;
		}
		if (jammerActive) {
			return true;
		}
		return false;
	}
	public float getJammerLevel() {
		return jammerLevel;
	}

	/// <summary>
	/// Tints the main LED's comparison color and every cockpit light in the electrical group.
	/// </summary>
	void setMainLightColor(Color color) {
		mainLightObj.GetComponent<LedComp> ().colorIsMoreThan = color;
		for (int ii = 0; ii < electricalGrp.lightObjs.Count; ii++) {
			electricalGrp.lightObjs[ii].color = color;
		}
	}

	public void lockWarning(bool locked)
	{
		warningLightLocked = locked;
	}

	/// <summary>
	/// Ignored while locked or when the level is unchanged. The stealth warning plays the warn
	/// sound only if it is not already playing.
	/// </summary>
	public void setWarning(int level) {
		if (warningLightLocked) {
			return;
		}
		if (level == warningLightLevel) {
			return;
		}
		warningLightLevel = level;
		if (level == LIGHT_NORMAL) {
			setMainLightColor (mainLightColor);
		} else if (level == LIGHT_STEALTH) {
			setMainLightColor (warningLightColor);
			if (!soundIsPlaying ("warnSound")) {
				bool loop = false;
				float pitch = 1;
				playSound ("warnSound", 0.3F, loop, pitch);
			}
		} else if (level == LIGHT_BATTERY) {
			setMainLightColor (batteryWarningLightColor);
		}
	}

	public AudioSource playSound(string name, float volume = 0.5F, bool loop = false, float pitch = 0) {
		return ship.playSound (name, volume, loop, pitch);
	}

	public void stopSound(string name) {
		ship.stopSound (name);
	}

	public bool soundIsPlaying(string name) {
		return ship.soundIsPlaying (name);
	}
	public int getMaxResources() {
		return ship.getMaxResources ();
	}
	public bool resourceSlotAvailable() {
		return ship.resourceSlotAvailable ();
	}
	public int numResourceSlotAvailable() {
		return ship.numResourceSlotAvailable ();
	}

	void updateStorageWeight() {
		ship.updateStorageWeight ();
		sysMenu.refresh ();
		if (ship.getStorageWeight () >= ship.getMaxStorageWeight ()) {
			computer.sendLogWarn("storage weight too heavy");
		}
	}

	public int getStorageWeight() {
		return ship.getStorageWeight ();
	}

	public int getMaxStorageWeight() {
		return ship.getMaxStorageWeight ();
	}
	/// <summary>
	/// At or above the storage limit, the engine gets half effect.
	/// </summary>
	public float getWeightToEngineMultiplier() {
		if (ship.getStorageWeight () < ship.getMaxStorageWeight ()) {
			return 1;
		}
		return 0.5F;
	}
	public bool isEjecting() {
		return shouldEject;
	}
	void forceUnlockEjectDone()
	{
		ejectLidObj.GetComponent<BigSwitchComp> ().setLocked (false);
	}
	/// <summary>
	/// Player-chosen eject. The death cause is recorded, the lid is rotated to 0 immediately, and
	/// the lid unlocks only when ShouldEjectTask calls forceUnlockEjectDone.
	/// </summary>
	public void forceUnlockEject() {
		ShouldEjectTask task = new ShouldEjectTask ();
		task.ship = this;
		task.lidSwitch = ejectLidObj.GetComponent<BigSwitchComp> ();
		task.waitFrames = 0;
		task.callback = forceUnlockEjectDone;
		game.addTask (task);
		GameManager.gameData.lastDeath = "suicide";
		task.lidSwitch.forceRot (0, false);
	}

	/// <summary>
	/// Runs at most once per pending eject. A dead battery unhooks the nethook, and the cause is
	/// recorded in order of precedence: hull at 0, then an empty active tank, then battery.
	/// Otherwise both tanks spent with no fuel refill resource means fuel. A running engine offers
	/// a jump start.
	/// </summary>
	public void possiblyNeedsEject() {
		if (!shouldEject) {
			bool ejectTime = false;
			if (!electricalGrp.isBatteryAlive ()) {
				unhookJammedTarget ();

				ejectTime = true;
				if(getHullIntegrity() == 0)
				{
					GameManager.gameData.lastDeath = "hull";
				}else if(engine.getActiveTankFuelLevel () == 0)
				{
					GameManager.gameData.lastDeath = "fuelAndBattery";
				}else{
					GameManager.gameData.lastDeath = "battery";
				}
			}else if (engine.isFuelTank1Over () && engine.isFuelTank2Over () && findResourceByName("fuel refill") == null) {
				ejectTime = true;
				GameManager.gameData.lastDeath = "fuel";
			}

			if (ejectTime) {
				ShouldEjectTask task = new ShouldEjectTask ();
				task.ship = this;
				task.lidSwitch = ejectLidObj.GetComponent<BigSwitchComp> ();
				game.addTask (task);
				shouldEject = true;
				ejectLidObj.GetComponent<BigSwitchComp> ().setLocked (false);
				if (engine.isSwitchedOn ())
				{
					outSignal.emit ("jumpStartAvailable");
				}
			}
		}
	}

	public bool jumpStartAvailable() {
		if (!electricalGrp.isBatteryAlive () && engine.isSwitchedOn ()) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hides the cursor and hands the bloom to EjectingTask, which ends the game through gameOver.
	/// </summary>
	public void ejectButtonPressed() {
		ship.resetShake ();
		Cursor.SetCursor (null, Vector2.zero, CursorMode.Auto);
		Cursor.visible = false;
		playSound ("ejectSound", 0.5F);
		EjectingTask task = new EjectingTask ();
		task.cameraBloom = cameraBloom;
		task.bloomMaxThreshold = bloomMaxThreshold;
		task.callback = GameManager.getInstance().gameOver;
		game.addTask (task);
		stopWaterDrip ();
	}

	void stopWaterDrip()
	{
		stopSound ("waterDrip1");
		stopSound ("waterDrip2");
		waterDripParticles [0].Stop ();
		waterDripParticles [1].Stop ();
	}
	public float getEngineEnergy() {
		return engineEnergy;
	}

	public float getStealthEnergy() {
		return stealthEnergy;
	}
	public float getJammerEnergy() {
		return jammerEnergy;
	}
	/// <summary>
	/// A balanced stealth share of 0.5 gives 1 and a full 1.5 gives 3. These factors multiply
	/// stealth level and jammer charge rate.
	/// </summary>
	public float getStealthEnergyMultiplied() {
		return stealthEnergy * stealthEnergyMultiplier; //more cloak coverage
	}

	public float getJammerEnergyMultiplied() {
		return jammerEnergy * jammerEnergyMultiplier; //faster connection
	}

	/// <summary>
	/// Normalizes the lever inputs and scales them by energyMaxVal. Inputs 1, 1 and 0 sum to 2,
	/// giving 0.5, 0.5 and 0, and then 0.75, 0.75 and 0, so engine and stealth both count as
	/// redirected. A missing group, an empty battery or all-zero inputs leave every share at 0 but
	/// still emit the change so indicators follow.
	/// </summary>
	void updateEnergyFlow() {
		engineEnergy = 0;
		stealthEnergy = 0;
		jammerEnergy = 0;

		if (electricalGrp == null || electricalGrp.getBatteryLevel () == 0) {
			outSignal.emit("egergyFlowChanged");
			return;
		}
		float sum = engineEnergyIn + stealthEnergyIn + jammerEnergyIn;
		if (sum == 0) {
			outSignal.emit("egergyFlowChanged");
			return;
		}

		engineEnergy = engineEnergyIn / sum;
		stealthEnergy = stealthEnergyIn / sum;
		jammerEnergy = jammerEnergyIn / sum;

		float flowDivisor = 1 / energyMaxVal;
		engineEnergy /= flowDivisor;
		stealthEnergy /= flowDivisor;
		jammerEnergy /= flowDivisor;
	
		engine.startTimingRechargeRate ();
		updateStats ();
		outSignal.emit("egergyFlowChanged");
		outSignal.emit("faultyComponentLedChanged");

		outSignal.emit("engineFaultyRedirected");
		// Only the first faulty part found to be redirected, in engine, stealth, nethook order,
		// gets its follow-up signal.
		if (engineEnergy > ENERGY_REDIRECT_TRESHOLD && GameManager.gameData.shipData.enginePart.faulty) {
			outSignal.emit("faultyComponentLedChanged");
			outSignal.emit("engineFaultyRedirected"); //enginePart just got fixed by redirecting energy, gotta update led signal within this frame to avoid an annoying blinking effect
		}else if (stealthEnergy > ENERGY_REDIRECT_TRESHOLD && GameManager.gameData.shipData.stealthPart.faulty) {
			outSignal.emit("faultyComponentLedChanged");
			outSignal.emit("stealthFaultyRedirected");
		}else if (jammerEnergy > ENERGY_REDIRECT_TRESHOLD && GameManager.gameData.shipData.jammerPart.faulty) {
			outSignal.emit("faultyComponentLedChanged");
			outSignal.emit("jammerFaultyRedirected");
		}
	}

	public void setEngineEnergy(float value) {
		engineEnergyIn = value;
		updateEnergyFlow ();
	}

	/// <summary>
	/// Shares are printed as truncated percents of the scaled values, so a lone lever shows 150%.
	/// The stats monitor is switched to the energy-flow screen with an animation only when not
	/// already there.
	/// </summary>
	void logEnergyFlow() {
		computer.sendLogInternal("energy flows redirected:");
		computer.sendLogInternal( computer.translateString (Computer.mainBuffer, "engine") + " " + (int)(engineEnergy * 100)
		       + "%\n" + computer.translateString (Computer.mainBuffer, "cloak") + " " + (int)(stealthEnergy * 100)
		       + "%\nnethook " + (int)(jammerEnergy * 100) + "%");
		
		if (statsScreenId != STATS_SCREEN_ENERGY_FLOW) {
			statsScreenId = STATS_SCREEN_ENERGY_FLOW;
			ChangeScreenAnimTask task = new ChangeScreenAnimTask ();
			task.computer = computer;
			task.bufferId = Computer.statsBuffer;
			task.callback = updateStats;
			game.addTask(task);
		}
	}

	public void setEngineEnergyVerbose(float value) {
		setEngineEnergy (value);
		logEnergyFlow ();
	}

	public void setStealthEnergy(float value) {
		stealthEnergyIn = value;
		updateEnergyFlow ();
	}

	public void setStealthEnergyVerbose(float value) {
		setStealthEnergy (value);
		logEnergyFlow ();
	}
	public void setJammerEnergy(float value) {
		jammerEnergyIn = value;
		updateEnergyFlow ();
	}
	public void setJammerEnergyVerbose(float value) {
		setJammerEnergy (value);
		logEnergyFlow ();
	}
	public void focusFinderTarget(string targetName) {
		computer.focusTarget (targetName);
	}

	public void addFinderTarget(MapObject mapObj, bool verbose = false) {
		mapObj.addedToFinder ();
		computer.addTarget (mapObj);
		if (verbose) {
			computer.sendLogInternal (computer.translateString (Computer.mainBuffer, "added target to finder") + ": " + mapObj.getDisplayName());
		}
	}

	/// <summary>
	/// Returns a new random strength in 0.1..1.5 on every call.
	/// </summary>
	public float getRadioSignal() {
		return Random.Range (0.1F, 1.5F);
	}
	
	public bool isRadioEnabled()
	{
		return radioEnabled;
	}
	/// <summary>
	/// Turns the intercom gauge and breathing light on or off, and plays the transmission sound
	/// when enabling. The LED signal is emitted in both cases.
	/// </summary>
	void enableRadio(bool state) {
		radioEnabled = state;
		if (state) {
			intercomObj.GetComponent<ManometerComp>().enabled = true;
			intercomObj.GetComponent<BreathingLightComp>().enabled = true;
			intercomObj.GetComponent<BreathingLightComp>().setSwitchedOn(true);
			playSound ("radioTransmission", 0.5F);
		
		} else {
			intercomObj.GetComponent<ManometerComp>().enabled = false;
			intercomObj.GetComponent<ButtonComp>().lightOff();
			intercomObj.GetComponent<BreathingLightComp>().setSwitchedOn(false);
		}
		outSignal.emit("radioSignalLedChanged");
	}

	/// <summary>
	/// Messages have the form display text followed by @ and a method name. The message must
	/// contain @, because element 1 of the split is read. The keyword is what
	/// GameUtils.GetSubstring returns between the bracket markers, and the brackets themselves are
	/// replaced by spaces in the displayed text.
	/// </summary>
	string parseFieldNote(string message, out string embeddedCommand, out string keyword)
	{
		string[] messageArgs = message.Split (new string[] { "@" }, System.StringSplitOptions.None);
		message = messageArgs [0]; //display
		string methodStr = messageArgs [1]; //execute
		keyword = GameUtils.GetSubstring ("[", "]", message);
		message = message.Replace ("[", " ").Replace ("]", " "); //just display without brackets, keyword is enough
		embeddedCommand = methodStr;
		return message;
	}

	/// <summary>
	/// Maps the stored name onto a field-note method by string comparison. Unknown names are only
	/// logged.
	/// </summary>
	void execFieldNoteDiscovery ()
	{
		if (fieldNoteMethodStr == "addFieldNoteSkyways") {
			addFieldNoteSkyways ();
		} else if (fieldNoteMethodStr == "addFieldNoteTheLighthouse") {
			addFieldNoteTheLighthouse ();
		} else if (fieldNoteMethodStr == "addFieldNoteForbiddenSurface") {
			addFieldNoteForbiddenSurface ();
		} else if (fieldNoteMethodStr == "addFieldNoteFinalMigration") {
			addFieldNoteFinalMigration ();
		} else if (fieldNoteMethodStr == "addFieldNoteMagmaticSeas") {
			addFieldNoteMagmaticSeas ();
		} else if (fieldNoteMethodStr == "addFieldNoteSaltMines") {
			addFieldNoteSaltMines ();
		} else if (fieldNoteMethodStr == "addFieldNoteRoyalArsenal") {
			addFieldNoteRoyalArsenal();
		} else if (fieldNoteMethodStr == "addFieldNoteReactToMotion") {
			addFieldNoteReactToMotion();
		} else {
			Debug.Log ("execFieldNoteDiscovery method not found: " + fieldNoteMethodStr);
		}
	}
	/// <summary>
	/// Stores the embedded command and schedules it 50 units of addTimedCallback later, returning
	/// the text to display.
	/// </summary>
	public string extractFieldNoteData(string msg) {
		string cmd;
		string keyword;
		string msgFix = parseFieldNote (msg, out cmd, out keyword);
		fieldNoteMethodStr = cmd;
		game.addTimedCallback (50, execFieldNoteDiscovery);
		return msgFix;
	}

	/// <summary>
	/// While the computer waits for a helper check, only check 6 lets the transmission proceed, and
	/// it then completes that check and releases motion and electrical locks. An embedded
	/// field-note command is stripped from the message before display and run after a delay of 100.
	/// The radio switches off once the message is shown.
	/// </summary>
	void startRadioTransmission() {
		if (computer.isWaitingForCheck ()) {
			if(GameManager.gameData.helperCheck != 6)
			{
				return; //We're waiting on other checks
			}
			computer.helperCheck4Valid();
			engine.setMotionInputAllowed(true);
			setElectricalLocked(false);
			sysMenu.clearRadioMessage();
		}

		string msg;

		if (radioMessage.Contains ("@")) { //fixes embedded combo fieldNote command+keyword
			string cmd;
			string keyword;
			string msgFix = parseFieldNote (radioMessage, out cmd, out keyword);
			fieldNoteMethodStr = cmd;
			game.addTimedCallback (100, execFieldNoteDiscovery);
			radioMessage = msgFix;
		}

		msg = radioMessage;
		if (isTrailMessage) {
			msg += "\n-" + computer.translateString (Computer.landMenuBuffer, "communication interrupted") + "-";
		}

		sysMenu.displayRadioMessage(msg, isTrailMessage);
		enableRadio(false);
		playSound ("finalRadioFailSound");
	}

	/// <summary>
	/// Returns null when a note with this header already exists, which makes every caller skip
	/// filling it. Each header is therefore added at most once.
	/// </summary>
	FieldNote addFieldNote(string noteHeader) {
		if (FieldNote.findFieldNoteByName (noteHeader, ship.getFieldNotes ()) != -1) {
			return null;
		}
		FieldNote note = new FieldNote ();
		note.header = noteHeader;
		ship.addFieldNote (note);
		computer.sendLogInternal (computer.translateString (Computer.mainBuffer, "field-notes updated"));
		int red = 5;
		computer.highlightWord (Computer.landMenuBuffer, computer.translateString (-1, note.header), red);
		sysMenu.skipRefresh ();
		return note;
	}
	
	/// <summary>
	/// Filled notes take their text from the story key fieldNotes.&lt;header&gt;. Unfilled notes
	/// record only their source.
	/// </summary>
	void addFieldNoteFinalMigration() {
		FieldNote note = addFieldNote ("final migration");
		if (note != null) {
			note.filled = true;
			note.text = StoryScript.getInstance().readText("fieldNotes.final migration");
			note.downloadedFrom = "lighthouse";
		}
	}
	void addFieldNoteForbiddenSurface() {
		FieldNote note = addFieldNote ("forbidden surface");
		if (note != null) {
			
			note.downloadedFrom = "turret log";
		}
	}
	/// <summary>
	/// The highlight and the menu refresh run even when the note already existed.
	/// </summary>
	public void addFieldNoteOptimizedCloak() {
		computer.highlightWord(Computer.mainBuffer, computer.translateString(Computer.mainBuffer, "optimized cloak"), 5);
		FieldNote note = addFieldNote ("optimized cloak");
		if (note != null) {
			note.filled = true;
			note.downloadedFrom = "system check";
			note.text = StoryScript.getInstance().readText("fieldNotes.optimized cloak");
		}
		sysMenu.refresh ();
	}
	void addFieldNoteReactToMotion() {
		FieldNote note = addFieldNote ("react to motion");
		if (note != null) {
			note.filled = true;
			note.downloadedFrom = "radio message";
			note.text = StoryScript.getInstance().readText("fieldNotes.react to motion");
		}
	}
	void addFieldNoteTheLighthouse() {
		FieldNote note = addFieldNote ("the lighthouse");
		if (note != null) {
			note.downloadedFrom = "radio message";
		}
	}
	void addFieldNoteSkyways() {
		FieldNote note = addFieldNote ("skyways");
		if (note != null) {
			note.downloadedFrom = "crystalTower log";
		}
	}
	void addFieldNoteMagmaticSeas() {
		FieldNote note = addFieldNote ("magmatic seas");
		if (note != null) {
			note.downloadedFrom = "nauticrawl wreck log";
		}
	}
	void addFieldNoteSaltMines() {
		FieldNote note = addFieldNote ("salt mines");
		if (note != null) {
			note.downloadedFrom = "nauticrawl wreck log";
		}
	}
	void addFieldNoteRoyalArsenal() {
		FieldNote note = addFieldNote ("royal arsenal");
		if (note != null) {
			note.filled = true;
			note.downloadedFrom = "altarPillar";
			note.text = StoryScript.getInstance().readText("fieldNotes.royal arsenal");
		}
	}

	public void clearRadioMessage() {
		radioMessage = "";
	}

	/// <summary>
	/// Radio playback requires power, a booted computer, no open radio message and no nethook
	/// candidate.
	/// </summary>
	public void pressedRadioButton() {
		if (!electricalGrp.isSwitchedOn () || !computer.isBooted () || sysMenu.isShowingRadioMessage () || jammedMapObject != null) {
			return;
		}
		if (radioMessage != "") {
			startRadioTransmission();
		}
	}

	public bool isZeppelingOffGround() {
		return zeppelinOffGround;
	}

	/// <summary>
	/// Three switches must be engaged in order 0, 1, 2. A switch already on that is flipped off
	/// returns true and stays on. Each step needs the crystal mounted, the previous switch on and
	/// progress at least at crystalLevel, and step 2 also needs altitude 100. Crystal sound volume
	/// and pitch grow per step: step 0 gets 3 and 1.7, step 1 gets 4 and 2.8, step 2 gets 5 and
	/// 3.9.
	/// </summary>
	public bool switchToZeppelin(int switchId, bool state)
	{
		if (!computer.isBooted ()) {
			return false;
		}
		if (crystalLevel == 0) {
			zeppelinSwitches[switchId] = false;
			computer.sendLogInternal ("zeppelin module forced OFF:");
			computer.sendLogInternal ("crystal not mounted");
			return false;
		}
		if (!state && zeppelinSwitches [switchId]) {
			return true;
		}
		if (switchId > 0 && !zeppelinSwitches[switchId - 1]) {
			computer.sendLogInternal ("wrong zeppelin activation sequence");
			return false;
		}
		
		if (zeppelinProgress < crystalLevel) {
			computer.sendLogWarn("crystal reaching temperature");
			return false;
		}
		
		if (switchId == 2 && zeppelinAltitude < 100) { //zeppelin module activation
			computer.sendLogWarn("optimal altitude not reached");
			return false;
		}

		playSound ("crystalSound", switchId + 3, false, 1.1F * switchId + 1.7F);
		zeppelinSwitches [switchId] = true;
		
		// Step 0 leaves the ground: it clears warnings and the nethook, stops the engine and radar
		// map, locks the battery switch and recharges the battery. Raising crystalLevel to 70
		// makes progress climb again before step 1 is accepted.
		if (switchId == 0) {
			zeppelinOffGround = true;
			warningLightLocked = false;
			setWarning(LIGHT_NORMAL);
			showingAlert = false;
			unhookJammedTarget();
			crystalControlsLight.intensity = 0.2F;
			if(radar.isSwitchedOn() && radar.isShowingMap())
			{
				radar.hideMap();
			}
			radar.clearPeriscopeBlink();
			radar.clear();
			engine.switchOff();
			batterySwitchObj.GetComponent<BigSwitchComp>().setLocked(true);
			crystalLevel = 70; //not from 0, needs 70% of the crystal needed
			electricalGrp.rechargeBattery(100); //charges battery for the zeppelin
			computer.sendLogInternal ("zeppelin module deployed");
			computer.sendLogInternal ("battery switched to crystal");
			computer.sendLogInternal ("crystal warming up");
			playSound ("zeppelinInflate", 1);
		}else if (switchId == 1) {
			// Step 1 sets crystalLevel to 100, which starts the altitude climb in
			// updateZeppelingModule, and fully opens the porthole.
			engine.switchOff();
			ship.setShouldPlayShakeSound(false);
			sysMenu.displayZeppelinTransitionMenu();
			GameObject.Find ("landCameraParent").GetComponent<Animation> ().enabled = true;
			playSound ("startupSound", 2);
			crystalLevel = 100;
			computer.sendLogInternal ("crystal temp steady");
			computer.sendLogInternal ("reaching sail altitude");
			occludePortHole (0);
		}else if (switchId == 2) {
			playSound ("cockpitTrembleSound", 2);
			// At 150, updateZeppelingModule stops following crystalLevel and runs its final
			// take-off branch.
			crystalLevel = 150;
			crystalSwitchLed.setLedColor(Color.black);
			computer.sendLogInternal ("flight controls ready");
			computer.sendLogInternal ("switching to zeppelin sky sail");
			radar.clear ();
		}
		outSignal.emit("switchedToZeppelin");
		return true;

	}

	/// <summary>
	/// Single-argument wrappers so each physical switch can call one fixed switch id.
	/// </summary>
	public bool switchToZeppelin0(bool state)
	{
		return switchToZeppelin (0, state);
	}
	
	public bool switchToZeppelin1(bool state)
	{
		return switchToZeppelin (1, state);
	}
	public void forceZeppelinMode() {
		zeppelinOffGround = true;
	}
	public bool switchToZeppelin2(bool state)
	{
		return switchToZeppelin (2, state);
	}
	
	public float getCrystalLevel() {
		return crystalLevel;
	}

	public void decryptResource(Resource decrypterResource) {
		sysMenu.displayDecryptMenu (decrypterResource);
	}

	/// <summary>
	/// With partId set to 2, using an encrypted resource makes the computer part faulty with
	/// battery sparks, then passes the resource's list index to the decrypt menu.
	/// </summary>
	public void useEncryptedResource(Resource encryptedResource) {
		sysMenu.displayMainMenu ();
		int partId = 2;
		if (partId == 0) {
			setPartFaulty(GameManager.gameData.shipData.powerPart);
			electricalGrp.emitBatterySparks();
		}else if (partId == 1) {
			setPartFaulty(GameManager.gameData.shipData.radarPart);
			electricalGrp.emitBatterySparks();
		}else if (partId == 2) {
			setPartFaulty(GameManager.gameData.shipData.computerPart);
			electricalGrp.emitBatterySparks();
		}else if (partId == 3) {
			setPartFaulty(GameManager.gameData.shipData.jammerPart);
			electricalGrp.emitBatterySparks();
		}
		
		int resId = ship.getResources().IndexOf(encryptedResource);
		sysMenu.decryptPartPressed (resId);
	}
	/// <summary>
	/// A refill is allowed only below 30% in the active tank. Otherwise a message screen explains
	/// why and returns to the main menu.
	/// </summary>
	public void refillFuel(Resource fuelResource) {
		if (engine.getActiveTankFuelLevel () < 30) {
			sysMenu.displayTankRefill(fuelResource, engine.getActiveTankId());
			engine.refillActiveTank();
			updateStats();
		} else {
			sysMenu.setCustomMessageScreen ("action aborted", computer.translateString (Computer.landMenuBuffer, "fuel tank") + " " + engine.getActiveTankId() + " " + computer.translateString (Computer.landMenuBuffer, "is not low on fuel."),
			                                "back", "", sysMenu.returnToMainMenu, null);
		}
	}

	/// <summary>
	/// A recharge is allowed only below 40% battery. A successful one fills the battery to 100.
	/// </summary>
	public void rechargeBattery(Resource batteryResource) {
		if (electricalGrp.getBatteryLevel () < 40) {
			sysMenu.displayBatteryRecharge (batteryResource);
			electricalGrp.rechargeBattery(100);
			computer.sendLogInternal("battery ions charged");
		}else {
			sysMenu.setCustomMessageScreen ("action aborted", "battery ions level is not critical.",
			                                "back", "", sysMenu.returnToMainMenu, null);
		}
	}
	public bool canReceiveRadioMessage() {
		if (radioEnabled) {
			return false;
		}
		if (showingAlert) {
			return false;
		}
		if (isComputerFaulty()) {
			return false;
		}
		if (jammedMapObject != null) {
			return false;
		}
		if (warningLightLevel > LIGHT_NORMAL) { //get rid of alarm life threatning scenarios first (battery and hull)
			return false;
		}
		return true;
	}

	/// <summary>
	/// The message is stored even with the power off. computerBooted later raises its alert when
	/// the computer is switched on. trailBroadcast adds the communication-interrupted suffix when
	/// displayed.
	/// </summary>
	public void receiveRadioMessage(string message, bool trailBroadcast = true) {
		radioMessage = computer.translateString(-1, message); //translation happens also once turning the radio on in startRadioTransmission (prevents bug with old stored language translation)
		isTrailMessage = trailBroadcast;
		if (electricalGrp.isSwitchedOn ()) {
			enableRadio(true);
			ChangeScreenAnimTask task = new ChangeScreenAnimTask ();
			task.computer = computer;
			task.bufferId = Computer.landMenuBuffer;
			task.callback = displayRadioMessageAlert;
			GameManager.getInstance ().addTask (task);
		}
	}

	void displayRadioMessageAlert() {
		bool requiresUserInput = false;
		sysMenu.setShowingAlertScreen (true, "Incoming radio broadcast awaiting.", requiresUserInput);
	}

	/// <summary>
	/// Finishes crystal mounting. It discards any radio message, starts the crystal at one third,
	/// queues ZeppelinTakeOffTask (which drives updateZeppelingModule), clears the finder targets
	/// and turns off the nethook.
	/// </summary>
	void crystalMounted(object subject) {
		enableRadio (false);
		radioMessage = ""; //discard radio message
		sysMenu.dismissRadioMessage (null);
		crystalLevel = 100 / 3F; //some starting left
		sysMenu.displayMainMenu();
		ZeppelinTakeOffTask task = new ZeppelinTakeOffTask ();
		task.ship = this;
		game.addTask (task);
		playSound ("crystalSound", 2f, false, 1F);
		crystalSwitchLed.switchOff ();
		crystalControlsLight.intensity = 0.1F;
		crystalControlsLight.enabled = true;
		computer.clearTargets ();
		setJammerActive (false);
	}

	void drawComputerFaultyScreen() {
		computer.clearBuffer (Computer.mainBuffer);
		computer.sendLogWarn ("ERROR: computer functions sub-optimal for take off, advised fixing part before mounting crystal.");
	}

	/// <summary>
	/// Refused if a crystal is already in, or if the computer is faulty. In the faulty case the
	/// refusal is drawn after a screen animation.
	/// </summary>
	public void mountCrystal(Resource crystal) {
		if (crystalLevel > 0) {
			sysMenu.displayMainMenu ();
			computer.sendLogWarn("crystal mounted already");
			return;
		} else if (isComputerFaulty ()) {
			sysMenu.displayMainMenu ();
			ChangeScreenAnimTask task = new ChangeScreenAnimTask ();
			task.computer = computer;
			task.bufferId = Computer.mainBuffer;
			task.callback = drawComputerFaultyScreen;
			GameManager.getInstance ().addTask (task);
			computer.clearBuffer (Computer.mainBuffer);
			return;
		}

		GameObject.Find ("jammerSwitchObj").GetComponent<SwitchComp> ().forceSwitch (false, false);
		setJammerActive (false);
		sysMenu.displayCrystalMountingProgress(crystalMounted);
		playSound ("transload1Sound", 1.5f, false, 0.7F);
		outSignal.emit ("jammerButtonShouldBlink");
	}

	/// <summary>
	/// Returns the cockpit from zeppelin mode to ground mode: stages and switches are cleared,
	/// lights and radar zoom restored, and the battery switch is set on. The computer switch is
	/// forced off and then on with actions executed, so the computer reboots.
	/// </summary>
	public void cleanupZeppelin() {
		zeppelinOffGround = false;
		zeppelinProgress = 0;
		crystalLevel = 0;
		zeppelinAltitude = 0;
		BaseTask task = game.findTaskByType<ZeppelinTakeOffTask>();
		if (task != null) {
			task.isDone = true;
		}
		crystalSwitchLed.setLedColor(Color.black);
		zeppelinSwitches [0] = false;
		zeppelinSwitches [1] = false;
		zeppelinSwitches [2] = false;

		GameObject.Find ("zeppelinSwitch1").GetComponent<SwitchComp>().forceSwitch(false, false);
		GameObject.Find ("zeppelinSwitch2").GetComponent<SwitchComp>().forceSwitch(false, false);
		GameObject.Find ("zeppelinSwitch3").GetComponent<SwitchComp>().forceSwitch(false, false);
		
		volumetricLight.spotAngle = 30;
		volumetricLight.range = 1;
		volumetricLight.transform.localEulerAngles = startVolumetricLightRot;
		windowLight.intensity = 0.58F;

		radar.resetZooming ();

		BigSwitchComp comp = batterySwitchObj.GetComponent<BigSwitchComp>();
		comp.setLocked(false);
		comp.setRot(comp.limitOn, false);

		bool execAction = true;
		GameObject.Find ("radarSwitchObj").GetComponent<SwitchComp>().forceSwitch(true, execAction);
		GameObject.Find ("monitorSecondarySwitchObj").GetComponent<SwitchComp>().forceSwitch(true, execAction);
		GameObject.Find ("computerSwitchObj").GetComponent<SwitchComp>().forceSwitch(false, execAction);
		GameObject.Find ("computerSwitchObj").GetComponent<SwitchComp>().forceSwitch(true, execAction);

		outSignal.emit("switchedToZeppelin");
		computer.clearBuffer (Computer.mainBuffer);
		engine.getSignal ().emit ("shouldEngineBeStarted");

		engine.updateFuelLed();
		resetPortholeOcclusion();
	}

	/// <summary>
	/// Blinks only when the nethook is idle on land with the weapon cover closed. The nearest
	/// compatible object within 2.5 must not refuse a trusted clearance and must not yet be in the
	/// nethook catalogue.
	/// </summary>
	public bool jammerButtonShouldBlink() {
		if (weaponActive) {
			return false;
		}
		if (jammerActive || jammedMapObject != null || zeppelinOffGround || crystalLevel > 0) {
			return false;
		}
		MapObject mapObj = radar.getClosestMapObjectInRangeForJammer(2.5f);
		if(mapObj != null && mapObj.isNethookCompatible())
		{
			bool trusted = true;
			if(mapObj.obtainConnectionClearance(this, trusted) != MapObject.connectionRefused)
			{
				if(!GameManager.gameData.nethookCatalogue.Contains(mapObj.mapObjName))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Each move adds the accumulator rate until the level caps at 1. A rate of 0.25 fills an empty
	/// accumulator in four moves.
	/// </summary>
	void increaseWeaponLevel() {
		if (weaponLevel < 1) {
			weaponLevel += weaponLevelIncrRate; //accumulating function
			if (weaponLevel >= 1) {
				weaponLevel = 1;
			}
		}
	}

	/// <summary>
	/// A nethook beam or weapon shot costs one turn of battery and hands the turn to the simulator.
	/// Engine moves split these two steps between engineMoveStart and engineMoved.
	/// </summary>
	void completeTurn() {
		
		electricalGrp.consumeTurnBattery ();
		GameSimulator.getInstance ().playerTurnOver ();
	}

	public void engineMoveStart() {
		electricalGrp.consumeTurnBattery ();
	}

	public void engineMoved() {
		GameSimulator.getInstance ().playerTurnOver ();
		if (!jammerActive && radar.getNumVisibleMapObjects () > 0) {
			outSignal.emit ("jammerButtonShouldBlink");
		}

		if (weaponLevelIncrRate > 0) {
			increaseWeaponLevel();
		}

		// Each move lowers the engine volume ceiling by a third, from 2 down to the floor of 0.5
		// after five moves. resetMaxEngineVolume restores it.
		if (maxEngineVolume > 0.5F) {
			maxEngineVolume -= 0.33333334F;
			if(maxEngineVolume < 0.5F)
			{
				maxEngineVolume = 0.5F;
			}
		}
	}
	
	public int getWeaponType()
	{
		return weaponType;
	}
	
	public float getWeaponLevel() {
		return weaponLevel;
	}
	
	void retractWeaponCoverDone() {

		for (int ii = 0; ii < weaponMatrixPlugs.Count; ii++) {
			weaponMatrixPlugs[ii].gameObject.SetActive(false);
		}

		weaponCables[0].SetActive(false);
		weaponCables[1].SetActive(false);
	}

	/// <summary>
	/// Plays the cover clip backwards: from frame 5 after a failed partial open, or from frame 24
	/// when fully open (with the servo sound). The plugs and cables are hidden at the end.
	/// </summary>
	void retractWeaponCover() {
		PlayAnimTask task = new PlayAnimTask();
		task.gameObj = weaponCoverObj;
		task.animClip = weaponCoverObj.GetComponent<Animation>()["weaponCoverAnim"].clip;
		task.playReverse = true;
		task.callback = retractWeaponCoverDone;
		if (!weaponActive) {
			task.startFrame = 5;
		} else {
			task.startFrame = 24;
			playSound("servoMotor2Sound", 1.8F, false, 0.5F);
		}
		game.addTask(task);
	}

	/// <summary>
	/// reset snaps the clip to frame 0 without queuing a task. Otherwise the retract animation runs
	/// only if the cover was open. Both paths mark the weapon inactive and refresh the related
	/// indicators.
	/// </summary>
	void closeWeaponCover(bool reset = false)
	{
		if (!reset) {
			if (weaponActive) {
				retractWeaponCover();
				weaponFireInProgress = false;
			}
		}else
		{
			weaponCoverObj.GetComponent<Animation> () ["weaponCoverAnim"].clip.SampleAnimation(weaponCoverObj, 0);
		}
		weaponActive = false;
		outSignal.emit("isWeaponActive");
		outSignal.emit("isWeaponReadyToFire");
		outSignal.emit ("jammerButtonShouldBlink");
		outSignal.emit ("isWeaponButtonReadyToOpen");
		if(jammedMapObject != null)
		{
			outSignal.emit ("isJammerConnectionReady");
		}
	}

	/// <summary>
	/// Nudges the cover from frame 3 to 5 slowly, then retracts, and logs why it could not open: no
	/// accumulator, or a busy nethook.
	/// </summary>
	void openWeaponCoverFailed() {
		PlayAnimTask task = new PlayAnimTask();
		task.gameObj = weaponCoverObj;
		task.animClip = weaponCoverObj.GetComponent<Animation>()["weaponCoverAnim"].clip;
		task.startFrame = 3;
		task.endFrame = 5;
		task.advanceSpeed = 0.1F;
		task.callback = retractWeaponCover;

		game.addTask(task);
		playSound("servoMotor2Sound", 0.5F, false, 0.5F);
		if (weaponLevelIncrRate == 0) {
			computer.sendLogInternal ("knot-matrix not accumulating");
			return;
		}

		if (jammedMapObjectLock) {
			computer.sendLogInternal ("nethook busy");
		}
	}

	public float getWeaponCharge()
	{
		return weaponCharge;
	}

	public bool isChargingWeapon()
	{
		return chargingWeapon;
	}

	/// <summary>
	/// Damage is random between firePower * precision and firePower: power 40 with precision 0.5
	/// deals 20..40. The target is cleared and the shot is finished.
	/// </summary>
	void causedEnemyDamage() {
		computer.sendLogWarn(weaponTargetMapObj.getDisplayName() + " " + computer.translateString(Computer.mainBuffer, "has been hit"));
		ship.playSound("radarEnemyDamageSound", 2, false, 0);
		weaponTargetMapObj.blink();
		float damage = Random.Range(weaponFirePower * weaponPrecision, weaponFirePower);
		weaponTargetMapObj.takeDamage(damage);
		weaponTargetMapObj = null;
		RadarFlashTask task = new RadarFlashTask();
		task.radarCamera = radarCamera;
		game.addTask(task);
		weaponFireInProgress = false;
	}

	/// <summary>
	/// The hit lands after a delay that grows with distance: distance 0 gives 20 and 3 gives 50.
	/// The distance is capped at 4 first.
	/// </summary>
	void dischargeWeaponDone() {
		float distToTarget = (weaponTargetMapObj.getGpsPosition () - computer.getGpsPosition ()).magnitude;
		if (distToTarget > 4) {
			distToTarget = 4;
		}
		int timerThreshold = (int)GameUtils.remap (distToTarget, 0, 3, 20, 50);

		game.addTimedCallback (timerThreshold, causedEnemyDamage);
	}

	/// <summary>
	/// Spends one consumption of charge and clears the weapon charge. Only the simple-shoot type
	/// goes on to hit a target. With no target, the shot fizzles and the in-flight flag is cleared.
	/// </summary>
	void dischargeWeapon() {
		chargingWeapon = false;
		weaponLevel -= weaponLevelConsumption;
		if (weaponLevel <= 0) {
			weaponLevel = 0;
		}
		weaponCharge = 0;
		ship.setShouldPlayShakeSound(false);
		ship.timedShake (0.8F, 1);

		outSignal.emit ("isJammerWeaponActive");
		outSignal.emit ("isWeaponReadyToFire");
		if (weaponType == WeaponCode.SimpleShootType) {
			if(weaponTargetMapObj == null)
			{
				computer.sendLogInternal ("no targets in range");
				playSound ("engineShutdown", 1F, false, 0.5F);
				weaponFireInProgress = false;
				return; //no target found
			}
			dischargeWeaponDone();
			playSound ("weaponShot1", 0.1F, false, 1F);
		}
	}

	void openWeaponCoverDone() {
		computer.sendLogInternal ("knot-matrix system: active");
		// With an unconfigured matrix and no nethook candidate, the weapon-code list is shown so
		// the player can plug a code.
		if (weaponType < 1 && jammedMapObject == null) {
			ChangeScreenAnimTask task = new ChangeScreenAnimTask ();
			task.computer = computer;
			task.bufferId = Computer.landMenuBuffer;
			task.callback = sysMenu.displayWeaponCodes;
			game.addTask (task);
		}
		outSignal.emit ("jammerButtonShouldBlink");
		outSignal.emit ("isWeaponActive");
		outSignal.emit ("isWeaponButtonReadyToOpen");
		if (jammedMapObject != null) {
			outSignal.emit ("isWeaponReadyToFire");
		}
	}

	/// <summary>
	/// Any running PlayAnimTask blocks the open, so cover animations never overlap. Without an
	/// accumulator, or with a nethook lock, the cover opens only to frame 3 and then fails.
	/// Otherwise weaponActive is set and the plugs and cables appear before the 24-frame open
	/// plays.
	/// </summary>
	void tryOpenWeaponCover() {
		if (game.findTaskByType<PlayAnimTask> () != null) {
			return;
		}
		PlayAnimTask task = new PlayAnimTask ();
		task.gameObj = weaponCoverObj;
		task.animClip = weaponCoverObj.GetComponent<Animation> () ["weaponCoverAnim"].clip;

		if (weaponLevelIncrRate == 0 || jammedMapObjectLock) {
			task.endFrame = 3;
			task.callback = openWeaponCoverFailed;
		} else {
			weaponActive = true;

			for (int ii = 0; ii < weaponMatrixPlugs.Count; ii++) {
				weaponMatrixPlugs[ii].gameObject.SetActive(true);
			}

			weaponCables[0].SetActive(true);
			weaponCables[1].SetActive(true);

			task.endFrame = 24;
			task.callback = openWeaponCoverDone;
		}
		game.addTask (task);
		playSound ("servoMotor2Sound", 2, false, 1);
	}

	/// <summary>
	/// The random (unrecognized) configuration spends charge and deals 10..100 internal damage to
	/// the part named nethook.
	/// </summary>
	void causeWeaponMatrixRandomEffect()
	{
		weaponLevel -= weaponLevelConsumption;
		
		if (weaponLevel <= 0) {
			weaponLevel = 0;
		}
		bool isInternal = true;
		takeDamage ("nethook", Random.Range (10F, 100F), isInternal); // parts go by name (ShipData)
		electricalGrp.emitBatterySparks ();
		computer.sendLogWarn ("unknown knot caused damage");
	}

	void nullWeaponFired()
	{
		weaponLevel -= weaponLevelConsumption;
		
		if (weaponLevel <= 0) {
			weaponLevel = 0;
			closeWeaponCover(false);
		}
	}

	public bool isWeaponButtonReadyToOpen() {
		if (weaponLevelIncrRate > 0 && !weaponActive && computer.isBooted ()) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Equipping copies the accumulator's power as the per-move charge rate and gives 0.1 charge
	/// immediately. Unequipping drains the charge and closes the cover.
	/// </summary>
	public void equipWeaponAccumulator(Resource weaponAccumulatorResource, bool equip) {
		if (equip) {
			weaponLevelIncrRate = weaponAccumulatorResource.power;
			weaponLevel += 0.1F;
			outSignal.emit ("isWeaponButtonReadyToOpen");
		} else {
			weaponLevelIncrRate = 0;
			weaponLevel = 0;
			closeWeaponCover(false);
		}
	}

	public void weaponButtonPushed() {
		if (!electricalGrp.isSwitchedOn () || zeppelinOffGround || !computer.isBooted ()) {
			return;
		}
		if (isWeaponCoverOpen ()) {
			closeWeaponCover(false);
		} else {
			tryOpenWeaponCover();
		}
	}

	/// <summary>
	/// The in-flight flag is set and the target captured before setJammerActive(false). That call
	/// keeps weaponTargetMapObj only while a shot is in flight, and clears the unlocked
	/// jammedMapObject. Types below 2 are not real configurations: the random type hurts the ship
	/// and nothing is discharged.
	/// </summary>
	void fireWeapon () {
		weaponFireInProgress = true;
		completeTurn ();
		
		weaponTargetMapObj = jammedMapObject;
		bool execAction = false;
		GameObject.Find ("jammerSwitchObj").GetComponent<SwitchComp> ().forceSwitch (false, execAction);
		setJammerActive (false);
		outSignal.emit ("jammerButtonShouldBlink");
		outSignal.emit ("isWeaponReadyToFire");
		if (weaponType < 2) {
			if(weaponType == WeaponCode.RandomConfigType)
			{
				causeWeaponMatrixRandomEffect ();
			}
			weaponFireInProgress = false;
			weaponTargetMapObj = null;
			return;
		}
		dischargeWeapon ();
	} 

	public bool isWeaponReadyToFire() {
		if (isWeaponConfigured () && jammedMapObject != null && jammerLevel > 0 && weaponLevel > 0) {
			return true;
		}
		return false;
	}

	public bool isWeaponCoverOpen() {
		return weaponActive;
	}
	public bool isWeaponActive() {
		if(electricalGrp == null){
			return false;
		}

		if (!electricalGrp.isSwitchedOn () || zeppelinOffGround) {
			return false;
		}
		return weaponActive;
	}
	/// <summary>
	/// Types above 1 are codes that matched a known weapon in validateWeaponMatrixCode.
	/// </summary>
	public bool isWeaponConfigured() {
		if (weaponActive && weaponType > 1) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Order-insensitive check that each of code1's first four cells appears somewhere in code2's
	/// first four. Repeats are not counted, so {1,1,2,3} matches {1,2,3,4}. Both arrays need at
	/// least four entries.
	/// </summary>
	bool weaponCodesMatch(int[] code1, int[] code2) {
		bool matches = true;
		for (int ii = 0; ii < 4; ii++) {
			int cell1 = code1[ii];
			bool found = false;
			for(int jj = 0; jj < 4; jj++)
			{
				int cell2 = code2[jj];
				if(cell1 == cell2)
				{
					found = true;
					break;
				}
			}
			if(!found)
			{
				matches = false;
				break;
			}
		}
		return matches;
	}
	/// <summary>
	/// Starts from the random type, and the first matching player weapon code wins. Its display
	/// name is the text before ": " in the story weapons entry, and its range, power and precision
	/// are copied.
	/// </summary>
	void validateWeaponMatrixCode() {
		weaponType = WeaponCode.RandomConfigType;
		for (int ii = 0; ii < ship.getPlayerData().weaponCodes.Count; ii++) {
			WeaponCode weaponCode = ship.getPlayerData().weaponCodes[ii];
			if (weaponCodesMatch(weaponCode.code, GameManager.gameData.weaponMatrixCode)) {
				weaponType = weaponCode.type;
				string[] nameArr = game.storyScript.readText("weapons", weaponCode.id).Split(new string[]{ ": " }, System.StringSplitOptions.None);
				weaponName = nameArr[0];
				weaponMaxDist = weaponCode.maxDist;
				weaponFirePower = weaponCode.firePower;
				weaponPrecision = weaponCode.precision;
				break;
			}
		}

		if (weaponType == WeaponCode.RandomConfigType) {
			weaponName = "Unknown knot config";
		}
		updateCablesColor ();
	}

	/// <summary>
	/// Cables and plugs turn to the warning color only for a recognized weapon and are gray
	/// otherwise.
	/// </summary>
	void updateCablesColor() {
		Color cableColor = new Color(0.5F, 0.5F, 0.5F);
		if (weaponType > 1) {
			cableColor = warningLightColor;
		}
		weaponCables [0].GetComponent<CableComp>().color = cableColor;
		weaponCables [1].GetComponent<CableComp>().color = cableColor;
		for (int ii = 0; ii < weaponMatrixPlugs.Count; ii++) {
			weaponMatrixPlugs[ii].setPlugColor(cableColor);
			
		}
	}

	/// <summary>
	/// Copies every plug's current id into the saved matrix code, then re-validates. A recognized
	/// weapon plays a confirmation sound and a log line.
	/// </summary>
	public void updateWeaponMatrix() {
		for (int ii = 0; ii < weaponMatrixPlugs.Count; ii++) {
			int plugId = weaponMatrixPlugs[ii].getCurrentPlugId();
			GameManager.gameData.weaponMatrixCode[ii] = plugId;
		}
		validateWeaponMatrixCode();
		if (weaponType > 1) {
			playSound ("moveSound2", 1, false, 0.55F);
			computer.sendLogInternal ("knot-matrix engaged");
		}
		outSignal.emit("isWeaponActive");
	}

	public List<WeaponCode> getWeaponCodes() {
		return ship.getPlayerData().weaponCodes;
	}

	public void addWeaponCode(WeaponCode weaponCode) {
		ship.addWeaponCode (weaponCode);
	}

	/// <summary>
	/// The flipped state is recorded even while the panel is locked. Unlocked flips switch the
	/// stats monitor to the energy-flow screen.
	/// </summary>
	public void energyPanelFlipped(bool state) {
		energyPanelActive = state;
		if (energyPanelObj.GetComponent<BigSwitchComp> ().isLocked ()) {
			computer.sendLogInternal ("energy flow panel locked");
			return;
		}
		
		if(state)
		{
			computer.sendLogInternal ("energy flow panel active");
		}

		statsScreenId = STATS_SCREEN_ENERGY_FLOW;
		ChangeScreenAnimTask task = new ChangeScreenAnimTask ();
		task.computer = computer;
		task.bufferId = Computer.statsBuffer;
		task.callback = updateStats;
		game.addTask(task);
	}

	public bool shouldEnergyPanelBeOpen() {
		
		return energyPanelRequired;
	}

	void resetEnergyFlow() {
		engineEnergyIn = 0;
		stealthEnergyIn = 0;
		jammerEnergyIn = 0;
		updateEnergyFlow ();
		GameObject.Find ("energyLever1Obj").GetComponent<VolumeLeverComp> ().reset ();
		GameObject.Find ("energyLever2Obj").GetComponent<VolumeLeverComp> ().reset ();
		GameObject.Find ("energyLever3Obj").GetComponent<VolumeLeverComp> ().reset ();
	}
	/// <summary>
	/// Locks or unlocks the panel switch and records whether the panel is required. Relocking while
	/// the switch is not in its on state animates it to limitOn and then zeroes all flows through
	/// resetEnergyFlow.
	/// </summary>
	void unlockEnergyPanel(bool state, bool warnUser = true) {

		BigSwitchComp comp = energyPanelObj.GetComponent<BigSwitchComp> ();
		comp.setLocked (!state);
		energyPanelRequired = state;
		outSignal.emit ("shouldEnergyPanelBeOpen");
		if (state & warnUser) {
			allMonitorsWarnDisplay(computer.translateString(-1, "One or more core components damaged, intervention required on energy flow panel!"));
		}

		//resets energy flow if panel is closed (user is exiting sequence)
		if (!state && !energyPanelRequired && !comp.getState()) {
			BigSwitchAnim switchAnim = new BigSwitchAnim ();
			switchAnim.bigSwitch = comp;
			switchAnim.targetRot = comp.limitOn;
			switchAnim.execAction = false;
			switchAnim.callback = resetEnergyFlow;
			game.addTask(switchAnim);
		}
	}

	/// <summary>
	/// These equip methods match the (Resource, bool) signature that equipResource and
	/// unequipResource call by reflection.
	/// </summary>
	public void equipEngineBoost(Resource resource, bool equip) {
		if (equip) {
			engine.setBoostBurnRate(2);
		} else {
			engine.setBoostBurnRate(1);
		}
	}

	public void equipFuelAutoRefill(Resource resource, bool equip) {
		engine.setAutoRefill(equip);
	}

	public void equipBatteryAutoRefill(Resource resource, bool equip) {
		electricalGrp.setAutoRefill(equip);
	}

	public void equipHeatBoost(Resource resource, bool equip) {
		if (equip) {
			engine.setBoostCoolDownRate(0.6F);
		} else {
			engine.setBoostCoolDownRate(1);
		}
	}
	

	public bool isStealthBoosted() {
		if (boostStealthRate > 1) {
			return true;
		}
		return false;
	}

	public void equipStealthBoost(Resource resource, bool equip) {
		if (equip) {
			boostStealthRate = 2;
		} else {
			boostStealthRate = 1;
		}
	}
	public void equipHullBoost(Resource resource, bool equip) {
		if (equip) {
			hullIntegrityBost = 0.2F;
		} else {
			hullIntegrityBost = 1;
		}
	}

	public void equipPanelUnlocker(Resource resource, bool equip) {
		bool warnUser = false;
		unlockEnergyPanel (equip, warnUser);
	}

	/// <summary>
	/// Only one heraldry scrambler stays equipped: others are unflagged, and the level is the
	/// resource power truncated to an int.
	/// </summary>
	public void equipHeraldryScrambler(Resource resource) {
		List<Resource> resources = ship.getResources ();
		for (int ii = 0; ii < resources.Count; ii++) {
			Resource res = resources[ii];
			if(res.equipped && res.name.StartsWith("heraldry scrambler"))
			{
				res.equipped = false;
			}
		}
		resource.equipped = true;
		heraldryLevel = (int)resource.power;
	}
	
	public void equipHeraldryLevel1(Resource resource, bool equip) {
		if (equip) {
			equipHeraldryScrambler(resource);
		} else {
			heraldryLevel = 0;
		}
	}	

	public void equipHeraldryLevel2(Resource resource, bool equip) {
		if (equip) {
			equipHeraldryScrambler(resource);
		} else {
			heraldryLevel = 0;
		}
	}

	public int getHeraldryLevel() {
		return heraldryLevel;
	}

	/// <summary>
	/// Only one alert runs at a time; showingAlert stays set until alertScreenDismissed. The menu
	/// monitor also animates only when the nethook is idle and no crystal is mounted. The battery
	/// warning color is applied with the lock released, then locked so stealth updates cannot
	/// repaint it.
	/// </summary>
	void displayAllMonitorsWarn(BaseTask.TaskCallback callback, bool menuBufferWarn = true) {
		if (showingAlert) {
			return;
		}
		showingAlert = true;
		ChangeScreenAnimTask task = new ChangeScreenAnimTask ();
		task.computer = computer;
		task.bufferId = Computer.mainBuffer;
		task.callback = callback;
		game.addTask(task);

		if (menuBufferWarn && !jammedMapObjectLock && jammedMapObject == null && !jammerActive && crystalLevel == 0) {
			task = new ChangeScreenAnimTask ();
			task.computer = computer;
			task.bufferId = Computer.landMenuBuffer;
			game.addTask(task);
		}
		warningLightLocked = false;
		setWarning(LIGHT_BATTERY);
		warningLightLocked = true;
	}

	/// <summary>
	/// Skipped while a helper check is pending. The separator lines are marked to skip translation.
	/// </summary>
	public void allMonitorsWarnDisplay(string msg, string subMsg = "", bool menuBufferWarn = true) {
		if (computer.isWaitingForCheck ()) {
			return;
		}
		if (menuBufferWarn && !jammedMapObjectLock && jammedMapObject == null && !jammerActive) {
			sysMenu.displayMainMenu();
			bool requiresUserInput = true;
			sysMenu.setShowingAlertScreen (true, msg, requiresUserInput);
		}
		computer.clearBuffer (Computer.mainBuffer);
		computer.clearBuffer (Computer.mainBuffer);
		computer.sendLogInternal ("");
		computer.skipTranslation (Computer.mainBuffer);
		computer.sendLogWarn ("//////////////////////////////");
		computer.sendLogWarn (msg);
		computer.sendLogWarn (subMsg);
		computer.skipTranslation (Computer.mainBuffer);
		computer.sendLogWarn ("//////////////////////////////");
		computer.sendLogInternal ("");
	}

	/// <summary>
	/// Each warning display also selects the stats screen that matches the problem, which the next
	/// updateStats draws.
	/// </summary>
	void batteryLowCriticalWarningDisplay() {
		allMonitorsWarnDisplay ("Battery Level Critical", "", false);
		statsScreenId = STATS_SCREEN_POWER;
	}

	void tankEmptyCriticalWarningDisplay() { //use computer and not string.concat due to translation in allMonitorsWarnDisplay
		int activeTankInt = engine.getActiveTankId ();
		allMonitorsWarnDisplay (
			computer.translateString(-1, "Tank") + " " + activeTankInt + " " + computer.translateString(-1, "Empty"),
			computer.translateString(-1, "imminent engine shutdown")
			);
		statsScreenId = STATS_SCREEN_ENGINE;
	}

	void fuelLowCriticalWarningDisplay() {
		allMonitorsWarnDisplay (computer.translateString(-1, "Fuel Level Critical"));
		statsScreenId = STATS_SCREEN_ENGINE;
	}

	void hullLowCriticalWarningDisplay() {
		allMonitorsWarnDisplay (computer.translateString(-1, "Hull Integrity Critical"));
		statsScreenId = STATS_SCREEN_HULL;
	}

	public void displayTankEmptyCriticalWarning() {
		displayAllMonitorsWarn(tankEmptyCriticalWarningDisplay);
	}

	public void displayBatteryLowCriticalWarning() {
		displayAllMonitorsWarn(batteryLowCriticalWarningDisplay, false);
	}

	public void displayFuelLowCriticalWarning() {
		displayAllMonitorsWarn(fuelLowCriticalWarningDisplay);
	}

	public void displayHullLowCriticalWarning() {
		displayAllMonitorsWarn(hullLowCriticalWarningDisplay);
	}

	/// <summary>
	/// Clears the alert, releases and resets the warning light, then resumes in priority order: the
	/// nethook menu when locked, the radio alert when the radio is on, or the stored radio message.
	/// </summary>
	public void alertScreenDismissed() {
		showingAlert = false;
		updateStats ();
		computer.clearBuffer (Computer.mainBuffer);
		computer.bufferUpdateComplete (Computer.mainBuffer);
		warningLightLocked = false;
		setWarning(LIGHT_NORMAL);
		if (jammedMapObjectLock) {
			sysMenu.displayJammerMenu();
		}else if(radioEnabled){
			displayRadioMessageAlert();
		}else if(radioMessage != ""){
			bool requiresUserInput = false;
			string msg = radioMessage;
			if(isTrailMessage){
				msg += "\n-" + computer.translateString(Computer.landMenuBuffer, "communication interrupted") + "-";
			}
			sysMenu.displayRadioMessage(msg, isTrailMessage, requiresUserInput);
		}
	}

	/// <summary>
	/// Scroll offset for the sky material found on outsideDebris in Start, advanced on every
	/// updateWindowLight step.
	/// </summary>
	Vector2 skyTextureOffset;
	Material skyMat;
}
