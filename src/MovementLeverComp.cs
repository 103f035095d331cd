/*
 * A drag-controlled lever that rotates about one chosen axis, is clamped between limitOff and
 * limitOn, and passes the new angle to a named action while it is dragged. On release it runs
 * releaseAction, and FixedUpdate eases the angle back toward defaultValue through updateValue
 * until it arrives. setRot freezes the lever in place until springBack or a new release restarts
 * the return. The mouseDownPos and mouseDownRot values captured in compMouseDown anchor every drag
 * computation.
 */
using UnityEngine;

public class MovementLeverComp : BaseComp{
	public Transform leverTrn;
	public float dragMultiplier = 2f;
	public string action;
	public string releaseAction;
	public float limitOff;
	public float limitOn;
	public float defaultValue;
	public float springBackForce = 0.1f;
	/** The rotation axis for the lever. x = 0, y = 1, z = 2. */
	public int rotAxis;
	public bool verticalDrag = true;
	public Transform optionalBreakTrn;
	/** Is the device a potentiometer? If it is, the second value passed to the action will be the amount
	 * of how much it is turned. */
	public bool usePotentiometer;
	private bool mouseDown;
	private Vector3 mouseDownPos;
	private float mouseDownRot;
	private float rot;
	private bool updated;
	private bool soundPlayed;

	public override void Awake(){
		base.Awake();
		reset();
	}

	public override void reset(){
		base.reset();
		mouseDown = false;
		rot = defaultValue;
		updated = true;
		soundPlayed = false;
		updateValue();
	}

	/// <summary>
	/// Each call scales rot's distance from defaultValue by springBackForce, moving it toward
	/// defaultValue, and stops once rot equals defaultValue.
	/// </summary>
	private void updateValue(){
		if(rot != defaultValue){
			// With defaultValue 0, rot 40 and springBackForce 0.1, successive calls give 4, 0.4
			// and 0.04, shrinking until the float equals defaultValue.
			rot = defaultValue + (rot - defaultValue) * springBackForce;
		}else{
			updated = false;
		}
		if(rotAxis == 0){
			leverTrn.localEulerAngles = new Vector3(rot, 0f, 0f);
		}else if(rotAxis == 1){
			leverTrn.localEulerAngles = new Vector3(0f, rot, 0f);
		}else{
			leverTrn.localEulerAngles = new Vector3(0f, 0f, rot);
		}
	}

	private void FixedUpdate(){
		// While the user holds the lever, the spring-back is suspended so that drag positions are
		// not overwritten.
		if(mouseDown){
			return;
		}
		if(updated){
			updateValue();
		}
	}

	public override void compMouseDown(){
		base.compMouseDown();
		mouseDown = true;
		mouseDownPos = Input.mousePosition;
		mouseDownRot = rot;
		soundPlayed = false;
		playSound("switchSoundStart", 1f);
		// The optional brake piece tilts to -3 degrees on its z axis while the lever is held or
		// set, and returns to 8 on release or springBack.
		if(optionalBreakTrn != null){
			optionalBreakTrn.localEulerAngles = new Vector3(optionalBreakTrn.localEulerAngles.x,
				optionalBreakTrn.localEulerAngles.y,
				-3f);
		}
	}

	public float getRot(){
		return rot;
	}

	public void setRot(float rot){
		this.rot = rot;
		if(rotAxis == 0)
		{
			leverTrn.localEulerAngles = new Vector3(rot, 0f, 0f);
		}else if(rotAxis == 1){
			leverTrn.localEulerAngles = new Vector3(0f, rot, 0f);
		}else{
			leverTrn.localEulerAngles = new Vector3(0f, 0f, rot);
		}
		updated = false;
		if(optionalBreakTrn != null){
			optionalBreakTrn.localEulerAngles = new Vector3(optionalBreakTrn.localEulerAngles.x,
				optionalBreakTrn.localEulerAngles.y,
				-3f);
		}
	}

	public void springBack(){
		updated = true;
		if(optionalBreakTrn != null){
			optionalBreakTrn.localEulerAngles = new Vector3(optionalBreakTrn.localEulerAngles.x,
				optionalBreakTrn.localEulerAngles.y,
				8f);
		}
	}

	public override void compMouseDrag(){
		if(!soundPlayed){
			if(rot != mouseDownRot){
				playSound("lever2Sound", 1f);
				soundPlayed = true;
			}
		}
		Vector3 mousePos = Input.mousePosition;
		float dif = 0;
		if(verticalDrag){
			// Dragging down or left gives a positive dif: for example, moving the mouse 10 pixels
			// down with dragMultiplier 2 adds 20 degrees to the angle at press.
			dif = (mouseDownPos.y - mousePos.y) * dragMultiplier;
		}else{
			dif = (mouseDownPos.x - mousePos.x) * dragMultiplier;
		}
		float newRot = mouseDownRot + dif;
		float usePot = 1f;
		if(newRot >= limitOn){
			newRot = limitOn;
		}else if(newRot <= limitOff){
			newRot = limitOff;
		}
		// The test uses the previous rot, so once the lever rests at a limit, further drags there
		// send nothing; a drag that first reaches a limit still sends the clamped value.
		if(rot != limitOn && rot != limitOff){
			if(usePotentiometer){
				executeAction(action, new object[]{newRot, usePot});
			}else{
				executeAction(action, new object[]{newRot});
			}
		}
		rot = newRot;
		if(rotAxis == 0){
			leverTrn.localEulerAngles = new Vector3(newRot, 0f, 0f);
		}else if(rotAxis == 1){
			leverTrn.localEulerAngles = new Vector3(0f, newRot, 0f);
		}else{
			leverTrn.localEulerAngles = new Vector3(0f, 0f, newRot);
		}
	}

	public override void compMouseUp(){
		base.compMouseUp();
		soundPlayed = false;
		playSound("switchSoundEnd", 1f);
		mouseDown = false;
		updated = true;
		if(releaseAction != ""){
			executeAction(releaseAction, new object[]{null});
		}
		if(optionalBreakTrn != null){
			optionalBreakTrn.localEulerAngles = new Vector3(optionalBreakTrn.localEulerAngles.x,
				optionalBreakTrn.localEulerAngles.y,
				8f);
		}
	}
}
