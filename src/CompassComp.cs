/*
 * Turns compassWheel about Y to follow the Z rotation of the "mapPlayerPawn" object, easing with
 * SmoothDampAngle over about one second and skipping updates once within 0.1 degrees.
 */
using UnityEngine;

public class CompassComp : BaseComp {
    public Transform compassWheel;

    private float velocity;
    private Transform gamePawn;

    public override void Awake() {
        base.Awake();
        gamePawn = GameObject.Find("mapPlayerPawn").transform;
        reset();
    }

    public override void reset() {
        base.reset();
        velocity = 0;
    }

    private void FixedUpdate() {
        float deg = compassWheel.localEulerAngles.y;
        float gameDeg = gamePawn.localEulerAngles.z;

        if (Mathf.Abs(deg - gameDeg) > 0.1f) {
            float smoothTime = 1f;

            float val = Mathf.SmoothDampAngle(deg, gameDeg, ref velocity, smoothTime);

            compassWheel.localEulerAngles = new Vector3(0, val, 0);
        }
    }
}
