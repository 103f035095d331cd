using UnityEngine;
using System.Collections.Generic;

//============================
// Lives on "game": loads settings and save, runs the task queue each tick, polls the key
// bindings, and drives the flow (start menu, run start, pause, take-off, landing, game over).
public class GameManager : MonoBehaviour
{
	public static GameData gameData;
	public static GameSettings gameSettings;
	public static string version = "1.0";
	// Saves or settings written with another value are discarded on load.
	const int saveVersion = 1;
	static GameManager instance;

	public StoryScript storyScript;
	public Texture2D cursorPointTexture;
	public Texture2D cursorGrabTexture;
	public Texture2D cursorGrabbingTexture;
	public Texture2D cursorMonitorTexture;

	List<BaseTask> tasks = new List<BaseTask>();
	List<BaseComp> components = new List<BaseComp>();
	List<Animation> playingAnims = new List<Animation>();
	List<Behaviour> frozen = new List<Behaviour>();
	// Action label -> key name for Input.GetKey; entries 0-4 are the exploration controls.
	Dictionary<string, string> bindedKeys = new Dictionary<string, string>();
	Signal bootSignal = new Signal();

	bool initialized;
	bool gameReady;
	bool menuMode = true;
	bool paused;
	bool pauseLocked;
	bool runInProgress;
	bool islandBuilt;
	bool mouseClickEnabled;
	bool videoKeysEnabled;
	string gameOverReport = "";

	GameSimulator gameSim;
	Computer computer;
	SystemMenu sysMenu;
	LandShip landShip;
	ZeppelinShip zeppelinShip;
	Engine engine;
	RadarComp radar;
	Camera landCamera;
	Camera zeppelinCamera;

	//============================
	// Valid in any Awake: finds itself on "game" when its own Awake has not run yet.
	public static GameManager getInstance()
	{
		if (instance == null)
		{
			instance = GameObject.Find("game").GetComponent<GameManager>();
			instance.init();
		}
		return instance;
	}

	void Awake()
	{
		instance = this;
		init();
	}

	void init()
	{
		if (initialized)
			return;
		initialized = true;

		gameSettings = GameDataSerializer.loadSettings();
		if (!gameSettings.initialized || gameSettings.compatibleVersion != saveVersion)
		{
			gameSettings = new GameSettings();
			gameSettings.initialized = true;
			gameSettings.compatibleVersion = saveVersion;
			gameSettings.quality = QualitySettings.GetQualityLevel();
		}
		gameData = GameDataSerializer.load();
		if (gameData.compatibleVersion != saveVersion)
			gameData = newGameData();
		Tracker.init();

		bindedKeys.Add("move forward", "w");
		bindedKeys.Add("rotate left", "a");
		bindedKeys.Add("rotate right", "d");
		bindedKeys.Add("radar map", "tab");
		bindedKeys.Add("periscope", "space");
		bindedKeys.Add("next stats", "e");
		bindedKeys.Add("previous stats", "q");
		bindedKeys.Add("pause menu", "escape");

		if (cursorPointTexture == null)
		{
			cursorPointTexture = Resources.Load<Texture2D>("cursorPointTexture");
			cursorGrabTexture = Resources.Load<Texture2D>("cursorGrabTexture");
			cursorGrabbingTexture = Resources.Load<Texture2D>("cursorGrabbingTexture");
			cursorMonitorTexture = Resources.Load<Texture2D>("cursorMonitorTexture");
		}
	}

	void Start()
	{
		computer = Computer.getInstance();
		sysMenu = SystemMenu.getInstance();
		landShip = LandShip.getInstance();
		zeppelinShip = ZeppelinShip.getInstance();
		engine = Engine.getInstance();
		radar = RadarComp.getInstance();
		landCamera = GameObject.Find("landCamera").GetComponent<Camera>();
		zeppelinCamera = GameObject.Find("zeppelinCamera").GetComponent<Camera>();
		zeppelinShip.enabled = false;
		setZeppelinView(false);
		bootSignal.connect("game.Computer.isBooted", computerBooted);

		GameLoadTask task = new GameLoadTask();
		task.game = this;
		task.computer = computer;
		task.executeInMenuMode = true;
		task.callback = showStartMenu;
		addTask(task);
	}

	static GameData newGameData()
	{
		GameData data = new GameData();
		data.compatibleVersion = saveVersion;
		return data;
	}

