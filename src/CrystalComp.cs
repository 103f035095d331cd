/*
 * Each physics step bobs the crystal object up and down by a sine of game time and spins it about
 * its Y axis, offsetting from the local position recorded in Awake.
 */
using UnityEngine;

public class CrystalComp : BaseComp {
	public GameObject crystalObj;
	float power = 1.0f;
	Vector3 startPos;

	Vector3 newPos;
	Vector3 newRot;

	public override void Awake () {
		base.Awake();
		startPos = new Vector3(crystalObj.transform.localPosition.x, 
				crystalObj.transform.localPosition.y, 
				crystalObj.transform.localPosition.z);
	}

	public override void reset() {
		base.reset();
		power = 1.0f;
	}

	void FixedUpdate () {
		newPos.y = Mathf.Sin(Time.time) * 0.02f;
		// Adds power degrees per tick and wraps at 360, so 359.5 + 1 becomes 0.5.
		newRot.y = (newRot.y + power) % 360;
		crystalObj.transform.localPosition = startPos + newPos;
		crystalObj.transform.localEulerAngles = newRot;
	}
	
}
