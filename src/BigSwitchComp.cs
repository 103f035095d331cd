/*
 * Drives a lever whose angle rot is dragged vertically with the mouse, clamped to
 * limitOff..limitOn, and on release settles at the nearer limit and reports on or off through
 * action. FixedUpdate then eases the lever toward that limit until it snaps. A negative
 * dragMultiplier flips both the drag direction and the reported state, and locking caps how far
 * one drag can move the lever.
 */
using UnityEngine;

public class BigSwitchComp : BaseComp {
    public Transform leverTrn;
    public string startAction;
    public string action;
    public float limitOff;
    public float limitOn;
    public float defaultValue;
    public bool rotateSelf = true;
    public float dragMultiplier = 1.0f;

    private bool mouseDown;
    private Vector3 mouseDownPos;
    private float mouseDownRot;
    private bool turnedOn;
    private float rot;
    private bool updated;

    private bool locked;

    public override void Awake() {
        base.Awake();
        reset();
    }

    public override void reset() {
        base.reset();
        mouseDown = false;
        rot = defaultValue;
        updated = true;
        updateValue();

        // turnedOn is only set when the angle after the first easing step lies exactly on a limit;
        // otherwise the previous state stays.
        if (rot == limitOff)
            turnedOn = false;
        else if (rot == limitOn)
            turnedOn = true;

        // An inverted switch reports the opposite state at each limit, matching switchOn.
        if (dragMultiplier < 0 && (rot == limitOff || rot == limitOn))
            turnedOn = !turnedOn;
    }

    public bool getState() {
        return turnedOn;
    }

    public bool isLocked() {
        return locked;
    }

    public void setLocked(bool state) {
        locked = state;
    }

    public float getRot() {
        return rot;
    }

    private void updateValue() {
        float distOn = Mathf.Abs(rot - limitOn);
        float distOff = Mathf.Abs(rot - limitOff);

        // Each call moves rot 20% of the way toward the nearer limit: with limits -30 and 30, rot
        // 20 becomes 22, then 23.6; a rot exactly midway moves in neither direction.
        if (distOn < distOff && distOn > 0)
            rot += distOn * 0.2f;
        else if (distOff < distOn && distOff > 0)
            rot -= distOff * 0.2f;

        // Within 0.1 degrees the lever snaps onto the limit and easing stops until updated is set
        // again.
        if (distOn < 0.1f) {
            rot = limitOn;
            updated = false;
        }
        else if (distOff < 0.1f) {
            rot = limitOff;
            updated = false;
        }

        leverTrn.localEulerAngles = new Vector3(rot, 0, 0);

        if (rotateSelf)
            transform.localEulerAngles = new Vector3(rot, 0, 0);
    }

    private void FixedUpdate() {
        if (mouseDown) {
            // Easing pauses while the lever is held, so it does not pull against the drag.
            return;
        }

        if (updated)
            updateValue();
    }

    public override void compMouseDown() {
        base.compMouseDown();
        mouseDown = true;
        mouseDownPos = Input.mousePosition;
        mouseDownRot = rot;
        playSound("switchSoundStart");

        if (startAction != "")
            executeAction(startAction);
    }

    public override void compMouseDrag() {
        Vector3 pos = Input.mousePosition;
        // With multiplier 1, moving the mouse down 10 pixels adds 10 degrees to the angle held at
        // mouse down.
        float deltaY = (mouseDownPos.y - pos.y) * dragMultiplier;

        float val = mouseDownRot + deltaY;

        // When locked, a drag beyond 45% of the on limit's magnitude (the off limit's when
        // inverted) is ignored, so with limitOn 40 the lever moves at most 18 degrees.
        if (locked) {
            float moveDif = Mathf.Abs(val - mouseDownRot);
            float fullDif = Mathf.Abs(limitOn) * 0.45f;

            if (dragMultiplier < 0)
                fullDif = Mathf.Abs(limitOff) * 0.45f;

            if (moveDif > fullDif)
                return;
        }

        if (val > limitOn)
            val = limitOn;
        else if (val < limitOff)
            val = limitOff;

        rot = val;
        leverTrn.localEulerAngles = new Vector3(rot, 0, 0);
    }

    public override void compMouseUp() {
        base.compMouseUp();
        playSound("switchSoundEnd");
        mouseDown = false;

        float distOn = Mathf.Abs(rot - limitOn);
        float distOff = Mathf.Abs(rot - limitOff);
        // Ties go to off.
        if (distOn < distOff) {
            switchOn(true);
        }
        else {
            switchOn(false);
        }

        updated = true;
    }

    public void switchOn(bool state) {
        // With an inverted switch the nearer limit means the opposite state.
        if (dragMultiplier < 0)
            state = !state;
        turnedOn = state;

        if (action != "")
            executeAction(action, state);
    }

    /// <summary>
    /// Unlike forceRot, this sets the state, fires action and lets FixedUpdate ease the lever to
    /// the nearer limit.
    /// </summary>
    public void setRot(float rot, bool soundOff = false) {
        this.rot = rot;
        updated = true;
        if (!soundOff)
            playSound("switchSoundStart");

        float distOn = Mathf.Abs(this.rot - limitOn);
        float distOff = Mathf.Abs(this.rot - limitOff);

        if (distOn < distOff) {
            switchOn(true);
        }
        else {
            switchOn(false);
        }
    }

    /// <summary>
    /// Only moves the lever; state, action and easing are left as they were.
    /// </summary>
    public void forceRot(float rot, bool soundOff = false) {
        this.rot = rot;

        if (!soundOff)
            playSound("switchSoundStart");

        leverTrn.localEulerAngles = new Vector3(this.rot, 0, 0);

        if (rotateSelf)
            transform.localEulerAngles = new Vector3(this.rot, 0, 0);
    }
}
