/*
 * Drives a hostile map object that patrols, notices the player, locks on and fires at a random
 * ship part. Each tick, updateTick runs execBehaviour, which moves while scouting and, on the tick
 * before the cycle ends, locks on if the mover has seen the player and ship stealth is under 50.
 * playerTurnOver then turns a lock into an attack or drops it, and the attack fires once at the
 * last tick before going back to scouting. A jammer connection pauses all of this, and its menu
 * can deactivate the sentinel, after which its storage opens.
 */
using UnityEngine;
using System;

public class SentinelMapObj : BaseAccessPointMapObj {
    /// <summary>
    /// Bounds for the damage of a hit. The float overload of Random.Range includes both ends, so a
    /// hit deals 50 to 100.
    /// </summary>
    float minDamage = 50f;
    float maxDamage = 100f;
    public Color alertedColor;
    public Color offensiveColor;
    public Color deadColor;

    DrawUtil drawUtil;
    GameObject pawn;
    LandShip ship;
    Computer playerComputer;
    int raycastMask;

    //movement
    MapObjMover mover;

    //sightvec
    Vector3 sightVec = new Vector3(0,0,0);

    //state
    bool connectionEstablished = false;
    /// <summary>
    /// Stealth level below which a scout that has detected the player locks on. playerTurnOver uses
    /// its own literal 50 to decide whether the lock holds.
    /// </summary>
    float stealthDiscoveryTreshold = 50f;
    /// <summary>
    /// Static, so it is shared by every sentinel: only one tracking sound started by execBehaviour
    /// plays at a time across all of them.
    /// </summary>
    static AudioSource lastPlayedSound;
    //overrides from MapObject
    protected override void start() {
        base.start();

        // Loot the sentinel carries; the storage page only shows it once integrity is no longer
        // above 0.
        addResource(ResourcesCatalogue.newFuelResource());
        addResource(ResourcesCatalogue.newRepairKitResource());
        addResource(ResourcesCatalogue.newBatteryResource());
        initStates();
    }

    /// <summary>
    /// Also called from initFromData, so everything a loaded sentinel needs, including the mover
    /// and the cached singletons, has to be set here rather than only in start.
    /// </summary>
    void initStates() {
        movingObject = true;
        canBeAttacked = true; 
        integrity = 100f;
        executesTurn = true;
        drawUtil = new DrawUtil();
        ship = LandShip.getInstance();
        pawn = GameObject.Find("mapPlayerPawn");
        playerComputer = Computer.getInstance();
        // Length of one behaviour cycle in ticks. execBehaviour acts on tick 0, on tick totalTicks
        // - 1 and on tick totalTicks.
        totalTicks = 100;
        state = stateScouting;
        
        mover = new MapObjMover(transform);
        mover.moveDist = 0.02f;
        mover.minDistFromEnemy = 2f;
        // The mover treats only objects looked up under "player" as enemies.
        mover.enemiesToLookFor.Add("player");

        storable = false;
    }

    /// <summary>
    /// Death is detected only when integrity is exactly 0 after base.takeDamage. The sentinel then
    /// turns deadColor, stops taking turns and drops any lock.
    /// </summary>
    public override void takeDamage(float damage) {
        base.takeDamage(damage);
        if(integrity == 0f) {
            render.material.color = deadColor;
            executesTurn = false;
            resetState();
        }
    }

    void startAlertedEnemyTracking() {
        mover.trackEnemy();
        state = stateAlerted;
        trackingPlayer = true;
        playerComputer.sendLogWarn(displayName + " " + playerComputer.translateString(Computer.mainBuffer, "target locked"));
        ship.playSound("turretTracking", 0.5f);
    }

    /// <summary>
    /// Zeroing sightVec also hides the radar line, because drawOnRadar skips a zero-length vector.
    /// </summary>
    void resetState() {
        state = stateScouting;
        trackingPlayer = false;
        sightVec *= 0;
        mover.stopTrackingEnemy();
    }

    /// <summary>
    /// A locked sentinel attacks only if stealth is still under 50. For example, stealth 40
    /// switches it to attacking, while 60 drops it back to scouting.
    /// </summary>
    public override void playerTurnOver() {
        //if target locked, check stealth every turn
        if(trackingPlayer) {
            if(ship.getStealthLevel() < 50f) {
                state = stateAttacking;
            } else {
                resetState();
            }
        }
    }

