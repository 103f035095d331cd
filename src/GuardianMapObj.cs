/*
 * Runs a map enemy that patrols, spots the player's ship and, if the ship's stealth stays below
 * 50, damages it on the following turn. Each tick, updateTick skips dead or connected guardians
 * and drops back to scouting when off radar or when the ship is off the ground; otherwise
 * execBehaviour steps through the scouting, alerted and attacking states. playerTurnOver decides
 * between attacking and giving up. The sight line in sightVec is written by updateTick and read by
 * drawOnRadar.
 */
using System;
using UnityEngine;

public class GuardianMapObj : BaseAccessPointMapObj
{
    public Color alertedColor;
    public Color offensiveColor;
    public Color deadColor;
    DrawUtil drawUtil;
    GameObject pawn;
    LandShip ship;
    Computer playerComputer;
    int raycastMask;
    MapObjMover mover;
    /// <summary>
    /// Bounds passed to Random.Range for an attack, so each hit removes between 100 and 200 from a
    /// random ship part.
    /// </summary>
    float minDamage = 100;
    float maxDamage = 200;
    /// <summary>
    /// Set and cleared by connected() and disconnected(); while it is true, updateTick only clears
    /// sightVec.
    /// </summary>
    bool connectionEstablished;
    /// <summary>
    /// Sight line relative to the guardian's position; when its length is zero, drawOnRadar draws
    /// nothing.
    /// </summary>
    Vector3 sightVec = new Vector3(0,0,0);
    /// <summary>
    /// Used only by the detection check in execBehaviour; playerTurnOver compares against a literal
    /// 50.
    /// </summary>
    float stealthDiscoveryTreshold = 50f;


    protected override void start()
    {
        base.start();
        addResource(ResourcesCatalogue.newGateKeyResource());
        addResource(ResourcesCatalogue.newFuelResource());
        addResource(ResourcesCatalogue.newRepairKitResource());
        // initStates also runs from initFromData, so every field it sets must be fine to set again
        // after loading.
        initStates();
    }

    void initStates() {
        movingObject = true;
        executesTurn = true;
        drawUtil = new DrawUtil();
        ship = LandShip.getInstance();
        pawn = GameObject.Find("mapPlayerPawn");
        playerComputer = Computer.getInstance();
        // Turn length in ticks: tick == totalTicks marks a new turn, and totalTicks-1 is the last
        // scouting tick of a turn.
        totalTicks = 100;
        state = stateScouting;
        mover = new MapObjMover(transform);
        mover.moveDist = 0.02f;
        mover.minDistFromEnemy = 2f;
        mover.enemiesToLookFor.Add("player");
        storable = true;
        canBeAttacked = true;
        if(integrity <= 0) {
            //Guardian was dead on save reload, avoid pity detection by player
            executesTurn = false;
            canBeAttacked = false;
        }
    }

    public override void takeDamage(float damage)
    {
        // Only a quarter of the damage reaches the base class, so a hit of 200 removes 50
        // integrity; death is recognised only when integrity is exactly 0 afterwards.
        base.takeDamage(damage * 0.25f);
        if (integrity == 0) {
            // executesTurn is cleared just below, so the sound plays only on the first hit that
            // finds the guardian at zero.
            if(executesTurn) {
                ship.playSound("guardianDownSound", 1, false, 1);
            }
            render.material.color = deadColor;
            executesTurn = false;
            resetState();
        }
    }

    /// <summary>
    /// Runs on the last scouting tick; the guardian then waits, alerted, for playerTurnOver.
    /// </summary>
    void startAlertedEnemyTracking() {
        mover.trackEnemy();
        state = stateAlerted;
        trackingPlayer = true;
        playerComputer.sendLogWarn(displayName + " " + playerComputer.translateString(Computer.mainBuffer, "target locked"));
        ship.playSound("turretTracking", 0.5f);
    }

    void resetState() {
        state = stateScouting;
        trackingPlayer = false;
        sightVec *= 0;
        mover.stopTrackingEnemy();
    }

    public override void playerTurnOver() {
        if(trackingPlayer) {
            // At the end of the player's turn, a tracked ship that is still below 50 stealth gets
            // attacked; otherwise the guardian drops the lock and scouts again.
            if(ship.getStealthLevel() < 50f) {
                state = stateAttacking;
            } else {
                resetState();
            }
        }
    }

