using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Builds in code the scene the scripts expect: the objects they find by name, the components
/// they fetch, the inspector fields (references and "Object.Component.method" action strings) and
/// the prefabs served by Resources.Load. Nothing is drawn, so there is no art and no layout.
/// </summary>
public static class Scene
{
	// Layers hard-coded in the scripts: map objects 9, island walls 10, the pawn 11 (seen by the
	// turrets' and movers' 9|10|11 rays, not by its own 9|10 radar and motion rays).
	public const int mapObjLayer = 9;
	public const int wallLayer = 10;
	public const int pawnLayer = 11;

	// Buttons under a cover (its BigSwitchComp): a click reaches them only while the cover is open.
	public static readonly Dictionary<string, string> covers = new Dictionary<string, string> {
		{ "ejectButtonObj", "ejectLidObj" }, { "finalMigrationButtonObj", "finalPanelObj" } };

	static List<GameObject> prefabs = new List<GameObject>();
	static List<string> prefabNames = new List<string>();

	public static void build()
	{
		GameObject.sceneObjects.Clear();
		Resources.clear();
		prefabs.Clear();
		prefabNames.Clear();

		// Managers. Source order on "game" matters: AudioSource [0] background, [1] engine, rest free.
		GameObject game = obj("game");
		game.AddComponent<GameManager>();
		game.AddComponent<Computer>();
		game.AddComponent<Ship>();
		game.AddComponent<SystemMenu>();
		for (int i = 0; i < 10; i++)
			game.AddComponent<AudioSource>();
		// The engine hum loops from the scene's start (play on awake), so playSound never takes its source.
		AudioSource engineHum = game.GetComponents<AudioSource>()[1];
		engineHum.clip = Resources.Load<AudioClip>("engineSound");
		engineHum.loop = true;
		engineHum.Play();

		buildMap();
		buildCameras();
		buildLandCockpit();
		buildZeppelin();
		buildFinalRoom();
		buildPrefabs();

		// Unity's serializer leaves no string or list null and the scene fills every plain object
		// slot; then the prefab templates leave the scene.
		foreach (GameObject go in GameObject.sceneObjects.ToArray())
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
				fillDefaults(mb);
		for (int i = 0; i < prefabs.Count; i++)
			Resources.addPrefab(prefabNames[i], prefabs[i]);
	}

	//================================ radar map
	static void buildMap()
	{
		// Three deep in z: the walls inside (laid in two orientations) then stop the rays that turrets
		// and movers cast one unit above the map plane.
		obj("mapWalls").transform.localScale = new Vector3(1f, 1f, 3f);
		obj("grid").AddComponent<MeshRenderer>();

		GameObject pawn = obj("mapPlayerPawn", null, pawnLayer, "player");
		pawn.AddComponent<MeshRenderer>();
		// Deep enough in z for the rays that turrets and movers cast one unit above the map plane.
		pawn.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 3f);
		pawn.AddComponent<MapObject>();

		// The radar camera rides on the pawn (RadarComp puts it back at local (0,0,-10)).
		GameObject mapCamera = obj("mapCamera", pawn);
		mapCamera.transform.localPosition = new Vector3(0, 0, -10);
		mapCamera.AddComponent<Camera>().orthographicSize = 8;
		// Disabled in the scene, so RadarComp switches it with the radar display.
		mapCamera.AddComponent<RadarCameraDraw>().enabled = false;
		mapCamera.AddComponent<Bloom>();
		obj("mapCenterShape", pawn).AddComponent<MeshRenderer>();

