/*
 * Runs a radar turret as a per-tick state machine: sleeping, scouting, alerted, attacking. scout
 * sweeps a sight ray around the turret and locks on to the player pawn or to living wildlife;
 * track swings the sight line onto that target and checks for a clear shot; attacking then deals
 * random damage. resetState is the shared exit back to sleeping, and drawOnRadar draws the sight
 * line in a colour set by the state.
 */
using System;
using UnityEngine;

public class TurretMapObj : BaseAccessPointMapObj
{
	/// <summary>
	/// The player is locked on to and attacked only while ship stealth is below this value.
	/// </summary>
	private float stealthDiscoveryTreshold = 50f;
	private float minDamage = 20f;
	private float maxDamage = 50f;
	private float sightRadius = 5f;
	private Vector3 sightVec = new Vector3(0f,1f,0f);
	public Color passiveColor;
	public Color alertedColor;
	public Color offensiveColor;
	public Color deadColor;
	private DrawUtil drawUtil;
	private float angle;
	private GameObject pawn;
	private GameObject trackedObj;
	private LandShip ship;
	private Computer playerComputer;
	private Vector3 origin;
	private int raycastMask;

	protected override void start()
	{
		base.start();
		spawnResources();
		initStates();
	}
	private void initStates()
	{
		canBeAttacked = true;
		executesTurn = true;
		petsciiFlag = "turretPetscii";
		drawUtil = new DrawUtil();
		angle = UnityEngine.Random.Range(0f,360f);
		ship = LandShip.getInstance();
		pawn = GameObject.Find("mapPlayerPawn");
		playerComputer = Computer.getInstance();
		transloadAllEnabled = false;
		// scout turns 360/totalTicks degrees per tick, so 100 ticks give 3.6 degrees per tick and
		// one full circle per sweep.
		totalTicks = 100;
		int wreckLayer = 11;
		int minelayerLayer = 10;
		int wildLifeLayer = 9;
		// Sight rays only hit colliders on layers 11, 10 and 9.
		raycastMask = (1 << wreckLayer)|(1 << minelayerLayer)|(1 << wildLifeLayer);
		shouldDisplayLog = true;
	}
	public override void takeDamage(float damage)
	{
		base.takeDamage(damage);
		if(integrity == 0f)
		{
			render.material.color = deadColor;
			executesTurn = false;
			resetState();
		}
	}
	private void spawnResources()
	{
		// Integer Range excludes 5, so this adds 1 to 4 random resources; with the three fixed
		// ones that makes 4 to 7 in total.
		int amount = UnityEngine.Random.Range(1,5);
		for(int i=0;i<amount;i++)
		{
			Resource resource = ResourcesCatalogue.instanciateRandomResource();
			resources.Add(resource);
		}
		resources.Add(ResourcesCatalogue.newFuelResource());
		resources.Add(ResourcesCatalogue.newRepairKitResource());
		resources.Add(ResourcesCatalogue.newBatteryResource());
	}
	public override void playerTurnOver()
	{
		if(trackingPlayer)
		{
			if(ship.getStealthLevel()<stealthDiscoveryTreshold)
			{
				state = MapObject.stateAttacking;
			}
			else
			{
				resetState();
			}
		}
		
	}
	protected override void updateTick()
	{
		// Off radar, or with the zeppelin off the ground, the turret sleeps and skips this tick.
		if(!isVisibleInRadar() || ship.isZeppelingOffGround())
		{
			state = MapObject.stateSleeping;
			return;
		}
		
		if(state == MapObject.stateSleeping)
		{
			state = MapObject.stateScouting;
		}
		if(tick==totalTicks && state == MapObject.stateScouting)
		{
			state = MapObject.stateSleeping;
			return;
		}
		origin = transform.position;
		origin.z += 1;
		// main sm
		if(state == MapObject.stateScouting)
		{
			scout();
		}
		else if(state == MapObject.stateAlerted)
		{
			bool ready = track();
			// On the second-to-last tick: no clear shot resets; a clear shot at wildlife attacks
			// at once, while a player lock waits for playerTurnOver.
			if(tick==totalTicks-1)
			{
				if(!ready)
				{
					resetState();
				}
				else if(ready && !trackingPlayer)
				{
					state = MapObject.stateAttacking;
				}
			}
		}
		else if(state==MapObject.stateAttacking)
		{
			bool ready = track();
			// Damage is a float from 20 to 50; without a shot by tick totalTicks-1 the turret
			// gives up.
			if(ready)
			{
				if(trackingPlayer)
				{
					ship.takeRandomPartDamage(UnityEngine.Random.Range(minDamage,maxDamage));
				}
				else if(ready)
				{
					MapObject mapObject = trackedObj.GetComponent<MapObject>();
					mapObject.takeDamage(UnityEngine.Random.Range(minDamage,maxDamage));
				}
				resetState();
				endTurn();
			}
			else
			{
				if(tick==totalTicks-1)
				{
					resetState();
				}
			}
		}
	}
	private bool hasPlayerInRange()
	{
		// True when the pawn is strictly closer than sightRadius, 5 units, measured in 3D.
		Vector3 vec = pawn.transform.position - transform.position;
		float mag = vec.magnitude;
		if(mag < sightRadius)
		{
			return true;
		}
		return false;
	}

