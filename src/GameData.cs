/*
 * Plain containers for everything kept between sessions: GameData holds a run's progress plus
 * ship, player, zeppelin and per-island state, and GameSettings holds options stored in a separate
 * file. Each persisted class is marked [Serializable] because GameDataSerializer writes them with
 * BinaryFormatter. On load, every type reached from them must be a primitive, a string, an array
 * or List of allowed types, or a type from this game's assembly to pass SaveDataBinder. Field
 * initializers supply the defaults of a fresh game, which is also what the loaders return when no
 * readable file exists.
 */
using System;
using System.Collections.Generic;


/// <summary>
/// [Serializable] is what lets BinaryFormatter write this class; reaching a field whose type lacks
/// it makes the save throw.
/// </summary>
[Serializable]
public class MapObjData
{
    public string mapObjName;
    public string displayName;
    /// <summary>
    /// pos, resources and iconColor have no initializers, so they are null on a newly constructed
    /// MapObjData until assigned, unlike the lists created alongside them.
    /// </summary>
    public Vector3Data pos;
    public bool discovered;
    public List<Resource> resources;
    public List<Record> records = new List<Record>();
    public List<WeaponCode> weaponCodes = new List<WeaponCode>();
    public List<FieldNote> fieldNotes = new List<FieldNote>();
    public List<ZeppelinSignal> zeppelinSignals = new List<ZeppelinSignal>();
    public string log;
    public List<string> mapObjs = new List<string>();

    // Gate specific
    public int gateId;
    public bool isOpen;
    public bool requiresKey;

    // Station specific
    public int cellId;
    public Vector3Data iconColor;
    public string iconTexture = "";
    public float integrity;
    public bool wasAddedToFinder;

    public bool shouldRegenerateCrystal;

    // Wreck specific
    public bool wreckIsPreviousPlayer;
    public bool wreckShouldDisplayLog;

}

[Serializable]
public class ProcMapData
{
    public float boundsSize;
    public List<Vector3Data> boundaryPoints = new List<Vector3Data>();
    public List<Vector3Data> gatePerimeterPoints = new List<Vector3Data>();
    public List<int> gateEntrancePointId = new List<int>();
    public List<int> buildingNumPoints = new List<int>();
    public List<Vector3Data> buildingPoints = new List<Vector3Data>();
    public List<Vector3Data> pillarPoints = new List<Vector3Data>();
    public List<Vector3Data> roadSpawnPoints = new List<Vector3Data>();
    public List<Vector3Data> usedSpawnPoints = new List<Vector3Data>();
    public List<Vector3Data> gatedSpawnPoints = new List<Vector3Data>();
    public List<int> buildingCells = new List<int>();
}

[Serializable]
public class IslandData
{
    public int islandId;
    /// <summary>
    /// procMapData and gridData start null in a new IslandData; only mapObjsData is created up
    /// front.
    /// </summary>
    public ProcMapData procMapData;
    public List<int> gridData;
    public List<MapObjData> mapObjsData = new List<MapObjData>();
}

public class IslandBuilderData
{

}

[Serializable]
public class ShipPart
{
    public string name;
    public bool faulty;
    /// <summary>
    /// A new part starts not faulty, at an integrity of 100.
    /// </summary>
    public float integrity = 100f;

}

[Serializable]
public class ShipData
{
    public ShipPart enginePart = new ShipPart();
    public ShipPart computerPart = new ShipPart();
    public ShipPart stealthPart = new ShipPart();
    public ShipPart powerPart = new ShipPart();
    public ShipPart radarPart = new ShipPart();
    public ShipPart jammerPart = new ShipPart();

    public float batteryLevel = 100f;
    public float fuelTank1 = 100f;
    public float fuelTank2 = 100f;

    public List<int> unreadRecords = new List<int>();
    public List<int> unreadFieldNotes = new List<int>();
    public bool hasNewResource;

    /// <summary>
    /// BinaryFormatter does not run this constructor when reading a save, so part names in loaded
    /// data come from the file. The constructor only names the parts of a newly built ShipData,
    /// such as the one GameData's initializer creates.
    /// </summary>
    public ShipData()
    {
        enginePart.name = "engine";
        computerPart.name = "computer";
        stealthPart.name = "cloak";
        powerPart.name = "power";
        radarPart.name = "radar";
        jammerPart.name = "nethook";
    }
}

