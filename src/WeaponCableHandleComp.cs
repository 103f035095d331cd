/*
 * Moves a cable plug between anchor points taken from the children of matrixAnchorsParent.
 * Pressing lifts the plug out and marks it unplugged (-1), dragging hovers it over the nearest
 * free anchor, and releasing seats it there. Each press and each release emits plugUpdated;
 * getCurrentPlugId reports the chosen anchor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeaponCableHandleComp : BaseComp
{
	public Color onColor;
	public Color offColor;
	public GameObject cablePlugObj;
	public GameObject matrixAnchorsParent;
	public int cableId;
	public int startPlug;
	private Vector3 pulledOffset = new Vector3(0f,0f,0.2f);
	private Vector3 pluggedOffset = new Vector3(0f,0f,0.04f);
	List<Vector3> targets;
	private bool dragging;
	private int currentPlugId;
	
	public override void Awake()
	{
		base.Awake();
		Transform plugParent = matrixAnchorsParent.transform;
		targets = new List<Vector3>();
		// Anchor world positions are cached once here, indexed by child order; startPlug and every
		// plug id index this list.
		for(int i=0;i<plugParent.childCount;i++)
		{
			targets.Add(plugParent.GetChild(i).transform.position);
		}
		reset();
	}
	public override void reset()
	{
		base.reset();
		dragging = false;

		currentPlugId = startPlug;
		cablePlugObj.transform.position = targets[currentPlugId] + pluggedOffset;
		
		transform.position = cablePlugObj.transform.position;
		// Emission is set on the renderer's second material.
		cablePlugObj.GetComponent<Renderer>().materials[1].SetColor("_EmissionColor", onColor);
	}
	public override void compMouseDown()
	{
		base.compMouseDown();
		dragging = true;
		cablePlugObj.transform.localEulerAngles = new Vector3(25f,-10f,0f);
		
		if(currentPlugId>-1)
		{
			cablePlugObj.transform.position = targets[currentPlugId] + pulledOffset;
		}
		currentPlugId = -1;
		cablePlugObj.GetComponent<Renderer>().materials[1].SetColor("_EmissionColor", offColor);
		signal.emit("plugUpdated");
		playSound("switchSoundEnd");
	}
	public void setPlugColor(Color color)
	{
		cablePlugObj.GetComponent<Renderer>().materials[1].SetColor("_EmissionColor", color);
	}
	public override void compMouseDrag()
	{
		if(!dragging) {return;}
		
		// Using the handle's distance from the camera as depth places the mouse point in the
		// handle's plane.
		float distance = (Camera.main.transform.position - transform.position).magnitude;
        Vector3 mousePos3D = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,Input.mousePosition.y,distance));

		Vector3 closestTarget = transform.position;
		float closestDistance = 9999999f;
		for(int i=0;i<targets.Count;i++)
		{
			Vector3 target = targets[i];
			float targetDistance = (mousePos3D-target).magnitude;
			// Anchors whose index appears in weaponMatrixCode are skipped. If none qualify, the
			// plug hovers at the handle and currentPlugId keeps its previous value.
			if(targetDistance < closestDistance && Array.IndexOf(GameManager.gameData.weaponMatrixCode,i) == -1)
			{
				closestDistance = targetDistance;
				closestTarget = target;
				currentPlugId = i;
			}
		}
		cablePlugObj.transform.position = closestTarget + pulledOffset;
		Cursor.SetCursor(game.cursorGrabbingTexture, Vector2.zero, CursorMode.Auto);
	}
	public override void compMouseUp()
	{
		base.compMouseUp();
		dragging = false;
		
		// With no anchor chosen the plug stays where it was dragged, and the handle moves to it.
		if(currentPlugId>-1)
		{
			cablePlugObj.transform.position = targets[currentPlugId] + pluggedOffset;
		}

		transform.position = cablePlugObj.transform.position;
		
		cablePlugObj.transform.localEulerAngles = new Vector3(0f,0f,0f);
		
		Color color = onColor;
		// An empty battery shows the plug unlit even when it is seated.
		if(ElectricalGroup.getInstance().getBatteryLevel() == 0f)
		{
			color = offColor;
		}
		cablePlugObj.GetComponent<Renderer>().materials[1].SetColor("_EmissionColor", color);
		signal.emit("plugUpdated");
		playSound("switchSoundEnd");
	}

	public int getCurrentPlugId()
	{
		return currentPlugId;
	}
	public void setCurrentPlugId(int id)
	{
		// Places the plug without emitting plugUpdated or changing its colour; id must index
		// targets.
		currentPlugId = id;
		cablePlugObj.transform.position = targets[currentPlugId] + pluggedOffset;

		transform.position = cablePlugObj.transform.position;
	}
}
