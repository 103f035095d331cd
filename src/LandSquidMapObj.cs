/*
 * Runs a land squid on the map as a per-turn state machine. It sleeps, then scouts while
 * wandering, becomes alerted when its mover detects the player or another enemy, and attacks once
 * close enough. The base MapObject.FixedUpdate drives each turn as a series of updateTick calls,
 * and most decisions fall on tick totalTicks-1. playerTurnOver moves a squid that tracks the
 * player into attacking unless the ship's stealth level is 50 or more. While alerted or attacking
 * the player, drawOnRadar draws a line from the squid to the player pawn.
 */
using UnityEngine;
using System;

public class LandSquidMapObj : MapObject {
    public Color deadColor;
    public Color alertedColor;
    public Color offensiveColor;
    private float minDamage = 50f;
    private float maxDamage = 100f;

    private DrawUtil drawUtil;
    private LandShip ship;
    private Computer playerComputer;
    private int raycastMask;
    private MapObjMover mover;
    private bool attacked;
    private GameObject pawn;
    /// <summary>
    /// Static, so it is shared by every land squid: only one ambient squid sound is started at a
    /// time across all instances, and it is cleared once it stops playing.
    /// </summary>
    private static AudioSource lastPlayedSound;
    protected override void start () { 
		base.start();
        // Starting integrity is random between 50 and 100.
        integrity = UnityEngine.Random.Range(50f, 100f);
        movingObject = true;
        drawUtil = new DrawUtil();
        canBeAttacked = true;
        executesTurn = true;

        ship = LandShip.getInstance();
        pawn = GameObject.Find("mapPlayerPawn");
        playerComputer = Computer.getInstance();
        // With 100 ticks per turn, the once-per-turn checks below run on tick 99.
        totalTicks = 100;

        mover = new MapObjMover(transform);

        mover.moveDist = 0.01f;
        
        // The mover keeps 1.5 units from a target and searches for the "player" and "enemy"
        // targets.
        mover.minDistFromEnemy = 1.5f;
        mover.enemiesToLookFor.Add("player");
        mover.enemiesToLookFor.Add("enemy");
        storable = false;
	}

    public override void takeDamage(float damage){
        // An already dead squid ignores further hits, so the death changes run once. The dead
        // color then replaces the no-integrity color that base.takeDamage sets.
        if (integrity == 0f) {
            return;
        }
        base.takeDamage(damage);
        if (integrity == 0f) {
            render.material.color = deadColor;
            // With executesTurn false, MapObject.FixedUpdate runs no more ticks for this squid.
            executesTurn = false;
            state = stateSleeping;
        }
    }

    public override void playerTurnOver() {
        
        // Only a squid already tracking the player reacts here: a low stealth level turns it to
        // attacking, and otherwise it gives up.
        if (trackingPlayer) {
            if (ship.getStealthLevel() < 50){
                state = stateAttacking;
            } else {
                resetState();
            }
        }
   }

   /// <summary>
   /// Returns to sleeping, which becomes scouting on the next tick. It restores the slow wandering
   /// step and drops the mover's target.
   /// </summary>
   private void resetState(){
        state = stateSleeping;
        trackingPlayer = false;
        attacked = false;
        mover.moveDist = 0.01f;
        mover.stopTrackingEnemy();
   }