	//============================ task runner
	void FixedUpdate()
	{
		pollKeys();

		bool hold = isMenuMode();
		List<BaseTask> current = new List<BaseTask>(tasks);
		foreach (BaseTask task in current)
		{
			// Skips tasks dropped this tick (a callback may have cleared the queue).
			if (!tasks.Contains(task))
				continue;
			// Set from outside: cancelled, dropped without its callback.
			if (task.isDone)
			{
				tasks.Remove(task);
				continue;
			}
			if (hold && !task.executeInMenuMode)
				continue;

			task.doRun();
			task.enlapsedFrames++;
			if (task.isDone)
			{
				tasks.Remove(task);
				if (task.callback != null)
					task.callback();
			}
		}
	}

	public void addTask(BaseTask task)
	{
		tasks.Add(task);
	}

	public TimedCallbackTask addTimedCallback(int numFrames, BaseTask.TaskCallback cb)
	{
		TimedCallbackTask task = new TimedCallbackTask();
		task.numFrames = numFrames;
		task.callback = cb;
		addTask(task);
		return task;
	}

	public RepeatedCallbackTask addRepeatedCallback(int numTimes, int numFrames, BaseTask.TaskCallback cb)
	{
		RepeatedCallbackTask task = new RepeatedCallbackTask();
		task.numTimes = numTimes;
		task.numFrames = numFrames;
		task.callback = cb;
		addTask(task);
		return task;
	}

	public AnimDoneCallbackTask addAnimDoneCallback(Animation anim, BaseTask.TaskCallback cb)
	{
		AnimDoneCallbackTask task = new AnimDoneCallbackTask();
		task.anim = anim;
		task.callback = cb;
		addTask(task);
		return task;
	}

	// Animations started by the game; the pause freezes the ones still playing.
	public void addPlayingAnim(Animation anim)
	{
		if (!playingAnims.Contains(anim))
			playingAnims.Add(anim);
	}

	public BaseTask findTaskByType<T>() where T : BaseTask
	{
		return tasks.Find(t => t is T && !t.isDone);
	}

	public void registerComponent(BaseComp comp)
	{
		components.Add(comp);
	}

	public bool isMenuMode()
	{
		return menuMode || paused;
	}

	public bool isMouseClickEnabled()
	{
		return mouseClickEnabled;
	}

	//============================ keys
	public Dictionary<string, string> getBindedKeys()
	{
		return bindedKeys;
	}

	public string getBindedKeyForAction(string action)
	{
		string key;
		return bindedKeys.TryGetValue(action, out key) ? key : "";
	}

	void pollKeys()
	{
		if (videoKeysEnabled && Input.GetKeyDown("h"))
			Cursor.visible = !Cursor.visible;
		if (!runInProgress)
			return;
		if (Input.GetKeyDown(bindedKeys["pause menu"]))
			showPauseMenu(!paused);
		if (isMenuMode() || gameData.zeppelinMode || !islandBuilt)
			return;

		string key = bindedKeys["move forward"];
		if (Input.GetKeyDown(key))
		{
			engine.moveAheadKeyPressed(true);
			engine.movePhysicalLevers(true, key);
		}
		else if (Input.GetKeyUp(key))
		{
			engine.moveAheadKeyPressed(false);
			engine.movePhysicalLevers(false, key);
		}
		pollRotateKey(bindedKeys["rotate left"], true);
		pollRotateKey(bindedKeys["rotate right"], false);

		if (Input.GetKeyDown(bindedKeys["radar map"]))
			radar.cycleMapZoom();
		if (Input.GetKeyDown(bindedKeys["periscope"]))
			radar.cycleMapObjDesc();
		if (Input.GetKeyDown(bindedKeys["next stats"]))
			landShip.nextStatsScreen();
		if (Input.GetKeyDown(bindedKeys["previous stats"]))
			landShip.prevStatsScreen();
		// "mouseWheel: zoom": the radar's map zoom (radar, zoomed map, world map).
		if (Input.GetAxis("Mouse ScrollWheel") != 0f)
			radar.cycleMapZoom();
	}

	void pollRotateKey(string key, bool left)
	{
		if (Input.GetKeyDown(key))
		{
			if (left)
				engine.rotateLeftKeyPressed();
			else
				engine.rotateRightKeyPressed();
			engine.movePhysicalLevers(true, key);
		}
		else if (Input.GetKeyUp(key))
		{
			engine.rotateKeyReleased();
			engine.movePhysicalLevers(false, key);
		}
	}

	//============================ loading and start menu
	public bool isGameReadyToStart()
	{
		return gameReady;
	}

