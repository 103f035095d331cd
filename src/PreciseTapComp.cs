using UnityEngine;
using System;
using System.Reflection;

/** A tap that can be turned precisely. When released, it'll pass a value that represents the amount turned. */
public class PreciseTapComp : BaseComp{

	/** Tap GameObject. */
	public Transform tap;
	/** Maximum reflex value. E.g 100. */
	public float max = 1f;
	/** Minimum reflex value. E.g 0. */
	public float min = 0f;
	/** Default value. */
	public float defaultValue = 0f;
	/** Maximum rotation of the tap. */
	public float maxRot = 90f;
	/** Minimum rotation of the tap. */
	public float minRot = 0f;
	/** Name of the script that should receive the value when released. */
	public string action;
	/** Name of the method that should be called when the button is released */
	public string releaseAction;
	/** Tap sound. */
	public string sound;
	/** Sound of the button when it is grabbed. */
	public string soundGrabbed;
	private bool mouseDown = false;
	private float value;
	private Component comp;
	private MethodInfo method;
	private bool soundPlayed;

	public override void Awake(){
		base.Awake();
		value = min;
		if(action != ""){
			// action has the form "GameObject.Component.Method"; all three parts are required.
			string[] info = action.Split('.');
			GameObject go = GameObject.Find(info[0]);
			comp = go.GetComponent(info[1]);
			method = comp.GetType().GetMethod(info[2]);
		}
		reset();
	}

	public override void reset(){
		base.reset();
		value = defaultValue;
		tap.localEulerAngles = new Vector3(0f, 0f, minRot);
		soundPlayed = false;
	}

	public override void compMouseDown(){
		base.compMouseDown();
		mouseDown = true;
		playSound(soundGrabbed, 1f);
	}

	public override void compMouseDrag(){
		if(mouseDown){
			// Using the camera-to-tap distance as depth makes the mouse point lie level with the
			// tap.
			Vector3 distance = Camera.main.transform.position - tap.position;
			float magn = distance.magnitude;
			Vector3 dragPoint = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, magn));
			Vector3 target = dragPoint-tap.position;
			// Points the tap's up axis at the mouse while keeping its forward axis.
			tap.rotation = Quaternion.LookRotation(tap.forward, target);
			float rotToCheck = tap.localEulerAngles.z;
			// Converts 0 to 360 into -180 to 180 so clamping against minRot and maxRot works.
			if(rotToCheck > 180){
				rotToCheck -= 360;
			}
			if(rotToCheck < minRot){
				tap.localEulerAngles = new Vector3(0f, 0f, minRot);
				rotToCheck = minRot;
			}else if(rotToCheck > maxRot){
				tap.localEulerAngles = new Vector3(0f, 0f, maxRot);
				rotToCheck = maxRot;
			}
			// Maps rotation to the output range; with defaults, 45 degrees of 0 to 90 gives 0.5.
			value =  GameUtils.remap(rotToCheck, minRot, maxRot, min, max);
		}
			// Plays the turning sound once per grab; mouse up resets it.
			if(!soundPlayed){
				playSound(sound, 1f);
				soundPlayed = true;
			}
	}

	public override void compMouseUp(){
		base.compMouseUp();
		mouseDown = false;
		soundPlayed = false;
		if(releaseAction != ""){
			executeAction(releaseAction, new object[]{value});
		}
	}
}
