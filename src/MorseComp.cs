/*
 * A lever key: pressing runs the configured action, if one is set, and tilts the lever to -10
 * degrees; releasing returns it to -20 and plays a knob sound.
 */
using UnityEngine;

public class MorseComp : BaseComp{

	public GameObject lever;
	public string action;

	public override void Awake(){
		base.Awake();
		reset();
	}

	public override void compMouseDown(){
		base.compMouseDown();
		if(action != ""){
			executeAction(action, null);
		}
		lever.transform.localEulerAngles = new Vector3(0f, 0f, -10f);
	}

	public override void compMouseUp(){
		base.compMouseUp();
		lever.transform.localEulerAngles = new Vector3(0f, 0f, -20f);
		playSound("knobSound", 1f);
	}

}
