using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Steering helper for a map unit: wanders by stepping its heading, chases a visible tracked target
/// and stops at obstacles. It is not a component; the owner must call lookForEnemies, trackEnemy
/// and move.
/// </summary>
public class MapObjMover{

	/** Minimum distance from enemies. */
	public float minDistFromEnemy = 0f;

	private Transform transform;

	/** Direction vector of movement. */
	private Vector3 dirVec;

	/** Direction things should be pointed towards. */
	private Vector3 targetDirVec;

	/** Direction things should be pointed towards at an angle. */
	private float targetDirAngle;

	/** Move distance. */
	public float moveDist = 0.1f;

	/** Range. */
	public float range = 5f;

	/** It won't move for this angle in the direction of an obstacle if obstacle is closer than this distance. */
	private float lookAheadDist = 1f;

	private bool directionProcessingDone = true;
	private float angleIncr = 36f;
	private GameObject closestDetectedObject;

	/** List of which GameObjects this object can chase or run from. */
	public List<string> enemiesToLookFor = new List<string>();
	private RadarComp radar;
	private GameObject pawn;
	private bool readyToAttack;
	private GameObject trackGameObject;
	private int raycastMask;
	private LandShip landShip;
	private bool isInShadow;
	private bool moving;

	/// <summary>
	/// Starts with a random heading so units spawned together do not all leave the same way.
	/// </summary>
	public MapObjMover(Transform transform){
		pawn = GameObject.Find("mapPlayerPawn");
		radar = RadarComp.getInstance();
		this.transform = transform;
		landShip = LandShip.getInstance();
		float deg2rad = Mathf.Deg2Rad;
		targetDirAngle = UnityEngine.Random.Range(0f, 360f);
		float x = (float)System.Math.Cos(targetDirAngle * deg2rad);
		float y = (float)System.Math.Sin(targetDirAngle * deg2rad);
		dirVec.x = x;
		dirVec.y = y;
		targetDirVec = dirVec;
		// Raycasts only consider layers 9, 10 and 11.
		int mask0 = 1 << 11;
		int mask1 = 1 << 10;
		int mask2 = 1 << 9;
		raycastMask = mask0 | mask1 | mask2;
	}

	public bool isInShadowArea(){
		return isInShadow;
	}

	public bool isReadyToAttack(){
		return readyToAttack;
	}

	/**
	 * Decide the new direction the npc should move.
	 */
	public void decideNewDirection(){
		// Cleared first so it stays true only while the tracked target is in direct line of sight
		// within range.
		readyToAttack = false;
		Vector3 pos = transform.position;
		// Rays start one unit further along z than the object itself.
		pos.z += 1f;
		if(trackGameObject != null){
			Vector3 dirToTarget = trackGameObject.transform.position - transform.position;
			dirToTarget.z = 0;
			Ray ray = new Ray(pos, dirToTarget);
			RaycastHit hit;
			if(Physics.Raycast(ray, out hit, range, raycastMask)){
				// A hit on anything else means the target is blocked, so the code falls back to
				// wandering.
				if(hit.collider.gameObject == trackGameObject){
					targetDirVec = dirToTarget;
					targetDirVec.Normalize();
					readyToAttack = true;
					return;
				}
			}
		}
		// Wandering sweeps the heading in 36 degree steps and reverses at the ends, so it swings
		// between about 0 and 360 degrees instead of growing without limit.
		targetDirAngle += angleIncr;
		if(targetDirAngle > 360){
			angleIncr = -36f;
		}else if(targetDirAngle < 0){
			angleIncr = 36f;
		}
		float deg2rad = Mathf.Deg2Rad;
		float x = (float)System.Math.Cos(targetDirAngle * deg2rad);
		float y = (float)System.Math.Sin(targetDirAngle * deg2rad);
		Vector3 newDirVec = new Vector3(x, y, 0f);
		Ray lookAheadRay = new Ray(pos, newDirVec);
		RaycastHit lookAheadHit;
		// While the new heading is blocked within lookAheadDist, directionProcessingDone stays
		// false, so move() retries with the next step each tick.
		if(!Physics.Raycast(lookAheadRay, out lookAheadHit, lookAheadDist, raycastMask)){
			directionProcessingDone = true;
		}
		targetDirVec = newDirVec;
	}

	/** Returns direction this object should look at. */
	public Vector3 getTargetDirVec(){
		return targetDirVec;
	}

