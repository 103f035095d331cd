/*
 * Simulates a zeppelin cockpit on a fixed tick. Three lever inputs are rebalanced into shield,
 * thrust and altitude power, and FixedUpdate feeds these into weather, sky visuals, wind, crystal
 * stress, movement along a line from the travel start to the selected island, encounter tracking,
 * salt transfer and altitude, and redraws the status screen about once per second. Movement has
 * two stages: updateCourseOnRail computes a target point from thrust, wind and the course line,
 * then updatePlayerPos makes the visible position follow it with inertia and an anchor pull. A
 * 32-button matrix builds dot-joined signal codes; broadcast while anchored, a code may spawn a
 * radar encounter the player can connect to. State lives in shared fields, in GameManager.gameData
 * and in named events on outSignal, and skyMap is assigned only in enterZeppelinCockpit, which has
 * to run before the ticks that read the map.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
public class ZeppelinShip : MonoBehaviour {
    /// <summary>
    /// Percent threshold compared against Random.Range(0, 100) in computeWindVec: outside storms,
    /// draws 0..29 (30 of 100) get a wind length anywhere up to the maximum, and the rest are
    /// capped at 20% of it.
    /// </summary>
    private int chanceOfStrongWind = 30;
    /// <summary>
    /// Bounds of the travel-time range in seconds. computeTravel maps the course distance linearly
    /// into this range, so the shortest course takes 50 s and the longest 70 s at full normal
    /// thrust.
    /// </summary>
    private float minTravelTime = 50;
    private float maxTravelTime = 70;
    /// <summary>
    /// Largest wind vector length per tick and the full-scale value when wind length is converted
    /// to the 0..100 windSpeed, so a wind of length 0.0005 reads as 50.
    /// </summary>
    private float maxWindSpeed = 0.001f;
    /// <summary>
    /// Factor applied to motionVec at the end of each updatePlayerPos, so without new pull the
    /// velocity decays to 95% per tick.
    /// </summary>
    private float inertia = 0.95f;
    /// <summary>
    /// Named-event channel that indicator listeners subscribe to through getSignal; each emit
    /// carries only an event name, so listeners read the current state back from this component.
    /// </summary>
    private Signal outSignal = new Signal();
    /// <summary>
    /// Tick counter for wind changes. updateWind recomputes the wind when it exceeds windTickCheck,
    /// so starting at 1 against a check of 0 forces a recompute on the first call.
    /// </summary>
    private int windChangeTick = 1;
    /// <summary>
    /// Current altitude on a 0..100 scale, eased toward targetAltitude at 10 units per second;
    /// values below 40 raise the altitude alert, shake the cabin and add crystal stress.
    /// </summary>
    private float altitude = 100;
    private float targetAltitude = 100;
    /// <summary>
    /// Crystal health on a 0..100 scale. It drops 0.5 per tick while stress is above 0.8, regains
    /// 0.1 per tick while stress is below 0.1, and scales movement speed in updatePlayerPos.
    /// </summary>
    private float crystalIntegrity = 100;
    private float skyTextureScale = 0.1f;
    public GameObject crystalObj;
    public GameObject skyObj;
    public GameObject electricParticleObj;
    public Camera radarCamera;
    public GameObject portHole;
    public Light cloudsLight;
    public Color weatherRadiationColor;
    public Color weatherStormColor;
    public RenderTexture radarPetsciiRenderTexture;
    public GameObject radarMonitor;
    public GameObject encounterShipObj;
    public GameObject flash;
    public GameObject harpoonIndicatorObj;
    public GameObject zeppelinCameraParent;
    public GameObject hyperdriveChargerLever;
    public GameObject hyperdriveBar;

    public GameObject engineLeverObj;
    public GameObject shieldLeverObj;
    public GameObject altitudeLeverObj;
    public GameObject migrationLeverObj;
    public GameObject windowLight;
    public GameObject roomLight;

    private Ship ship;
    private Computer computer;
    private SystemMenu sysMenu;
    private ZeppelinRadarCameraDraw radarDraw;

    /// <summary>
    /// Filled once in Awake with 32 buttons; a button's list index is the digit it contributes to a
    /// signal code.
    /// </summary>
    private List<ButtonComp> matrixButtons = new List<ButtonComp>();
    /// <summary>
    /// Indices of lit buttons as strings, in press order, without duplicates and with at most five
    /// entries; joined with "." they form the signal id.
    /// </summary>
    private List<string> matrixCode = new List<string>();
    /// <summary>
    /// Code of the last broadcast, kept so chooseBroadcastEncounter, spawnEncounter and the
    /// encounter itself can refer to it after the matrix is cleared.
    /// </summary>
    private string lastBroadcastedSignalId = "";
    /// <summary>
    /// Log lines held back while an encounter connection owns the screen; encounterConnectionEnded
    /// writes them to the log.
    /// </summary>
    private List<string> pendingMessages = new List<string>();
    private GameObject zeppelinFxObj;
    private AnimationClip solarShieldAnim;
    /// <summary>
    /// The fields without the In suffix are effective powers produced by updatePowerBalance; the In
    /// fields are the raw lever inputs it reads.
    /// </summary>
    private float solarShieldPower = 0;
    /// <summary>
    /// Sample time of the shield animation, 0..1, eased each tick toward 1 minus the shield power;
    /// the sky emission and radar readouts use it as the porthole openness.
    /// </summary>
    private float portHoleOpenValue = 0;
    private float enginePower = 0;
    private float solarShieldPowerIn = 0;
    private float enginePowerIn = 0;
    private float altitudePower = 0;
    private float altitudePowerIn = 0;
    private float windSpeed = 0;
    /// <summary>
    /// Tick count the wind keeps before updateWind picks a new one; set to 200..699 after each
    /// change and 500..799 when the anchor is retrieved in a wind.
    /// </summary>
    private int windTickCheck = 0;
    /// <summary>
    /// Wind heading in degrees from GameUtils.Angle360, turned into a compass label by
    /// windDirToString.
    /// </summary>
    private float windDir = 0;
    private Vector3 crystalStartPos;
    private Vector3 newCrystalPos;
    private Vector3 newCrystalRot;
    private Material skyMat;
    private Vector2 skyTextureOffset;
    private Vector2 skyTextureTiling;
    private ParticleSystem electricParticle;
    /// <summary>
    /// Visual and audio engine energy that trails enginePower at 0.2 per second, so the crystal
    /// glow and sound ramp rather than jump.
    /// </summary>
    private float crystalEngergy;
    /// <summary>
    /// Weather state compared by exact value: 50 is calm, 0 is solar radiation and 100 is a
    /// radioactive storm.
    /// </summary>
    private float weatherValue;
    /// <summary>
    /// Accumulated crystal stress, clamped to 0..1 every tick in updateCrystal; above 0.8 it drains
    /// crystal integrity.
    /// </summary>
    private float crystalStress;
    private SkyProcMap skyMap;
    private float travelTime = 0f;
    /// <summary>
    /// Per-tick forward step used for movement, set by computeTravel as 1 divided by the number of
    /// ticks the course should take.
    /// </summary>
    private float travelStepDistance = 0f;
    private float deltaTravelTime = 0;
    /// <summary>
    /// Current wind displacement per tick, already clamped so that adding it to the rail position
    /// stays inside the map bounds.
    /// </summary>
    private Vector3 windVec;
    /// <summary>
    /// Change of the rail position over the last tick; used to estimate speed for the
    /// time-to-target readout and as a heading inside the dead zone past the island.
    /// </summary>
    private Vector3 lastMoveDelta;
    private bool windDrifting = false;
    /// <summary>
    /// Target position computed each tick by updateCourseOnRail; playerPos chases it through
    /// motionVec.
    /// </summary>
    private Vector3 playerPosOnRail;
    /// <summary>
    /// Velocity of playerPos per tick, built up by the pull toward the rail position and reduced by
    /// inertia.
    /// </summary>
    private Vector3 motionVec;
    private Vector3 playerPos;
    private BigSwitchComp anchorDeploySwitch;
    private bool anchored = false;
    /// <summary>
    /// Point captured when the anchor state changes; while anchored, playerPos is pulled 5% of the
    /// way toward it each tick.
    /// </summary>
    private Vector3 anchorPos;
    private float skyTextureMotion = 0;
    private Material portHoleMat;
    private float solarRadiation = 0;
    private float radiationTempest = 0;
    private float skyColorValue = 0;
    private bool crystalIntegrityDraining = false;
    private LedComp anchorLed;
    private BaseEncounter encounter;
    /// <summary>
    /// Stage of encounter reporting: 0 nothing logged, 1 approach logged, 2 identified, 3
    /// connection attempt logged. Each stage is logged once.
    /// </summary>
    private int entityWarn = 0;
    private bool shieldOperating = false;
    private bool mainMenuBlinker;
    private bool menuHighlightThrust = false;
    private bool landing = false;
    private bool lightningOn = false;
    private GameObject crystalMeshObj;
    private bool weatherAlertScreen = false;
    private Color skyEmissionColor;
    private AudioSource solarRadiationSound;
    private bool menuHighlightAltitude = false;
    private Bloom cameraBloom;
    private bool isGameOver = false;
    private bool shouldClearWeatherAlert = false;
    private bool badWeatherSolarRadiation = false;
    private bool badWeatherRadiationStorm = false;
    private bool altitudeAlertScreen = false;
    /// <summary>
    /// Fraction of the course line covered, from computeCoursePercentage; 0.9 is the arrival
    /// threshold and badWeatherPoints are compared against it.
    /// </summary>
    private float coursePercentage = 0f;
    private bool shouldEndBadWeather = false;
    private bool reachedDestination = false;
    /// <summary>
    /// Count of bad-weather events started; chanceOfBadWeatherAllowed requires it to be 0, and only
    /// reset clears it, so at most one event occurs per cockpit entry.
    /// </summary>
    private int badWeatherCount = 0;
    private bool migrationTransferScreen = false;
    private bool transferSalt = false;
    private bool waitingBroadcastResponce = false;
    private bool landed = false;
    /// <summary>
    /// Ticks between the weather value switching, which shows the alert at once, and the
    /// bad-weather flag being set, which starts the sky effects and the extra crystal stress.
    /// </summary>
    private int weatherDelay = 200;
    /// <summary>
    /// Salt units moved into the hypercharge during the current migration screen session; shown on
    /// that screen and logged when the lever is pushed back.
    /// </summary>
    private int precessedSalt = 0;
    private AudioSource transferSaltSound;
    /// <summary>
    /// Two course fractions chosen by computeBadWeatherPoints; bad weather can only begin while
    /// coursePercentage is strictly between them.
    /// </summary>
    private List<float> badWeatherPoints = new List<float>();
    private bool stationary = true;
    /// <summary>
    /// First row of the log area in the main buffer; the alert and status screens draw their "log"
    /// label one row above it.
    /// </summary>
    private int logStartRow = 21;
    private bool lighthouseAlertScreeen = false;
    /// <summary>
    /// Looks the component up by GameObject name on every call, so it depends on an object named
    /// "zeppelinGame" carrying this component.
    /// </summary>
    public static ZeppelinShip getInstance() {
        return GameObject.Find("zeppelinGame").GetComponent<ZeppelinShip>();
    }
    /// <summary>
    /// Caches scene references and prepares visuals. The shield animation is sampled at time 0 and
    /// the crystal's start position is copied, because updateCrystal later adds a bobbing offset to
    /// that stored position instead of accumulating it.
    /// </summary>
    private void Awake() {
        ship = Ship.getInstance();
        computer = Computer.getInstance();
        sysMenu = SystemMenu.getInstance();
        zeppelinFxObj = GameObject.Find("zeppelinFX");
        solarShieldAnim = zeppelinFxObj.GetComponent<Animation>()["zeppelinSolarShield"].clip;
        radarDraw = radarCamera.GetComponent<ZeppelinRadarCameraDraw>();
        anchorDeploySwitch = GameObject.Find("anchorLeverZeppObj").GetComponent<BigSwitchComp>();
        portHoleMat = portHole.GetComponent<Renderer>().material;
        // Takes the second LedComp on the anchor lever object, so that object must carry at least
        // two of them.
        anchorLed = GameObject.Find("anchorLeverZeppObj").GetComponents<LedComp>()[1];
        cameraBloom = GameObject.Find("zeppelinCamera").GetComponent<Bloom>();
        solarShieldAnim.SampleAnimation(zeppelinFxObj, 0);
        crystalStartPos = new Vector3(crystalObj.transform.localPosition.x, crystalObj.transform.localPosition.y, crystalObj.transform.localPosition.z);
        skyMat = skyObj.GetComponent<Renderer>().material;
        skyEmissionColor = skyMat.GetColor("_EmissionColor");
        electricParticle = electricParticleObj.GetComponent<ParticleSystem>();
        // Creates the 32 matrix buttons once; reset only turns their lights off, so the list is
        // never rebuilt.
        buildButtonMatrix();
        computer.allocateBuffers();
        // Binds the petscii radar buffer to its render texture, which showPetsciiInRadarMonitor
        // later puts on the radar monitor.
        computer.setBufferRenderTexture(Computer.zeppRadarPetsciiBuffer, radarPetsciiRenderTexture);
    }
    public Signal getSignal() {
        return outSignal;
    }
    /// <summary>
    /// Returns every runtime value to its start state so the cockpit can be re-entered. Levers are
    /// unlocked except the hyperdrive charger, and each LED event is emitted so listeners repaint
    /// from the fresh values. windChangeTick and windTickCheck are left to enterZeppelinCockpit.
    /// </summary>
    public void reset() {
        enabled = true;
        // Stops a looping transfer sound left from a previous session before the reference is
        // dropped; after this line nothing else can stop it.
        if (transferSaltSound != null) transferSaltSound.Stop();
        precessedSalt = 0;
        transferSaltSound = null;
        landed = false;
        waitingBroadcastResponce = false;
        transferSalt = false;
        migrationTransferScreen = false;
        migrationLeverObj.GetComponent<BigSwitchComp>().setLocked(false);
        engineLeverObj.GetComponent<TapComp>().setLocked(false);
        shieldLeverObj.GetComponent<TapComp>().setLocked(false);
        altitudeLeverObj.GetComponent<TapComp>().setLocked(false);
        hyperdriveChargerLever.GetComponent<BigSwitchComp>().setLocked(true);
        // updateAltitude lowers the bloom threshold as altitude falls below 40, so it is restored
        // to the land value here.
        cameraBloom.bloomThreshold = LandShip.bloomMinThreshold;
        resetMatrixButtons();
        ship.stopSound("solarRadiationSound");
        ship.shake(0f, "cockpitTrembleSound");
        radarDraw.setEncounter(null);
        encounterShipObj.SetActive(false);
        badWeatherCount = 0;
        reachedDestination = false;
        stationary = true;
        shouldEndBadWeather = false;
        solarShieldPower = 0;
        portHoleOpenValue = 0;
        // Applies the zero open value to the shield animation immediately, so the porthole does
        // not stay in its last session's pose.
        solarShieldAnim.SampleAnimation(zeppelinFxObj, portHoleOpenValue);
        enginePower = 0;
        solarShieldPower = 0;
        solarShieldPowerIn = 0;
        enginePowerIn = 0;
        altitudePower = 0;
        altitudePowerIn = 0;
        skyTextureOffset = new Vector2();
        skyTextureTiling = new Vector2();
        crystalEngergy = 0;
        // 50 is the calm weather value, so a new session starts without an alert.
        weatherValue = 50;
        altitude = 100;
        targetAltitude = 100;
        crystalIntegrity = 100;
        crystalStress = 0;
        deltaTravelTime = 0;
        windVec = new Vector3(0, 0, 0);
        windDrifting = false;

        playerPosOnRail = new Vector3();
        playerPos = new Vector3();
        anchored = false;
        anchorDeploySwitch.setLocked(false);
        skyTextureMotion = 0;
        skyTextureScale = 0.1f;
        solarRadiation = 0;
        radiationTempest = 0;
        skyColorValue = 0;
        crystalIntegrityDraining = false;
        matrixCode.Clear();
        lastBroadcastedSignalId = "";
        encounter = null;
        entityWarn = 0;
        shieldOperating = false;
        landing = false;
        lightningOn = false;
        pendingMessages = new List<string>();
        anchorLed.blinkMoreThan = false;
        weatherAlertScreen = false;
        solarRadiationSound = null;
        menuHighlightAltitude = false;
        isGameOver = false;
        shouldClearWeatherAlert = false;
        badWeatherSolarRadiation = false;
        badWeatherRadiationStorm = false;
        altitudeAlertScreen = false;
        coursePercentage = 0f;
        badWeatherPoints.Clear();
        // Samples the camera animation at time 0 so the camera is back in its lowered pose if a
        // session ended during the migration screen.
        zeppelinCameraParent.GetComponent<Animation>()["zeppelinCamUpAnim1"].clip.SampleAnimation(zeppelinCameraParent, 0);
        // The emits after this one tell listeners to re-read power, anchor, weather, altitude,
        // crystal and wind state.
        outSignal.emit("zeppelinPowerChanged");
        outSignal.emit("anchorDeployLedChanged");
        outSignal.emit("weatherLedChanged");
        outSignal.emit("isAltitudeLow");
        outSignal.emit("crystalIntegrityLedChanged");
        outSignal.emit("windActiveLedChanged");
        electricParticle.Stop();
        // Puts the radar camera texture back on the monitor in case an encounter portrait was
        // showing.
        showPetsciiInRadarMonitor(false);
    }
    /// <summary>
    /// Entry point for a zeppelin session. It resets state, gets the sky map, and restores the
    /// position from saved data when a course was set, otherwise from the current island. It then
    /// deploys the anchor, computes the first wind, re-applies any saved course, reveals or
    /// announces the lighthouse island, and restores a spawned or connected encounter.
    /// </summary>
    public void enterZeppelinCockpit() {
        reset();
        ship.resetShake();
        computer.setZeppelinMode();
        if (computer.isTextMeshActive()) {
            // Text-mesh screens use a shorter header area, so the log starts at row 12 instead of
            // 21.
            logStartRow = 12;
        }
        computer.setStartLogRow(logStartRow);
        electricParticle.Stop();
        GameSimulator gameSimulator = GameSimulator.getInstance();
        skyMap = gameSimulator.getSkyMap();
        // An empty course name means no island was selected, so the zeppelin starts on the island
        // it is currently at.
        if (GameManager.gameData.zeppelinData.islandCourseSet == "") {
            Vector3 currIslandPos = skyMap.getCurrentIslandPos();
            playerPos = new Vector3(currIslandPos.x, currIslandPos.y, currIslandPos.z);
            playerPosOnRail = new Vector3(currIslandPos.x, currIslandPos.y, currIslandPos.z);
        } else {
            playerPos = GameManager.gameData.zeppelinData.zeppelinPos;
            playerPosOnRail = playerPos;
        }
        // Set before setCourseToIsland further down, which again sets the travel start to the
        // current playerPos.
        GameManager.gameData.zeppelinData.travelStartPos = playerPos;
        if (ship.findResourceByName("map") != null) skyMap.updateNumDiscoveredIslands();
        sysMenu.displayZeppelinMenu();
        radarDraw.setSkyMap(skyMap);
        // reset has just cleared anchored, so the guard in deployAnchor that blocks changes while
        // anchored without a course cannot block this call.
        deployAnchor(true);
        // The anchor switch stays locked until setCourseToIsland unlocks it, so the player cannot
        // drift off before choosing an island.
        anchorDeploySwitch.setLocked(true);
        windChangeTick = 1;
        windTickCheck = 0;
        // windChangeTick is 1 and windTickCheck is 0 here, so this call computes a wind at once
        // unless an encounter connection is saved.
        updateWind();
        updateMainMenu();
        ship.changeEngineSound("crystalSound");
        ship.changeBackgroundSound("backgroundSound");
        ship.getBackgroundSound().loop = true;
        ship.getBackgroundSound().pitch = 5f;
        ship.fadeBackgroundSound(0.2f, 100);
        StoryScript.getInstance().enteredZeppelin();
        if (crystalMeshObj != null) crystalMeshObj.GetComponent<Renderer>().enabled = false;
        // The integer overload excludes the maximum, so one of crystal1..crystal4 is picked and
        // shown, after the previous pick is hidden.
        int crystalRand = Random.Range(1, 5);
        crystalMeshObj = GameObject.Find("crystal" + crystalRand);
        crystalMeshObj.GetComponent<Renderer>().enabled = true;
        if (GameManager.gameData.zeppelinData.islandCourseSet == "") {
            skyMap.setNextIslandId(-1);
        } else {
            setCourseToIsland(GameManager.gameData.zeppelinData.islandCourseSet);
        }
        updateHyperchargeBar();
        loadHyperdriveChargeStates();
        Record rec = ship.getRecordById(ResourcesCatalogue.recordLighthouse);
        // The lighthouse is placed at once when its record is completed and the island was already
        // discovered, or when the hypercharge is full; with the record completed but the island
        // not yet discovered, an alert is shown 200 ticks later and the reveal waits for its
        // dismissal.
        if (rec != null && ((rec.completed && skyMap.lighthouseIslandDiscovered()) || GameManager.gameData.hyperdriveCharge == 100f)) {
            revealLighthouseIsland();
        } else if (rec != null && rec.completed) {
            GameManager.getInstance().addTimedCallback(200, displayLighthouseAlertScreen);
        }
        if (GameManager.gameData.zeppelinData.spawnedEncounter != "") {
            // Finds the stored signal whose encounter class matches the saved encounter, so the
            // restored encounter gets the same signal code it had.
            int index = ZeppelinSignal.findSignalByClassName(GameManager.gameData.zeppelinData.spawnedEncounter, GameManager.gameData.playerData.zeppelinSignals);
            if (index > -1) {
                ZeppelinSignal receivedSignal = GameManager.gameData.playerData.zeppelinSignals[index];
                lastBroadcastedSignalId = receivedSignal.codeStr;
                spawnEncounter(GameManager.gameData.zeppelinData.spawnedEncounter);
                if (GameManager.gameData.zeppelinData.connectedToEncounter) {
                    // A connected encounter is placed within 0.1 of the player on each axis, so it
                    // is restored next to the zeppelin instead of at a random edge.
                    encounter.radarPos = playerPos;
                    encounter.radarPos.x += Random.Range(-0.1f, 0.1f);
                    encounter.radarPos.y += Random.Range(-0.1f, 0.1f);
                    encounterConnected();
                }
            } else Debug.Log("error restoring zeppelin encoutner");
        }
    }
    /// <summary>
    /// When the hypercharge is full, the migration lever is forced to its off rotation and the
    /// charge bar is redrawn from the saved value.
    /// </summary>
    void loadHyperdriveChargeStates() {
        if (GameManager.gameData.hyperdriveCharge == 100f) {
            var hyperSwitch = migrationLeverObj.GetComponent<BigSwitchComp>();
            hyperSwitch.setRot(hyperSwitch.limitOff, true);
        }
        updateHyperchargeBar();
    }
    private void debug_testPreEnteringCockpit() {
    }
    public void debug_test() {
        GameManager.gameData.numZeppelinSessions = 2;
        obtainMap();
        Resource newresource = ResourcesCatalogue.newHeraldry1Resource();
        ship.addResource(newresource);
    }
    /// <summary>
    /// Lays out 8 rows of 4 buttons, stepping left and down from the parent origin. Steps are
    /// 0.32/3 ≈ 0.107 on x and 0.58/7 ≈ 0.083 on y, so button index 5 (row 1, column 1) sits at
    /// (-0.107, -0.083). Buttons are added row by row, so index = row × 4 + column, and that index
    /// is the code digit.
    /// </summary>
    private void buildButtonMatrix() {
        GameObject parentObj = GameObject.Find("buttonMatrixParent");
        Object lightPrefab = Resources.Load("zeppMatrixButtonPrefab");
        int rowLen = 4;
        int colLen = 8;
        float bottomRightX = 0.32f;
        float bottomRightY = 0.58f;
        float stepMapX = bottomRightX / (rowLen - 1);
        float stepMapY = bottomRightY / (colLen - 1);

        GameObject bottomRightObj = GameObject.Find("zeppBottomRight");
        for (int i = 0; i < colLen; i++) {
            for (int j = 0; j < rowLen; j++) {
                GameObject newButton = (GameObject)Instantiate(lightPrefab, parentObj.transform);
                newButton.transform.localEulerAngles = new Vector3(0, 0, 0);
                newButton.transform.localPosition = new Vector3(-(stepMapX * j), -(stepMapY * i), 0);
                ButtonComp button = newButton.GetComponent<ButtonComp>();
                matrixButtons.Add(button);
            }
        }
    }
    /// <summary>
    /// Returns the first button reporting pressed in list order, or null when none does.
    /// </summary>
    private ButtonComp getPressedMatrixButton() {
        for (int i = 0; i < matrixButtons.Count; i++) {
            ButtonComp matrixButton = matrixButtons[i];
            if (matrixButton.isPressed()) {
                return matrixButton;
            }
        }
        return null;
    }
    /// <summary>
    /// Turns every button light off and empties the collected code, so the on-screen matrix and
    /// matrixCode stay in step.
    /// </summary>
    public void resetMatrixButtons() {
        for (int i = 0; i < matrixButtons.Count; i++) {
            matrixButtons[i].lightOff();
        }
        matrixCode.Clear();
    }
    /// <summary>
    /// Lights the buttons named by a dot-separated code at 0.4 brightness; "3.12.7" lights indices
    /// 3, 12 and 7. A non-numeric part makes int.Parse throw, and an index above 31 throws when the
    /// list is indexed.
    /// </summary>
    public void highlightSignalMatrix(string signalStr) {
        resetMatrixButtons();
        string[] parts = signalStr.Split(new string[] { "." }, System.StringSplitOptions.None);
        for (int i = 0; i < parts.Length; i++) {
            string part = parts[i];
            int code = int.Parse(part);
            matrixButtons[code].lightOn(0.4f);
        }
    }
    /// <summary>
    /// Handles a press on the matrix. Presses are ignored while landing or landed and refused with
    /// a log warning while a broadcast or encounter is active or the anchor is up; otherwise the
    /// button lights and its index is appended, and the updated code is displayed.
    /// </summary>
    public void matrixButtonPressed() {
        if (landing || landed) {
            return;
        }
        if (GameManager.gameData.zeppelinData.connectedToEncounter || migrationTransferScreen || encounter != null || waitingBroadcastResponce) {
            computer.sendLogWarn("signals locked while broadcasting");
            return;
        }
        if (!anchored) {
            computer.sendLogWarn("signal broadcasting locked while not anchored");
            return;
        }
        var pressedBt = getPressedMatrixButton();
        if (encounter != null) {
            ship.playSound("beepSound", 1f, false, 0.5f);
            return;
        }

        // Up to five digits are collected. A press when five are already held clears the code and
        // all lights instead of adding a sixth.
        if (matrixCode.Count < 5) {
            pressedBt.lightOn(1f);
            int btCode = matrixButtons.IndexOf(pressedBt);
            // Pressing an already-used button lights and beeps again but adds no duplicate digit.
            if (!matrixCode.Contains(btCode.ToString())) matrixCode.Add(btCode.ToString());
            // Pitch rises with the button index: index 0 gives 10/32 ≈ 0.31 and index 31 gives
            // 41/32 ≈ 1.28.
            float pitch = (1f / matrixButtons.Count) * (btCode + 10);
            ship.playSound("beepSound", 1f, false, pitch);
        } else {
            matrixCode.Clear();
            resetMatrixButtons();
        }
        string signalId = string.Join(".", matrixCode.ToArray());
        sysMenu.displayMatrixCode(signalId);
    }
    public List<ButtonComp> getMatrixButtons() {
        return matrixButtons;
    }
    /// <summary>
    /// Sets the flag that blocks matrix input until chooseBroadcastEncounter clears it.
    /// </summary>
    public void setIsEmittingBroadcast() {
        waitingBroadcastResponce = true;
    }
    /// <summary>
    /// Sends the collected matrix code as a broadcast. Broadcasting needs the anchor down, and the
    /// anchor switch and migration lever stay locked until chooseBroadcastEncounter runs 50..149
    /// ticks later (the integer overload excludes 150).
    /// </summary>
    public void emitBroadcast(string code) {
        if (encounter != null) return;
        if (!anchored) {
            computer.sendLogWarn("signal broadcasting locked while not anchored");
            resetMatrixButtons();
            return;
        }
        anchorDeploySwitch.setLocked(true);
        outSignal.emit("shouldDeployAnchorLedChanged");
        // The code is taken from matrixCode before resetMatrixButtons on the next line empties it.
        lastBroadcastedSignalId = string.Join(".", matrixCode.ToArray());
        resetMatrixButtons();
        sysMenu.displayZeppelinMenu();
        if (findBroadcastedSignal(lastBroadcastedSignalId) == null) {
            computer.sendLogInternal("unknown signal emitted...");
        } else {
            computer.sendLogInternal("signal emitted...");
        }
        int ticks = Random.Range(50, 150);
        GameManager.getInstance().addTimedCallback(ticks, chooseBroadcastEncounter);
        migrationLeverObj.GetComponent<BigSwitchComp>().setLocked(true);
    }
    /// <summary>
    /// True when every dot-separated part of signalA also appears in signalB, in any order; "1.2"
    /// matches "2.5.1", while "1.2.5" does not match "2.1".
    /// </summary>
    private bool checkSignalsMatch(string signalA, string signalB) {
        string[] charsA = signalA.Split(new string[] { "." }, System.StringSplitOptions.None);
        string[] charsB = signalB.Split(new string[] { "." }, System.StringSplitOptions.None);
        for (int i = 0; i < charsA.Length; i++) {
            if (System.Array.IndexOf(charsB, charsA[i]) == -1) {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Returns the first known signal, in list order, whose stored code is fully contained in the
    /// broadcast code, so extra digits in the broadcast still match; null when none matches.
    /// </summary>
    private ZeppelinSignal findBroadcastedSignal(string signalId) {
        var recvSignals = ship.getSignals();
        for (int i = 0; i < recvSignals.Count; i++) {
            ZeppelinSignal signal = recvSignals[i];
            if (checkSignalsMatch(signal.codeStr, signalId)) {
                Debug.Log("match???");
                return signal;
            }
        }
        return null;
    }
    private void spawnMalusEncounter() {
        Debug.Log("spawn malus encounter not implemented");
    }
    /// <summary>
    /// Runs after the broadcast delay. Nothing spawns once the final stage is reachable or when
    /// this exact code was already answered. Otherwise the story script picks an encounter class
    /// for the matched signal, which may be null, and an empty name means no answer. Without a
    /// spawn, the locks set by emitBroadcast are released.
    /// </summary>
    private void chooseBroadcastEncounter() {
        bool spawned = false;
        bool gameReadyForFinalStage = isGameReadyForFinalStage();
        if (!gameReadyForFinalStage && !GameManager.gameData.broadcastedSignals.Contains(lastBroadcastedSignalId)) {
            var signal = findBroadcastedSignal(lastBroadcastedSignalId);
            string encounterClassName = StoryScript.getInstance().decideZeppelinEncounter(signal);
            if (encounterClassName != "") {
                spawnEncounter(encounterClassName);
                spawned = true;
                // Recording the code here stops it from spawning again until updateLandingProcess
                // clears the list on landing.
                GameManager.gameData.broadcastedSignals.Add(lastBroadcastedSignalId);
            }
        }
        waitingBroadcastResponce = false;
        if (!spawned) {
            migrationLeverObj.GetComponent<BigSwitchComp>().setLocked(false);
            computer.sendLogInternal("signal unanswered");
            anchorDeploySwitch.setLocked(false);
            outSignal.emit("shouldDeployAnchorLedChanged");
        }
    }
    /// <summary>
    /// Creates the named encounter, persists its class name so enterZeppelinCockpit can restore it,
    /// and registers its signal before placing it on the radar.
    /// </summary>
    private void spawnEncounter(string ecnounterName) {
        GameManager.gameData.zeppelinData.spawnedEncounter = ecnounterName;
        BaseEncounter newEncounter = EncountersCatalogue.instanceEncounter(ecnounterName);
        newEncounter.signalId = lastBroadcastedSignalId;
        encounter = newEncounter;
        encounterShipObj.SetActive(true);
        newEncounter.init();
        storeCurrentEncouter();
        // Each try draws a point in ten times the map bounds and clamps it, so about 9 of 10 draws
        // per axis land on the border. The first point farther from the player than the height
        // bound is kept; after 100 failed tries the last point stays.
        for (int i = 0; i < 100; i++) {
            encounter.radarPos.x = Random.Range(-skyMap.getWidthBound() * 10f, skyMap.getWidthBound() * 10f);
            encounter.radarPos.y = Random.Range(-skyMap.getHeightBound() * 10f, skyMap.getHeightBound() * 10f);
            encounter.radarPos.z = skyMap.getZDepth();
            projectPointWithinBounds(ref encounter.radarPos);
            if ((encounter.radarPos - playerPos).magnitude > skyMap.getHeightBound()) {
                break;
            }
        }
        radarDraw.setEncounter(encounter);
        ship.playSound("zeppelinRadarSound", 0.5f, false, 1f);
        computer.sendLogWarn("unknown entity entered radar space");
    }
    public BaseEncounter getEncounter() {
        return encounter;
    }
    /// <summary>
    /// Derives the per-tick step from the course length. The distance is mapped to 50..70 s; with a
    /// fixed step of 0.02 s and a 60 s course, stepCount is 3000 and the step is 1/3000 ≈ 0.00033.
    /// Without a selected island the minimum distance, and so 50 s, is used. Time.deltaTime is read
    /// at the moment of the call.
    /// </summary>
    private void computeTravel() {
        radarDraw.updateMap();
        float minTravelDist = skyMap.getMinTravelDistance();
        float maxTravelDist = skyMap.getMaxTravelDistance();
        float travelDist = minTravelDist;
        if (skyMap.isNextIslandSet()) {
            travelDist = skyMap.getTravelDistance();
        }
        travelTime = GameUtils.remap(travelDist, minTravelDist, maxTravelDist, minTravelTime, maxTravelTime);
        int stepCount = (int)(travelTime / Time.deltaTime);
        travelStepDistance = 1f / stepCount;
    }
    /// <summary>
    /// Logs the three effective powers as truncated percentages, so 0.125 shows as 12%.
    /// </summary>
    private void logEnergyBalance() {
        int shieldPercentage = (int)(solarShieldPower * 100);
        int enginePercentage = (int)(enginePower * 100);
        int altitudePercentage = (int)(altitudePower * 100);
        computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "radiation shield:") + shieldPercentage + "%");
        computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "forward thrust:") + enginePercentage + "%");
        computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "altitude thrust:") + altitudePercentage + "%");
    }
    /// <summary>
    /// Lever handler that rebalances power and logs advice. It does nothing while connected to an
    /// encounter or landing, and the advice compares the exact weather values 100, 0 and 50 against
    /// the shield levels hasEnoughSolarShield expects.
    /// </summary>
    public void setSolarShieldPowerVerbose(float value) {
        if (GameManager.gameData.zeppelinData.connectedToEncounter || landing) return;
        computer.sendLogInternal("redirecting energy");
        setSolarShieldPower(value);
        logEnergyBalance();
        if (weatherValue == 100 && solarShieldPower < 1f) {
            computer.sendLogWarn("insufficient shields power");
            computer.sendLogWarn("redirect 100% to shields");
        } else if (weatherValue == 0 && solarShieldPower < 0.5f) {
            computer.sendLogWarn("insufficient shields power");
            computer.sendLogWarn("redirect 50% to shields");
        } else if (weatherValue == 50 && solarShieldPower > 0f) {
            computer.sendLogWarn("no solar radiation");
        }
    }
    /// <summary>
    /// Same pattern for thrust. The anchored warning takes precedence over the high-thrust warning,
    /// whose 0.9 threshold matches the extra stress and speed checks for thrust above 0.9.
    /// </summary>
    public void setEnginePowerVerbose(float value) {
        if (GameManager.gameData.zeppelinData.connectedToEncounter || landing) return;
        computer.sendLogInternal("redirecting energy");
        setEnginePower(value);
        logEnergyBalance();
        if (anchored) {
            computer.sendLogWarn("thrusters locked while anchored");
        } else if (enginePower >= 0.9f) {
            computer.sendLogWarn("prolonged high thrust might damage the crystal");
        }
    }
    public float getSolarShieldPower() {
        return solarShieldPower;
    }
    /// <summary>
    /// Rebalances power and, if a weather alert is showing, marks it to be cleared by updateWeather
    /// once the porthole stops moving.
    /// </summary>
    public void setSolarShieldPower(float value) {
        solarShieldPowerIn = value;
        updatePowerBalance();
        if (weatherAlertScreen) {
            shouldClearWeatherAlert = true;
        }
    }
    public void setEnginePower(float value) {
        enginePowerIn = value;
        updatePowerBalance();
    }
    public float getEnginePower() {
        return enginePower;
    }
    public void setAltitudePower(float value) {
        altitudePowerIn = value;
        updatePowerBalance();
    }
    /// <summary>
    /// Same pattern for altitude thrust; the warning fires when altitude is already 100, where
    /// targetAltitude is clamped.
    /// </summary>
    public void setAltitudePowerVerbose(float value) {
        if (GameManager.gameData.zeppelinData.connectedToEncounter || landing) return;
        computer.sendLogInternal("redirecting energy");
        setAltitudePower(value);
        logEnergyBalance();
        if (altitude >= 100 && altitudePower > 0) {
            computer.sendLogWarn("max altitude reached");
        }
    }
    public float getAltitudePower() {
        return altitudePower;
    }
    /// <summary>
    /// Turns the three lever inputs into effective powers, each input times its share of the total.
    /// Shield 1, thrust 0.5 and altitude 0.5 give a total of 2 and powers 0.5, 0.125 and 0.125; a
    /// single non-zero lever keeps its value; all zero gives zero. The early return during landing
    /// keeps the shield at 1 as set by landOnTargetIsland.
    /// </summary>
    private void updatePowerBalance() {
        if (landing) return;
        solarShieldPower = 0;
        enginePower = 0;
        altitudePower = 0;
        float tot = solarShieldPowerIn + enginePowerIn + altitudePowerIn;
        if (tot > 0) {
            solarShieldPower = (solarShieldPowerIn / tot) * solarShieldPowerIn;
            enginePower = (enginePowerIn / tot) * enginePowerIn;
            altitudePower = (altitudePowerIn / tot) * altitudePowerIn;
        }
        outSignal.emit("zeppelinPowerChanged");
        outSignal.emit("weatherLedChanged");
        updateMainMenu();
    }
    public float getWindSpeed() {
        return windSpeed;
    }
    public float getWindDir() {
        return windDir;
    }
    /// <summary>
    /// Clamps x to ±width bound and y to ±height bound of the sky map in place; z is left
    /// unchanged.
    /// </summary>
    private void projectPointWithinBounds(ref Vector3 point) {
        if (point.x < -skyMap.getWidthBound()) {
            point.x = -skyMap.getWidthBound();
        } else if (point.x > skyMap.getWidthBound()) {
            point.x = skyMap.getWidthBound();
        }
        if (point.y < -skyMap.getHeightBound()) {
            point.y = -skyMap.getHeightBound();
        } else if (point.y > skyMap.getHeightBound()) {
            point.y = skyMap.getHeightBound();
        }
    }
    /// <summary>
    /// Builds a wind vector pointing back along the course, from the island toward the start,
    /// turned by a random angle in the given range about the z axis. A storm (weather above 50)
    /// uses the full given length; otherwise the length is random as described for
    /// chanceOfStrongWind. The end point is clamped to the map so wind cannot push past the bounds.
    /// </summary>
    private void computeWindVec(float angleConstraintMin, float angleConstraintMax, float maxWindLen) {
        Vector3 dirCorrect = skyMap.getNextIslandPos() - GameManager.gameData.zeppelinData.travelStartPos;
        dirCorrect.Normalize();
        windVec = -dirCorrect;
        Quaternion windRot = Quaternion.AngleAxis(Random.Range(angleConstraintMin, angleConstraintMax), Vector3.forward);
        windVec = windRot * windVec;
        windVec.Normalize();
        if (weatherValue > 50) {
            windVec *= maxWindLen;
        } else {
            if (Random.Range(0, 100) < chanceOfStrongWind) {
                windVec *= Random.Range(0, maxWindLen);
            } else {
                windVec *= Random.Range(0, maxWindLen * 0.2f);
            }
        }
        Vector3 windEndPoint = windVec + playerPosOnRail;
        projectPointWithinBounds(ref windEndPoint);
        windVec = windEndPoint - playerPosOnRail;
    }
    public bool isWindDrifting() {
        return windDrifting;
    }
    /// <summary>
    /// Gates all wind, not only strong gusts: updateWind zeroes the vector before the second
    /// zeppelin session and whenever weatherValue is below 50.
    /// </summary>
    private bool chanceOfStrongWindAllowed() {
        if (GameManager.gameData.numZeppelinSessions < 2) {
            return false;
        }
        if (weatherValue < 50) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Picks a new wind once the tick counter passes the current threshold. Within 0.5 of the
    /// course line the wind stays within ±70° of straight back; farther out the range widens to
    /// ±100°. It does nothing while connected to an encounter, so the counter also stops.
    /// </summary>
    private void updateWind() {
        if (GameManager.gameData.zeppelinData.connectedToEncounter) {
            return;
        }
        if (windChangeTick > windTickCheck) {
            windChangeTick = 0;
            float minAngle = -70;
            float maxAngle = 70;
            float maxWindVecLen = maxWindSpeed;
            Vector3 proj = projectPlayerPosInLine(playerPosOnRail);
            float dist = (playerPosOnRail - proj).magnitude;
            if (dist > 0.5f) {
                minAngle = -100;
                maxAngle = 100;
                maxWindVecLen = 0.001f;
            }
            computeWindVec(minAngle, maxAngle, maxWindVecLen);
            if (!chanceOfStrongWindAllowed()) {
                windVec *= 0;
            }
            windDir = GameUtils.Angle360(windVec);
            // windSpeed is the wind length relative to maxWindSpeed on a 0..100 scale;
            // calcWindInfluenceVec overwrites it each tick with the effective value.
            windSpeed = GameUtils.remap(windVec.magnitude, 0, maxWindSpeed, 0, 100);
            windTickCheck = Random.Range(200, 700);
        }
        windChangeTick++;
        // The counter is reset when a new wind is picked, so the wrap at 900 only matters if it
        // ever counts that far without passing the threshold.
        if (windChangeTick == 900) {
            windChangeTick = 0;
        }
    }
    private void resetAltitudeHighlight() {
        menuHighlightAltitude = false;
    }
    public float getWeatherValue() {
        return weatherValue;
    }
    /// <summary>
    /// True when shield power is spent while the weather is calm.
    /// </summary>
    public bool shouldLowerSolarShield() {
        if (solarShieldPower > 0f && weatherValue == 50) {
            //cloudy
            return true;
        }
        return false;
    }
    /// <summary>
    /// Calm weather always counts as enough. Solar radiation needs at least 0.5 shield. A storm
    /// needs exactly 1, which after balancing means the shield lever at 1 with the other two at 0;
    /// with thrust at 0.1 the shield reads 1/1.1 ≈ 0.91 and fails.
    /// </summary>
    public bool hasEnoughSolarShield() {
        if (weatherValue != 50) {
            if (weatherValue == 0 && solarShieldPower >= 0.5f) {
                //solar radiation
                return true;
            } else if (weatherValue == 100 && solarShieldPower == 1f) {
                //radioactive storm
                return true;
            }
            return false;
        }
        return true;
    }
    /// <summary>
    /// Plays a warning when the shield is below what the weather needs. The need scales linearly:
    /// 0.5 at weather 0 down to 0 at 30, and 0 at 70 up to 1 at 100. In between, any shield power
    /// gets a plain beep.
    /// </summary>
    private void playWeatherBeep() {
        if (weatherValue <= 30) {
            float reqShieldAmount = GameUtils.remap(weatherValue, 0, 30, 0.5f, 0f);
            if (solarShieldPower < reqShieldAmount) {
                ship.playSound("warnSound", 0.1f, false, 1.5f);
            }
        } else if (weatherValue >= 70) {
            float reqShieldAmount = GameUtils.remap(weatherValue, 70, 100, 0f, 1f);
            if (solarShieldPower < reqShieldAmount) {
                ship.playSound("warnSound", 0.1f, false, 1.5f);
            }
        } else if (solarShieldPower > 0) {
            ship.playSound("beepSound", 1f, false, 1f);
        }
    }
    /// <summary>
    /// Bad weather can start only from the first finished session on, never during landing, and
    /// only while the course fraction is strictly inside the two chosen points with no earlier
    /// event this entry.
    /// </summary>
    private bool chanceOfBadWeatherAllowed() {
        if (GameManager.gameData.numZeppelinSessions < 1 || landing) {
            return false;
        }
        if (badWeatherPoints.Count == 2) {
            float bwValue1 = badWeatherPoints[0];
            float bwValue2 = badWeatherPoints[1];
            if (coursePercentage > bwValue1 && coursePercentage < bwValue2 && badWeatherCount == 0) {
                return true;
            }
        }
        return false;
    }
    private void revealLighthouseIslandDone() {
        computer.sendLogInternal("lighthouse coordinates added");
    }
    /// <summary>
    /// Places the last island on the sky map and animates it onto the radar over 300 frames; it
    /// does nothing once the lighthouse island is known.
    /// </summary>
    private void revealLighthouseIsland() {
        if (skyMap.lighthouseIslandDiscovered()) return;
        int islandId = skyMap.placeLastIsland();
        ZeppRadarNewIslandTask task = new ZeppRadarNewIslandTask();
        task.nextIslandId = islandId;
        task.radarDraw = radarDraw;
        task.zeppShip = this;
        task.totalFrames = 300;
        task.callback = revealLighthouseIslandDone;
        GameManager.getInstance().addTask(task);
        ship.playSound("beepSound", 0.5f, false, 0f);
    }
    /// <summary>
    /// Clears every alert flag; dismissing the lighthouse alert is what triggers the actual reveal.
    /// </summary>
    public void dismissAlertScreen() {
        migrationTransferScreen = false;
        altitudeAlertScreen = false;
        weatherAlertScreen = false;
        if (lighthouseAlertScreeen) {
            lighthouseAlertScreeen = false;
            computer.sendLogInternal("adding new map location");
            revealLighthouseIsland();
        }
    }
    /// <summary>
    /// The alert screens share one pattern: set their flag, queue a screen-change animation whose
    /// callback draws the alert, clear the main buffer at once and reset the log row.
    /// updateMainMenu keeps redrawing the alert while the flag is set.
    /// </summary>
    private void displayAltitudeAlertScreen() {
        altitudeAlertScreen = true;
        weatherAlertScreen = false;
        ChangeZeppelinScreenAnimTask task = new ChangeZeppelinScreenAnimTask();
        task.computer = computer;
        task.bufferId = Computer.mainBuffer;
        task.callback = drawAltitudeAlertScreen;
        GameManager.getInstance().addTask(task);
        computer.clearBuffer(Computer.mainBuffer);
        computer.setStartLogRow(logStartRow);
        sysMenu.setShowingAlertScreen(true, "altitude alert", false);
    }
    private void displayWeatherAlertScreen() {
        weatherAlertScreen = true;
        ChangeZeppelinScreenAnimTask task = new ChangeZeppelinScreenAnimTask();
        task.computer = computer;
        task.bufferId = Computer.mainBuffer;
        task.callback = drawWeatherAlertScreen;
        GameManager.getInstance().addTask(task);
        computer.clearBuffer(Computer.mainBuffer);
        computer.setStartLogRow(logStartRow);
        sysMenu.setShowingAlertScreen(true, "weather alert", false);
    }
    private void displayLighthouseAlertScreen() {
        lighthouseAlertScreeen = true;
        ChangeZeppelinScreenAnimTask task = new ChangeZeppelinScreenAnimTask();
        task.computer = computer;
        task.bufferId = Computer.mainBuffer;
        task.callback = drawLighthouseAlertScreen;
        GameManager.getInstance().addTask(task);
        computer.clearBuffer(Computer.mainBuffer);
        computer.setStartLogRow(logStartRow);
        sysMenu.setShowingAlertScreen(true, "sky-map updated", true);
    }
    public float getPortHoleOpenValue() {
        return portHoleOpenValue;
    }
    /// <summary>
    /// Runs every tick, even while landing. The porthole eases toward 1 minus shield power at 0.2
    /// per second, so a full swing takes 5 s, and the turning sound plays only while it moves. When
    /// it stops, a hatch sound plays at either end, and a pending weather-alert clear from
    /// setSolarShieldPower is applied.
    /// </summary>
    private void updateWeather() {
        float tporthole = Mathf.MoveTowards(portHoleOpenValue, (1f - solarShieldPower), Time.deltaTime * 0.2f);
        if (tporthole != portHoleOpenValue) {
            portHoleOpenValue = tporthole;
            solarShieldAnim.SampleAnimation(zeppelinFxObj, portHoleOpenValue);
            if (!shieldOperating) {
                shieldOperating = true;
                ship.playSound("turningContinueSound", 0.3f, false, 0);
            }
        } else if (shieldOperating) {
            ship.stopSound("turningContinueSound");
            if (portHoleOpenValue == 0 || portHoleOpenValue == 1f) {
                ship.playSound("hatchSound", 1f, false, 0.5f);
            }
            shieldOperating = false;
            if (shouldClearWeatherAlert) {
                shouldClearWeatherAlert = false;
                weatherAlertScreen = false;
                sysMenu.setShowingAlertScreen(false, "", true);
            }
        }
        float prevWeather = weatherValue;
        // An end requested by endBadWeather resets the weather to calm and clears both bad-weather
        // flags and the alert before a new start is considered.
        if (shouldEndBadWeather) {
            weatherValue = 50;
            badWeatherSolarRadiation = false;
            badWeatherRadiationStorm = false;
            weatherAlertScreen = false;
            sysMenu.setShowingAlertScreen(false, "", true);
        }
        bool chanceBadWeather = chanceOfBadWeatherAllowed();
        // When allowed, each calm tick starts bad weather with probability 49/100 (values 51..99).
        // weatherValue changes at once so the alert shows, the matching flag is scheduled
        // weatherDelay ticks later, and the end is scheduled 500..999 ticks out.
        if (weatherValue == 50 && chanceBadWeather && !shouldEndBadWeather && Random.Range(0, 100) > 50) {
            if (Random.Range(0, 100) > 99999) {
                GameManager.getInstance().addTimedCallback(weatherDelay, startSolarRadiation);
                weatherValue = 0;
            } else {
                GameManager.getInstance().addTimedCallback(weatherDelay, startRadiationStorm);
                weatherValue = 100;
            }
            badWeatherCount++;
            GameManager.getInstance().addTimedCallback(Random.Range(500, 1000), endBadWeather);
        }
        // Cleared only after the start check above, so bad weather cannot begin again on the same
        // tick that ended it.
        if (shouldEndBadWeather) {
            shouldEndBadWeather = false;
        }
        // Compares with the value at the start of this method, so the clockwork sound, LED update
        // and beep happen once per change; only a change away from calm opens the alert.
        if (weatherValue != prevWeather) {
            ship.playSound("clockworkSound", 0.5f, false, 0f);
            outSignal.emit("weatherLedChanged");
            playWeatherBeep();
            if (weatherValue != 50) {
                displayWeatherAlertScreen();
            }
        }
    }
    private void endBadWeather() {
        shouldEndBadWeather = true;
    }
    private void startSolarRadiation() {
        badWeatherSolarRadiation = true;
    }
    private void startRadiationStorm() {
        badWeatherRadiationStorm = true;
    }
    public float getCrystalIntegrity() {
        return crystalIntegrity;
    }
    public float getCrystalStress() {
        return crystalStress;
    }
    /// <summary>
    /// Eases crystal energy toward thrust at 0.2 per second. Engine volume maps 0..0.3 energy to
    /// 0..0.1 and is capped at 0.2 (reached at energy 0.6), pitch is 2.5 times the energy, and
    /// particles run only at energy 0.3 or more.
    /// </summary>
    private void updateCrystal() {
        float tcrystalEngergy = Mathf.MoveTowards(crystalEngergy, enginePower, Time.deltaTime * 0.2f);
        if (tcrystalEngergy != crystalEngergy) {
            crystalEngergy = tcrystalEngergy;
            AudioSource enginalSound = ship.getEngineSound();
            enginalSound.volume = GameUtils.remap(crystalEngergy, 0, 0.3f, 0, 0.1f);
            if (enginalSound.volume > 0.2f) {
                enginalSound.volume = 0.2f;
            }
            enginalSound.pitch = crystalEngergy * 2.5f;
            if (crystalEngergy < 0.3f) {
                electricParticle.Stop();
            } else {
                electricParticle.Play();
            }
            menuHighlightThrust = true;
        } else {
            menuHighlightThrust = false;
        }
        // The crystal bobs 0.02 around its stored start position and spins 0.1 degree per tick
        // plus 2 per unit of energy.
        newCrystalPos.y = Mathf.Sin(Time.time) * 0.02f;
        newCrystalRot.y = (newCrystalRot.y + (crystalEngergy * 2f + 0.1f)) % 360;
        crystalObj.transform.localPosition = crystalStartPos + newCrystalPos;
        crystalObj.transform.localEulerAngles = newCrystalRot;
        var electricParticleMain = electricParticle.main;
        electricParticleMain.simulationSpeed = Time.time * crystalEngergy * 0.2f + 0.4f;
        // Stress sources add per tick: +0.011 below altitude 40, +0.011 for thrust above 0.9,
        // +0.05 for thrust while anchored, and 0.1 times any shortfall of shield against the
        // weather; a storm with shield 0.5 adds 0.05.
        if (altitude < 40f) {
            crystalStress += 0.011f;
        }
        float extraShieldStress = 0;
        if (badWeatherSolarRadiation) {
            extraShieldStress = 0.5f;
        } else if (badWeatherRadiationStorm) {
            extraShieldStress = 1f;
        }
        float tshieldStress = 0.1f * Mathf.Clamp01(extraShieldStress - solarShieldPower);
        if (tshieldStress > 0f) {
            crystalStress += tshieldStress;
        }
        if (enginePower > 0.9f) {
            crystalStress += 0.011f;
        }

        if (enginePower > 0f && anchored) {
            crystalStress += 0.05f;
        }
        // Stress above 0.8 drains integrity by 0.5 per tick, floored at 0; the LED event fires
        // only when draining starts or stops.
        if (crystalStress > 0.8f) {
            crystalIntegrity -= 0.5f;
            if (crystalIntegrity < 0f) {
                crystalIntegrity = 0f;
            }
            if (!crystalIntegrityDraining) {
                crystalIntegrityDraining = true;
                outSignal.emit("crystalIntegrityLedChanged");
            }
        } else if (crystalIntegrityDraining) {
            crystalIntegrityDraining = false;
            outSignal.emit("crystalIntegrityLedChanged");
        }
        // Stress decays 0.01 per tick, so thrust above 0.9 alone nets +0.001 per tick and needs
        // about 800 ticks to reach the 0.8 drain threshold.
        if (crystalStress > 0) {
            crystalStress -= 0.01f;
        }
        crystalStress = Mathf.Clamp01(crystalStress);
        Color tEmission = Color.white * crystalEngergy;
        crystalMeshObj.GetComponent<Renderer>().material.SetColor("_EmissionColor", tEmission);
        tEmission *= 10f;
        electricParticleObj.GetComponent<ParticleSystemRenderer>().material.SetColor("_EmissionColor", tEmission);
        // Regeneration needs stress below 0.1, so it never runs on a tick that drains.
        if (crystalIntegrity < 100f && crystalStress < 0.1f) {
            crystalIntegrity += 0.1f;
        }
    }
    /// <summary>
    /// Starts the eject sequence once; isGameOver makes FixedUpdate return early from then on, and
    /// the GameManager callback runs after the eject task.
    /// </summary>
    public void gameOver() {
        if (isGameOver) return;
        isGameOver = true;
        crystalIntegrityDraining = false;
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        Cursor.visible = false;
        ship.playSound("ejectSound", 0.5f, false, 0);
        crystalIntegrityDraining = false;
        outSignal.emit("crystalIntegrityLedChanged");
        EjectingTask task = new EjectingTask();
        task.cameraBloom = cameraBloom;
        task.bloomMaxThreshold = -50f;
        task.callback = GameManager.getInstance().gameOverFromZeppelin;
        GameManager.getInstance().addTask(task);
        GameManager.gameData.lastDeath = "zeppelin";
    }
    public bool isCrystalIntegrityDraining() {
        return crystalIntegrityDraining;
    }
    /// <summary>
    /// Drives the sky visuals every tick. Texture scroll speed follows how far playerPos moved
    /// relative to a full step, or the wind strength while drifting or anchored, eased at 0.1 per
    /// second. Tiling grows as altitude falls (0.1 at altitude 100 to 5 at 0). Cloud light colour,
    /// brightness, porthole metallic and sky emission ease toward weather targets, and lightning,
    /// shaking and background audio are handled here too.
    /// </summary>
    private void updateSky() {
        float tskyTextureMotion = 0.01f;
        if (travelStepDistance > 0) {
            tskyTextureMotion = GameUtils.remap(motionVec.magnitude, 0, travelStepDistance, 0.01f, 1f);
            if (windDrifting || anchored) {
                tskyTextureMotion = GameUtils.remap(windVec.magnitude, 0, maxWindSpeed, 0.01f, 0.3f);
            }
            if (tskyTextureMotion > 1f) {
                tskyTextureMotion = 1f;
            }
        }
        skyTextureMotion = Mathf.MoveTowards(skyTextureMotion, tskyTextureMotion, Time.deltaTime * 0.1f);
        float yOffValue = 0.02f * skyTextureMotion;
        float xOffValue = 5f * (1f - skyTextureMotion);
        // Upward scroll shrinks with thrust, except while anchored, where thrust does not move the
        // ship.
        float upValue = 0.01f * skyTextureMotion * (1f - enginePower);
        if (anchored) {
            upValue = 0.01f * skyTextureMotion;
        }
        skyTextureOffset.y += upValue;
        skyTextureOffset.x -= yOffValue;
        skyMat.SetTextureOffset("_MainTex", skyTextureOffset);
        float sz = 1;
        float toffScale = GameUtils.remap(altitude, 100, 0, 0.1f, 5f) * sz;
        skyTextureScale = Mathf.MoveTowards(skyTextureScale, toffScale, Time.deltaTime * 0.05f);
        skyTextureTiling.x = xOffValue + skyTextureScale;
        skyTextureTiling.y = 0.2f + skyTextureScale;
        skyMat.SetTextureScale("_MainTex", skyTextureTiling);
        float solarRadiationTarget = 0;
        float radiationTempestTarget = 0;
        float skyColorTarget = 0;
        float lightningIntensity = 0;
        float shakingTarget = 0;
        float targetWeatherValue = 50f;
        if (badWeatherSolarRadiation) {
            targetWeatherValue = 0;
            solarRadiationTarget = 1f;
            if (solarRadiationSound == null) solarRadiationSound = ship.playSound("solarRadiationSound", 0f, true, 1f);
        } else if (badWeatherRadiationStorm) {
            targetWeatherValue = 100;
            radiationTempestTarget = 0.5f;
            solarRadiationTarget = 0.1f;
            shakingTarget = 1.2f;
            if (lightningOn) {
                solarRadiationTarget = 1f;
                lightningIntensity = Random.Range(0f, 0.5f);
            }
        }
        float shakingAmount = Mathf.MoveTowards(ship.getShakingAmount(), shakingTarget, Time.deltaTime * 0.5f);
        if (shakingAmount > 0f) {
            ship.shake(shakingAmount, "cockpitTrembleSound2");
        }
        skyColorTarget = GameUtils.remap(targetWeatherValue, 0, 100, 0.0f, 1f);
        skyColorValue = Mathf.MoveTowards(skyColorValue, skyColorTarget, Time.deltaTime * 0.1f);
        cloudsLight.color = Color.Lerp(weatherRadiationColor, weatherStormColor, skyColorValue);
        solarRadiation = Mathf.MoveTowards(solarRadiation, solarRadiationTarget, Time.deltaTime * 0.1f);
        radiationTempest = Mathf.MoveTowards(radiationTempest, radiationTempestTarget, Time.deltaTime * 0.1f);
        cloudsLight.intensity = solarRadiation + lightningIntensity;
        portHoleMat.SetFloat("_Metallic", radiationTempest);
        Color emissionColorT = skyEmissionColor;
        Color solarDim = skyEmissionColor * (1f - portHoleOpenValue) * 2f;
        emissionColorT += solarDim;
        if (targetWeatherValue < 50) {
            emissionColorT += Color.yellow * (solarRadiation * 0.5f);
        }
        // Red emission grows as altitude drops; at altitude 40 it adds 0.6 of red.
        emissionColorT += Color.red * (1f - (altitude) / 100f);
        skyMat.SetColor("_EmissionColor", emissionColorT);
        if (solarRadiationSound != null) {
            solarRadiationSound.volume = solarRadiation;
            // The radiation sound is released only once radiation has faded and altitude is above
            // 40, because updateAltitude also uses this sound below 40.
            if (solarRadiation == 0 && altitude > 40f) {
                solarRadiationSound = null;
                ship.stopSound("solarRadiationSound");
            }
        }
        // In a storm with the sky colour above 0.7, each tick has a 9/100 chance (values 91..99)
        // to place the flash; 4/100 of those (96..99) also play thunder, louder with more shield.
        // On the next tick lightningOn is cleared, and the tick after that moves the flash to x =
        // 100.
        if (targetWeatherValue >= 70 && skyColorValue > 0.7f && !lightningOn) {
            if (Random.Range(0, 100) > 90) {
                float targetXLightPos = Random.Range(0f, -0.7f);
                float targetYLightPos = Random.Range(1f, 0f);
                float targetZLightPos = flash.transform.localPosition.z;
                flash.transform.localPosition = new Vector3(targetXLightPos, targetYLightPos, targetZLightPos);
                lightningOn = true;
                if (Random.Range(0, 100) > 95) {
                    float targetThunderVolume = GameUtils.remap(solarShieldPower, 0, 1f, 0.5f, 1f);
                    if (Random.Range(0, 100) > 50) {
                        ship.playSound("thunder1", targetThunderVolume, false, 0f);
                    } else {
                        ship.playSound("thunder2", targetThunderVolume, false, 0f);
                    }
                }
            }
        } else if (lightningOn) {
            lightningOn = false;
        } else if (flash.transform.localPosition.x <= 0) {
            float targetXLightPos = 100;
            float targetYLightPos = 0;
            float targetZLightPos = flash.transform.localPosition.z;
            flash.transform.localPosition = new Vector3(targetXLightPos, targetYLightPos, targetZLightPos);
        }
        float motorValue = crystalEngergy;
        if (anchored) {
            motorValue = 0;
        }
        AudioSource backAudio = ship.getBackgroundSound();
        // Background pitch maps engine energy 0..1 to 5..8 and is held at 5 while anchored. Wind
        // above speed 40 adds up to 0.7 volume on top of a 0.3 base, capped at 1.
        backAudio.pitch = GameUtils.remap(motorValue, 0, 1f, 5, 8f);
        float trendWindValue = GameUtils.remap(windSpeed, 40, 100, 0, 0.7f);
        if (trendWindValue < 0)
            trendWindValue = 0f;
        float volumeBackValue = motorValue + trendWindValue + 0.3f;
        if (volumeBackValue > 1f)
            volumeBackValue = 1;
        backAudio.volume = Mathf.MoveTowards(backAudio.volume, volumeBackValue, Time.deltaTime * 0.05f);
    }
    /// <summary>
    /// Projects a point onto the segment from the travel start to the next island. A projection
    /// pointing away from the island by more than 0.1 degree is replaced by the start, and one past
    /// the island by the island itself.
    /// </summary>
    private Vector3 projectPlayerPosInLine(Vector3 playerPos) {
        Vector3 line = skyMap.getNextIslandPos() - GameManager.gameData.zeppelinData.travelStartPos;
        float lineLen = line.magnitude;
        line.Normalize();
        Vector3 pointProj = GameUtils.ProjectPoint(playerPos, skyMap.getNextIslandPos(), GameManager.gameData.zeppelinData.travelStartPos);
        float angle = Vector3.Angle(line, pointProj - GameManager.gameData.zeppelinData.travelStartPos);
        float projLen = (pointProj - GameManager.gameData.zeppelinData.travelStartPos).magnitude;
        if (angle > 0.1f) {
            pointProj = GameManager.gameData.zeppelinData.travelStartPos;
        } else if (projLen > lineLen) {
            pointProj = skyMap.getNextIslandPos();
        }
        return pointProj;
    }
    /// <summary>
    /// Scales the wind by how far the ship is from the course line. The distance is divided by 0.5
    /// and clamped to 0..1, then the factor is 1 − 0.9·d, so a ship 0.25 off the line gets 0.55 of
    /// the wind and one 0.5 or more off gets 0.1. The result is clamped to the map, recorded as
    /// windSpeed, then cut by thrust so full thrust cancels drift.
    /// </summary>
    private Vector3 calcWindInfluenceVec(Vector3 playerPos, Vector3 playerPosInLine) {
        float dist = (playerPos - playerPosInLine).magnitude;
        dist = dist / 0.5f;
        if (dist < 0f) {
            dist = 0f;
        } else if (dist > 1f) {
            dist = 1f;
        }
        dist = 1f - dist * 0.9f;
        Vector3 tWindVec = windVec * dist;
        Vector3 windEndPoint = tWindVec + playerPos;
        projectPointWithinBounds(ref windEndPoint);
        tWindVec = windEndPoint - playerPos;
        windSpeed = GameUtils.remap(tWindVec.magnitude, 0, maxWindSpeed, 0, 100);
        tWindVec *= 1f - enginePower;
        return tWindVec;
    }
    /// <summary>
    /// Share of storage weight above the maximum, clamped to 0..1; a weight of 150 against a
    /// maximum of 100 gives 0.5, which halves forward speed.
    /// </summary>
    private float getWeightSlowdown() {
        float weightSlowdown = 0;
        int storageExceedingWeight = ship.getStorageWeight() - ship.getMaxStorageWeight();
        if (storageExceedingWeight > 0) {
            weightSlowdown = (float)storageExceedingWeight / ship.getMaxStorageWeight();
            if (weightSlowdown > 1f) {
                weightSlowdown = 1f;
            } else if (weightSlowdown < 0) {
                weightSlowdown = 0;
            }
        }
        return weightSlowdown;
    }
    /// <summary>
    /// Computes the next rail position: the projection on the course advances by one step × thrust
    /// (× 8 above 0.9) × weight factor, the ship moves toward that advanced point by step × thrust,
    /// and the scaled wind is added. Past the island end a separate calculation replaces the
    /// result. It also toggles windDrifting when not anchored and stores the move as lastMoveDelta.
    /// It does nothing while connected to an encounter.
    /// </summary>
    private void updateCourseOnRail() {
        if (GameManager.gameData.zeppelinData.connectedToEncounter) {
            return;
        }
        Vector3 playerPosCopy = new Vector3(playerPos.x, playerPos.y, playerPos.z);
        Vector3 playerPosInLine = projectPlayerPosInLine(playerPosCopy);
        Vector3 line = skyMap.getNextIslandPos() - GameManager.gameData.zeppelinData.travelStartPos;
        float lineLen = line.magnitude;
        float weightSpeedFactor = 1f - getWeightSlowdown();
        float tsTravelStepDistance = travelStepDistance;
        float speedMulti = 1f;
        if (enginePower > 0.9f) {
            speedMulti = 8f;
        }
        float forwardStep = tsTravelStepDistance * enginePower * speedMulti * weightSpeedFactor;
        line.Normalize();
        line *= forwardStep;
        Vector3 playerPosInLineCompensated = playerPosInLine + line;
        Vector3 playerPosCompensated = new Vector3(playerPosCopy.x, playerPosCopy.y, playerPosCopy.z);
        Vector3 nv = playerPosInLineCompensated - playerPosCompensated;
        nv.Normalize();
        nv *= travelStepDistance * enginePower;
        playerPosCompensated += nv;
        Vector3 tWindVec = calcWindInfluenceVec(playerPosCompensated, playerPosInLineCompensated);
        playerPosCompensated += tWindVec;
        float lenFromStart = (playerPosInLineCompensated - GameManager.gameData.zeppelinData.travelStartPos).magnitude;
        float lenToEnd = lineLen - lenFromStart;
        // The projection is clamped at the island, so adding the forward step can overshoot the
        // line length; lenToEnd below 0 marks that case.
        if (skyMap.isNextIslandSet() && lenToEnd < 0) {
            // dead zone compensation calc
            Vector3 curPosToEnd = skyMap.getNextIslandPos() - playerPosCopy;
            float playerPosToEndDist = curPosToEnd.magnitude;
            curPosToEnd.Normalize();
            Vector3 perpToEnd = Vector3.Cross(curPosToEnd, Vector3.forward);
            perpToEnd.Normalize();

            float totToEnd = lineLen;
            // The sideways push is scaled by remaining distance over course length, and the
            // carried-over velocity by 1 minus that ratio clamped to 0.01..0.3. At a tenth of the
            // course left, the sideways push is 0.1 of a step and the carry-over 0.3.
            float lineStartMultiplier = playerPosToEndDist / totToEnd;
            float delta = (forwardStep * lineStartMultiplier);
            perpToEnd *= delta;

            float lineEndMultiplier = 1 - lineStartMultiplier;

            if (lineEndMultiplier < 0) {
                lineEndMultiplier = 0.01f;
            } else if (lineEndMultiplier > 0.3f) {
                lineEndMultiplier = 0.3f;
            }
            nv = lastMoveDelta.normalized; //vel normalized
            nv *= forwardStep * lineEndMultiplier;

            // Applied only when there was earlier motion; a zero lastMoveDelta leaves the normal
            // result in place.
            if (nv.magnitude > 0)
                playerPosCompensated = playerPosCopy + nv + perpToEnd + curPosToEnd * 0.001f;
        }
        lastMoveDelta = playerPosCompensated - playerPosOnRail;
        if (!anchored) {
            // The 0.0001 threshold separates drifting from still; the event fires only on a change
            // of state.
            if (tWindVec.magnitude < 0.0001f && windDrifting) {
                windDrifting = false;
                outSignal.emit("windActiveLedChanged");
            } else if (tWindVec.magnitude > 0.0001f && !windDrifting) {
                windDrifting = true;
                outSignal.emit("windActiveLedChanged");
            }
        }
        playerPosOnRail = playerPosCompensated;
    }
    /// <summary>
    /// Course fraction as the distance of the projected point from the start over the full course
    /// length; the projection is clamped to the segment, so the result stays within 0..1. It
    /// returns 0 when no island is set.
    /// </summary>
    private float computeCoursePercentage(Vector3 playerPosInLine) {
        float perc = 0;
        if (skyMap.isNextIslandSet()) {
            Vector3 startCoord = GameManager.gameData.zeppelinData.travelStartPos;
            Vector3 destIslandCoord = skyMap.getNextIslandPos();
            float totalToTravel = (startCoord - destIslandCoord).magnitude;
            perc = (playerPosInLine - startCoord).magnitude / totalToTravel;
        }
        return perc;
    }
    /// <summary>
    /// Makes playerPos chase the rail position like a damped spring. Velocity gains 10% of the gap
    /// each tick, is scaled by crystal integrity (0.5 at 0, 0.75 at 50, 1 at 100), is clamped to
    /// the map and then decays by inertia. It also saves the position, updates the course fraction
    /// and arrival flag, and sets the radar motion status. It does nothing while connected to an
    /// encounter.
    /// </summary>
    private void updatePlayerPos() {
        if (GameManager.gameData.zeppelinData.connectedToEncounter) {
            return;
        }
        Vector3 railPos = new Vector3(playerPosOnRail.x, playerPosOnRail.y, playerPosOnRail.z);
        Vector3 currentPos = new Vector3(playerPos.x, playerPos.y, playerPos.z);
        Vector3 moveVec = railPos - currentPos;
        motionVec += moveVec * 0.1f;
        float crystalIntegrityMod = GameUtils.remap(crystalIntegrity, 0f, 100f, 0.5f, 1);
        Vector3 newPos = playerPos + (motionVec * crystalIntegrityMod);
        projectPointWithinBounds(ref newPos);
        motionVec = newPos - playerPos;
        playerPos += motionVec;
        if (anchored) {
            // Pulls the position 5% of the remaining distance toward the anchor point each tick,
            // on top of the motion above.
            playerPos += (anchorPos - playerPos) * 0.05f;
        }
        skyMap.setPlayerPos(playerPos);
        GameManager.gameData.zeppelinData.zeppelinPos = playerPos;
        Vector3 playerPosInLine = projectPlayerPosInLine(playerPos);
        radarDraw.setPlayerPosInLine(playerPosInLine);
        coursePercentage = computeCoursePercentage(playerPosInLine);
        // Arrival is at 90% of the course; the anchor LED event fires on arrival only when the
        // anchor is up, and again when the ship falls back below 90%.
        if (coursePercentage > 0.9f && !reachedDestination) {
            reachedDestination = true;
            if (!anchored) {
                outSignal.emit("shouldDeployAnchorLedChanged");
            }
        } else if (coursePercentage < 0.9f && reachedDestination) {
            reachedDestination = false;
            outSignal.emit("shouldDeployAnchorLedChanged");
        }
        motionVec *= inertia;
        radarDraw.setMotionVec(motionVec);
        if (motionVec.magnitude < 0.00001f) {
            stationary = true;
        } else {
            stationary = false;
        }
        // While anchored the status is left as deployAnchor set it.
        if (!anchored) {
            if (windDrifting && !stationary) {
                radarDraw.setMotionStatus(ZeppelinRadarCameraDraw.motionStatusWindDrifting);
            } else if (stationary) {
                radarDraw.setMotionStatus(ZeppelinRadarCameraDraw.motionStatusStationary);
            } else {
                radarDraw.setMotionStatus(ZeppelinRadarCameraDraw.motionStatusMoving);
            }
        }
    }
    /// <summary>
    /// Fades the encounter model in as it nears: alpha goes from 0 at twice the connect distance to
    /// 1 at the connect distance. The model's height moves at 0.5 per second toward a value between
    /// 8 at alpha 0 and a bobbing 2 at alpha 1, and its audio volume follows alpha.
    /// </summary>
    private void updateEncounterObj(float dist) {
        float farDist = encounter.getConnectDist() * 2f;
        float nearDist = encounter.getConnectDist();
        float alpha = GameUtils.remap(dist, nearDist, farDist, 1, 0);
        if (alpha > 1f) {
            alpha = 1f;
        } else if (alpha < 0) {
            alpha = 0;
        }
        Vector3 p = encounterShipObj.transform.localPosition;
        p.y = Mathf.MoveTowards(p.y, Mathf.Lerp(8f, 2f + Mathf.Sin(Time.time * 0.5f) * 0.1f, alpha), Time.deltaTime * 0.5f);
        encounterShipObj.transform.localPosition = p;
        encounterShipObj.GetComponent<AudioSource>().volume = alpha;
    }
    /// <summary>
    /// Moves the encounter relative to the player, clamps it to the map and logs the reporting
    /// stages in order. The else-if chain advances at most one stage per tick, so the approach log
    /// and the identification come on separate ticks even when the encounter is already close.
    /// </summary>
    private void updateEncounter() {
        encounter.updatePos(playerPos);
        projectPointWithinBounds(ref encounter.radarPos);
        float dist = encounter.getDistToPlayer();
        updateEncounterObj(dist);
        if (dist < 1f && entityWarn < 1) {
            computer.sendLogInternal("unknown entity approaching");
            entityWarn = 1;
        } else if (dist < encounter.discoverDist && entityWarn < 2) {
            encounter.revealEntityType();
            computer.sendLogInternal("entity identified");
            string nauticlass = "nauticlass: " + computer.translateString(Computer.mainBuffer, encounter.getNauticlass());
            computer.skipTranslation(Computer.mainBuffer);
            if (encounter.getEntityType() == BaseEncounter.entityFriend) {
                computer.sendLogInternal(nauticlass);
            } else if (encounter.getEntityType() == BaseEncounter.entityEnemy) {
                computer.sendLogDanger(nauticlass);
            }
            entityWarn = 2;
        } else if (entityWarn == 2 && encounter.isConnected()) {
            computer.sendLogInternal("receiving connection attempt");
            entityWarn = 3;
        }
    }
    /// <summary>
    /// Landing progress is 100 minus altitude, and the background pitch falls from 5 to 1 with it.
    /// At altitude 0 the ship counts as landed, the land switch animation starts, and the
    /// answered-broadcast list is cleared so those codes can spawn encounters again on the next
    /// flight.
    /// </summary>
    private void updateLandingProcess() {
        float landingProgress = 100 - altitude;
        sysMenu.updateZeppelinProgress(landingProgress, altitude);
        ship.getBackgroundSound().pitch = GameUtils.remap(landingProgress, 0, 100, 5, 1);
        if (altitude <= 0f) {
            landing = false;
            landed = true;
            GameManager.getInstance().startLandSwitchAnim();
            ship.playSound("zeppelinInflate", 2f, false, 1f);
            GameManager.gameData.broadcastedSignals.Clear();
        }
    }
    /// <summary>
    /// Uses the same 40 threshold as the alert, shake and stress checks.
    /// </summary>
    public bool isAltitudeLow() {
        if (altitude < 40f) {
            return true;
        } else {
            return false;
        }
    }
    /// <summary>
    /// Thrust lowers the target by 0.05 × thrust per tick when no encounter is present, and
    /// altitude power raises it by 0.2 × power except while landing. Thrust 0.5 with altitude power
    /// 0.1 nets −0.005 per tick. The target is clamped to 0..100 and altitude follows at 10 per
    /// second, so a landing from 100 takes about 10 s.
    /// </summary>
    private void updateAltitude() {
        if (encounter == null) {
            targetAltitude -= enginePower * 0.05f;
        }
        if (!landing) {
            targetAltitude += altitudePower * 0.2f;
        }
        if (targetAltitude > 100) {
            targetAltitude = 100;
        } else if (targetAltitude < 0) {
            targetAltitude = 0;
        }
        if (altitude != targetAltitude) {
            altitude = Mathf.MoveTowards(altitude, targetAltitude, Time.deltaTime * 10f);
        }
        Vector3 harpoonIndicatorPos = harpoonIndicatorObj.transform.localPosition;
        harpoonIndicatorPos.x = GameUtils.remap(altitude, 0, 100, 0.24f, -0.24f);
        harpoonIndicatorObj.transform.localPosition = harpoonIndicatorPos;
        // With an encounter present, an altitude alert is dismissed and the low-altitude effects
        // below are skipped.
        if (encounter != null) {
            if (altitudeAlertScreen) {
                dismissAlertScreen();
            }
            return;
        }
        if (!landing && !landed) {
            // An altitude of exactly 40 matches neither branch, so the alert state is kept.
            if (altitude < 40f && !altitudeAlertScreen) {
                displayAltitudeAlertScreen();
                outSignal.emit("isAltitudeLow");
            } else if (altitude > 40f && altitudeAlertScreen) {
                altitudeAlertScreen = false;
                sysMenu.setShowingAlertScreen(false, "", true);
                outSignal.emit("isAltitudeLow");
            }
        }
        // Below 40 the cabin shakes from 0 at 40 to 1 at 0. Outside landing the radiation sound's
        // volume rises the same way and the bloom threshold drops from 0.2 to −0.5.
        if (altitude < 40f) {
            float value = GameUtils.remap(altitude, 40, 0, 0, 1f);
            ship.shake(value, "cockpitTrembleSound2");
            if (!landing && !landed) {
                if (solarRadiationSound == null) {
                    solarRadiationSound = ship.playSound("solarRadiationSound", 0.001f, true, 1f);
                }
                solarRadiationSound.volume = value;
                cameraBloom.bloomThreshold = GameUtils.remap(altitude, 40, 0, 0.2f, -0.5f);
            }
        }
    }
    /// <summary>
    /// Order per tick: weather and sky always run. Wind, crystal, rail position, visible position,
    /// salt transfer and encounter run only in flight, before the once-per-second menu redraw.
    /// Altitude runs until landed, and the landing check last.
    /// </summary>
    void FixedUpdate() {
        if (isGameOver) {
            return;
        }
        updateWeather();
        updateSky();
        if (!landing && !landed) {
            updateWind();
            updateCrystal();
            updateCourseOnRail();
            updatePlayerPos();
            if (transferSalt) {
                updateTransferSalt();
            }
            if (encounter != null) {
                updateEncounter();
            }
            deltaTravelTime += Time.deltaTime;
            if (deltaTravelTime >= 1f) {
                deltaTravelTime = 0f;
                updateMainMenu();
            }
        }
        if (!landed)
            updateAltitude();
        if (landing) {
            updateLandingProcess();
        }
    }
    /// <summary>
    /// Up to 30 reads gentle, above 30 and below 50 moderate, and 50 or more strong.
    /// </summary>
    private string windSpeedToString() {
        string windStr = "gentle";
        if (windSpeed > 30 && windSpeed < 50) {
            windStr = "moderate";
        } else if (windSpeed >= 50) {
            windStr = "strong";
        }
        return windStr;
    }
    /// <summary>
    /// Picks the label whose angle is closest to windDir by shortest angular distance, with 0°
    /// labelled "S"; 100° is 10° from 90° and gives "W". On a tie such as 22.5°, the earlier entry
    /// wins because the comparison is strict.
    /// </summary>
    private string windDirToString() {
        float[] opsDir = new float[] { 0f, 45f, 90f, 135f, 180f, 225f, 270f, 315f };
        string[] opsStr = new string[] { "S", "SW", "W", "NW", "N", "NE", "E", "SE" };
        float minVal = 99999f;
        string chosen = "";
        for (int i = 0; i < opsDir.Length; i++) {
            float diff = Mathf.Abs(Mathf.DeltaAngle(opsDir[i], windDir));
            if (diff < minVal) {
                minVal = diff;
                chosen = opsStr[i];
            }
        }
        return chosen;
    }
    /// <summary>
    /// Colour alternates between 1 and 2 with mainMenuBlinker, which flips on each updateMainMenu,
    /// so highlighted rows blink once per redraw.
    /// </summary>
    private void highlightMainMenuRow(int row) {
        int col = 1;
        if (mainMenuBlinker) {
            col = 2;
        }
        computer.setRowColor(Computer.mainBuffer, row, col);
    }
    private void drawLighthouseAlertScreen() {
        computer.clearBufferUntilStartLog(Computer.mainBuffer);
        int row = 0;
        computer.drawLabel(Computer.mainBuffer, row, "Sky-map update!", 5);
        row += 2;
        computer.sendMessage(Computer.mainBuffer, 0, row, "New coordinates available", 4);
        computer.drawLabel(Computer.mainBuffer, logStartRow - 1, "log", 4);
        computer.bufferUpdateComplete(Computer.mainBuffer);
    }
    private void drawAltitudeAlertScreen() {
        computer.clearBufferUntilStartLog(Computer.mainBuffer);
        int row = 0;
        computer.drawLabel(Computer.mainBuffer, row, "Altitude Alert!", 5);
        highlightMainMenuRow(row);
        row += 1;
        row = computer.sendMessage(Computer.mainBuffer, 0, row, "Attention, zeppelin losing altitude, rising high heat from magmatic sea.", 4);
        row++;
        row = computer.sendMessage(Computer.mainBuffer, 0, row, "*Advice redirecting power to altitude regulator", 4);
        computer.drawLabel(Computer.mainBuffer, logStartRow - 1, "log", 4);
        computer.bufferUpdateComplete(Computer.mainBuffer);
    }
    private void drawWeatherAlertScreen() {
        computer.clearBufferUntilStartLog(Computer.mainBuffer);
        int row = 0;
        computer.drawLabel(Computer.mainBuffer, row, "Weather Alert!", 5);
        highlightMainMenuRow(row);
        row += 2;
        computer.sendMessage(Computer.mainBuffer, 0, row, "Attention", 4);
        if (weatherValue < 50) {
            row++;
            computer.sendMessage(Computer.mainBuffer, 0, row, "solar radiation", 4);
        } else {
            row++;
            computer.sendMessage(Computer.mainBuffer, 0, row, "radioactive storm", 4);
        }
        row += 2;
        row = computer.sendMessage(Computer.mainBuffer, 0, row, "Follow safety instructions:", 4);
        row++;
        row = computer.sendMessage(Computer.mainBuffer, 0, row, "*Transfer power to shield", 4);
        row = computer.sendMessage(Computer.mainBuffer, 0, row, "*Deploy anchor", 4);
        row = computer.sendMessage(Computer.mainBuffer, 0, row, "*Wait until safe", 4);
        computer.drawLabel(Computer.mainBuffer, logStartRow - 1, "log", 4);
        computer.bufferUpdateComplete(Computer.mainBuffer);
    }
    /// <summary>
    /// Draws the status screen from current state. The first row shows the most urgent status:
    /// thrust while anchored, wind drift, no course, or time to target. Below come shield, weather,
    /// winds, thrust, weight slowdown, altitude, heat warning and crystal integrity, and rows
    /// needing attention are highlighted.
    /// </summary>
    private void drawZeppelinScreen() {
        computer.clearBufferUntilStartLog(Computer.mainBuffer);
        int menuCol = Computer.customColorGreen;
        int currRow = 0;
        computer.drawLabel(Computer.mainBuffer, 0, "Zeppelin Status", 4);
        currRow++;
        if (anchored && enginePower > 0) {
            menuCol = Computer.customColorYellow;
            computer.sendMessage(Computer.mainBuffer, 0, currRow, "warn: thrust ON while anchored", menuCol);
            highlightMainMenuRow(currRow);
        } else if (windDrifting) {
            // When the wind-drifting flag is set while the ship is still moving or stationary,
            // these two cases leave the first row either warned or "stationary".
            if (windDrifting && !stationary) {
                menuCol = Computer.customColorYellow;
                computer.sendMessage(Computer.mainBuffer, 0, currRow, "warn: wind drifting", menuCol);
                highlightMainMenuRow(currRow);
            } else if (stationary) {
                computer.sendMessage(Computer.mainBuffer, 0, currRow, "stationary", menuCol);
            }
        } else if (!skyMap.isNextIslandSet()) {
            computer.sendMessage(Computer.mainBuffer, 0, currRow, "map coordinates not set", menuCol);
        } else {
            string travelTimeStr = "stationary";
            float distToTarget = (playerPosOnRail - skyMap.getNextIslandPos()).magnitude;
            if (!anchored && enginePower > 0) {
                if (lastMoveDelta.magnitude > 0) {
                    // Speed is the last rail move divided by the tick length. A move of 0.0005 per
                    // 0.02 s tick with 0.5 to go gives 0.025 per second and 20 s, shown as
                    // "00m:20s"; TimeSpan.Minutes drops whole hours.
                    float speed = lastMoveDelta.magnitude / Time.deltaTime;
                    System.TimeSpan timeToTarget = System.TimeSpan.FromSeconds(distToTarget / speed);
                    travelTimeStr = string.Format("{0:D2}m:{1:D2}s", timeToTarget.Minutes, timeToTarget.Seconds);
                }
            } else if (distToTarget < 0.08f) {
                // Within 0.08 of the island, the same arrival distance as
                // isCloseEnoughToTargetIsland, a stopped ship shows a time of 0.
                travelTimeStr = "0";
            }
            if (travelTimeStr == "stationary") {
                computer.sendMessage(Computer.mainBuffer, 0, currRow, "stationary", menuCol);
            } else {
                computer.sendMessage(Computer.mainBuffer, 0, currRow, computer.translateString(Computer.mainBuffer, "time to target:") + " " + travelTimeStr, menuCol);
            }
            if (distToTarget < 0.08) {
                highlightMainMenuRow(currRow);
            }
        }
        int shieldPercentage = (int)(solarShieldPower * 100);
        // Text-mesh screens get single spacing between groups instead of double.
        int spaceSizing = 2;
        if (computer.isTextMeshActive()) {
            spaceSizing = 1;
        }
        currRow += spaceSizing;
        computer.drawLabel(Computer.mainBuffer, currRow, computer.translateString(Computer.mainBuffer, "radiation shield:") + " " + shieldPercentage + "%", Computer.customColorGreen);
        if (shieldOperating && solarShieldPower > 0) {
            highlightMainMenuRow(currRow);
        }
        menuCol = Computer.customColorGreen;
        string weatherstr = computer.translateString(Computer.mainBuffer, "cloudy, no radiation");
        if (badWeatherSolarRadiation) {
            weatherstr = computer.translateString(Computer.mainBuffer, "high radiation");
            menuCol = Computer.customColorYellow;
        } else if (badWeatherRadiationStorm) {
            weatherstr = computer.translateString(Computer.mainBuffer, "radiation storm");
            menuCol = Computer.customColorYellow;
        }
        currRow++;
        computer.sendMessage(Computer.mainBuffer, 0, currRow, computer.translateString(Computer.mainBuffer, "weather:") + " " + weatherstr, menuCol);
        if (menuCol == Computer.customColorYellow && !hasEnoughSolarShield()) {
            highlightMainMenuRow(currRow);
        }
        string windStr = computer.translateString(Computer.mainBuffer, windSpeedToString());
        string dirStr = windDirToString();
        currRow++;
        computer.sendMessage(Computer.mainBuffer, 0, currRow, computer.translateString(Computer.mainBuffer, "winds:") + " " + windStr + ", " + dirStr, Computer.customColorGreen);
        if (windSpeed > 50 || windDrifting) {
            highlightMainMenuRow(currRow);
        }
        int thrustPercentage = (int)(enginePower * 100);
        currRow += spaceSizing;
        computer.drawLabel(Computer.mainBuffer, currRow, computer.translateString(Computer.mainBuffer, "thrust:") + " " + thrustPercentage + "%", Computer.customColorGreen);
        if (menuHighlightThrust) {
            highlightMainMenuRow(currRow);
        }
        int weightSlowPer = (int)(getWeightSlowdown() * 100);
        currRow++;
        computer.sendMessage(Computer.mainBuffer, 0, currRow, computer.translateString(Computer.mainBuffer, "storage weight slowdown:") + " " + weightSlowPer + "%", Computer.customColorGreen);
        if (weightSlowPer > 50) {
            highlightMainMenuRow(currRow);
        }
        currRow += spaceSizing;
        computer.drawLabel(Computer.mainBuffer, currRow, computer.translateString(Computer.mainBuffer, "altitude:") + " " + (int)altitude + "ft", Computer.customColorGreen);
        if (menuHighlightAltitude) {
            highlightMainMenuRow(currRow);
        }
        float stress = getCrystalStress();
        menuCol = Computer.customColorGreen;
        if (stress > 0.8f) {
            menuCol = Computer.customColorYellow;
        }
        currRow++;
        if (targetAltitude < 50f && !landing) {
            menuCol = Computer.customColorYellow;
            computer.sendMessage(Computer.mainBuffer, 0, currRow, "high heat from magmatic sea", menuCol);
            highlightMainMenuRow(currRow);
        }
        currRow++;
        computer.drawLabel(Computer.mainBuffer, currRow, computer.translateString(Computer.mainBuffer, "crystal integrity:") + " " + (int)crystalIntegrity + "%", Computer.customColorGreen);
        // The low-energy lines appear only with integrity below 50 while flying under thrust; they
        // take their colour from the stress check above.
        if (crystalIntegrity < 50f && !anchored && enginePower > 0f) {
            currRow++;
            computer.sendMessage(Computer.mainBuffer, 0, currRow, "crystal energy low", menuCol);
            computer.sendMessage(Computer.mainBuffer, 0, currRow + 1, "engine slowed down", menuCol);
            highlightMainMenuRow(currRow);
            highlightMainMenuRow(currRow + 1);
        }
        computer.drawLabel(Computer.mainBuffer, logStartRow - 1, "log", 4);
        computer.bufferUpdateComplete(Computer.mainBuffer);
    }
    /// <summary>
    /// Redraws the main buffer. The blinker flips on every call, even while connected, when nothing
    /// is drawn. Alert screens take priority in the order altitude, weather, migration, lighthouse,
    /// before the normal status screen.
    /// </summary>
    public void updateMainMenu() {
        mainMenuBlinker = !mainMenuBlinker;
        if (GameManager.gameData.zeppelinData.connectedToEncounter) {
            return;
        }
        if (altitudeAlertScreen) {
            drawAltitudeAlertScreen();
            return;
        }
        if (weatherAlertScreen)
        {
            drawWeatherAlertScreen();
            return;
        }
        if (migrationTransferScreen) {
            drawMigrationTransferScreen();
            return;
        }
        if (lighthouseAlertScreeen) {
            drawLighthouseAlertScreen();
            return;
        }
        drawZeppelinScreen();
    }
    /// <summary>
    /// Sets the anchor state and records the anchor point. While anchored without a course, every
    /// call is refused, so the anchor cannot be raised before an island is chosen. Deploying locks
    /// the engine lever and unlocks the migration lever; raising the anchor does the reverse.
    /// </summary>
    public void deployAnchor(bool state) {
        if (anchored && !skyMap.isNextIslandSet()) {
            computer.sendLogInternal("anchor locked, map coordinates not set");
            return;
        }
        anchored = state;
        anchorPos = new Vector3(playerPos.x, playerPos.y, playerPos.z);
        radarDraw.setMotionStatus(ZeppelinRadarCameraDraw.motionStatusAnchored);
        outSignal.emit("anchorDeployLedChanged");
        windDrifting = false;
        outSignal.emit("windActiveLedChanged");
        if (state) {
            engineLeverObj.GetComponent<TapComp>().setLocked(true);
            migrationLeverObj.GetComponent<BigSwitchComp>().setLocked(false);
            computer.sendLogInternal("anchor deployed");
        } else {
            engineLeverObj.GetComponent<TapComp>().setLocked(false);
            migrationLeverObj.GetComponent<BigSwitchComp>().setLocked(true);
            computer.sendLogInternal("anchor retrieved");
            // Restarting the counter with a 500..799 threshold keeps the current wind for a while
            // after the anchor comes up.
            if (windSpeed > 0) {
                windChangeTick = 0;
                windTickCheck = Random.Range(500, 800);
            }
        }
    }
    public bool isAnchorDeployed() {
        return anchored;
    }
    public void debugObtainMap() {
        obtainMap();
    }
    private void findNextIslandDone() {
        computer.sendLogInternal("new coordinates added");
    }
    /// <summary>
    /// An empty list without the map resource keeps island names hidden until obtainMap.
    /// </summary>
    public List<string> getIslandsName() {
        if (ship.findResourceByName("map") == null) {
            return new List<string>();
        } else {
            return skyMap.getIslandsName();
        }
    }
    /// <summary>
    /// Adds the map resource once; the reveal animation starts 100 ticks later, and the notice is
    /// queued in pendingMessages rather than logged.
    /// </summary>
    public void obtainMap() {
        if (ship.findResourceByName("map") == null) {
            GameManager.gameData.playerData.resources.Add(ResourcesCatalogue.newMapResource());
            GameManager.getInstance().addTimedCallback(100, revealMapAnim);
            addPendingMessage("added map coordinates");
        }
    }
    /// <summary>
    /// Queues a radar task for the remaining undiscovered count and calls itself when the task
    /// finishes, repeating while the discovered count stays below the total.
    /// </summary>
    private void revealMapAnim() {
        int totalIslands = skyMap.getIslandsCoord().Count;
        int discoveredIslands = skyMap.getNumDiscoveredIslands();
        int remainingIslands = totalIslands - discoveredIslands;
        if (remainingIslands > 0) {
            ZeppRadarNewIslandTask task = new ZeppRadarNewIslandTask();
            task.nextIslandId = remainingIslands;
            task.radarDraw = radarDraw;
            task.zeppShip = this;
            task.callback = revealMapAnim;
            GameManager.getInstance().addTask(task);
        }
    }
    public bool courseToIslandIsSet() {
        if (skyMap.isNextIslandSet()) {
            return true;
        } else {
            return false;
        }
    }
    /// <summary>
    /// Salt counts at 10 units per percent: a charge of 40 plus 600 salt gives 40 + 60 = 100 and
    /// returns true. This matches updateTransferSalt, where each salt unit adds 0.1.
    /// </summary>
    public bool isGameReadyForFinalStage() {
        float charge = GameManager.gameData.hyperdriveCharge;
        float saltCharge = 0f;
        if (GameManager.gameData.playerData.salt > 0) {
            saltCharge = GameManager.gameData.playerData.salt / 1000f * 100f;
        }
        if (charge + saltCharge >= 100f) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Selecting a course is refused once the final stage is reachable. Otherwise the course
    /// restarts from the current position: arrival is pre-set when already within 0.08 of the
    /// island, the step size and bad-weather window are recomputed, and the anchor switch is
    /// unlocked with a blinking LED.
    /// </summary>
    public void setCourseToIsland(string islandName) {
        if (isGameReadyForFinalStage()) {
            return;
        }
        coursePercentage = 0f;
        GameManager.gameData.zeppelinData.travelStartPos = playerPos;
        int islandId = skyMap.findIslandIdFromName(islandName);
        GameManager.gameData.zeppelinData.islandCourseSet = islandName;
        skyMap.setNextIslandId(islandId);
        if (isCloseEnoughToTargetIsland()) {
            reachedDestination = true;
        } else {
            reachedDestination = false;
        }
        computeTravel();
        anchorDeploySwitch.setLocked(false);
        anchorLed.blinkMoreThan = true;
        anchorLed.signalPlugInvoked();
        computer.sendLogInternal("island course set");
        computer.sendLogInternal("anchor can be retrieved");
        computeBadWeatherPoints();
    }
    /// <summary>
    /// Picks a start fraction in 0.1..0.5 and an end between it and half a course later, for
    /// example 0.3 and 0.6; the end can exceed 1.
    /// </summary>
    private void computeBadWeatherPoints() {
        badWeatherPoints.Clear();
        float p1 = Random.Range(0.1f, 0.5f);
        float p2 = Random.Range(p1, p1 + 0.5f);
        badWeatherPoints.Add(p1);
        badWeatherPoints.Add(p2);
    }
    public int getNumDiscoveredIslands() {
        return skyMap.getNumDiscoveredIslands();
    }
    /// <summary>
    /// A zero vector is passed as the cleared highlight position.
    /// </summary>
    public void clearHighlightedIsland() {
        radarDraw.highlightIsland(new Vector3());
    }
    public void highlightIsland(int discoveredIslandId) {
        Vector3 v = skyMap.getIslandPos(discoveredIslandId);
        radarDraw.highlightIsland(v);
    }
    /// <summary>
    /// Connection header with signal id, nauticlass and name in rows 1..3 and a label at row 4,
    /// which is why encounterConnectionStarted starts the log at row 5.
    /// </summary>
    private void updateEncounterMainMenu() {
        computer.clearBufferUntilStartLog(Computer.mainBuffer);
        int menuCol = Computer.customColorGreen;
        int currRow = 0;
        computer.drawLabel(Computer.mainBuffer, 0, "connected", 4);
        currRow++;
        computer.sendMessage(Computer.mainBuffer, 0, currRow, computer.translateString(Computer.mainBuffer, "Signal ID:") + " " + encounter.signalId, menuCol);
        currRow++;
        computer.sendMessage(Computer.mainBuffer, 0, currRow, computer.translateString(Computer.mainBuffer, "Nauticlass:") + " " + computer.translateString(Computer.mainBuffer, encounter.getNauticlass()), menuCol);
        currRow++;
        computer.sendMessage(Computer.mainBuffer, 0, currRow, computer.translateString(Computer.mainBuffer, "Name:") + " " + encounter.getName(), Computer.customColorGreen);
        computer.drawLabel(Computer.mainBuffer, 4, "", 4);
        computer.bufferUpdateComplete(Computer.mainBuffer);
    }
    /// <summary>
    /// Resumes the menu saved in gameData when there is one, so a restored connection continues
    /// where it left off; otherwise the encounter's start menu opens.
    /// </summary>
    private void startChatWithEncounter() {
        if (GameManager.gameData.zeppelinData.encounterCurrentMenu == "") {
            encounter.jumpToStartMenu();
        } else {
            encounter.jumpToMenu(GameManager.gameData.zeppelinData.encounterCurrentMenu, false);
        }
        sysMenu.displayEncounterMenu();
    }
    private void encounterConnectionStarted() {
        computer.clearBuffer(Computer.mainBuffer);
        computer.setStartLogRow(5);
        updateEncounterMainMenu();
        GameManager.getInstance().addTimedCallback(100, startChatWithEncounter);
    }
    private void encounterConnectionEnded() {
        computer.clearBuffer(Computer.mainBuffer);
        computer.setStartLogRow(logStartRow);
        updateMainMenu();
        sysMenu.displayZeppelinMenu();
        // Messages queued during the connection are written to the log once it ends, then the list
        // is cleared.
        for (int i = 0; i < pendingMessages.Count; i++) {
            computer.sendLogInternal(pendingMessages[i]);
        }
        pendingMessages.Clear();
    }
    public void addPendingMessage(string message) {
        pendingMessages.Add(message);
    }
    /// <summary>
    /// Saves the current encounter as a known signal unless one with the same code exists;
    /// enterZeppelinCockpit later finds it by class name to restore a spawned encounter.
    /// </summary>
    private void storeCurrentEncouter() {
        List<ZeppelinSignal> signals = ship.getSignals();
        for (int i = 0; i < signals.Count; i++) {
            if (signals[i].codeStr == encounter.signalId) {
                return;
            }
        }
        GameManager gameManager = GameManager.getInstance();
        ZeppelinSignal signal = new ZeppelinSignal();
        signal.label = encounter.getName();
        signal.codeStr = encounter.signalId;
        signal.encounterClassName = encounter.GetType().Name;
        signal.description = gameManager.storyScript.readText("signalIds", encounter.descriptionId);
        ship.addZeppelinSignal(signal);
    }
    /// <summary>
    /// Safe to call twice: the null check makes the second call do nothing.
    /// </summary>
    private void destroyEncounter() {
        if (encounter != null) {
            encounter.disable();
            encounter = null;
            radarDraw.setEncounter(null);
            encounterShipObj.SetActive(false);
        }
    }
    /// <summary>
    /// Ends a connection: clears the persisted encounter state, animates both screens back,
    /// restores the status screen and queued messages through encounterConnectionEnded, and removes
    /// the encounter 200 ticks later. The anchor and migration locks from the broadcast are
    /// released.
    /// </summary>
    public void disconnectEncounter() {
        if (GameManager.gameData.zeppelinData.connectedToEncounter) {
            GameManager.gameData.zeppelinData.connectedToEncounter = false;
            GameManager.gameData.zeppelinData.spawnedEncounter = "";
            GameManager.gameData.zeppelinData.encounterCurrentMenu = "";
            showPetsciiInRadarMonitor(false);
            ChangeScreenAnimTask task = new ChangeScreenAnimTask();
            task.computer = computer;
            task.bufferId = Computer.zeppMenuBuffer;
            GameManager.getInstance().addTask(task);

            task = new ChangeScreenAnimTask();
            task.computer = computer;
            task.bufferId = Computer.mainBuffer;
            task.callback = encounterConnectionEnded;
            GameManager.getInstance().addTask(task);

            migrationLeverObj.GetComponent<BigSwitchComp>().setLocked(false);
            GameManager.getInstance().addTimedCallback(200, destroyEncounter);
            anchorDeploySwitch.setLocked(false);
            outSignal.emit("shouldDeployAnchorLedChanged");
        }
    }
    /// <summary>
    /// Shows the encounter portrait on the radar monitor and animates both screens; the main-buffer
    /// animation ends in encounterConnectionStarted.
    /// </summary>
    private void encounterConnected() {
        showPetsciiInRadarMonitor(true, encounter.getPetsciiFlat());
        ChangeScreenAnimTask task = new ChangeScreenAnimTask();
        task.computer = computer;
        task.bufferId = Computer.zeppMenuBuffer;
        GameManager.getInstance().addTask(task);

        task = new ChangeScreenAnimTask();
        task.computer = computer;
        task.bufferId = Computer.mainBuffer;
        task.callback = encounterConnectionStarted;
        GameManager.getInstance().addTask(task);
        ship.stopSound("jammerSound");
    }
    /// <summary>
    /// Sets the connected flag at once, which freezes wind, rail and position updates and
    /// suppresses menu redraws, and shows the connection screen 200 ticks later.
    /// </summary>
    public void connectToEncounter() {
        if (!GameManager.gameData.zeppelinData.connectedToEncounter) {
            GameManager.gameData.zeppelinData.connectedToEncounter = true;
            sysMenu.displayImportantMessage("connecting");
            GameManager.getInstance().addTimedCallback(200, encounterConnected);
            ship.playSound("jammerSound", 0.7f, true, 0.5f);
        }
    }
    /// <summary>
    /// Swaps the textures of the monitor's second material between the petscii buffer, filled with
    /// the given resource, and the radar camera image.
    /// </summary>
    public void showPetsciiInRadarMonitor(bool state, string petsciiResource = "") {
        Material mat = radarMonitor.GetComponent<Renderer>().materials[1];
        if (state) {
            computer.enableBuffer(Computer.zeppRadarPetsciiBuffer, true);
            mat.SetTexture("_MainTex", radarPetsciiRenderTexture);
            mat.SetTexture("_EmissionMap", radarPetsciiRenderTexture);
            computer.showPetscii(petsciiResource, Computer.zeppRadarPetsciiBuffer);
        } else {
            mat.SetTexture("_MainTex", radarCamera.targetTexture);
            mat.SetTexture("_EmissionMap", radarCamera.targetTexture);
        }
    }
    /// <summary>
    /// The record notice goes to pendingMessages, so it is logged when the current connection ends.
    /// </summary>
    public void addRecord(int id, string downloadedFrom) {
        Record rec = ship.makeRecord(id);
        rec.downloadedFrom = downloadedFrom;
        ship.addRecord(rec);
        addPendingMessage(computer.translateString(Computer.mainBuffer, "added new record:") + " " + rec.header);
    }
    public void debugZeppGetMapSelected() {
        obtainMap();
    }
    public void debugLandOnTargetIsland() {
        playerPosOnRail = skyMap.getNextIslandPos();
        landOnTargetIsland();
    }
    /// <summary>
    /// Starts the descent: landing is set first so updatePowerBalance stops changing powers, then
    /// the shield is forced to 1 and the target altitude to 0, and every lever and the anchor
    /// switch are locked.
    /// </summary>
    public void landOnTargetIsland() {
        sysMenu.setShowingAlertScreen(false, "", true);
        landing = true;
        targetAltitude = 0;
        solarShieldPower = 1f;
        sysMenu.displayZeppelinTransitionMenu();
        dismissAlertScreen();
        migrationLeverObj.GetComponent<BigSwitchComp>().setLocked(true);
        engineLeverObj.GetComponent<TapComp>().setLocked(true);
        shieldLeverObj.GetComponent<TapComp>().setLocked(true);
        altitudeLeverObj.GetComponent<TapComp>().setLocked(true);
        anchorDeploySwitch.setLocked(true);
    }
    public string getClosestIslandName() {
        int id = skyMap.getClosestIslandId();
        return skyMap.getIslandName(id);
    }
    public string getTargetIslandName() {
        return skyMap.getIslandName(skyMap.getNextIslandId());
    }
    /// <summary>
    /// No island is reported as not close; otherwise the rail position must be within 0.08 of it.
    /// </summary>
    public bool isCloseEnoughToTargetIsland() {
        if (skyMap.getNextIslandId() == -1) return false;
        if ((playerPosOnRail - skyMap.getNextIslandPos()).magnitude < 0.08f) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// True only for an arrived ship whose anchor is still up; every other case returns false.
    /// </summary>
    public bool shouldDeployAnchor() {
        if (!anchored && reachedDestination) {
            return true;
        } else if (encounter != null || waitingBroadcastResponce) {
            return false;
        }
        return false;
    }
    /// <summary>
    /// Before full charge it shows processed and available salt; at 100 it shows completion while a
    /// transfer is active, otherwise the unlock message.
    /// </summary>
    private void drawMigrationTransferScreen() {
        computer.clearBufferUntilStartLog(Computer.mainBuffer);
        int row = 0;
        computer.drawLabel(Computer.mainBuffer, row, "Hypercharge crystal", 5);
        row += 2;
        int percent = Mathf.RoundToInt(GameManager.gameData.hyperdriveCharge);
        computer.sendMessage(Computer.mainBuffer, 0, row, computer.translateString(Computer.mainBuffer, "current hypercharge:") + " " + percent + "%", Computer.customColorGreen);
        if (GameManager.gameData.hyperdriveCharge < 100f) {
            row++;
            computer.sendMessage(Computer.mainBuffer, 0, row, computer.translateString(Computer.mainBuffer, "salt processed:") + " " + precessedSalt + " Lbs", Computer.customColorGreen);
            row++;
            computer.sendMessage(Computer.mainBuffer, 0, row, computer.translateString(Computer.mainBuffer, "salt available:") + " " + ship.getSalt() + " Lbs", Computer.customColorGreen);
            row++;
        } else {
            if (transferSalt) {
                row++;
                computer.sendMessage(Computer.mainBuffer, 0, row, "crystal hypercharge complete", Computer.customColorGreen);
            } else {
                row++;
                computer.sendMessage(Computer.mainBuffer, 0, row, "migration protocol unlocked", Computer.customColorGreen);

            }
        }
        computer.bufferUpdateComplete(Computer.mainBuffer);
    }
    /// <summary>
    /// Runs when the camera has lowered again: unlocks the lever, logs the session's processed salt
    /// and the charge, then resets the counter.
    /// </summary>
    private void migrationSwitch1BackDone() {
        migrationLeverObj.GetComponent<BigSwitchComp>().setLocked(false);
        computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "salt processed:") + " " + precessedSalt + " Lbs");
        computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "crystal hypercharge:") + " " + (int)GameManager.gameData.hyperdriveCharge + "%");
        precessedSalt = 0;
    }
    /// <summary>
    /// Runs when the camera has risen: shows the transfer screen and unlocks the lever; a full
    /// charge runs the completion steps again.
    /// </summary>
    private void migrationSwitch1Done() {
        migrationTransferScreen = true;
        altitudeAlertScreen = false;
        weatherAlertScreen = false;
        ChangeZeppelinScreenAnimTask task = new ChangeZeppelinScreenAnimTask();
        task.computer = computer;
        task.bufferId = Computer.mainBuffer;
        task.callback = drawMigrationTransferScreen;
        GameManager.getInstance().addTask(task);
        computer.clearBuffer(Computer.mainBuffer);
        computer.setStartLogRow(logStartRow);
        migrationLeverObj.GetComponent<BigSwitchComp>().setLocked(false);
        if (GameManager.gameData.hyperdriveCharge == 100f) {
            hyperdriveChargeComplete();
        }
    }
    /// <summary>
    /// Raises or lowers the camera for the salt transfer screen. A locked lever only logs a reason
    /// when not anchored or an encounter exists, and a state matching the current screen is
    /// ignored. The lever stays locked until the animation's done callback runs, and lowering plays
    /// the same clip backwards from its end.
    /// </summary>
    public void migrationLeverPulled(bool state) {
        if (migrationLeverObj.GetComponent<BigSwitchComp>().isLocked()) {
            if (!anchored || encounter != null) {
                computer.sendLogInternal("hypercharge locked during navigation or nethook connection");
            }
            return;
        }
        if (state == migrationTransferScreen) return;
        migrationLeverObj.GetComponent<BigSwitchComp>().setLocked(true);
        if (state) {
            precessedSalt = 0;
            Animation cameraAnim = zeppelinCameraParent.GetComponent<Animation>();
            cameraAnim.enabled = true;
            cameraAnim["zeppelinCamUpAnim1"].speed = 1;
            cameraAnim.Play("zeppelinCamUpAnim1");
            GameManager.getInstance().addPlayingAnim(cameraAnim);
            GameManager.getInstance().addAnimDoneCallback(cameraAnim, migrationSwitch1Done);
            resetMatrixButtons();
            sysMenu.displayZeppelinMenu();
            sysMenu.setZeppelinScreenBlank(true);
            ship.playSound("repairSound", 1f, false, 1f);
        } else {
            Animation cameraAnim = zeppelinCameraParent.GetComponent<Animation>();
            cameraAnim.enabled = true;
            cameraAnim["zeppelinCamUpAnim1"].speed = -1;
            cameraAnim["zeppelinCamUpAnim1"].time = cameraAnim["zeppelinCamUpAnim1"].length;
            cameraAnim.Play("zeppelinCamUpAnim1");
            GameManager.getInstance().addPlayingAnim(cameraAnim);
            GameManager.getInstance().addAnimDoneCallback(cameraAnim, migrationSwitch1BackDone);
            ship.playSound("repairSound", 1f, false, 0.8f);
            sysMenu.setZeppelinScreenBlank(false);
            dismissAlertScreen();
            updateMainMenu();
        }
    }
    /// <summary>
    /// Starts pumping only with the transfer screen open and the charge below 100;
    /// updateTransferSalt moves the salt each tick.
    /// </summary>
    public void startTransferToHypercharge() {
        if (GameManager.gameData.hyperdriveCharge == 100f) {
            return;
        }
        if (!migrationTransferScreen) {
            return;
        }
        transferSalt = true;
        updateMainMenu();
        ship.playSound("pumpSound", 1f, false, 0);
        transferSaltSound = ship.playSound("engineRoomSound", 1f, true, 0.8f);
    }
    public void transferToHyperchargeDone(bool state) {
        if (!transferSalt) return;
        transferSalt = false;
        if (transferSaltSound != null) {
            ship.playSound("pumpSound", 1f, false, 0.5f);
            transferSaltSound.Stop();
            transferSaltSound = null;
        }
        updateMainMenu();
    }
    /// <summary>
    /// Moves one salt unit per tick into the charge at 0.1% each, but not while the charger lever
    /// is turned past 70 degrees. From 0, about 950 ticks reach 95, where the charge snaps to 100
    /// and the completion steps run.
    /// </summary>
    private void updateTransferSalt() {
        if (hyperdriveChargerLever.GetComponent<BigSwitchComp>().getRot() > 70f) return;
        if (GameManager.gameData.hyperdriveCharge == 100f) {
            return;
        }
        if (ship.getSalt() > 0) {
            ship.shake(0.5f, "cockpitTrembleSound");
            GameManager.gameData.hyperdriveCharge += 0.1f;
            ship.spendSalt(1);
            precessedSalt++;
            if (GameManager.gameData.hyperdriveCharge >= 95f) {
                GameManager.gameData.hyperdriveCharge = 100f;
                hyperdriveChargeComplete();
            }
            updateHyperchargeBar();
        }
    }
    /// <summary>
    /// Locks the migration lever, enables and unlocks the final room panel, and starts a glow on
    /// the charge bar's third material.
    /// </summary>
    private void hyperdriveChargeComplete() {
        migrationLeverObj.GetComponent<BigSwitchComp>().setLocked(true);
        FinalRoom fr = FinalRoom.getInstance();
        fr.enabled = true;
        fr.unlockFinalPanel();
        GlowTask glowT = new GlowTask();
        glowT.material = hyperdriveBar.GetComponent<Renderer>().materials[2];
        GameManager.getInstance().addTask(glowT);
        ship.playSound("crystalSound", 1f, false, 1.2f);
    }
    /// <summary>
    /// Maps the charge onto the bar texture offset: 0 gives −1.37, 100 gives −1 and 50 gives
    /// −1.185.
    /// </summary>
    private void updateHyperchargeBar() {
        float percent = GameManager.gameData.hyperdriveCharge;
        Vector2 offset = new Vector2();
        offset.x = GameUtils.remap(percent, 0f, 100f, -1.37f, -1f);
        hyperdriveBar.GetComponent<Renderer>().materials[1].SetTextureOffset("_MainTex", offset);
    }
    public Ship getShip() {
        return ship;
    }
}
