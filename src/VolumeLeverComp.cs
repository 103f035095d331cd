/*
 * Maps a vertical mouse drag onto a clamped value, moves a lever transform to match, and passes
 * each new value by reflection to a method named in action as object.component.method. reset
 * returns the lever to defaultValue, and compMouseUp hands the final value to releaseAction.
 */
using System;
using UnityEngine;
using System.Reflection;

public class VolumeLeverComp : BaseComp
{
	public float min = 0f;
	public float max = 1f;
	public float defaultValue;
	public Transform volumeLever;
	public float minHeight;
	public float maxHeight = 90;
	public float mouseScrollMult = 0.01f;
	public string action;
	public string releaseAction;
	public string sound;
	private float mouseStartY;
	private bool mouseDown;
	private float value;
	private float mousePressValue;
	private Component comp;
	private MethodInfo method;
	private bool soundPlayed;
	public override void Awake()
	{
		base.Awake();
		if(action!="")
		{
			// Indices 0, 1 and 2 are the object name, the component type name and the method name;
			// the method is invoked with the value as its only argument.
			string[] actionArray = action.Split('.');
			GameObject actionObj = GameObject.Find(actionArray[0]);
			comp = actionObj.GetComponent(actionArray[1]);
			method = comp.GetType().GetMethod(actionArray[2]);
		}
		reset();
	}
	public override void reset()
	{
		base.reset();
		// Set to NaN first so any default differs and the lever is positioned and the action fired
		// on reset.
		value = float.NaN;
		mousePressValue = 0f;
		soundPlayed = false;
		updateVolumeLever(defaultValue,execMethod:true);
	}
	public override void compMouseDown()
	{
		base.compMouseDown();
		mouseStartY = Input.mousePosition.y;
		mouseDown = true;
		mousePressValue = value;
	}
	private void updateVolumeLever(float newVal,bool execMethod=true)
	{
		if(newVal>max)
		{
			newVal = max;
		}
		else if(newVal<min)
		{
			newVal = min;
		}
		if(newVal!=value)
		{
			// Height lerps on newVal/max, not from min: with max 1, a value of 0.5, minHeight 0
			// and maxHeight 90, the lever sits at 45.
			float heightVal = Mathf.Lerp(minHeight,maxHeight,newVal/max);
			volumeLever.localPosition = new Vector3(volumeLever.localPosition.x,heightVal,volumeLever.localPosition.z);
			value = newVal;
			if(method!=null && execMethod)
			{
				method.Invoke(comp,new object[]{value});
			}
		}
	}
	public override void compMouseDrag()
	{
		if(mouseDown)
		{
			float delta = Input.mousePosition.y-mouseStartY;
			// Each pixel adds max*mouseScrollMult: with max 1 and 0.01, a 100-pixel upward drag
			// adds 1, which covers the full range.
			float val = mousePressValue + delta*(max*mouseScrollMult);
			updateVolumeLever(val);
		}
		if(!soundPlayed)
		{
			playSound(sound,1f);
			soundPlayed = true;
		}
	}
	public override void compMouseUp()
	{
		base.compMouseUp();
		mouseDown = false;
		soundPlayed = false;
		if(releaseAction!="")
		{
			executeAction(releaseAction,value);
		} 
	}
}