		// Outside the map container, which is emptied with each new island.
		GameObject letters = obj("mapCardinals");
		Vector3[] dirs = { new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(0, -1, 0), new Vector3(-1, 0, 0) };
		for (int i = 0; i < 4; i++)
			obj("cardinal" + "NESW"[i], letters).transform.localPosition = dirs[i];
	}

	static void buildCameras()
	{
		GameObject landParent = obj("landCameraParent");
		landParent.AddComponent<Animation>();
		GameObject landCamera = obj("landCamera", landParent, 0, "MainCamera");
		landCamera.AddComponent<Camera>();
		landCamera.AddComponent<Bloom>();
		landCamera.AddComponent<OLDTVScreen>();
		landCamera.AddComponent<MonitorFxAnim>();

		GameObject zeppParent = obj("zeppelinCameraParent");
		zeppParent.AddComponent<Animation>();
		GameObject zeppCamera = obj("zeppelinCamera", zeppParent);
		zeppCamera.AddComponent<Camera>();
		zeppCamera.AddComponent<Bloom>();

		GameObject finderCamera = obj("finderCamera");
		finderCamera.AddComponent<Camera>();
		finderCamera.AddComponent<FinderCameraDraw>();
		GameObject zeppRadar = obj("zeppelinRadarCamera");
		zeppRadar.AddComponent<Camera>();
		zeppRadar.AddComponent<ZeppelinRadarCameraDraw>();

		obj("titleText").AddComponent<Text>();
	}

	//================================ land cockpit
	static void buildLandCockpit()
	{
		GameObject landGame = obj("landGame");
		LandShip land = landGame.AddComponent<LandShip>();
		Engine engine = landGame.AddComponent<Engine>();
		ElectricalGroup electrical = landGame.AddComponent<ElectricalGroup>();
		engine.gamePawn = GameObject.Find("mapPlayerPawn").transform;
		electrical.lightObjs = new List<Light>();
		for (int i = 0; i < 3; i++)
			electrical.lightObjs.Add(light("cockpitLight" + (i + 1), landGame));
		electrical.batteryCellColor = Color.green;
		electrical.batteryCellWarnColor = Color.yellow;
		electrical.batteryCellCriticalColor = Color.red;
		land.warningLightColor = Color.red;
		land.batteryWarningLightColor = Color.yellow;

		GameObject radar = obj("radarObj");
		radar.AddComponent<RadarComp>().cardinalLetters = children(GameObject.Find("mapCardinals"));
		FinderComp finder = obj("finderObj").AddComponent<FinderComp>();
		finder.finderCamera = GameObject.Find("finderCamera").GetComponent<Camera>();

		monitor("monitorMainObj", "mainBuffer", 1, false);
		// The menu monitor picks the row under the pointer: in the land camera's view, above the screen
		// centre where the pointer rests, and in front of the map's slab (z within 1.5).
		GameObject menuMonitor = monitor("monitorSecondaryObj", "landMenuBuffer", 1, true).gameObject;
		menuMonitor.transform.position = new Vector3(0, 0.7f, 2);
		menuMonitor.GetComponent<BoxCollider>().size = new Vector3(0.8f, 0.6f, 0.1f);
		monitor("monitorStatsObj", "statsBuffer", 1, false);
		monitor("finderDisplayObj", "finderBuffer", 0, false);

		// Power and peripherals. The computer lever's handler is the Computer's own switch.
		land.batterySwitchObj = bigLever("batterySwitchObj", "landGame.ElectricalGroup.switchOn").gameObject;
		lever("computerSwitchObj", "game.Computer.switchOn");
		lever("radarSwitchObj", "radarObj.RadarComp.switchOn");
		lever("monitorMainSwitchObj", "monitorMainObj.MonitorComp.switchOn");
		lever("monitorSecondarySwitchObj", "monitorSecondaryObj.MonitorComp.switchOn");
		lever("monitorStatsSwitchObj", "monitorStatsObj.MonitorComp.switchOn");
		lever("finderSwitchObj", "finderObj.FinderComp.switchOn");
		lever("tankSwitchObj", "landGame.Engine.switchTank");
		lever("jammerSwitchObj", "landGame.LandShip.setJammerActive", true);
		for (int i = 0; i < 3; i++)
			lever("zeppelinSwitch" + (i + 1), "landGame.LandShip.switchToZeppelin" + i, true);

		// Menu monitor buttons work in menu mode too (start and pause menus).
		button("prevMenuButtonObj", "game.SystemMenu.prevMenuPressed", "", true);
		button("nextMenuButtonObj", "game.SystemMenu.nextMenuPressed", "", true);
		button("selectMenuButtonObj", "game.SystemMenu.selectMenuPressed", "", true);
		button("engineButtonObj", "landGame.Engine.switchOnOff", "landGame.Engine.shouldEngineBeStarted");
		button("jumpStartButtonObj", "landGame.ElectricalGroup.jumpStartBattery", "landGame.LandShip.jumpStartAvailable");
		button("jammerButtonObj", "landGame.LandShip.jammerButtonPressed", "landGame.LandShip.jammerButtonShouldBlink");
		button("weaponButtonObj", "landGame.LandShip.weaponButtonPushed", "landGame.LandShip.isWeaponButtonReadyToOpen");
		button("periscopeButtonObj", "radarObj.RadarComp.cycleMapObjDesc", "radarObj.RadarComp.pickedNewPeriscopeSignal");
		button("mapZoomButtonObj", "radarObj.RadarComp.cycleMapZoom");
		button("statsNextButtonObj", "landGame.LandShip.nextStatsScreen");
		button("statsPrevButtonObj", "landGame.LandShip.prevStatsScreen");
		button("finderNextButtonObj", "finderObj.FinderComp.nextTarget");
		button("finderPrevButtonObj", "finderObj.FinderComp.prevTarget");
		// Sits under the eject lid, which opens when an eject is due (ShouldEjectTask).
		button("ejectButtonObj", "landGame.LandShip.ejectButtonPressed");

		tap("throttleTapObj", "landGame.Engine.setFuelThrottle");
		tap("injectionTapObj", "landGame.Engine.setFuelErogationRate");
		// The cloak field is read in percent (0-100).
		tap("cloakTapObj", "landGame.LandShip.setStealthPower").max = 100;
		slider("energyLever1Obj", "landGame.LandShip.setEngineEnergy");
		slider("energyLever2Obj", "landGame.LandShip.setStealthEnergy");
		slider("energyLever3Obj", "landGame.LandShip.setJammerEnergy");

		MovementLeverComp forward = add<MovementLeverComp>("forwardLeverObj");
		forward.action = "landGame.Engine.forwardLeverPressed";
		forward.releaseAction = "landGame.Engine.forwardLeverReleased";
		forward.limitOn = 30;
		MovementLeverComp direction = add<MovementLeverComp>("directionLeverObj");
		direction.action = "landGame.Engine.directionLeverPressed";
		direction.releaseAction = "landGame.Engine.directionLeverReleased";
		direction.limitOff = -30;
		direction.limitOn = 30;
		direction.rotAxis = 2;
		direction.verticalDrag = false;
		direction.usePotentiometer = true;

		PullerComp puller = add<PullerComp>("heatReleasePuller");
		puller.action = "landGame.Engine.releaseHeat";
		puller.clickAction = "landGame.Engine.heatReleaseClicked";
		puller.releaseAction = "landGame.Engine.releaseHeatDone";
		puller.valueQuery = "landGame.Engine.getHeat";
		puller.sound = "steamSound";
		puller.clickSound = "knobSound";

		// LandShip's own slots.
		GameObject mainLight = obj("mainLightObj");
		led(mainLight, "landGame.ElectricalGroup.getBatteryLevel", "landGame.ElectricalGroup.batteryLevelChanged");
		land.mainLightObj = mainLight;
		led(obj("crystalLevelObj"), "", "");
		// Shut at its on limit (where LandShip closes it again), open at -30 (ShouldEjectTask).
		BigSwitchComp lid = bigLever("ejectLidObj", "");
		lid.limitOff = -30;
		lid.limitOn = 0;
		land.ejectLidObj = lid.gameObject;
		land.energyPanelObj = bigLever("energyPanelObj", "landGame.LandShip.energyPanelFlipped").gameObject;
		GameObject intercom = obj("intercomObj");
		intercom.AddComponent<ButtonComp>().action = "landGame.LandShip.pressedRadioButton";
		intercom.AddComponent<BreathingLightComp>().colorOn = Color.green;
		ManometerComp radio = intercom.AddComponent<ManometerComp>();
		radio.valueQuery = "landGame.LandShip.getRadioSignal";
		radio.valueMax = 1;
		radio.indicatorMinDeg = -90;
		radio.indicatorMaxDeg = 90;
		land.intercomObj = intercom;
		land.weaponCoverObj = obj("weaponCoverObj");
		land.weaponCoverObj.AddComponent<Animation>();
		land.waterDripParticles = new List<ParticleSystem>();
		land.weaponCables = new List<GameObject>();
		for (int i = 0; i < 2; i++)
		{
			land.waterDripParticles.Add(obj("waterDrip" + (i + 1)).AddComponent<ParticleSystem>());
			land.weaponCables.Add(obj("weaponCable" + (i + 1)));
			land.weaponCables[i].AddComponent<CableComp>();
		}

		// Knot matrix: 4 plugs over a 4x4 grid of sockets, 1 unit in front of the land camera, so that a
		// plug dragged 30 pixels from the screen centre right (down) lands one socket further.
		GameObject anchors = obj("weaponMatrixAnchors");
		anchors.transform.position = new Vector3(0, 0, 1);
		for (int i = 0; i < 16; i++)
			obj("weaponMatrixAnchor" + i, anchors).transform.localPosition = new Vector3(i % 4 * 0.05f, -(i / 4) * 0.05f, 0);
		land.weaponMatrixAnchorParent = anchors;
		land.weaponMatrixPlugs = new List<WeaponCableHandleComp>();
		for (int i = 0; i < 4; i++)
		{
			WeaponCableHandleComp plug = add<WeaponCableHandleComp>("weaponPlug" + (i + 1));
			plug.matrixAnchorsParent = anchors;
			plug.cableId = i;
			plug.startPlug = i;
			land.weaponMatrixPlugs.Add(plug);
		}

		obj("outsideDebris").AddComponent<MeshRenderer>();
		PhysComp deco = obj("decorationObj").AddComponent<PhysComp>();
		for (int i = 0; i < 3; i++)
			deco.randomVisibility.Add(obj("decoration" + (i + 1), deco.gameObject));
		// Nothing looks the compass up: its wheel follows the pawn's heading on its own.
		add<CompassComp>("compassObj");

		// Lamps on the signals the scripts emit for them, and gauges.
		lamp("heatLedObj", "landGame.Engine.getHeat", "landGame.Engine.heatLedChanged", Color.red).valueCheck = 70;
		for (int i = 1; i <= 2; i++)
		{
			lamp("fuelLedRed" + i + "Obj", "landGame.Engine.isFuelTank" + i + "Over", "landGame.Engine.fuelLedRed" + i, Color.red);
			lamp("fuelLedYellow" + i + "Obj", "landGame.Engine.isFuelTank" + i + "Low", "landGame.Engine.fuelLedYellow" + i, Color.yellow);
			lamp("fuelLedGreen" + i + "Obj", "landGame.Engine.isTank" + i + "Active", "landGame.Engine.fuelLedGreen" + i, Color.green);
		}
		lamp("readyToMoveLedObj", "landGame.Engine.isReadyToMove", "landGame.Engine.isReadyToMove", Color.green);
		lamp("engineStartLedObj", "landGame.Engine.tryingEngineStart", "landGame.Engine.tryingEngineStart", Color.yellow);
		lamp("batteryLowLedObj", "landGame.ElectricalGroup.isBatteryLowWarning", "landGame.ElectricalGroup.batteryLowLedChanged", Color.red);
		lamp("batteryChargingLedObj", "landGame.ElectricalGroup.isBatteryCharging", "landGame.ElectricalGroup.batteryChargingLedChanged", Color.green);
		// A faulty part blinks; engine, cloak and nethook go out once energy redirected to them hides the fault.
		foreach (string part in new[] { "Computer", "Power", "Radar" })
			lamp(part.ToLower() + "FaultyLedObj", "landGame.LandShip.is" + part + "Faulty", "landGame.LandShip.faultyComponentLedChanged", Color.red).blinkMoreThan = true;
		foreach (string part in new[] { "Engine", "Stealth", "Jammer" })
			lamp(part.ToLower() + "FaultyLedObj", "landGame.LandShip.is" + part + "Faulty", "landGame.LandShip." + part.ToLower() + "FaultyRedirected", Color.red).blinkMoreThan = true;
		lamp("radioLedObj", "landGame.LandShip.isRadioEnabled", "landGame.LandShip.radioSignalLedChanged", Color.green);
		lamp("weaponActiveLedObj", "landGame.LandShip.isWeaponActive", "landGame.LandShip.isWeaponActive", Color.yellow);
		lamp("weaponReadyLedObj", "landGame.LandShip.isWeaponReadyToFire", "landGame.LandShip.isWeaponReadyToFire", Color.red);
		lamp("jammerWeaponLedObj", "landGame.LandShip.isJammerWeaponActive", "landGame.LandShip.isJammerWeaponActive", Color.green);
		gauge("batteryGaugeObj", "landGame.ElectricalGroup.getBatteryLevel", 100);
		gauge("fuelGauge1Obj", "landGame.Engine.getFuelLevel", 100);
		gauge("fuelGauge2Obj", "landGame.Engine.getFuelLevel2", 100);
		gauge("heatGaugeObj", "landGame.Engine.getHeat", 100);
		gauge("cloakGaugeObj", "landGame.LandShip.getStealthPower", 100);
		// The charge that the injection builds (getFuelErogationRate takes an argument: no query can call it).
		gauge("rpmGaugeObj", "landGame.Engine.getRPM", 2);
		// Energy flows run 0-1.5.
		ledGauge("engineEnergyLedsObj", "landGame.LandShip.getEngineEnergy", "landGame.LandShip.egergyFlowChanged", 1.5f);
		ledGauge("stealthEnergyLedsObj", "landGame.LandShip.getStealthEnergy", "landGame.LandShip.egergyFlowChanged", 1.5f);
		ledGauge("jammerEnergyLedsObj", "landGame.LandShip.getJammerEnergy", "landGame.LandShip.egergyFlowChanged", 1.5f);
	}

	//================================ zeppelin cockpit
	static void buildZeppelin()
	{
		ZeppelinShip zepp = obj("zeppelinGame").AddComponent<ZeppelinShip>();
		obj("zeppelinFX").AddComponent<Animation>();
		for (int i = 1; i <= 4; i++)
			obj("crystal" + i).AddComponent<MeshRenderer>();
		obj("buttonMatrixParent");
		obj("zeppBottomRight");

		zepp.radarCamera = GameObject.Find("zeppelinRadarCamera").GetComponent<Camera>();
		zepp.zeppelinCameraParent = GameObject.Find("zeppelinCameraParent");
		zepp.electricParticleObj = obj("zeppelinElectricParticle");
		zepp.electricParticleObj.AddComponent<ParticleSystem>();
		zepp.electricParticleObj.AddComponent<ParticleSystemRenderer>();
		// Encounter ship models, found by name while the encounter object is active.
		zepp.encounterShipObj = obj("encounterShipObj");
		zepp.encounterShipObj.AddComponent<AudioSource>();
		obj("merchantShip", zepp.encounterShipObj).AddComponent<MeshRenderer>().enabled = false;
		obj("piratesShip", zepp.encounterShipObj).AddComponent<MeshRenderer>().enabled = false;

		// The zeppelin menu's own monitor; nothing in the code powers it, so it has a lever like the others.
		monitor("zeppMenuMonitorObj", "zeppMenuBuffer", 0, false);
		lever("zeppMenuMonitorSwitchObj", "zeppMenuMonitorObj.MonitorComp.switchOn");
		zepp.engineLeverObj = tap("zeppEngineLeverObj", "zeppelinGame.ZeppelinShip.setEnginePower").gameObject;
		zepp.shieldLeverObj = tap("zeppShieldLeverObj", "zeppelinGame.ZeppelinShip.setSolarShieldPower").gameObject;
		zepp.altitudeLeverObj = tap("zeppAltitudeLeverObj", "zeppelinGame.ZeppelinShip.setAltitudePower").gameObject;
		zepp.migrationLeverObj = bigLever("migrationLeverObj", "zeppelinGame.ZeppelinShip.migrationLeverPulled").gameObject;
		zepp.hyperdriveChargerLever = bigLever("hyperdriveChargerLever", "zeppelinGame.ZeppelinShip.transferToHyperchargeDone",
			"zeppelinGame.ZeppelinShip.startTransferToHypercharge").gameObject;

		// Anchor lever: LedComp [0] anchor down, [1] anchor can be deployed.
		GameObject anchor = bigLever("anchorLeverZeppObj", "zeppelinGame.ZeppelinShip.deployAnchor").gameObject;
		led(anchor, "zeppelinGame.ZeppelinShip.isAnchorDeployed", "zeppelinGame.ZeppelinShip.anchorDeployLedChanged", false);
		led(anchor, "zeppelinGame.ZeppelinShip.shouldDeployAnchor", "zeppelinGame.ZeppelinShip.shouldDeployAnchorLedChanged", false);
		zepp.weatherRadiationColor = Color.yellow;
		zepp.weatherStormColor = Color.red;

		// Lamps and gauges; like the anchor's, they don't follow the land battery. The weather lamp is
		// lit while the shield is short for the weather.
		LedComp weather = lamp("weatherLedObj", "zeppelinGame.ZeppelinShip.hasEnoughSolarShield", "zeppelinGame.ZeppelinShip.weatherLedChanged", Color.black, false);
		weather.colorIsLessThan = Color.red;
		weather.blinkLessThan = true;
		lamp("windLedObj", "zeppelinGame.ZeppelinShip.isWindDrifting", "zeppelinGame.ZeppelinShip.windActiveLedChanged", Color.yellow, false);
		lamp("crystalIntegrityLedObj", "zeppelinGame.ZeppelinShip.isCrystalIntegrityDraining", "zeppelinGame.ZeppelinShip.crystalIntegrityLedChanged", Color.red, false).blinkMoreThan = true;
		lamp("altitudeLowLedObj", "zeppelinGame.ZeppelinShip.isAltitudeLow", "zeppelinGame.ZeppelinShip.isAltitudeLow", Color.red, false);
		ledGauge("zeppShieldLedsObj", "zeppelinGame.ZeppelinShip.getSolarShieldPower", "zeppelinGame.ZeppelinShip.zeppelinPowerChanged", 1);
		ledGauge("zeppEngineLedsObj", "zeppelinGame.ZeppelinShip.getEnginePower", "zeppelinGame.ZeppelinShip.zeppelinPowerChanged", 1);
		ledGauge("zeppAltitudeLedsObj", "zeppelinGame.ZeppelinShip.getAltitudePower", "zeppelinGame.ZeppelinShip.zeppelinPowerChanged", 1);
		gauge("crystalIntegrityGaugeObj", "zeppelinGame.ZeppelinShip.getCrystalIntegrity", 100);

		// IosStartMenu (dead on desktop, but it lives in the scene) works the menu buttons.
		IosStartMenu ios = obj("iosStartMenu").AddComponent<IosStartMenu>();
		ios.downButton = GameObject.Find("nextMenuButtonObj");
		ios.selectButton = GameObject.Find("selectMenuButtonObj");
		ios.mainLight = light("iosMainLight", ios.gameObject).gameObject;
		ios.monitorLight1 = light("iosMonitorLight1", ios.gameObject).gameObject;
		ios.monitorLight2 = light("iosMonitorLight2", ios.gameObject).gameObject;
	}

	//================================ final room
	static void buildFinalRoom()
	{
		GameObject room = obj("finalRoom");
		FinalRoom final = room.AddComponent<FinalRoom>();
		room.AddComponent<Animation>();
		final.zeppelinCameraParent = GameObject.Find("zeppelinCameraParent");
		final.zeppelinFxObj = GameObject.Find("zeppelinFX");
		// Shut at 90, its on limit, where FinalRoom puts it and closes it again; dragged up, it opens.
		BigSwitchComp panel = bigLever("finalPanelObj", "finalRoom.FinalRoom.panelUnlockedDone", "finalRoom.FinalRoom.panelUnlocked");
		panel.limitOn = 90;
		final.finalPanelObj = panel.gameObject;
		button("finalMigrationButtonObj", "finalRoom.FinalRoom.migrationButtonPushed", "finalRoom.FinalRoom.migrationButtonOn");
		button("finalRadioButtonObj", "finalRoom.FinalRoom.pressedRadioButton", "finalRoom.FinalRoom.isRadioEnabled");
		MorseComp morse = add<MorseComp>("morseKeyObj");
		morse.action = "finalRoom.FinalRoom.morsePressed";

		string[] sides = { "TopLeft", "BottomLeft", "TopRight", "BottomRight" };
		final.sequenceSwitches = new List<GameObject>();
		final.thrusterSwitches = new List<GameObject>();
		final.thrusters = new List<GameObject>();
		for (int i = 0; i < 4; i++)
		{
			final.sequenceSwitches.Add(lever("sequenceSwitch" + (i + 1), "finalRoom.FinalRoom.switchSequence" + (i + 1), true).gameObject);
			final.thrusterSwitches.Add(lever("thrusterSwitch" + sides[i], "finalRoom.FinalRoom.switch" + sides[i] + "Pressed").gameObject);
			final.thrusters.Add(tap("thruster" + sides[i], "finalRoom.FinalRoom.setThruster" + sides[i]).gameObject);
		}
		final.lightObjs = new List<GameObject>();
		final.lights = new List<Light>();
		final.thrusterLights = new List<Light>();
		for (int i = 0; i < 2; i++)
		{
			final.lightObjs.Add(obj("finalLightObj" + (i + 1), room));
			final.lightObjs[i].AddComponent<MeshRenderer>();
			final.lightObjs[i].AddComponent<BreathingLightComp>();
			final.lights.Add(light("finalLight" + (i + 1), room));
			final.thrusterLights.Add(light("thrusterLight" + (i + 1), room));
		}
		for (int i = 0; i < 4; i++)
		{
			lamp("sequenceLed" + (i + 1) + "Obj", "finalRoom.FinalRoom.isSequenceSwitch" + (i + 1) + "On", "finalRoom.FinalRoom.isSequenceSwitch" + (i + 1) + "On", Color.green, false);
			ledGauge("thrusterLeds" + sides[i] + "Obj", "finalRoom.FinalRoom.getThrust" + sides[i] + "Power", "finalRoom.FinalRoom.thrustersPowerChanged", 1);
		}
		lamp("stage2LedObj", "finalRoom.FinalRoom.isStage2", "finalRoom.FinalRoom.isStage2", Color.green, false);
		lamp("finalPanelLedObj", "finalRoom.FinalRoom.shouldFinalPanelBeOpen", "finalRoom.FinalRoom.shouldFinalPanelBeOpen", Color.green, false);
	}

	//================================ prefabs (Resources.Load)
	static void buildPrefabs()
	{
		GameObject wall = prefab("mapWallPrefab", wallLayer);
		wall.AddComponent<BoxCollider>();
		wall.AddComponent<MapWall>();
		prefab("mapTestPointPrefab", 0);

		ButtonComp matrixButton = prefab("zeppMatrixButtonPrefab", 0).AddComponent<ButtonComp>();
		matrixButton.action = "zeppelinGame.ZeppelinShip.matrixButtonPressed";
		matrixButton.emissionColorOn = new Color(1, 0.6f, 0.2f, 1);

		// One per map object type, named as GameSimulator loads them (the sentinel in lower case).
		mapObjPrefab<WreckMapObj>("WreckMapObj", "Untagged");
		mapObjPrefab<TurretMapObj>("TurretMapObj", "enemy");
		mapObjPrefab<LandSquidMapObj>("LandSquidMapObj", "wildlife");
		mapObjPrefab<EnemyNauticrawlMapObj>("EnemyNauticrawlMapObj", "enemy");
		mapObjPrefab<SentinelMapObj>("sentinelMapObj", "enemy");
		mapObjPrefab<GuardianMapObj>("GuardianMapObj", "enemy");
		mapObjPrefab<CrystalTowerMapObj>("CrystalTowerMapObj", "Untagged");
		mapObjPrefab<ArsenalMapObj>("ArsenalMapObj", "Untagged");
		mapObjPrefab<LighthouseMapObj>("LighthouseMapObj", "Untagged");
		mapObjPrefab<GateMapObj>("GateMapObj", "Untagged");
		mapObjPrefab<AltarTerminalMapObj>("AltarTerminalMapObj", "Untagged");
		mapObjPrefab<AltarPillarMapObj>("AltarPillarMapObj", "Untagged").gameObject.AddComponent<AudioSource>();
	}

	static T mapObjPrefab<T>(string name, string tag) where T : MapObject
	{
		GameObject go = prefab(name, mapObjLayer);
		go.tag = tag;
		go.AddComponent<MeshRenderer>();
		go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 3f);
		return go.AddComponent<T>();
	}

	static GameObject prefab(string name, int layer)
	{
		GameObject go = obj(name, null, layer);
		go.AddComponent<MeshRenderer>();
		prefabs.Add(go);
		prefabNames.Add(name);
		return go;
	}

	//================================ building helpers
	static GameObject obj(string name, GameObject parent = null, int layer = 0, string tag = null)
	{
		GameObject go = new GameObject(name);
		go.layer = layer;
		if (tag != null)
			go.tag = tag;
		if (parent != null)
			go.transform.parent = parent.transform;
		return go;
	}

	static T add<T>(string name) where T : Component
	{
		return obj(name).AddComponent<T>();
	}

	static Light light(string name, GameObject parent)
	{
		return obj(name, parent).AddComponent<Light>();
	}

	static List<GameObject> children(GameObject parent)
	{
		List<GameObject> list = new List<GameObject>();
		for (int i = 0; i < parent.transform.childCount; i++)
			list.Add(parent.transform.GetChild(i).gameObject);
		return list;
	}

	static ButtonComp button(string name, string action, string lightOnQuery = "", bool menuMode = false)
	{
		ButtonComp b = add<ButtonComp>(name);
		b.action = action;
		b.lightOnQuery = lightOnQuery;
		b.menuMode = menuMode;
		b.emissionColorOn = new Color(1, 0.6f, 0.2f, 1);
		return b;
	}

	static SwitchComp lever(string name, string action, bool forceFeedback = false)
	{
		SwitchComp s = add<SwitchComp>(name);
		s.action = action;
		s.forceFeedback = forceFeedback;
		return s;
	}

	// Dragging the mouse down by 60 pixels throws it on.
	static BigSwitchComp bigLever(string name, string action, string startAction = "")
	{
		BigSwitchComp s = add<BigSwitchComp>(name);
		s.action = action;
		s.startAction = startAction;
		s.limitOn = 60;
		return s;
	}

	// Value 0..1 by horizontal drag (100 pixels = 1); the release logs through the Verbose twin.
	static TapComp tap(string name, string action)
	{
		TapComp t = add<TapComp>(name);
		t.action = action;
		t.releaseAction = action + "Verbose";
		t.sound = "knobSound";
		return t;
	}

	// Energy-flow levers start full, an even share each.
	static VolumeLeverComp slider(string name, string action)
	{
		VolumeLeverComp v = add<VolumeLeverComp>(name);
		v.action = action;
		v.releaseAction = action + "Verbose";
		v.defaultValue = 1;
		v.sound = "lever2Sound";
		return v;
	}

	static LedComp led(GameObject go, string action, string signalPlug, bool checkElectricity = true)
	{
		LedComp l = go.AddComponent<LedComp>();
		l.action = action;
		l.signalPlug = signalPlug;
		l.checkElectricity = checkElectricity;
		l.colorIsMoreThan = new Color(0.2f, 1, 0.2f, 1);
		l.colorIsLessThan = Color.black;
		return l;
	}

	// A lamp of its own, lit in its colour above valueCheck (a bool reads 100 or 0).
	static LedComp lamp(string name, string action, string signalPlug, Color color, bool checkElectricity = true)
	{
		LedComp l = led(obj(name), action, signalPlug, checkElectricity);
		l.colorIsMoreThan = color;
		return l;
	}

	// A bar that follows the value, over its full height in a second.
	static LevelIndicatorComp gauge(string name, string valueQuery, float valueMax)
	{
		LevelIndicatorComp g = add<LevelIndicatorComp>(name);
		g.valueQuery = valueQuery;
		g.valueMax = valueMax;
		g.tighteness = valueMax;
		return g;
	}

	// A row of five LEDs over 0-impedence, redrawn on checkSignal.
	static LedsLevelIndicatorComp ledGauge(string name, string valueQuery, string checkSignal, float impedence)
	{
		LedsLevelIndicatorComp g = add<LedsLevelIndicatorComp>(name);
		g.valueQuery = valueQuery;
		g.checkSignal = checkSignal;
		g.impedence = impedence;
		g.leds = new int[] { 0, 1, 2, 3, 4 };
		g.emissionColorOn = new Color(0.2f, 1, 0.2f, 1);
		return g;
	}

	static MonitorComp monitor(string name, string buffer, float consumption, bool mouse)
	{
		MonitorComp m = add<MonitorComp>(name);
		m.computerTextBufferName = buffer;
		m.electricityConsumption = consumption;
		m.mouseEnabled = mouse;
		m.renderTexture = new RenderTexture(512, 512, 0);
		m.gameObject.AddComponent<BoxCollider>();
		return m;
	}

	/// <summary>
	/// Serialized-field defaults: strings "", lists and arrays empty, and every plain object slot
	/// still unset (a lever's moving part, a light, a particle system...) gets a child object of its
	/// own named "owner.field". Slots typed as game scripts are wired above.
	/// </summary>
	static void fillDefaults(MonoBehaviour mb)
	{
		foreach (FieldInfo f in mb.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(mb) != null)
				continue;
			Type t = f.FieldType;
			object value = null;
			if (t == typeof(string))
				value = "";
			else if (t.IsArray)
				value = Array.CreateInstance(t.GetElementType(), 0);
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				value = Activator.CreateInstance(t);
			else if (t == typeof(RenderTexture))
				value = new RenderTexture(64, 64, 0);
			else if (typeof(Texture).IsAssignableFrom(t))
				value = new Texture2D(1, 1);
			else if (t == typeof(Material))
				value = new Material((Shader)null);
			else if (t == typeof(AudioClip))
				value = Resources.Load<AudioClip>(f.Name);
			else if (t == typeof(GameObject) || t == typeof(Transform) || (typeof(Component).IsAssignableFrom(t) && !typeof(MonoBehaviour).IsAssignableFrom(t)))
			{
				GameObject part = obj(mb.gameObject.name + "." + f.Name, mb.gameObject);
				part.AddComponent<MeshRenderer>();
				if (t == typeof(GameObject))
					value = part;
				else if (t == typeof(Transform))
					value = part.transform;
				else if (t.IsAssignableFrom(typeof(MeshRenderer)))
					value = part.GetComponent<MeshRenderer>();
				else
					value = part.AddComponent(t);
			}
			if (value != null)
				f.SetValue(mb, value);
		}
	}
}
