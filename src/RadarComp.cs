/*
 * Runs the ship's radar display. On every fixed physics step it casts 101 rays around the player
 * pawn on the map, records the map objects and walls they hit, and passes the hit points to
 * RadarCameraDraw for the outline and the trailing motion sweep. mapObjsInSight holds the objects
 * seen by the latest full scan. The same list is handed to RadarCameraDraw at Awake and is read by
 * the periscope description cycle, weapon and jammer targeting and the warning light. The
 * display's lit state changes in displayOff, displayOn and reset, and map zoom levels 0 to 2 move
 * the camera between the radar view, a close map and the whole-world map. Computer boot status
 * arrives through a signal and decides whether objects show on the monitor and get marked
 * discovered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class RadarComp : BaseComp
{
    public float electricalConsumption = 0.001f;
    public Color colorOff;
    public Color colorOn;
    public Color lightZoneColor;
    public Color shadowZoneColor;
    public Color overlayInfoColor;
    public Color jammerColor;
    public Color discoveredWallsColor;
    public Color weaponColor;

    public List<Light> lightObjs;

    public List<GameObject> cardinalLetters;

    /// <summary>
    /// Camera behaviours that were disabled at Awake. enableAllComponents toggles only these, so
    /// components already enabled at Awake are not touched by it.
    /// </summary>
    private List<Behaviour> cameraComponentsToEnable = new List<Behaviour>();
    private Camera mapCamera;
    private RadarCameraDraw radarCameraDraw;
    /// <summary>
    /// The same list instance is passed to RadarCameraDraw in Awake, so it is cleared and refilled
    /// in place rather than reassigned.
    /// </summary>
    private List<MapObject> mapObjsInSight = new List<MapObject>();
    private float defaultOrthCamSize = 8f;
    private GameObject playerPawn;
    private ElectricalGroup electricalGrp;
    private Computer computer;
    private Engine engine;
    private Signal bootSignal = new Signal();
    private bool switchedOn = false;
    private float currentAngle = 0;
    private float radius;
    private GameObject centerShape;
    private int faultTimer = 0;
    private GameSimulator gameSim;
    /// <summary>
    /// True while the display is lit. reset sets it to true just before calling displayOff so that
    /// displayOff's guarded body runs and the display really goes dark.
    /// </summary>
    private bool state;
    private float deg2Rad;
    private Vector3 origin;
    /// <summary>
    /// One point per scan ray, indices 0 to 100. motionScan reads 50 of them behind a moving
    /// offset.
    /// </summary>
    private Vector3[] motionPoints = new Vector3[101];
    private bool isComputerBooted = false;
    /// <summary>
    /// 0 is the radar view, 1 is the close map centred on the pawn, and 2 is the whole-world map;
    /// cycleMapZoom wraps 2 back to 0.
    /// </summary>
    private int mapZoomLevel = 0;
    /// <summary>
    /// Position in the distance-sorted sight list of the next object cycleMapObjDesc will describe.
    /// </summary>
    private int mapObjDescId = 0;
    private int wallsLayer;
    private int mapObjLayer;
    private int raycastMask;
    private int motionScanOffset = 0;
    private int tick = 0;
    private bool periscopeButtonBlinking = false;
    private MapObject periscopeBlinkObj = null;
    private bool engineEverMoved = false;
    /// <summary>
    /// Visible object whose collider bounds overlapped the pawn after the last engine move.
    /// Targeting considers it even when no ray reached it.
    /// </summary>
    private MapObject mapObjOverstepped = null;

    public static RadarComp getInstance()
    {
        // Searches the scene by name on every call. If no object named radarObj exists, Find
        // returns null and GetComponent throws.
        return GameObject.Find("radarObj").GetComponent<RadarComp>();
    }

    public override void Awake()
    {
        base.Awake();

        mapCamera = GameObject.Find("mapCamera").GetComponent<Camera>();
        radarCameraDraw = mapCamera.GetComponent<RadarCameraDraw>();
        playerPawn = GameObject.Find("mapPlayerPawn");
        electricalGrp = ElectricalGroup.getInstance();
        computer = Computer.getInstance();
        centerShape = GameObject.Find("mapCenterShape");
        engine = Engine.getInstance();
        gameSim = GameSimulator.getInstance();

        // Taken from the camera size before reset sets it to 8. A size of 8 would give 5.6.
        // Zooming does not recompute it.
        radius = mapCamera.orthographicSize * 0.7f;

        radarCameraDraw.lightZoneColor = lightZoneColor;
        radarCameraDraw.shadowZoneColor = shadowZoneColor;
        radarCameraDraw.overlayInfoColor = overlayInfoColor;
        radarCameraDraw.jammerColor = jammerColor;
        radarCameraDraw.weaponColor = weaponColor;
        radarCameraDraw.setMapObjectsArray(mapObjsInSight);

        // 101 outline points match scan's rays i = 0..100, and the 50 motion points match
        // motionScan's loop.
        radarCameraDraw.allocatePoints(101);
        radarCameraDraw.allocateMotionPoints(50);

        foreach (Behaviour component in mapCamera.GetComponents<Behaviour>())
        {
            if (!component.enabled)
            {
                cameraComponentsToEnable.Add(component);
            }
        }

        deg2Rad = (float)(Math.PI / 180);

        bootSignal.connect("game.Computer.isBooted", computerBooted);

        mapObjLayer = 9;
        wallsLayer = 10;
        // Layers 9 and 10 give bits 512 | 1024 = 1536, so scan's first ray stops at either a map
        // object or a wall.
        raycastMask = (1 << mapObjLayer) | (1 << wallsLayer);

        reset();
    }

    public override void reset()
    {
        base.reset();

        mapObjOverstepped = null;
        engineEverMoved = false;
        periscopeBlinkObj = null;
        state = true;
        displayOff();
        switchedOn = false;
        currentAngle = 0;
        mapObjsInSight.Clear();
        faultTimer = 0;
        motionScanOffset = 0;
        defaultOrthCamSize = 8f;
        mapCamera.orthographicSize = defaultOrthCamSize;
        isComputerBooted = false;
        mapZoomLevel = 0;
        mapObjDescId = 0;
        tick = 0;
        periscopeButtonBlinking = false;

        radarCameraDraw.reset();
    }

    /// <summary>
    /// Runs a full scan with drawing forced on, so the outline points get filled even while
    /// RadarCameraDraw is disabled. The enabled flag is then restored.
    /// </summary>
    public void init()
    {
        origin = playerPawn.transform.position;
        radarCameraDraw.setCenterPos(origin);
        radarCameraDraw.setDir(playerPawn.transform.up);
        radarCameraDraw.setMoveDist(engine.getEstimatedMoveDist());
        bool initialState = radarCameraDraw.enabled;
        radarCameraDraw.enabled = true;
        scan(true);
        radarCameraDraw.enabled = initialState;
    }

    public void setImminentCollision(bool collision)
    {
        radarCameraDraw.setImminentCollision(collision);
    }

    public Camera getCamera()
    {
        return mapCamera;
    }

    public bool isShowingMap() {
        if (mapZoomLevel > 0) return true;
        else return false;
    }

    public void cycleMapZoom()
    {
        if (!state || ship.isZeppelingOffGround() || !computer.isBooted())
        {
            return;
        }

        // Cycles 0 → 1 → 2 → 0; level 0 hides the map.
        mapZoomLevel = (mapZoomLevel + 1) % 3;
        if (mapZoomLevel > 0)
        {
            showMap(mapZoomLevel);
        }
        else
        {
            hideMap();
        }
    }

    public void cycleMapObjDesc()
    {
        if (computer.waitingForStartupCode()) return;
        if (!state || ship.isZeppelingOffGround() || !computer.isBooted())
        {
            return;
        }

        blinkPeriscope(false);

        computer.clearBuffer(Computer.mainBuffer);

        computer.sendLogInternal("// periscope scan:");

        if (mapObjsInSight.Count > 0)
        {
            // Wraps to the start when objects left sight since the last call shrank the list.
            if (mapObjDescId >= mapObjsInSight.Count)
            {
                mapObjDescId = 0;
            }
            if (mapObjDescId == 0)
            {
                ship.playSound("radarSound", 0.3f);
            }
            // mapObjDescId indexes this distance-sorted copy, but the draw component gets the
            // index in the unsorted list. For example, with sight [A at 5, B at 2], id 0 picks B
            // and sends index 1.
            var values = mapObjsInSight.OrderBy(item => item.distance).ToList();
            MapObject mapObj = values[mapObjDescId];
            radarCameraDraw.setPeriscopeMapObjectId(mapObjsInSight.IndexOf(mapObj));
            radarCameraDraw.spottedNewObject(mapObj.transform.position);

            computer.sendLogInternal(mapObj.getDescription());
            if(mapObj.canReceiveAttacks())
            {
                // The cast truncates, so an integrity of 99.9 is shown as 99%.
                int integrity = (int)mapObj.getIntegrity();
                computer.sendLogInternal("// " + computer.translateString(Computer.mainBuffer, "integrity") + ": " + integrity + "%");
            }
            // Cataloguing the name here means addMapObject will not start the periscope blink for
            // that name again.
            if (!GameManager.gameData.periscopeCatalogue.Contains(mapObj.mapObjName))
            {
                GameManager.gameData.periscopeCatalogue.Add(mapObj.mapObjName);
            }
        }
        else
        {
            computer.sendLogInternal("// nothing in sight");
        }

        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("/////////////////////////////");

        ship.playSound("beepOnSound", 0.5f);

        if (mapObjsInSight.Count > 0)
        {
            // Advances so the next call describes the next-nearest object, wrapping after the
            // farthest.
            mapObjDescId = (mapObjDescId + 1) % mapObjsInSight.Count;
        }
    }

    private float distanceToObject(MapObject mapObj)
    {
        // Uses GPS positions, unlike scan and forceMapObjInRadar, which measure in map space.
        Vector3 v3 = mapObj.getGpsPosition() - computer.getGpsPosition();
        return v3.magnitude;
    }

    public bool isMapObjectWithinRadius(MapObject mapObj)
    {
        if (distanceToObject(mapObj) < radius)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Feeds an object in without any ray hit, using the map-space distance with z ignored. It
    /// still enters the sight list only if addMapObject judges it visible.
    /// </summary>
    public void forceMapObjInRadar(MapObject mapObj)
    {
        Vector3 pawnPos = playerPawn.transform.position;
        pawnPos.z = 0;
        Vector3 mapObjPos = mapObj.transform.position;
        mapObjPos.z = 0;

        float distance = (pawnPos - mapObjPos).magnitude;
        addMapObject(mapObj, distance);
    }

    /// <summary>
    /// Always sets the object's radar visibility and distance. Whether it joins mapObjsInSight
    /// depends on computer boot and, for moving objects, on the highlighted zone.
    /// </summary>
    private void addMapObject(MapObject mapObj, float distance)
    {
        mapObj.distance = distance;
        if (!mapObj.isVisibleInRadar())
        {
            mapObj.setIsVisibleInRadar(true);
        }

        bool mapObjVisible = false;

        // Before the computer boots, mapObjVisible stays false, so hit objects are flagged visible
        // in radar but are not added to the sight list.
        if (isComputerBooted)
        {
            if (mapObj.isMovingObject())
            {
                if (checkMapPointIsHighlighted(mapObj.transform.position))
                {
                    mapObjVisible = true;
                }
            }
            else
            {
                mapObjVisible = true;
            }
            mapObj.setMonitorVisibility(mapObjVisible);
        }

        if (mapObjVisible)
        {
            // Several rays can hit the same object in one scan, so duplicates are filtered.
            if (!mapObjsInSight.Contains(mapObj))
            {
                mapObjsInSight.Add(mapObj);
            }

            // Discovery happens only while drawing is enabled. The blink starts only for names not
            // yet in the periscope catalogue.
            if (radarCameraDraw.enabled && !mapObj.isDiscovered() && isComputerBooted)
            {
                mapObj.setDiscovered(true);
                radarCameraDraw.spottedNewObject(mapObj.transform.position);
                if (!GameManager.gameData.periscopeCatalogue.Contains(mapObj.mapObjName))
                {
                    blinkPeriscope(true, mapObj);
                }
            }
        }
    }

    public void clearPeriscopeBlink()
    {
        blinkPeriscope(false);
    }

    /// <summary>
    /// Acts only on a change of value. When a blink is already running, a newly discovered object
    /// does not replace periscopeBlinkObj. Turning it off stores null.
    /// </summary>
    private void blinkPeriscope(bool value, MapObject mapObj = null)
    {
        if (value != periscopeButtonBlinking)
        {
            periscopeButtonBlinking = value;
            signal.emit("pickedNewPeriscopeSignal");
            periscopeBlinkObj = mapObj;
        }
    }

    public bool pickedNewPeriscopeSignal()
    {
        return periscopeButtonBlinking;
    }

    /// <summary>
    /// Runs on the boot signal. It applies the current boot status, which may be false, to every
    /// object in sight and marks them all discovered. It also returns an open map to the radar
    /// view.
    /// </summary>
    private void computerBooted()
    {
        bool computerIsBooted = computer.isBooted();
        for (int i = 0; i < mapObjsInSight.Count; i++)
        {
            MapObject mapObj = mapObjsInSight[i];
            mapObj.setMonitorVisibility(computerIsBooted);
            mapObj.setDiscovered(true);
        }
        radarCameraDraw.setShouldDrawComputerEffects(computerIsBooted);
        isComputerBooted = computerIsBooted;
        if (switchedOn && electricalGrp.isSwitchedOn())
        {
            ship.playSound("radarSound", 0.3f);
        }

        if (mapZoomLevel > 0)
        {
            mapZoomLevel = 0;
            hideMap();
        }
    }

    public void clear()
    {
        periscopeBlinkObj = null;
        mapObjsInSight.Clear();
        mapObjOverstepped = null;
    }

    public void setFaulty(bool state)
    {
        radarCameraDraw.setFaulty(state);
    }

    /// <summary>
    /// Each fixed step while the ship reports the radar faulty there is a 10% chance (roll 0..9 of
    /// 0..99) of a drawing glitch. currentAngle advances when faultTimer is below a roll of 0..99:
    /// almost always at faultTimer 0, and not at all at 99. faultTimer grows only on those steps
    /// and wraps after 99.
    /// </summary>
    private void handleFaults()
    {
        if (ship.isRadarFaulty())
        {
            if (UnityEngine.Random.Range(0, 100) < 10)
            {
                radarCameraDraw.handleFaults();
            }

            if (faultTimer < UnityEngine.Random.Range(0, 100))
            {
                currentAngle += 1;
                faultTimer = (faultTimer + 1) % 100;
            }
        }
    }

    public List<MapObject> getVisibleMapObjects()
    {
        return mapObjsInSight;
    }

    public int getNumVisibleMapObjects()
    {
        return mapObjsInSight.Count;
    }

    /// <summary>
    /// The overstepped object, if attackable, alive and within radius, seeds the search. Objects in
    /// sight replace it only when strictly closer, so ties keep the earlier candidate. The result
    /// is null when nothing qualifies.
    /// </summary>
    public MapObject getClosestMapObjectInRangeForWeapon(float radius)
    {
        Vector3 gpsPos = computer.getGpsPosition();
        MapObject mapObj = null;
        // A large starting distance, so the first object within radius always wins the first
        // comparison.
        float currentDistance = 9999999;

        if(mapObjOverstepped != null && mapObjOverstepped.canReceiveAttacks() && mapObjOverstepped.getIntegrity() > 0f)
        {
            float distance = (gpsPos - mapObjOverstepped.getGpsPosition()).magnitude;
            if (distance < radius)
            {
                mapObj = mapObjOverstepped;
                currentDistance = distance;
            }
        }

        for (int i = 0; i < mapObjsInSight.Count; i++)
        {
            MapObject mapObjInSight = mapObjsInSight[i];

            bool mapObjCanReceiveAttack = false;

            if(mapObjInSight.canReceiveAttacks() && mapObjInSight.getIntegrity() > 0f)
            {
                mapObjCanReceiveAttack = true;
            }

            if(mapObjCanReceiveAttack)
            {
                float distance = (mapObjInSight.getGpsPosition() - computer.getGpsPosition()).magnitude;
                if (distance < radius && distance < currentDistance)
                {
                    currentDistance = distance;
                    mapObj = mapObjInSight;
                }
            }

        }

        return mapObj;
    }

    /// <summary>
    /// Same search as the weapon version, but it filters on isNethookCompatible and ignores
    /// integrity.
    /// </summary>
    public MapObject getClosestMapObjectInRangeForJammer(float radius)
    {
        Vector3 gpsPos = computer.getGpsPosition();
        MapObject mapObj = null;
        float currentDistance = 9999999;

        if(mapObjOverstepped != null)
        {
            float distance = (gpsPos - mapObjOverstepped.getGpsPosition()).magnitude;
            if (distance < radius && mapObjOverstepped.isNethookCompatible())
            {
                mapObj = mapObjOverstepped;
                currentDistance = distance;
            }
        }

        for (int i = 0; i < mapObjsInSight.Count; i++)
        {
            MapObject mapObjInSight = mapObjsInSight[i];
            float distance = (mapObjInSight.getGpsPosition() - gpsPos).magnitude;
            if(distance < radius && distance < currentDistance && mapObjInSight.isNethookCompatible())
            {
                currentDistance = distance;
                mapObj = mapObjInSight;
            }
        }

        return mapObj;
    }

    private void updateJammer()
    {
        // The jammer level scales 90% of the radar radius. For example, level 0.5 with radius 5.6
        // gives 2.52.
        float newJammerRadius = ship.getJammerLevel() * (radius * 0.9f);
        radarCameraDraw.setJammerRadius(newJammerRadius);

        // Hidden first, then shown only when the jammer has a radius and a weapon is configured.
        radarCameraDraw.showWeapon(false);
        if (newJammerRadius > 0)
        {
            if (ship.isWeaponConfigured())
            {
                radarCameraDraw.showWeapon(true);
            }
            else
            {
                radarCameraDraw.showWeapon(false);
            }
        }

        // While hooked, the stored jammed object is drawn greyed and retargeting is skipped for
        // this step.
        if (ship.isJammerHooked() && ship.getJammedMapObject() != null)
        {
            bool grayOutObject = true;
            radarCameraDraw.setJammedMapObject(ship.getJammedMapObject().transform.position, grayOutObject);
            return;
        }
        radarCameraDraw.clearJammedMapObject();

        if (ship.isJammerActive())
        {
            MapObject mapObj = null;
            if (ship.isWeaponConfigured())
            {
                mapObj = getClosestMapObjectInRangeForWeapon(newJammerRadius);
            }
            else
            {
                mapObj = getClosestMapObjectInRangeForJammer(newJammerRadius);
            }
            // Stored every step while active, including null when nothing is in range.
            ship.setJammedMapObject(mapObj);
            if (mapObj != null)
            {
                bool grayOutObject = false;
                radarCameraDraw.setJammedMapObject(mapObj.transform.position, grayOutObject);
            }
        }
    }

    private void updateWarningLight()
    {
        // Off the ground, tracking is reported false whatever is in sight.
        if(ship.isZeppelingOffGround())
        {
            ship.setEnemiesTrackingPlayer(false);
            return;
        }

        bool warningOn = false;
        for (int i = 0; i < mapObjsInSight.Count; i++)
        {
            bool isTrackingPlayer = mapObjsInSight[i].isTrackingPlayer();
            if(isTrackingPlayer)
            {
                warningOn = true;
                break;
            }
        }
        ship.setEnemiesTrackingPlayer(warningOn);
    }

    /// <summary>
    /// Casts up to 101 rays with the default layer mask out to 90% of the radius. Each clear
    /// direction yields a point at the full radius. The result can be empty and can repeat angles.
    /// </summary>
    public List<Vector3> getRandomPositionsAtRadarEdge()
    {
        List<Vector3> positions = new List<Vector3>();
        Vector3 origin = playerPawn.transform.position;
        // j steps by a growing amount. For start 10, the angle indices are 10, 11, 13, 16, 20… mod
        // 100, each index being 3.6°.
        int randomStart = UnityEngine.Random.Range(0, 100);
        float degrees = 360f / 100;
        int j = randomStart;

        for (int i = 0; i <= 100; i++)
        {
            j = (j + i) % 100;
            float currentAngle = degrees * j;
            float x = (float)Math.Cos(currentAngle * deg2Rad);
            float y = (float)Math.Sin(currentAngle * deg2Rad);
            Vector3 direction = new Vector3(x, y, 0);
            Ray r = new Ray(origin, direction);
            RaycastHit hitInfo;
            if (Physics.Raycast(r, out hitInfo, radius * 0.9f) == false)
            {
                Vector3 position = origin + direction * radius;
                positions.Add(position);
            }
        }

        return positions;
    }

    /// <summary>
    /// Picks the first radar-visible object whose world-space bounding box intersects the pawn's;
    /// the result is null when none intersects.
    /// </summary>
    private void collectCloseCollision()
    {
        mapObjOverstepped = null;
        Collider playerPawnCollider = playerPawn.GetComponent<Collider>();
        Vector3 v = playerPawn.transform.position;
        v.z = 0;

        List<MapObject> mapObjs = gameSim.getMapObjs();
        for (int i = 0; i < mapObjs.Count; i++)
        {
            MapObject mapObj = mapObjs[i];
            if(mapObj.isVisibleInRadar())
            {
                if(mapObj.GetComponent<Collider>().bounds.Intersects(playerPawnCollider.bounds))
                {
                    mapObjOverstepped = mapObj;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// After the first move, scan begins testing rays for port-hole occlusion. The periscope cycle
    /// restarts at the nearest object.
    /// </summary>
    public void engineMoved()
    {
        if (mapZoomLevel > 0)
        {
            hideMap();
        }
        mapObjDescId = 0;
        radarCameraDraw.setPeriscopeMapObjectId(-1);
        engineEverMoved = true;
        collectCloseCollision();
    }

    public void forceUpdateShadows()
    {
        radarCameraDraw.forceUpdateShadows();
    }

    /// <summary>
    /// updateJammer runs first and so uses the sight list from the previous step. Scanning runs
    /// even while the display is off.
    /// </summary>
    private void FixedUpdate()
    {
        updateJammer();

        origin = playerPawn.transform.position;
        radarCameraDraw.setCenterPos(origin);
        radarCameraDraw.setDir(playerPawn.transform.up);
        radarCameraDraw.setMoveDist(engine.getEstimatedMoveDist());

        // While the engine rotates, only the outline is redrawn and the sight list is kept as is.
        if (!engine.isRotating())
        {
            scan(true);
            updateWarningLight();
        }
        else
        {
            scan(false);
            // The world map follows the map container's rotation and position during rotation, 10
            // units back on z.
            if(mapZoomLevel == 2)
            {
                mapCamera.transform.rotation = gameSim.getMapContainer().transform.rotation;
                mapCamera.transform.position = gameSim.getMapContainer().transform.position + new Vector3(0f,0f,-10f);
            }
        }

        if (!switchedOn)
        {
            displayOff();
            return;
        }

        // Without power, the sight list is also emptied on every step.
        if (!electricalGrp.isSwitchedOn())
        {
            displayOff();
            clear();
            return;
        }

        displayOn();

        motionScan();
        handleFaults();
    }

    /// <summary>
    /// scanMapObjs false only redraws the outline, leaving the sight list and visibility flags
    /// untouched.
    /// </summary>
    public void scan(bool scanMapObjs)
    {
        List<MapObject> prevMapObjectsInSight = new List<MapObject>(mapObjsInSight.Count);
        if (scanMapObjs)
        {
            prevMapObjectsInSight.AddRange(mapObjsInSight);
            mapObjsInSight.Clear();
        }

        // Occlusion is first reset to 0. Any ray that finds a wall within 1 unit then sets it back
        // to 1.
        bool portHoleRaycast = true;
        if(!engineEverMoved || ship.isZeppelingOffGround())
        {
            portHoleRaycast = false;
        }
        else
        {
            ship.occludePortHole(0f);
        }

        int numSegments = 100;
        // 2π/100 radians is a 3.6° step. i = 100 repeats the direction of i = 0, which gives a
        // closed outline of 101 points.
        float angleStep = (float)(Math.PI * 2 / numSegments);

        for (int i = 0; i <= numSegments; i++)
        {
            float x = (float)Math.Cos(angleStep * i);
            float y = (float)Math.Sin(angleStep * i);
            Vector3 direction = new Vector3(x, y, 0);
            Ray r = new Ray(origin, direction);
            RaycastHit hitInfo;

            bool hasHit = Physics.Raycast(r, out hitInfo, radius, raycastMask);

            bool hitsWallFirst = false;
            if (hasHit)
            {
                if (hitInfo.collider.gameObject.layer == mapObjLayer)
                {
                    if (scanMapObjs)
                    {
                        MapObject mapObj = hitInfo.collider.gameObject.GetComponent<MapObject>();
                        addMapObject(mapObj, hitInfo.distance);
                    }
                    // Objects do not block the outline. A walls-only ray finds the wall behind the
                    // object, and hitInfo now holds that wall hit, or nothing when no wall is in
                    // range.
                    hitsWallFirst = Physics.Raycast(r, out hitInfo, radius, (1 << wallsLayer));
                    if (hitsWallFirst && hitInfo.distance < 1f && portHoleRaycast)
                    {
                        ship.occludePortHole(1f);
                    }
                }
                else
                {
                    // A wall hit first marks that wall discovered and ends the ray there.
                    MapWall mapWall = hitInfo.collider.gameObject.GetComponent<MapWall>();
                    mapWall.discovered = true;
                    hitsWallFirst = true;
                }
            }

            if (radarCameraDraw.enabled)
            {
                if (hitsWallFirst)
                {
                    radarCameraDraw.setPoint(i, hitInfo.point);
                    motionPoints[i] = hitInfo.point;

                    if ((hitInfo.point - playerPawn.transform.position).magnitude < 1f && portHoleRaycast)
                    {
                        ship.occludePortHole(1f);
                    }
                }
                else
                {
                    // When no wall is in range, the outline point lies on the radar circle.
                    Vector3 borderPoint = origin + direction * radius;
                    motionPoints[i] = borderPoint;
                    radarCameraDraw.setPoint(i, borderPoint);
                }
            }
        }

        if (scanMapObjs)
        {
            // Objects seen on the previous scan but not hit on this one lose radar visibility.
            for (int i = 0; i < prevMapObjectsInSight.Count; i++)
            {
                MapObject mapObj = prevMapObjectsInSight[i];

                if (!mapObjsInSight.Contains(mapObj))
                {
                    mapObj.setIsVisibleInRadar(false);
                }
            }
        }

        // Stops the blink once its object has left sight.
        if (periscopeButtonBlinking && !mapObjsInSight.Contains(periscopeBlinkObj))
        {
            blinkPeriscope(false);
        }
    }

    private void motionScan()
    {
        int j = 0;
        // Copies rays offset+50 down to offset+1, mod 100, into motion slots 0..49. At offset 0,
        // slot 0 gets ray 50 and slot 49 gets ray 1.
        for (int i = 50; i > 0; i--)
        {
            int pos = (motionScanOffset + i) % 100;
            radarCameraDraw.setMotionPoint(j, motionPoints[pos]);
            j++;
        }
        // The offset drops every second call, so the sweep moves one ray every two fixed steps.
        if (tick == 0)
        {
            motionScanOffset--;
            if (motionScanOffset < 0)
            {
                motionScanOffset = 100;
            }
        }

        tick = (tick + 1) % 2;
    }

    private void enableAllComponents(bool status)
    {
        for (int i = 0; i < cameraComponentsToEnable.Count; i++)
        {
            cameraComponentsToEnable[i].enabled = status;
        }
    }

    /// <summary>
    /// Runs only on the on → off transition. It closes the map, pushes the camera back to z = -40,
    /// empties the sight list, darkens the lights and announces the change.
    /// </summary>
    private void displayOff()
    {
        if (state)
        {
            state = false;
            if(mapZoomLevel > 0)
            {
                mapZoomLevel = 0;
                hideMap();
            }
            mapCamera.backgroundColor = colorOff;
            mapCamera.transform.localPosition = new Vector3(mapCamera.transform.localPosition.x, mapCamera.transform.localPosition.y, -40);
            enableAllComponents(false);
            centerShape.GetComponent<MeshRenderer>().enabled = false;
            clear();
            for (int i = 0; i < lightObjs.Count; i++)
            {
                lightObjs[i].enabled = false;
            }

            signal.emit("isSwitchedOn");
            ship.updateStats();
        }
    }

    /// <summary>
    /// Runs only on the off → on transition. The camera returns to z = -10, and the sight list is
    /// emptied only if drawing is disabled.
    /// </summary>
    private void displayOn()
    {
        if (!state)
        {
            state = true;
            mapCamera.backgroundColor = colorOn;
            mapCamera.transform.localPosition = new Vector3(mapCamera.transform.localPosition.x, mapCamera.transform.localPosition.y, -10);
            if (!radarCameraDraw.enabled)
            {
                clear();
            }
            enableAllComponents(true);
            centerShape.GetComponent<MeshRenderer>().enabled = true;
            for (int i = 0; i < lightObjs.Count; i++)
            {
                lightObjs[i].enabled = true;
            }

            signal.emit("isSwitchedOn");
            ship.updateStats();
        }
    }

    public void switchOn(bool val)
    {
        // Turning off only stores the flag; FixedUpdate darkens the display on the next step. The
        // motion sweep always restarts from offset 0.
        switchedOn = val;
        motionScanOffset = 0;
        tick = 0;
        if (val)
        {
            computer.skipTranslation(Computer.mainBuffer);
            computer.sendLogInternal("radar On");
            scan(true);
            radarCameraDraw.forceUpdateShadows();

            if (computer.isBooted())
            {
                ship.playSound("radarSound", 0.5f);
            }
        }
    }

    /// <summary>
    /// Reports whether the display is lit. This is false when the radar is switched on but the
    /// electrical group has no power.
    /// </summary>
    public bool isSwitchedOn()
    {
        return state;
    }

    public bool checkMapPointIsHighlighted(Vector3 position)
    {
        return radarCameraDraw.isPointHighlighted(position);
    }

    /// <summary>
    /// Does nothing while the display is off; while the jammer weapon is scanning it only puts the
    /// zoom level back to the radar.
    /// </summary>
    private void showMap(int zoomLevel)
    {
        if (!state)
        {
            return;
        }

        if (ship.isJammerWeaponActive())
        {
            computer.sendLogInternal("map disabled while scanning");
            mapZoomLevel = 0;
            return;
        }

        // Components stay disabled while the camera is reconfigured and are enabled again at the
        // end.
        enableAllComponents(false);
        float worldSize = gameSim.getWorldSize();
        float camSize = 0f;
        float visualObjectsSize = 0f;
        Vector3 pos = new Vector3();
        List<MapObject> mapObjs;

        // Close map: camera size 12, object markers at 1.5, unrotated and centred on the pawn.
        if (zoomLevel == 1)
        {
            camSize = 12f;
            visualObjectsSize = 1.5f;
            mapCamera.transform.localEulerAngles = new Vector3(0, 0, 0);
            pos = playerPawn.transform.position;
        }
        //overworld map
        else if (zoomLevel == 2)
        {
            // The camera size is 70% of the world size. A zoomLevel other than 1 or 2 would leave
            // the size at 0; cycleMapZoom only passes 1 or 2.
            camSize = worldSize * 0.7f;
            visualObjectsSize = 5f;
            pos = gameSim.getMapContainer().transform.position;
            mapCamera.transform.rotation = gameSim.getMapContainer().transform.rotation;
            float scale = gameSim.getMapScaleFactor();
            // For a scale of 2, dist is 75. Each of the four letters moves to ±75 on every axis
            // where it is non-zero, keeping its sign. Zero coordinates stay 0.
            float dist = 37.5f * scale;
            for (int i = 0; i < 4; i++)
            {
                Vector3 localPos = cardinalLetters[i].transform.localPosition;
                if (localPos.x > 0)
                {
                    localPos.x = dist;
                }
                else if (localPos.x < 0)
                {
                    localPos.x = -dist;
                }

                if (localPos.y > 0)
                {
                    localPos.y = dist;
                }
                else if (localPos.y < 0)
                {
                    localPos.y = -dist;
                }
                cardinalLetters[i].transform.localPosition = localPos;
            }
        }
        // Places the camera 10 units back on z from the chosen centre.
        pos.z -= 10;
        mapCamera.transform.position = pos;

        mapObjs = gameSim.getMapObjs();
        for (int i = 0; i < mapObjs.Count; i++)
        {
            MapObject mapObj = mapObjs[i];
            // Only discovered objects are resized and shown. A moving object shows only when it
            // lies in a highlighted zone.
            if (mapObj.isDiscovered())
            {
                mapObj.setSize(visualObjectsSize);
                bool mapObjVisible = false;
                if (mapObj.isMovingObject())
                {
                    if (checkMapPointIsHighlighted(mapObj.transform.position))
                    {
                        mapObjVisible = true;
                    }
                }
                else
                {
                    mapObjVisible = true;
                }

                mapObj.setMonitorVisibility(mapObjVisible);
            }
        }
        mapCamera.orthographicSize = camSize;
        enableAllComponents(true);
    }

    /// <summary>
    /// Restores the radar view and shrinks discovered objects back to size 1, hiding those not in
    /// sight. Components are re-enabled only while the display is lit.
    /// </summary>
    public void hideMap()
    {
        enableAllComponents(false);
        List<MapObject> mapObjs = gameSim.getMapObjs();
        for (int i = 0; i < mapObjs.Count; i++)
        {
            MapObject mapObj = mapObjs[i];
            if (mapObj.isDiscovered())
            {
                mapObj.setSize(1f);
                if (!mapObjsInSight.Contains(mapObj))
                {
                    mapObj.setMonitorVisibility(false);
                }
            }
        }
        mapCamera.orthographicSize = defaultOrthCamSize;
        mapCamera.transform.localEulerAngles = new Vector3(0, 0, 0);
        mapCamera.transform.localPosition = new Vector3(0, 0, -10);

        if (state)
        {
            enableAllComponents(true);
        }
        mapZoomLevel = 0;
    }

    public void resetZooming()
    {
        // Restores only the size; the camera's position and rotation are left as they are.
        mapCamera.orthographicSize = defaultOrthCamSize;
    }
}
