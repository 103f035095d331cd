/*
 * A roaming map enemy that patrols, spots the player and escalates to forcing a jamming link,
 * during which its timeout bar drains toward a sentinel alert. start and initStates set up the
 * unit. updateTick then runs execBehaviour's state machine on each tick, while playerTurnOver
 * moves the unit between states once per player turn. The shared fields state, trackingPlayer and
 * tick (checked against totalTicks) link these paths. takeDamage ends all behaviour once integrity
 * reaches zero.
 */
using System;
using UnityEngine;

public class EnemyNauticrawlMapObj : BaseAccessPointMapObj
{
	public Color alertedColor;
	public Color offensiveColor;
	public Color deadColor;

	private DrawUtil drawUtil;
	private LandShip ship;
	private Computer playerComputer;
	private int raycastMask;
	private MapObjMover mover;
	private GameObject pawn;
	/// <summary>
	/// Detection only starts tracking below this stealth level; playerTurnOver compares against its
	/// own literal 50.
	/// </summary>
	private float stealthDiscoveryTreshold = 50f;

	protected override void start()
	{
		base.start();
		initStates();
		addResource(ResourcesCatalogue.newFuelResource());
		addResource(ResourcesCatalogue.newBatteryResource());
		// Range with int bounds excludes 3, so each of the three boosts has equal odds.
		int boostPick = UnityEngine.Random.Range(0, 3);
		if(boostPick == 0)
			addResource(ResourcesCatalogue.newEngineBoostResource());
		else if(boostPick == 1)
			addResource(ResourcesCatalogue.newCloakBoostResource());
		else
			addResource(ResourcesCatalogue.newHullDeflectorResource());
	}

	private void initStates()
	{
		movingObject = true;
		pawn = GameObject.Find("mapPlayerPawn");
		drawUtil = new DrawUtil();
		canBeAttacked = true;
		integrity = 100;
		executesTurn = true;
		ship = LandShip.getInstance();
		playerComputer = Computer.getInstance();
		totalTicks = 100;
		state = stateScouting;
		mover = new MapObjMover(transform);
		mover.moveDist = 0.03f;
		mover.minDistFromEnemy = 2f;
		mover.range = 4f;
		mover.enemiesToLookFor.Add("player");
		storable = false;
		startTimeoutBar();
	}

	public override void takeDamage(float damage)
	{
		base.takeDamage(damage);
		// Only exactly zero counts as dead: the wreck stops taking turns, drops any tracking and
		// becomes storable.
		if(integrity == 0)
		{
			render.material.color = deadColor;
			executesTurn = false;
			resetState();
			storable = true;
		}
	}

	private void resetState()
	{
		state = stateScouting;
		trackingPlayer = false;
		mover.stopTrackingEnemy();
	}

	private void startAlertedEnemyTracking()
	{
		mover.trackEnemy();
		state = stateAlerted;
		trackingPlayer = true;
	}

	public override void playerTurnOver()
	{
		//jamming away
		if(ship.getJammedMapObject() == this)
		{
			// Each jammed turn drains two units, so the scan finishes in half the turns.
			dropTimeoutBarCount();
			dropTimeoutBarCount();
			sysMenu.refresh();
			if(getTimeoutBarCount() == 0)
			{
				// The first empty bar alerts sentinels; an empty bar on a later turn drops
				// tracking, releases the jam and clears the flag so the cycle can start again.
				if(!sentinelsAlerted)
					alertSentinels();
				else
				{
					resetState();
					ship.unhookJammedTarget();
					sentinelsAlerted = false;
				}
			}
			else
			{
				playerComputer.sendLogWarn("nauticrawl unit scanning user");
				// Values 51 to 99 pass, about a 49% chance; the chat index below is 0 or 1.
				if(UnityEngine.Random.Range(0, 100) > 50)
				{
					int chatId = UnityEngine.Random.Range(0, 2);
					string chat = readText("EnemyNauticrawlMapObj.chats", chatId);
					playerComputer.sendLogWarn(playerComputer.translateString(Computer.mainBuffer,"received direct message:") + "\n\""+playerComputer.translateString(Computer.mainBuffer,chat)+"\"");
				}
			}
		}

		//player evasion
		if(trackingPlayer)
		{
			// Low stealth escalates to attacking; otherwise the player has slipped away and the
			// jam is released.
			if(ship.getStealthLevel() < 50)
				state = stateAttacking;
			else
			{
				resetState();
				if(ship.getJammedMapObject() == this)
					ship.unhookJammedTarget();
			}
		}
	}