	// Frame 0 applies the settings, frame 1 builds the story and the simulator.
	public void loadGame(int frame)
	{
		if (frame == 0)
		{
			AudioListener.volume = gameSettings.audioVolume;
			QualitySettings.SetQualityLevel(gameSettings.quality);
			Screen.fullScreen = gameSettings.fullScreen;
			if (gameSettings.screenWidth > 0)
				Screen.SetResolution(gameSettings.screenWidth, gameSettings.screenHeight, gameSettings.fullScreen);
			computer.setLangId(gameSettings.currentLangId);
		}
		else
		{
			if (storyScript == null)
				storyScript = new StoryScript();
			gameSim = GameSimulator.getInstance();
			gameReady = true;
		}
	}

	void showStartMenu()
	{
		runInProgress = false;
		menuMode = true;
		paused = false;
		mouseClickEnabled = true;
		computer.setStartLogRow(0);
		setMenuMonitors(true);
		sysMenu.displayStartMenu();
	}

	// The start and pause menus show on the main and menu monitors whatever their power.
	void setMenuMonitors(bool state)
	{
		GameObject.Find("monitorMainObj").GetComponent<MonitorComp>().setMenuMode(state);
		GameObject.Find("monitorSecondaryObj").GetComponent<MonitorComp>().setMenuMode(state);
	}

	void setZeppelinView(bool zeppelin)
	{
		landCamera.enabled = !zeppelin;
		zeppelinCamera.enabled = zeppelin;
	}

	//============================ run
	public void startGame()
	{
		if (!gameReady || runInProgress || gameData.wasGameEnded)
			return;
		runInProgress = true;
		menuMode = false;
		mouseClickEnabled = false;
		gameSettings.firstAccess = false;
		GameDataSerializer.saveSettings(gameSettings);

		resetCockpit();
		Tracker.startRun();
		if (gameData.zeppelinMode)
		{
			landShip.enteredCockpit();
			gameSim.landTurnsActive = false;
			enterZeppelin(true);
			runReady(true);
		}
		else
		{
			enterIsland(false);
		}
	}

	// Back to a powered-down cockpit: controls, ship systems, menu, camera.
	void resetCockpit()
	{
		GameObject.Find("computerSwitchObj").GetComponent<SwitchComp>().forceSwitch(false, true);
		foreach (BaseComp comp in components)
			comp.reset();
		Ship.getInstance().reset();
		ElectricalGroup.getInstance().reset();
		engine.reset();
		landShip.reset();
		FinalRoom.getInstance().reset();
		zeppelinShip.enabled = false;
		setZeppelinView(false);
		setCamRotZ(0f);
		sysMenu.reset();
		sysMenu.returnToMainMenu();
	}

	// The island of currentIslandId: rebuilt from the save, or generated when never visited.
	void enterIsland(bool landing)
	{
		islandBuilt = false;
		computer.clearTargets();
		gameSim.resetIsland();
		IslandData island = gameData.islandsData.Find(d => d.islandId == gameData.currentIslandId);
		if (island != null && island.procMapData != null)
		{
			gameSim.rebuildIslandFromData();
			// Wildlife and crawlers are not stored with the island.
			storyScript.populateIsland(gameData.currentIslandId);
			if (landing)
			{
				gameSim.placePawnInRandomStartPos();
			}
			else
			{
				engine.gamePawn.position = gameData.playerPos;
				engine.setPlayerRot(gameData.playerRot);
			}
			islandReady(landing);
		}
		else
		{
			storyScript.buildNewIsland();
			BaseTask genTask = findTaskByType<IslandGenTask>();
			BaseTask.TaskCallback build = genTask.callback;
			genTask.callback = () => { build(); islandReady(landing); };
		}
	}

	void islandReady(bool landing)
	{
		islandBuilt = true;
		landShip.enteredCockpit();
		if (landing)
		{
			landShip.cleanupZeppelin();
			landShip.landingSequenceDone();
			storyScript.landedOnIsland();
			gameData.numZeppelinSessions++;
		}
		runReady(!landing);
	}

	// Saves the run that has just started or landed, then shows the chapter card.
	void runReady(bool showChapter)
	{
		gameData.startingNewRun = false;
		mouseClickEnabled = true;
		saveGame();
		if (!showChapter || gameSettings.debugQuickStart)
			return;
		ShowChapterTask task = new ShowChapterTask();
		task.chapter = storyScript.getChapter();
		task.fadeFrames = 50;
		task.start = 0f;
		task.end = 1f;
		task.callback = hideChapter;
		addTask(task);
	}