	private void scout()
	{
		float increment = 360f/totalTicks;
		// A decreasing angle turns the sweep clockwise; the rescaled sightVec only sets the drawn
		// line length, either sightRadius or the hit distance.
		angle -= increment;
		float angle2Rad = Mathf.PI / 180;
		sightVec.x = (float)Math.Cos(angle * angle2Rad);
		sightVec.y = (float)Math.Sin(angle * angle2Rad);
		sightVec.z = 0f;
		Ray ray = new Ray(origin, sightVec);
		sightVec.Normalize();
		sightVec *= sightRadius;
		RaycastHit raycastHit;
		if (Physics.Raycast(ray, out raycastHit, sightRadius,raycastMask))
		{
			sightVec.Normalize();
			sightVec *= raycastHit.distance;
			Collider hitCollider = raycastHit.collider;
			if(hitCollider.tag == "player")
			{
				if(ship.getStealthLevel() < stealthDiscoveryTreshold)
				{
					trackedObj = pawn;
					playerComputer.sendLogWarn(displayName + " "+playerComputer.translateString(Computer.mainBuffer,"target locked"));
					trackingPlayer = true;
					state = MapObject.stateAlerted;
					trackingPlayer = true;
					ship.playSound("turretTracking",0.5f);
				} 
			}
			else if(hitCollider.tag=="wildlife")
			{
				MapObject hitMapObject = hitCollider.gameObject.GetComponent<MapObject>();
				if(hitMapObject.isVisibleInRadar() && hitMapObject.getIntegrity()>0f)
				{
					trackedObj = hitCollider.gameObject;
					state = MapObject.stateAlerted;
				} 
			}
		}
		if(tick==totalTicks-1 && trackedObj==null)
		{
			resetState();
		}
	}
	private void resetState()
	{
		// Zeroing sightVec collapses the radar line, and track later lerps from this zero vector.
		sightVec *= 0f;
		angle = UnityEngine.Random.Range(0f,360f);
		state = MapObject.stateSleeping;
		trackedObj = null;
		trackingPlayer = false;
	}
	private bool track()
	{
		if(trackedObj == null)
		{
			return false;
		}
		Vector3 vec = trackedObj.transform.position - origin;
		vec.z = 0;
		// With totalTicks 100 the divisor is 50: at tick 25 amount is 0.5, and from tick 50 it is
		// 1. Lerping from the already moved sightVec eases the line toward the target.
		float amount = ((float)tick)/(totalTicks/2);
		if(amount>1f)
		{
			amount = 1f;
		}
		sightVec = Vector3.Lerp(sightVec,vec,amount);
		sightVec.z = 0;
		if(amount<1f)
		{
			return false;
		}
		// The shot counts only if the first collider on the masked layers within sightRadius is
		// the target itself.
		Ray ray = new Ray(origin, vec);
		RaycastHit raycastHit;
		if (Physics.Raycast(ray, out raycastHit, sightRadius,raycastMask))
		{
			GameObject hitObject = raycastHit.collider.gameObject;
			if(hitObject != trackedObj)
			{
				return false;
			}
			return true;
		}
		return false;
	}
	public override void drawOnRadar()
	{
		if(state == MapObject.stateSleeping)
		{
			return;	
		}
		// draw
		GL.Begin(GL.QUADS);
		if(state == MapObject.stateScouting)
		{
			GL.Color(passiveColor);
		}
		else if(state == MapObject.stateAlerted)
		{
			GL.Color(alertedColor);
		}
		else if(state == MapObject.stateAttacking)
		{
			GL.Color(offensiveColor);
		}
		drawUtil.drawLine(transform.position,transform.position+sightVec,0.04f);
		GL.End();
	}
	public override void connected()
	{
		base.connected();
		startTimeoutBar();
	}
	public override void drawJammerMenu(int vCursor)
	{
		// Sentinels are alerted once the timeout bar runs out, and only the first time because of
		// the sentinelsAlerted check.
		if(getTimeoutBarCount()>0)
		{
			drawTimeoutBar("scanning",ref vCursor);
		}
		else
		{
			drawTimeoutBarResult("error: no heraldry found","security breach!",ref vCursor);
			if(!sentinelsAlerted)
			{
				alertSentinels();
			}
		}
		base.drawJammerMenu(vCursor);
	}

	public override void initFromData(MapObjData data)
	{
		base.initFromData(data);
		// Restored turrets need the runtime references and flags that save data does not carry; a
		// destroyed one stays without turns.
		initStates();
		// initStates sets executesTurn to true, so this line must follow it.
		executesTurn = integrity > 0f;
	}
}