[Serializable]
public class ZeppelinData
{
    public bool connectedToEncounter;
    /// <summary>
    /// zeppelinPos and travelStartPos have no initializer, so they are null in a new ZeppelinData,
    /// whereas GameData.playerPos is created up front.
    /// </summary>
    public Vector3Data zeppelinPos;
    public Vector3Data travelStartPos;
    public string spawnedEncounter = "";
    public string encounterCurrentMenu = "";
    public string islandCourseSet = "";
}

[Serializable]
public class PlayerData
{
    public int salt;
    public List<Resource> resources = new List<Resource>();
    public List<Record> records = new List<Record>();
    public List<WeaponCode> weaponCodes = new List<WeaponCode>();
    public List<ZeppelinSignal> zeppelinSignals = new List<ZeppelinSignal>();
    public List<FieldNote> fieldNotes = new List<FieldNote>();
    public int lastVisitedIslandId;
    public int workerId = -1;
}

[Serializable]
public class GameData
{
    /// <summary>
    /// A new GameData starts with startingNewRun true, including the fallback that
    /// GameDataSerializer.load returns when it cannot read a file.
    /// </summary>
    public bool startingNewRun = true;

    public int compatibleVersion;
    public int numGameOvers;
    public int workerId;
    public bool zeppelinMode;
    public int storyAdvance;
    
    public ShipData shipData = new ShipData();
    public ZeppelinData zeppelinData = new ZeppelinData();
    public PlayerData playerData = new PlayerData();
    /// <summary>
    /// previousPlayerData is a second, separate PlayerData that starts with the same defaults as
    /// playerData.
    /// </summary>
    public PlayerData previousPlayerData = new PlayerData();

    public List<IslandData> islandsData = new List<IslandData>();
    public List<string> mapObjTypeIds = new List<string>();
    public List<int> consumedLogs = new List<int>();
    public List<int> receivedRadioMessages = new List<int>();

    public int currentIslandId;
    public bool previousDataPicked;
    public List<Vector3Data> islandsCoord = new List<Vector3Data>();

    public List<string> fieldNotesAchievement = new List<string>();
    public List<FieldNote> visitedIslandsNote = new List<FieldNote>();

    public Vector3Data playerPos = new Vector3Data();

    public float playerRot;
    public float hyperdriveCharge = 0f;

    public string lastDeath = "";

    public int decoObjId = -1;

    public List<string> periscopeCatalogue = new List<string>();
    public List<string> nethookCatalogue = new List<string>();

    // island radio message
    public List<string> broadcastedSignals = new List<string>();

    public bool updateLighthouseIsland;

    public int numZeppelinSessions;
    public int numTechNotesCollected;

    /// <summary>
    /// Starts as 0, 1, 2, 3 in a new game; as an int array it passes SaveDataBinder through its
    /// primitive element type.
    /// </summary>
    public int[] weaponMatrixCode = new int[] { 0, 1, 2, 3 };
    public bool wasEngineEverTurnedOn;
    public bool wasGateEverOpened;
    public bool wasGameEnded;
    public int numGameOversPastEngineTurnOn;

    public int helperCheck = -1;
    public int introTextIter;

    public int showBulletin = -1;
    public int bulletinMessageIt;

    public float trackTimeStart;
    public int trackNumRestarts;
}

[Serializable]
public class GameSettings
{
    /// <summary>
    /// Stored in its own file by saveSettings and read back by loadSettings. A fresh instance,
    /// which is also the fallback when that file is missing or unreadable, has initialized false,
    /// firstAccess true, audioVolume 0.7 and fullScreen true.
    /// </summary>
    public bool initialized;
    public int compatibleVersion;
    public bool debugQuickStart;
    public bool firstAccess = true;

    public float audioVolume = 0.7f;
    public int brightLevel;

    public int screenWidth;
    public int screenHeight;
    public bool fullScreen = true;

    public int currentLangId;
    public int quality;
}
