/*
 * Runs one of a group of altar pillars that share a static registry and together guard a map cell.
 * The pillar that finds the registry empty when it initialises drives a hum whose volume follows
 * the player pawn's average distance to every pillar. Each radar pass draws a flickering fence
 * through all the pillars. Any hit destroys a pillar outright. Once every pillar is at zero
 * integrity, two timed steps (startOpenCell, then startOpenCellDone) hide the cell walls, mark
 * every pillar open and complete the altar record. The jammer menu lets the player open this
 * pillar's sub-locks, and opening them all reveals a log on every pillar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class AltarPillarMapObj : BaseAccessPointMapObj {
    /// <summary>
    /// Static counter shared by every pillar. drawOnRadar draws the fence only when it is nonzero,
    /// then advances it modulo the pillar count. With three pillars, successive calls see 0 (skip),
    /// 1 (draw) and 2 (draw).
    /// </summary>
    private static int drawCallId = 0;
    /// <summary>
    /// Static registry shared by all pillars, in the order they initialised. This file adds to it
    /// but never removes from it.
    /// </summary>
    public static List<AltarPillarMapObj> pillars = new List<AltarPillarMapObj>();

    public Color electricFenceColor;

    private DrawUtil drawUtil;
    private GameObject pawn;
    private int cellId;
    private bool isOpen;
    /// <summary>
    /// Number of sub-locks. In the jammer menu, ids 3 to 2+numSubLocks open single locks and
    /// 3+numSubLocks opens the log.
    /// </summary>
    private int numSubLocks = 3;
    /// <summary>
    /// Holds one entry per sub-lock; initStates refills it with numSubLocks entries each time it runs.
    /// </summary>
    private List<bool> subLocks = new List<bool>(5);
    /// <summary>
    /// Becomes true on every pillar at once when any single pillar has all of its own sub-locks
    /// open.
    /// </summary>
    private bool logUnlocked;
    private AudioSource noise;

    /// <summary>
    /// Only the main pillar computes and plays the shared proximity hum. The others return early in
    /// FixedUpdate.
    /// </summary>
    private bool mainPillar;

    /// <summary>
    /// True between startOpenCell and startOpenCellDone. While set, FixedUpdate fades the hum
    /// instead of following distance.
    /// </summary>
    private bool opening;

    protected override void start() {
        base.start();

        // Random.Range with ints excludes the upper bound, so this gives 0..99 and about a 49%
        // chance of extra fuel.
        if(Random.Range(0, 100) > 50) {
            addResource(ResourcesCatalogue.newFuelResource());
        }
        initStates();

    }


    /// <summary>
    /// Runs from start and again from initFromData, so it has to be repeatable. The Contains check
    /// keeps the registry free of duplicates, and the sub-lock list is rebuilt rather than appended
    /// to.
    /// </summary>
    private void initStates() {

        canBeAttacked = true;
        executesTurn = false;
        transloadAllEnabled = false;

        // The pawn is found by its scene name. FixedUpdate and the radar tracking line dereference
        // it.
        pawn = GameObject.Find("mapPlayerPawn");
        isOpen = false;
        noise = GetComponent<AudioSource>();
        drawUtil = new DrawUtil();

        mainPillar = false;
        if(pillars.Count == 0)
            mainPillar = true;

        if(!pillars.Contains(this))
            pillars.Add(this);

        // Clearing first means a second call still leaves exactly numSubLocks locked entries.
        subLocks.Clear();
        for (int i = 0; i < numSubLocks; i++) {
            subLocks.Add(true);
        }
    }

    protected override void FixedUpdate() {
        base.FixedUpdate();
        if(isOpen)
            return;

        // Only one pillar runs the averaging below, so the hum is computed once per physics step,
        // not once per pillar.
        if(!mainPillar)
            return;

        var averageDistance = 0.0f;

        for (var i = 0; i < pillars.Count; i++) {
            var pillar = pillars[i];
            averageDistance += (pawn.transform.position - pillar.transform.position).magnitude;
        }

        // The average includes every registered pillar. If the registry were empty, this would
        // divide by zero, but the running pillar is always registered by initStates.
        averageDistance /= pillars.Count;


        // The average distance goes to GameUtils.remap with the spans 10..1 and 0..1, and the
        // result becomes the hum volume. A result of zero or less stops the sound below.
        float volume = GameUtils.remap(averageDistance, 10, 1, 0, 1);

        if(noise != null) {
            if(opening) {
                // While opening, distance is ignored and volume drops by 0.1 per physics step from
                // its current value. From 1.0 it reaches 0 after ten steps, which stops the sound.
                volume = noise.volume - 0.1f;
                if(volume < 0)
                    volume = 0.0f;
            }
            noise.volume = volume;
            if(volume > 0) {
                // Playback is not restarted during the opening fade or after the cell is open,
                // even if the volume is still positive.
                if(!noise.isPlaying && !opening && !isOpen)
                    noise.Play();
            } else {
                if(noise.isPlaying)
                    noise.Stop();

            }
        }
    }

    public override void drawOnRadar() {
        if(isOpen)
            return;

        if (drawCallId != 0) {
            GL.Begin(GL.QUADS);
            GL.Color(electricFenceColor);

            if (pillars.Count == 0) {
                return;
            }

            // Starting from the last pillar makes the first segment join the last pillar to the
            // first, so the fence forms a closed loop.
            var previousPillar = pillars[pillars.Count - 1];

            for (int i = 0; i < pillars.Count; i++) {
                var pillar = pillars[i];
                if (pillar == null) {
                    return;
                }
                var previousPos = previousPillar.transform.position;
                var curPos = pillar.transform.position;
                // A random width each frame makes the fence flicker between 0.001 and 0.2.
                drawUtil.drawLine(previousPos, curPos, Random.Range(0.001f, 0.2f));

                // A pillar that is tracking the player and shown on radar also gets a line to the
                // pawn.
                if (pillar.trackingPlayer && pillar.visibleInRadar) {
                    drawUtil.drawLine(curPos, pawn.transform.position, 0.04f);
                }

                previousPillar = pillar;

            }

            GL.End();
        }

        drawCallId = (drawCallId + 1) % pillars.Count;
    }

    public void setCellId(int cellId) {
        this.cellId = cellId;
    }

    /// <summary>
    /// Hides every wall of this pillar's cell, then marks every pillar open, stops its hum and
    /// makes it incompatible with nethook. From then on, FixedUpdate and drawOnRadar return at once
    /// on all pillars.
    /// </summary>
    private void openCell() {


        var walls = GameSimulator.getInstance().getCellWalls(cellId);
        for (int i = 0; i < walls.Count; i++) {
            var wall = walls[i];
            wall.SetActive(false);
        }


        for (int i = 0; i < pillars.Count; i++) {
            var pillar = pillars[i];

            pillar.nethookCompatible = false;
            pillar.isOpen = true;
            if(pillar.noise != null) {
                if(pillar.noise.isPlaying)
                    pillar.noise.Stop();
            }
        }

    }

    private void playHornSound() {
        Ship.getInstance().playSound("hornSound", 0.5f);
    }

    /// <summary>
    /// Second timed step: it opens the cell, forces the altar terminal onto the radar, schedules
    /// the horn 100 ticks later and marks the altar record completed if the ship already holds it.
    /// </summary>
    private void startOpenCellDone() {
        openCell();
        opening = false;
        var altarTerminal = GameSimulator.getInstance().findMapObject("AltarTerminalMapObj");
        RadarComp.getInstance().forceMapObjInRadar(altarTerminal);

        GameManager.getInstance().addTimedCallback(100, playHornSound);

        var record = Ship.getInstance().getRecordById(ResourcesCatalogue.recordAltar);
        if(record != null) {
            record.completed = true;
        }


    }

    /// <summary>
    /// First timed step after the last pillar falls. It raises the opening flag so the hum fades
    /// during the 100-tick wait before startOpenCellDone.
    /// </summary>
    private void startOpenCell() {
        opening = true;
        GameManager.getInstance().addTimedCallback(100, startOpenCellDone);

        Ship.getInstance().playSound("gateSound", 0.5f);
    }

    public override void takeDamage(float damage) {
        // Captured before integrity is zeroed, so that only the hit that actually fells a pillar
        // can trigger the opening.
        var wasStanding = integrity > 0.0f;
        // Any damage amount destroys the pillar outright. The base class still receives the
        // original damage value.
        integrity = 0.0f;
        base.takeDamage(damage);

        var allZero = true;
        // The cell opens only when every pillar, including this one, has zero integrity; the last
        // pillar destroyed schedules the opening, and hits on a destroyed pillar schedule nothing.
        if(wasStanding && !isOpen) {
            for (int i = 0; i < pillars.Count; i++) {
                var pillar = pillars[i];
                if(pillar.integrity > 0.0f) {
                    allZero = false;
                    break;
                }
            }

            if(allZero) {
                GameManager.getInstance().addTimedCallback(100, startOpenCell);
            }
        }

    }

    /// <summary>
    /// Pillars accept any connection regardless of heraldry level, unlike the base access point.
    /// </summary>
    public override int obtainConnectionClearance(LandShip ship, bool query) {
        return MapObject.connectionOpen;
    }

    public override void disconnected() {
        base.disconnected();

        // Clears tracking on every pillar, not just this one, so the radar stops drawing lines
        // from any pillar to the pawn.
        for (int i = 0; i < pillars.Count; i++) {
            var pillar = pillars[i];
            pillar.trackingPlayer = false;
        }

        // Only a standing pillar gets its fence colour back. A destroyed one keeps whatever colour
        // it has.
        if (integrity > 0) {
            render.material.color = electricFenceColor;
        }
    }

    public override void connected() {
        base.connected();
        // The scanning bar counts down while the menu is drawn. When it empties, drawJammerMenu
        // alerts sentinels.
        startTimeoutBar();
    }

    #region jammerMenu

    /// <summary>
    /// Menu callback; lockNum is the sub-lock index, computed as currentMenu minus 3. After opening
    /// the lock it returns to the sub-system list (menu 2). If no lock of this pillar remains
    /// locked, the log is unlocked on every pillar.
    /// </summary>
    private void unlockSubSys(object lockNum) {
        int lockId = (int)lockNum;
        subLocks[lockId] = false;
        currentMenu = 2;

        logUnlocked = true;
        for (int i = 0; i < subLocks.Count; i++) {
            if (subLocks[i] == true) {
                logUnlocked = false;
                break;
            }
        }

        if(logUnlocked) {
            for (int i = 0; i < pillars.Count; i++) {
                var pillar = pillars[i];
                pillar.logUnlocked = true;
            }
        }

        sysMenu.refresh();
    }


    /// <summary>
    /// Draws its own back/unhook item instead of calling the base menu. Ids are 0 for the warning,
    /// 2 for the sub-system list, 3 to 2+numSubLocks for a single lock and 3+numSubLocks for the
    /// log. With 3 locks, menu 4 shows lock 1 and menu 6 shows the log.
    /// </summary>
    public override void drawJammerMenu(int vCursor) {
        if (getTimeoutBarCount() > 0) {
            drawTimeoutBar("scanning", ref vCursor);
        } else {
            sysMenu.drawLine(vCursor, "security breach!");
            vCursor++;
            // sentinelsAlerted is reset on each connect, so sentinels are summoned at most once
            // per connection after the bar empties.
            if (!sentinelsAlerted) {
                alertSentinels();
            }
        }


        if (currentMenu > 0) {
            sysMenu.drawMenuItem(0, "back", selectedMenu, 0);
        } else {
            sysMenu.drawMenuItem(0, "unhook (exit)", sysMenu.unhookJammerSelected);
        }
        sysMenu.drawLine(0, "");


        if (currentMenu == 0) {
            var msg = readText("AltarPillarMapObj.warning");
            sysMenu.drawLongText(vCursor, msg, out vCursor);
            vCursor += 2;
            sysMenu.drawMenuItem(vCursor, "inspect sub-systems", selectedMenu, 2);
        } else if (currentMenu == 2) {


            bool anyLocked = false;
            for (int i = 0; i < numSubLocks; i++) {
                vCursor++;
                if (subLocks[i]) {
                    anyLocked = true;
                    sysMenu.drawMenuItem(vCursor, "sys locked", selectedMenu, (3 + i));
                } else {
                    sysMenu.drawMenuItem(vCursor, "sys open", selectedMenu, (3 + i));
                }
            }

            if (anyLocked) {
                sysMenu.drawMenuItem(0, "log locked", selectedMenu, (3 + numSubLocks));
            } else {
                sysMenu.drawMenuItem(0, "log unlocked", selectedMenu, (3 + numSubLocks));
                vCursor++;
            }

        } else if (currentMenu > 2 && currentMenu < (3 + numSubLocks)) {
            sysMenu.drawLine(vCursor, "sys locked");
            vCursor++;
            sysMenu.drawMenuItem(vCursor, "unlock", unlockSubSys, (currentMenu - 3));
        } else if (currentMenu == (3 + numSubLocks)) {
            sysMenu.drawLine(vCursor, "last log rec.");

            if (logUnlocked) {
                vCursor++;
                var msg = readText("AltarPillarMapObj.securedLog");
                // Text containing '@' is first translated for the land menu, then passed through
                // extractFieldNoteData before display.
                if (msg.Contains("@")) {
                    msg = LandShip.getInstance().extractFieldNoteData(Computer.getInstance().translateString(Computer.landMenuBuffer, msg));
                }
                sysMenu.drawLongText(vCursor, msg, out vCursor);
            } else {
                vCursor++;
                sysMenu.drawText(vCursor, "entry is locked");
            }

        }

    }

    #endregion

    protected override void setData(MapObjData data) {
        base.setData(data);
        data.cellId = cellId;
        data.isOpen = isOpen;


        // If every non-null pillar is already at zero integrity, the cell is saved as open. A save
        // made during the timed opening then loads as open.
        if (!isOpen) {
            bool allCleared = true;
            for (int i = 0; i < pillars.Count; i++) {
                var pillar = pillars[i];
                if (pillar != null) {
                    if (pillar.integrity != 0.0f) {
                        allCleared = false;
                        break;
                    }
                }
            }

            if (allCleared) {
                data.isOpen = true;
            }
        }

    }

    public override void initFromData(MapObjData data) {
        base.initFromData(data);
        // initStates resets isOpen to false and re-registers this pillar, so the saved flag below
        // decides the state.
        initStates();
        cellId = data.cellId;

        if(!isOpen) {
            isOpen = data.isOpen;
            if(isOpen) {
                // openCell also marks every other registered pillar open and hides the cell walls
                // for this cellId.
                openCell();
            }
        }
        
    }
}