    //main behaviour
    protected override void updateTick() {
        // Zeroing sightVec here keeps drawOnRadar from drawing a stale line while the sentinel is
        // idle.
        if((integrity == 0f) || connectionEstablished) { //jammer connection ongoing or sentinel destroyed
            sightVec *= 0f;
            return;
        }

        // Out of radar range, or while the zeppelin is off the ground, the state falls back to
        // scouting and no behaviour runs this tick.
        if(!isVisibleInRadar() || ship.isZeppelingOffGround()) {
            state = stateScouting;
            return;
        }

        execBehaviour();
        
        //for drawing purposes
        if(state != stateScouting) {
            // While alerted or attacking, the line points straight at the player's pawn. z is
            // flattened so the length is measured on the map plane.
            sightVec = pawn.transform.position - transform.position;
            sightVec.z = 0f;
        } else {
            // While scouting, the line turns gradually toward the mover's heading and is rescaled
            // to the mover's range on every tick.
            sightVec += mover.getTargetDirVec();
            sightVec = sightVec.normalized * mover.range;
        }

        //if moving alone (scouting) check hiding spots
        if(tick == totalTicks) {
            if(mover.isInShadowArea()) {
                setMonitorVisibility(false);
            } else {
                if(playerComputer.isBooted()) //dont show if port hole purposefully closed.
                    setMonitorVisibility(true);
            }
            if(state == stateScouting) {
                sightVec *= 0;
            }
        }
    }


    void execBehaviour() {
        // At the start of each cycle, the port hole is occluded if the player is within 1.7 units.
        // The tracking-sound volume comes from GameUtils.remap over distances 5 to 1 and volumes
        // 0.1 to 2.
        if(tick == 0) {
            float playerDist = mover.getDistFromPlayer();
            if(playerDist < 1.7f) {
                ship.occludePortHole(1f);
            }
            // A new tracking sound starts only when none is recorded; a finished one is cleared
            // here and replaced at a later cycle start. If Ship.playSound finds no idle source it
            // returns null, and the next cycle tries again.
            if(lastPlayedSound == null) {
                float vol = GameUtils.remap(playerDist, 5f, 1f, 0.1f, 2f);
                lastPlayedSound = ship.playSound("turretTracking", vol, false, 0.5f);
            } else {
                if(!lastPlayedSound.isPlaying)
                    lastPlayedSound = null;
            }
            
            
        }
            

        // The alerted state does nothing in this method; it waits for playerTurnOver to choose
        // between attacking and resetting.
        if(state == stateScouting) {
            mover.move();
            mover.lookForEnemies();
            // Detection only counts on the tick before the cycle ends, and only while ship stealth
            // is below stealthDiscoveryTreshold.
            if((tick == (totalTicks - 1)) && mover.hasDetectedEnemy() && (ship.getStealthLevel() < stealthDiscoveryTreshold)) {
                startAlertedEnemyTracking();
            }
        } else if(state == stateAlerted) {
            
        } else if(state == stateAttacking) {
            mover.move();
            if(tick == totalTicks) {
                // Range(0, 100) yields 0 to 99 and only 31 to 99 hit, so 69 rolls in 100 deal
                // damage.
                if(UnityEngine.Random.Range(0, 100) > 30) { //if doesnt miss
                    playerComputer.sendLogDanger(displayName + " " + playerComputer.translateString(Computer.mainBuffer, "attacked"));
                    ship.takeRandomPartDamage(UnityEngine.Random.Range(minDamage, maxDamage));
                } else {
                    playerComputer.sendLogWarn(displayName + " " + playerComputer.translateString(Computer.mainBuffer, "missed"));
                }
                // Each lock gives one shot: afterwards the sentinel scouts again and has to detect
                // the player anew.
                resetState();
            }
        }
    }


    //actual game behaviour
    public void forceTargetPlayer() { //this one was intentionally spotted
        // Hands the pawn to the mover directly, bypassing the scouting detection step.
        mover.forceTracking(pawn);
    }