    protected override void updateTick() {

        // Dead or off-radar squids return early, so they also skip the icon visibility update at
        // the end of the turn.
        if (integrity == 0f) {
            trackingPlayer = false;
            return;
        }

        if (!isVisibleInRadar() || ship.isZeppelingOffGround()) {
            state = stateSleeping;
            trackingPlayer = false;
            return;
        }
        
        if (state == stateSleeping) {
            // Sleeping switches to scouting in the same tick, so the squid moves again at once.
            state = stateScouting;
        }
        
        if (state == stateScouting) {
            mover.move();
            if (tick == (totalTicks-1)) {
                mover.lookForEnemies();
                if (mover.hasDetectedEnemy()){
                    state = stateAlerted;
                    // An alerted squid steps at 0.05, but the alerted branch sets 0.001 again on
                    // each of its ticks.
                    mover.moveDist = 0.05f;
                    if (mover.hasDetectedPlayer()){
                        trackingPlayer = true;
                        playerComputer.sendLogWarn(displayName + " " + playerComputer.translateString(Computer.mainBuffer, "aggressive activity"));
                    }
                    float pitch = UnityEngine.Random.Range(0.5f, 1f);
                    // Integer Random.Range excludes its upper bound, so the roar id is 1, 2 or 3.
                    int soundId = UnityEngine.Random.Range(1,4);
                    ship.playSound("landsquidRoar" + soundId, pitch);
                }
            }

            if (lastPlayedSound == null) {
                float distWithPlayer = mover.getDistFromPlayer();

                // Within 1.7 units of the player, the ship's porthole is occluded.
                if (distWithPlayer < 1.7f) {
                    LandShip.getInstance().occludePortHole(1f);
                }

                // The arguments pair distance 4 with volume 0.1 and distance 1 with volume 1, so a
                // nearer squid plays louder.
                float vol = GameUtils.remap(distWithPlayer, 4f, 1f, 0.1f, 1f);
                
                // This picks 1 or 2.
                int rand = UnityEngine.Random.Range(1,3);
                lastPlayedSound = ship.playSound("landSquid" + rand, vol);
            } else if (!lastPlayedSound.isPlaying) {
                lastPlayedSound = null;
            }

        } else if (state == stateAlerted) {
            mover.moveDist = 0.001f;
            mover.move();
            
            if (tick == (totalTicks-1)) {
                
                int chance = UnityEngine.Random.Range(0, 100);
                // Values 51 to 99 pass, so the mover tracks its enemy with a chance of 49 in 100.
                if (chance > 50){
                    mover.trackEnemy();
                } else {
                    mover.stopTrackingEnemy();
                }
            }

            if (trackingPlayer){
                // A player-tracking squid gives up when the pawn is more than 5 units away.
                if ((pawn.transform.position - transform.position).magnitude > 5){
                    resetState();
                }
            } else {
                // Against a non-player enemy, the squid attacks as soon as the mover reports it is
                // ready.
                if (mover.isReadyToAttack()){
                    
                    state = stateAttacking;
                }
            }
        } else if (state == stateAttacking) {
            if (!attacked) {
                if (trackingPlayer) {
                    mover.moveDist = 0.05f;
                    mover.trackEnemy();
                    mover.move();
                    // The hit lands only within 2 units and when the mover is ready. The damage
                    // goes to a random ship part and is between minDamage and maxDamage.
                    if ((pawn.transform.position - transform.position).magnitude < 2 && mover.isReadyToAttack()){
                        attacked = true;
                        playerComputer.sendLogDanger(displayName + " " + playerComputer.translateString(Computer.mainBuffer, "attacked"));
                        ship.takeRandomPartDamage(UnityEngine.Random.Range(minDamage, maxDamage));
                        resetState();
                    }
                } else {
                    // This is the branch for another map object. The hit uses that object's own
                    // takeDamage, which for another squid can kill it.
                    GameObject enemy = mover.getEnemyInRange();
                    if ((enemy.transform.position - transform.position).magnitude < 2){
                        attacked = true;
                        enemy.GetComponent<MapObject>().takeDamage(UnityEngine.Random.Range(minDamage, maxDamage));
                        resetState();
                    }
                }
            }
            // An attack lasts at most until tick 99, and then the squid resets whether or not it
            // hit.
            if (tick == (totalTicks-1)) {
                resetState();
            }
        }
        if (tick == (totalTicks-1)) {
            // The icon is hidden in shadow areas. Elsewhere it is shown only while the player
            // computer is booted, and otherwise it is left as it was.
            if (mover.isInShadowArea()) {
                setMonitorVisibility(false);
            } else {
                if (playerComputer.isBooted()) {
                    setMonitorVisibility(true);
                } 
            }  
        }
    }

    public override void drawOnRadar() {
        // This relies on the state constants being ordered, so sleeping and scouting squids draw
        // nothing.
        if (state < stateAlerted) {
            return;
        }

        if (!trackingPlayer) {return;}

        GL.Begin(GL.QUADS);
        if (state == stateAlerted) {
            GL.Color(alertedColor);
        } else if (state == stateAttacking) {
            GL.Color(offensiveColor);
        } 
        // The line from squid to pawn is drawn 0.04 thick inside the GL.QUADS block, in the color
        // of the current state.
        drawUtil.drawLine(transform.position, pawn.transform.position, 0.04f);

        GL.End();
    }
}