	/** Returns true if this enemy is tracking an enemy. False otherwise. */
	public bool isTrackingEnemy(){
		if(trackGameObject != null){
			return true;
		}
		return false;
	}

	public void forceTracking(GameObject target){
		trackGameObject = target;
		decideNewDirection();
	}

	/** Returns true if this enemy is tracking the player. False otherwise. */
	public bool isTrackingPlayer(){
		if(trackGameObject == pawn){
			return true;
		}
		return false;
	}

	/** Track the nearest enemy */
	public void trackEnemy(){
		// An existing target is kept; a closer detection does not replace it until
		// stopTrackingEnemy clears it.
		if(trackGameObject == null){
			trackGameObject = closestDetectedObject;
		}
		decideNewDirection();
	}

	/** Stop tracking enemy */
	public void stopTrackingEnemy(){
		trackGameObject = null;
		closestDetectedObject = null;
		decideNewDirection();
	}

	/** Get ditance from tracked enemy. */
	public float getDistFromTrackedGameObj(){
		float distFromEnemy = 0f;
		if(trackGameObject != null){
			distFromEnemy = (transform.position - trackGameObject.transform.position).magnitude;
		}
		return distFromEnemy;
	}

	/** Get distance from player. */
	public float getDistFromPlayer(){
		return (transform.position - pawn.transform.position).magnitude;
	}

	/** Look for enemies. */
	public void lookForEnemies(){
		closestDetectedObject = null;
		float distFromPlayer = (transform.position - pawn.transform.position).magnitude;
		// Large starting value so the first valid candidate always wins when the player is not
		// detected.
		float closestDist = 99999;
		/** This object trackGameObject player only if the distance between this object and player is lesser than range
		 * and the player isn't on stealth mode. */
		if(distFromPlayer < range && landShip.getStealthLevel() < 50){
			closestDist = distFromPlayer;
			closestDetectedObject = pawn;
		}
		List<MapObject> otherObjects = radar.getVisibleMapObjects();

		for(int i = 0; i < otherObjects.Count; i++){
			MapObject obj = otherObjects[i];
			// Destroyed objects, with integrity 0 or less, are ignored.
			if(enemiesToLookFor.Contains(obj.gameObject.tag) && obj.getIntegrity() > 0){
				float dist = (obj.transform.position-transform.position).magnitude;
				if(dist < closestDist && dist < range){
					closestDist = dist;
					closestDetectedObject = obj.gameObject;
				}
			}
		}
	}

	/** Get enemy in range */
	public GameObject getEnemyInRange(){
		return closestDetectedObject;
	}

	/** Returns true if this object has detected the player. */
	public bool hasDetectedPlayer(){
		if(closestDetectedObject == pawn){
			return true;
		}
		return false;
	}

	/** Returns true if this object has detected an enemy. */
	public bool hasDetectedEnemy(){
		if(closestDetectedObject != null){
			return true;
		}
		return false;
	}

	/** Returns true if this object is moving. */
	public bool isMoving(){
		return moving;
	}

	/** Move object. */
	public void move(){
		moving = false;
		if(!directionProcessingDone){
			decideNewDirection();
		}
		Vector3 pos = transform.position;
		pos.z += 1f;
		// Normalized again because the previous tick scaled dirVec by moveDist or zeroed it.
		dirVec.Normalize();
		/** The lower rate value results in smoother movement. */
		dirVec = Vector3.Lerp(dirVec, targetDirVec, 0.1f);
		dirVec *= moveDist;
		Ray ray = new Ray(pos, dirVec);
		RaycastHit hit;
		// This ray has no layer mask, so any collider within one step blocks movement and forces a
		// new direction.
		if(Physics.Raycast(ray, out hit, moveDist)){
			dirVec *= 0;
			directionProcessingDone = false;
		}
		if(trackGameObject != null){
			float trackedObjDist = (trackGameObject.transform.position - transform.position).magnitude;
			// Stops closing in once inside minDistFromEnemy; with the default 0 this never
			// triggers.
			if(trackedObjDist < minDistFromEnemy){
				directionProcessingDone = false;
				dirVec *= 0;
			}
		}
		transform.position += dirVec;
		moving = dirVec != Vector3.zero;
		// Not highlighted by radar counts as being in shadow.
		isInShadow = !radar.checkMapPointIsHighlighted(transform.position);
	}

}
