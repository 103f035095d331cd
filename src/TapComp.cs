/*
 * Holds a tap control's value, clamped to min..max, and turns the tap transform to match. A mouse
 * drag along x, or along y inverted when useMinusY, shifts the value relative to its value at
 * press time. Each change calls the method that Awake resolved by reflection from action, and
 * release runs releaseAction. While locked, drags are capped at 30% of max and the value snaps
 * back to defaultValue on release.
 */
using System;
using UnityEngine;


public class TapComp : BaseComp
{
	public Transform tap;
	public float max = 1.0f;
	public float min;
	public float defaultValue;
	public float maxRot = 90f;
	public float minRot;
	public float mouseScrollMult = 0.01f;

	public string action;
	public string releaseAction;
	public string sound;
	private float mouseStart;
	private bool mouseDown;
	private float value;
	private float mousePressValue;
	private Component comp;
	private System.Reflection.MethodInfo method;
	public bool useMinusY;
	private bool soundPlayed;

	public bool useX = true;

	private bool locked;

	public override void Awake()
	{
		base.Awake ();
		value = min;

		if (action != "")
		{
			// action is split as "ObjectName.ComponentName.MethodName", and the resolved method is
			// later invoked with one float argument.
			string[] actionComponents = action.Split('.');

			GameObject targetObj = GameObject.Find (actionComponents [0]);
			comp = targetObj.GetComponent (actionComponents [1]);
			method = comp.GetType ().GetMethod (actionComponents [2]);
		}

		reset ();
	}

	//=============================
	public override void reset()
	{
		base.reset ();

		// The sentinel makes the clamped defaultValue differ from value, so the rotation is
		// applied; passing false stops reset from calling the action method.
		value = -99999f;
		updateTap (defaultValue, false);
		mousePressValue = 0.0f;
		soundPlayed = false;
		locked = false;
	}


	//=============================
	public override void compMouseDown()
	{
		base.compMouseDown ();

		if (useX)
			mouseStart = Input.mousePosition.x;
		else if (useMinusY)
			mouseStart = Input.mousePosition.y;
		mouseDown = true;
		mousePressValue = value;
	}

	//==============================
	public float getValue()
	{
		return value;
	}

	//==============================
	public void setValue(float value)
	{
		updateTap(value);
	}

	//=============================
	private void updateTap(float newVal, bool execMethod = true)
	{
		if (newVal > max)
			newVal = max;
		else if (newVal < min)
			newVal = min;

		if (newVal != value)
		{
			// The rotation fraction is newVal / max, so with max 1, rotations 0 to 90 and a value
			// of 0.5, the tap turns to 45.
			float newRot = Mathf.Lerp (minRot, maxRot, (newVal / max));

			if (useX)
				tap.localEulerAngles = new Vector3 (0.0f, 0.0f, newRot);
			else if (useMinusY)
				tap.localEulerAngles = new Vector3 (newRot, 0.0f, 0.0f);
			value = newVal;
			if (method != null & execMethod)
				method.Invoke (comp, new object[] { value });
		}
	}

	//=================================
	public override void compMouseDrag()
	{
		if (mouseDown)
		{
			float dragDelta = 0;

			if (useX)
				dragDelta = Input.mousePosition.x - mouseStart;
			else if (useMinusY)
				dragDelta = mouseStart - Input.mousePosition.y;
			// Each pixel of drag moves the value by max * mouseScrollMult; with the defaults of 1
			// and 0.01, a 100-pixel drag spans the full range.
			float newVal = mousePressValue + (dragDelta * (max * mouseScrollMult));

			if (locked)
			{
				float max = this.max * 0.3f;

				if (newVal > max)
					newVal = max;
			}

			updateTap (newVal);
		}

		// The sound plays once per press, on the first drag event; compMouseUp clears soundPlayed.
		if (!soundPlayed)
		{
			playSound (sound, 1.0f);
			soundPlayed = true;

		}
	}

	//=========
	public override void compMouseUp()
	{
		base.compMouseUp ();
		mouseDown = false;
		soundPlayed = false;

		if (locked)
			updateTap (defaultValue);

		if (releaseAction != "")
			executeAction (releaseAction, new object[]{value});
	}

	//=========
	public void setLocked(bool state)
	{
		locked = state;
	}
}