    protected override void updateTick()
    {
        if(integrity == 0 || connectionEstablished) {
            sightVec *= 0;
            return;
        }
        if(!isVisibleInRadar() || ship.isZeppelingOffGround()) {
            state = stateScouting;
            return;
        }
        execBehaviour();
        if(state != stateScouting) {
            // When alerted or attacking, the line points straight at the player's pawn, with z
            // zeroed to keep it flat on the map.
            sightVec = pawn.transform.position - transform.position;
            sightVec.z = 0;   
        } else {
            // When scouting, the mover's direction is added to the old line and the result is
            // rescaled to mover.range, so the line turns gradually toward the heading.
            sightVec += mover.getTargetDirVec();
            sightVec = sightVec.normalized * mover.range;
        }

        if (tick == totalTicks) {//A new turn has begun
            //(this logic is okay: it's evaluated only once per turn
            // but it does not force computer show out and annoying light flashing)
            if (mover.isInShadowArea()) {
                setMonitorVisibility(false);
            } else if (playerComputer.isBooted()) {
                setMonitorVisibility(true);
            }

            if(state == stateScouting) {
                sightVec *= 0;
            }
            // Volume comes from the player's distance, remapped with bounds 2 and 7 onto 1.2 and
            // 0.1.
            float stompVolume = GameUtils.remap(mover.getDistFromPlayer(), 2f, 7f, 1.2f, 0.1f);
            ship.playSound("guardianCrankingSound", stompVolume);

        }
    }

    void playStompSound() {
        float stompVolume = GameUtils.remap(mover.getDistFromPlayer(), 2f, 7f, 1.2f, 0.1f);
        ship.playSound("guardianStompSound", stompVolume);
    }

    void execBehaviour() {
        // On the first tick of a turn, being within 1.7 of the player occludes the ship's port
        // hole.
        if(tick == 0 && mover.getDistFromPlayer() < 1.7f) {
            //quite creepy... there's an unloyal guardian around!!
            ship.occludePortHole(1);
        }
        if(state == stateScouting) {
            mover.move();
            mover.lookForEnemies();
            // Detection is checked only once per turn, and only while stealth is below
            // stealthDiscoveryTreshold.
            if(tick == totalTicks-1) {//Turn is about to pass
                playStompSound();
                if(mover.hasDetectedEnemy() && ship.getStealthLevel() < stealthDiscoveryTreshold) {
                    startAlertedEnemyTracking();
                } 
            }
        } else if(state == stateAlerted) {
        } else if (state == stateAttacking) {
            mover.move();
            // The attack lands once, at the turn boundary, and resetState then forces a fresh
            // detection before the next attack.
            if(tick == totalTicks) {//Turn is about to pass
                playerComputer.sendLogDanger(displayName + " " + playerComputer.translateString(Computer.mainBuffer, "attacked"));
                ship.takeRandomPartDamage(
                    UnityEngine.Random.Range(minDamage, maxDamage));
                playStompSound();
                resetState();
            }
        }
    }

    public override void drawOnRadar() {
        // A state valued below stateAlerted draws no sight line.
        if(state < stateAlerted) {
            return;
        }
        if(sightVec.magnitude == 0) {
            return;
        }
        GL.Begin(GL.QUADS);
        if(state == stateAttacking) {
            GL.Color(offensiveColor);            
        } else {
            GL.Color(alertedColor);
        }
        // The quad starts 0.5 along the sight direction, away from the guardian's centre, and ends
        // at the tip of sightVec, 0.04 wide.
        drawUtil.drawLine(transform.position + sightVec.normalized * 0.5f, transform.position + sightVec, .04f);
        GL.End();
    }

    public override int obtainConnectionClearance(LandShip ship, bool query)
    {
        // Returns connectionOpen whatever the ship or the query flag.
        return connectionOpen;
    }

    public override void connected() {
        base.connected();
        connectionEstablished = true;
    }

    public override void disconnected() {
        base.disconnected();
        connectionEstablished = false;
    }

    public override void drawJammerMenu(int vCursor) {
        // A dead guardian shows the base menu; a live one shows locked storage and a system check
        // page (menu 3).
        if(integrity == 0) {
            base.drawJammerMenu(vCursor);
            return;
        }
        sysMenu.drawText(vCursor, "storage locked");
        if(currentMenu == 0) {
            sysMenu.drawMenuItem(0, "unhook (exit)", sysMenu.unhookJammerSelected);
            vCursor++;
            sysMenu.drawMenuItem(vCursor, "system check", selectedMenu, 3);
        } else if(currentMenu == 3) {
            sysMenu.drawMenuItem(0, "back", selectedMenu, 0);
            string msg = "";
            if(integrity > 0) {
                msg = playerComputer.translateString(Computer.landMenuBuffer, "alert") + ", " + playerComputer.translateString(Computer.landMenuBuffer, "intruder");
            } else {
                msg = playerComputer.translateString(Computer.landMenuBuffer, "error!");
                
            }
            sysMenu.drawLongText(vCursor, 
                playerComputer.translateString(Computer.landMenuBuffer, "integrity") +":"+ Mathf.RoundToInt(integrity) + "%\n" + 
                playerComputer.translateString(Computer.landMenuBuffer, "current duty:") + "\n" +
                msg, out vCursor);
        }
    }

    public override void initFromData(MapObjData data)
    {
        base.initFromData(data);
        // Runs initStates after the base load, so its integrity check sees the loaded value.
        initStates();
    }
}