	protected override void updateTick()
	{
		if(integrity == 0)
			return;

		if(ship.getJammedMapObject() == this)
		{
			// More than 4 GPS units apart breaks the link.
			if((getGpsPosition() - playerComputer.getGpsPosition()).magnitude > 4f)
				LandShip.getInstance().unhookJammedTarget();
		}

		// Out of radar or airborne, the unit falls back to scouting and skips both behaviour and
		// the visibility update.
		if (isVisibleInRadar() == false || ship.isZeppelingOffGround() == true)
		{
			state = stateScouting;
			return;
		}

		execBehaviour();

		// Monitor visibility is refreshed once per cycle, at its final tick.
		if (tick == totalTicks)
		{
			
			if (mover.isInShadowArea() == true)
				setMonitorVisibility (false);
			else if (playerComputer.isBooted() == true)
				setMonitorVisibility (true);
		}
	}

	private void checkIfMoving()
	{
		if(tick == 0)
		{
			float dist = mover.getDistFromPlayer();
			// Closer stomps play louder, from 1.5 at distance 1 down to 0.1 at distance 5.
			float vol = GameUtils.remap(dist, 1f, 5f, 1.5f, 0.1f);
			ship.playSound("guardianStompSound", vol, false, 0.5f);
			if(dist < 1.7f)
				ship.occludePortHole(1f);
		}
	}

	private void execBehaviour()
	{
		if(state == stateScouting)
		{
			checkIfMoving();
			mover.move();
			mover.lookForEnemies();
			// Detection is only acted on at the tick before the cycle ends.
			if(tick == totalTicks-1 && mover.hasDetectedEnemy() == true && ship.getStealthLevel() < stealthDiscoveryTreshold)
				startAlertedEnemyTracking();
		}
		 else if(state == stateAttacking)
		{
			checkIfMoving();
			mover.trackEnemy();
			mover.move();
			if(tick == totalTicks)
			{
				state = stateAlerted;
				
				// The jam is checked again after forcing, since the connection may not take.
				if(ship.getJammedMapObject() != this)
				{
					LandShip.getInstance().forceNethookConnection(this);
					if(ship.getJammedMapObject() == this)
						playerComputer.sendLogWarn("nauticrawl unit scanning user");
				}
			}
		}
	}

	public override void connected()
	{
		base.connected();
		// Each new connection restarts the scan bar.
		startTimeoutBar();
	}

	public override void disconnected()
	{
		base.disconnected();
	}

	public override void drawJammerMenu(int vCursor)
	{
		if(integrity == 0)
		{
			base.drawJammerMenu(vCursor);
			sysMenu.drawLine(0, "");
			if(currentMenu == 0)
				sysMenu.drawLongText(0, "integrity:0%\n" + playerComputer.translateString(Computer.landMenuBuffer,"pilot status:") + "\n" + playerComputer.translateString(Computer.landMenuBuffer,"deceases"), out vCursor);
			return;
		}

		int count = getTimeoutBarCount();
		// A bar with count left shows scan progress; an empty one shows the breach result.
		if(count > 0)
			drawTimeoutBar("scanning", ref vCursor);
		else
			drawTimeoutBarResult("error: no heraldry found", "security breach!", ref vCursor);
		vCursor += 1;
		sysMenu.drawLongText(vCursor,  "to ensure your safety, wait still while your coat of arms is being scanned." , out vCursor);
	}
	
	public override void drawOnRadar()
	{
		// The line to the player pawn is drawn only while alerted and tracking, not while
		// attacking.
		if(state != stateAlerted)
			return;

		if (trackingPlayer == false)
			return;

		GL.Begin(GL.QUADS);
		GL.Color(alertedColor);
		drawUtil.drawLine(transform.position, pawn.transform.position, 0.04f);
		GL.End();
	}
}