	void hideChapter()
	{
		ShowChapterTask task = new ShowChapterTask();
		task.delayFrames = 200;
		task.fadeFrames = 50;
		task.start = 1f;
		task.end = 0f;
		addTask(task);
	}

	// On land, the live island and the pawn go into the save first.
	void saveGame()
	{
		if (!gameData.zeppelinMode)
			storeIsland();
		GameDataSerializer.save(gameData);
	}

	void storeIsland()
	{
		if (!islandBuilt)
			return;
		gameData.playerPos = engine.gamePawn.position;
		gameData.playerRot = engine.getPlayerRot();
		gameSim.storeIslandData();
	}

	void enterZeppelin(bool fromSave)
	{
		if (fromSave)
		{
			// A saved flight starts from a cold cockpit: off ground, computer booting.
			landShip.forceZeppelinMode();
			GameObject.Find("computerSwitchObj").GetComponent<SwitchComp>().forceSwitch(true, true);
		}
		setZeppelinView(true);
		sysMenu.setZeppelinMode(true);
		zeppelinShip.enterZeppelinCockpit();
	}

	// A saved flight boots the computer in the air; the boot puts the land menu up, so the
	// zeppelin menu comes back.
	void computerBooted()
	{
		if (runInProgress && gameData.zeppelinMode && computer.isBooted())
			sysMenu.displayZeppelinMenu();
	}

	// Land to zeppelin, at the end of the crystal take-off.
	public void startZeppelingSwitchAnim()
	{
		storeIsland();
		gameData.zeppelinMode = true;
		gameSim.landTurnsActive = false;
		enterZeppelin(false);
		GameDataSerializer.save(gameData);
	}

	// Zeppelin to land, when the landing reaches altitude 0.
	public void startLandSwitchAnim()
	{
		int islandId = gameSim.getSkyMap().getNextIslandId();
		if (islandId > -1)
			gameData.currentIslandId = islandId;
		gameData.zeppelinMode = false;
		gameData.zeppelinData.islandCourseSet = "";
		gameData.playerData.lastVisitedIslandId = gameData.currentIslandId;
		zeppelinShip.enabled = false;
		setZeppelinView(false);
		sysMenu.setZeppelinMode(false);
		sysMenu.displayMainMenu();
		sysMenu.returnToMainMenu();
		enterIsland(true);
	}

	//============================ pause and menu returns
	public bool isGamePaused()
	{
		return paused;
	}

	public void setPauseMenuLocked(bool locked)
	{
		pauseLocked = locked;
	}

	public void showPauseMenu(bool show)
	{
		if (show == paused || !runInProgress || (show && pauseLocked))
			return;
		if (show && !gameData.zeppelinMode && islandBuilt)
		{
			// Keys released while paused are never seen, so held motion stops here.
			engine.moveAheadKeyPressed(false);
			engine.rotateKeyReleased();
		}
		paused = show;
		freezeGame(show);
		setMenuMonitors(show);
		if (show)
			sysMenu.enabled = true;
		sysMenu.displayPauseMenu(show);
		if (!show)
			sysMenu.restoreEnabledState();
	}

	// "system frozen": the ship simulation and the playing animations stop while paused.
	void freezeGame(bool freeze)
	{
		if (!freeze)
		{
			foreach (Behaviour b in frozen)
				b.enabled = true;
			frozen.Clear();
			return;
		}
		List<Behaviour> parts = new List<Behaviour> { ElectricalGroup.getInstance(), engine, landShip, zeppelinShip };
		foreach (Animation anim in playingAnims)
		{
			if (anim.isPlaying)
				parts.Add(anim);
		}
		foreach (Behaviour b in parts)
		{
			if (b.enabled)
			{
				b.enabled = false;
				frozen.Add(b);
			}
		}
	}

	// Pause "save and return to menu".
	public void quitCurrentGame()
	{
		saveGame();
		backToStartMenu();
	}

	void backToStartMenu()
	{
		paused = false;
		pauseLocked = false;
		freezeGame(false);
		tasks.Clear();
		resetCockpit();
		islandBuilt = false;
		gameSim.landTurnsActive = false;
		showStartMenu();
	}

	public void quitApplication()
	{
		GameDataSerializer.saveSettings(gameSettings);
		Application.Quit();
	}

	public void clearGameData()
	{
		gameData = newGameData();
		GameDataSerializer.save(gameData);
	}