    public override void drawOnRadar() {
        if(state < MapObject.stateAlerted)
            return;

        if(sightVec.magnitude == 0f)
            return;
        GL.Begin(GL.QUADS);
        if(state == MapObject.stateAttacking)
            GL.Color(offensiveColor);
        else 
            GL.Color(alertedColor);

        // The line starts half a unit out from the sentinel and ends at sightVec's tip, 0.04 wide,
        // inside the GL quad batch opened above.
        drawUtil.drawLine(transform.position + sightVec.normalized * 0.5f, transform.position + sightVec, 0.04f);
        GL.End();
    }

    public override void connected() {
        base.connected();
        // Setting connectionEstablished makes updateTick idle until disconnected clears it.
        startTimeoutBar();
        connectionEstablished = true;
    }

    public override void disconnected() {
        base.disconnected();
        connectionEstablished = false;
    }


    //displaying
    void deactivatingDone(object subject) {
        // Passing the remaining integrity as damage is meant to take the sentinel to 0, which
        // takeDamage turns into the dead state. The menu then goes back to the main page and the
        // jammer menu.
        takeDamage(integrity);
        currentMenu = 0;
        sysMenu.returnToJammerMenu(null);
    }
    void deactivateSentinelPressed(object subject) {
        // Runs a 100-step progress bar and calls deactivatingDone when it completes.
        sysMenu.startProgress(100, "deactivating", "progress:", "deactivated", deactivatingDone);
        Ship.getInstance().playSound("beepOnSound", 0.5f, false, 0.4f);
    }

    //drawJammerMenu, available while connecting
    public override void drawJammerMenu(int vCursor) {
        // While the timeout bar is still counting, it shows scanning. Once it runs out,
        // reinforcements are alerted a single time, guarded by sentinelsAlerted.
        if(getTimeoutBarCount() > 0) {
            drawTimeoutBar("scanning", ref vCursor);
        } else {
            drawTimeoutBarResult("error, no heraldry", "!reinforcements alerted!", ref vCursor);

            if(!sentinelsAlerted) {
                alertSentinels();
            }
        }
        

        // Page 0 lists storage (only while loot remains) and system check. The numbers 1 and 3
        // passed with selectedMenu match the currentMenu pages handled below.
        if(currentMenu == 0) {
            if(resources.Count > 0) {
                sysMenu.drawMenuItem(vCursor, "storage", selectedMenu, 1);
                vCursor++;
            }
            vCursor++;
            sysMenu.drawMenuItem(vCursor, "system check", selectedMenu, 3);
        } else if(currentMenu == 1) {
            // Storage stays locked while the sentinel is alive; only a destroyed one shows its
            // resources.
            if(integrity > 0f) {
                sysMenu.drawLongText(vCursor, "storage locked while sentinel is performing duty.", out vCursor);
            } else {
                drawResourcesMenu(ref vCursor);
            }
        } else if(currentMenu == 3) {
            string dutyDisplay = "";
            if(integrity > 0f) {
                dutyDisplay = playerComputer.translateString(Computer.landMenuBuffer, "security breach!");
            } else {
                dutyDisplay = playerComputer.translateString(Computer.landMenuBuffer, "error!");
            }
            sysMenu.drawLongText(vCursor,
                playerComputer.translateString(Computer.landMenuBuffer, "integrity:") + Mathf.RoundToInt(integrity) + "%\n" +
                playerComputer.translateString(Computer.landMenuBuffer, "current duty:") + "\n" +
                dutyDisplay
            , out vCursor);
            if(integrity > 0f) {
                vCursor += 2;
                sysMenu.drawMenuItem(vCursor, "deactivate", deactivateSentinelPressed, null);
            }
        }

        // Sub-pages end with a back item on the line above the bottom; the main page puts the
        // unhook item there instead.
        if(currentMenu > 0) {
            vCursor = sysMenu.getBottomLine() - 1;
            sysMenu.drawMenuItem(vCursor, "back", selectedMenu, 0);
            return;
        }

        vCursor = sysMenu.getBottomLine() - 1;
        sysMenu.drawMenuItem(vCursor, "unhook (exit)", sysMenu.unhookJammerSelected, null);
    }

    public override void initFromData(MapObjData data) {
        base.initFromData(data);
        initStates();
        // initStates sets a new sentinel's full integrity; a loaded one keeps its saved integrity,
        // and a destroyed one stays without turns.
        integrity = data.integrity;
        executesTurn = integrity > 0f;
    }
}