	//============================ endings
	// After the land eject: the worker is lost, the next run starts on island 0 with a new one.
	public void gameOver()
	{
		Tracker.deathType(gameData.lastDeath);
		Tracker.gameOver();
		storyScript.gameOver();
		gameData.numGameOvers++;
		if (gameData.wasEngineEverTurnedOn)
			gameData.numGameOversPastEngineTurnOn++;

		// The lost worker's data stays behind for the wreck of the next run.
		gameData.playerData.lastVisitedIslandId = gameData.currentIslandId;
		gameData.playerData.workerId = gameData.workerId;
		gameData.previousPlayerData = gameData.playerData;
		gameData.workerId++;
		gameOverReport = storyScript.getGameOverText();

		gameData.playerData = new PlayerData();
		gameData.shipData = new ShipData();
		gameData.zeppelinData = new ZeppelinData();
		gameData.zeppelinMode = false;
		gameData.islandsData.Clear();
		gameData.currentIslandId = 0;
		gameData.lastDeath = "";
		gameData.startingNewRun = true;
		gameData.showBulletin = 0;
		GameDataSerializer.save(gameData);

		backToStartMenu();
		mouseClickEnabled = false;
		// The white-out fades back over the menu, then the report replaces the start text.
		landCamera.GetComponent<UnityStandardAssets.ImageEffects.Bloom>().bloomThreshold = LandShip.bloomMaxThreshold;
		ReturnFromGameOverTask task = new ReturnFromGameOverTask();
		task.menuCamera = landCamera;
		task.bloomMinThreshold = LandShip.bloomMinThreshold;
		task.executeInMenuMode = true;
		task.callback = gameOverFadeDone;
		addTask(task);
		addTimedCallback(5, showGameOverReport).executeInMenuMode = true;
	}

	public void gameOverFromZeppelin()
	{
		gameOver();
	}

	void gameOverFadeDone()
	{
		mouseClickEnabled = true;
	}

	void showGameOverReport()
	{
		computer.clearBuffer(Computer.mainBuffer);
		computer.skipTranslation(Computer.mainBuffer);
		computer.sendLogInternal(gameOverReport);
	}

	// After the final radio message: the start entry is locked from now on.
	public void gameFinished()
	{
		gameData.wasGameEnded = true;
		GameDataSerializer.save(gameData);
		backToStartMenu();
	}

	//============================ settings, camera, achievements
	public void setCamRotZ(float rotZ)
	{
		Vector3 rot = landCamera.transform.localEulerAngles;
		rot.z = rotZ;
		landCamera.transform.localEulerAngles = rot;
	}

	// Idempotent: each filled note unlocks its achievement once.
	public void unlockFieldNoteAchievement(FieldNote note)
	{
		if (!note.filled || gameData.fieldNotesAchievement.Contains(note.header))
			return;
		gameData.fieldNotesAchievement.Add(note.header);
		SteamAchievementTask task = new SteamAchievementTask();
		task.achievementName = note.header;
		task.executeInMenuMode = true;
		addTask(task);
	}

	// 0 low, 1 high, 2 strong.
	public void setBrightness(int level)
	{
		gameSettings.brightLevel = level;
		GameDataSerializer.saveSettings(gameSettings);
	}

	public void setQuality(int qualityId)
	{
		QualitySettings.SetQualityLevel(qualityId);
		gameSettings.quality = qualityId;
		GameDataSerializer.saveSettings(gameSettings);
	}

	// Called after a resolution change; the new size is kept with the settings.
	public void compensateScreenRatio()
	{
		GameDataSerializer.saveSettings(gameSettings);
	}

	//============================ debug menu
	public void debug_quickStartZeppelinGame()
	{
		debug_quickSwitchToZeppelin();
	}

	public void debug_quickSwitchToZeppelin()
	{
		if (!runInProgress)
		{
			gameData.zeppelinMode = true;
			startGame();
		}
		else if (!gameData.zeppelinMode)
		{
			showPauseMenu(false);
			landShip.forceZeppelinMode();
			startZeppelingSwitchAnim();
		}
	}

	public void debug_quickSwitchToEnding()
	{
		debug_quickSwitchToZeppelin();
		if (runInProgress && gameData.zeppelinMode)
			FinalRoom.getInstance().debug_enterRoom();
	}

	// Video capture: "h" shows or hides the cursor.
	public void debug_videoKeysEnable()
	{
		videoKeysEnabled = true;
	}
}
