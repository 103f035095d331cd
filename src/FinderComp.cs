/*
 * Drives an on-board finder screen that points the player toward a selected target. The target's
 * location and name come from the Computer singleton, and the name is written to the finder
 * buffer. On each physics step, the GPS position and heading are compared with the target, and the
 * resulting distance and angles are fed to FinderCameraDraw. Power has two layers: switchOn sets
 * the requested state, while FixedUpdate lights the display only when that state and the
 * electrical group are both on.
 */
using UnityEngine;

public class FinderComp : BaseComp {

    public Camera finderCamera;
    public Color colorOn;
    public Color colorOff;
    public Color lineColor;

    public float electricityConsumption = 0.01f;

    Computer computer;
    ElectricalGroup electricalGrp;

    string targetName = "";

    /// <summary>
    /// state is the on/off value requested through switchOn. switchedOn mirrors what the display
    /// actually shows and changes only inside setDisplayOn.
    /// </summary>
    bool   state;
    bool switchedOn;

    FinderCameraDraw finderCameraDraw;
    MonitorComp finderDisplay;

    Vector3 targetLocation;
    /// <summary>
    /// Index into the computer's target list. reset starts it at 0 and clearTargetFocus sets it to
    /// -1, which nextTarget turns into 0 and prevTarget into the last index.
    /// </summary>
    int targetId;

    // Signals
    Signal bootedSignal = new Signal();

    // Init function
    public override void Awake()
    {
        base.Awake();
        computer = Computer.getInstance();
        electricalGrp = ElectricalGroup.getInstance();
        
        // These lookups must come before reset below, because reset calls finderCameraDraw.reset
        // and setDisplayOn, which uses both finderCameraDraw and finderDisplay.
        finderCameraDraw = finderCamera.GetComponent<FinderCameraDraw>();
        finderCameraDraw.lineColor = lineColor;
        finderDisplay = GameObject.Find("finderDisplayObj").GetComponent<MonitorComp>();


        // Once the computer reports it has booted, the current target is sent again so the buffer
        // shows its name.
        bootedSignal.connect("game.Computer.isBooted", computerBooted);

        reset();
    }

    // Reset function - called by game manager
    public override void reset()
    {
        base.reset();
        state = false;
        finderCameraDraw.reset();

        targetLocation = new Vector3();
        targetName = "";
        targetId = 0;

        // With switchedOn still holding its earlier value, this emits isSwitchedOn if the display
        // had been on.
        setDisplayOn(false);
        switchedOn = false;
    }

    // Update the finder with the current target.
    void computerBooted()
    {
        focusTarget(targetId);
    }

    public string getCurrentTargetName()
    {
        return targetName;
    }

    // Display the aboslute center of the map (nothing)
    public void clearTargetFocus()
    {
        targetId = -1;
        focusTarget(-1);
    }

    // Display local floor directions toward target.
    public void focusTarget(int id)
    { 
        // Location and name are read for the stored targetId, so callers set targetId before
        // calling. The buffer is then cleared, filled with only the name and marked complete, in
        // that order.
        targetLocation = computer.getTargetLocation(targetId);
        targetName = computer.getTargetName(targetId);

        computer.clearBuffer(Computer.finderBuffer);
        computer.skipTranslation(Computer.finderBuffer);

        computer.sendMessage(Computer.finderBuffer, 0, 0, targetName, 4);

        computer.bufferUpdateComplete(Computer.finderBuffer);
    }

    void FixedUpdate()
    {
        // This runs every physics step, so setDisplayOn is called constantly, but it notifies
        // listeners only when the on/off value changes.
        if(!state)
        {
            setDisplayOn(false);
            return;
        }

        if(!electricalGrp.isSwitchedOn())
        {
            setDisplayOn(false);
            return;
        }
        setDisplayOn(true);

        // These defaults reach setValues unchanged whenever the computer is not booted.
        float distance = 999f;
        float angle = 1f;
        float angleSigned = 0f;
        if(computer.isBooted())
        {
            Vector3 target = targetLocation;
            Vector3 facingRot = computer.getGpsDirection();
            Vector3 dif = (target - computer.getGpsPosition());

            // Absolut angle
            angle = Vector3.Angle(facingRot.normalized, dif.normalized);

            // Signed angle (right or left)
            Vector3 facingRotSigned = Quaternion.AngleAxis(90f, Vector3.forward) * facingRot;
            // This is a dot product, not an angle. Facing is turned 90 degrees about the z axis,
            // so for a heading in the x-y plane the result is the cosine between that
            // perpendicular and the target direction, from -1 to 1, and its sign gives the side.
            // Example: a target straight ahead gives angle 0 and angleSigned 0, and a target along
            // the perpendicular gives angle 90 and angleSigned 1.
            angleSigned = Vector3.Dot(facingRotSigned.normalized, dif.normalized);

            // dif is not flattened, so distance includes any height difference.
            distance = dif.magnitude;
        }
        else
        {
            computer.clearBuffer(Computer.finderBuffer);
        }

        finderCameraDraw.setValues(distance, angle, angleSigned);

    }

    public void switchOn(bool val)
    {
        state = val;
        if(val)
        {
            // Turning on sends the current target again so its name appears. Turning off only
            // clears the buffer, and the next FixedUpdate switches the display off because state
            // is false.
            focusTarget(targetId);
            computer.sendLogInternal("finder On");
        }
        else
        {
            computer.clearBuffer(Computer.finderBuffer);
        }
    }

    // Private functions

    void setDisplayOn(bool val)
    {
        finderCameraDraw.enabled = val;
        if(val)
        {
            finderCamera.backgroundColor = colorOn;
        }
        else
        {
            finderCamera.backgroundColor = colorOff;
        }

        // Only a change reaches the monitor and the isSwitchedOn signal, which keeps the per-step
        // calls from repeating them.
        if(val != switchedOn)
        {
            finderDisplay.switchOn(val);
            switchedOn = val;
            signal.emit("isSwitchedOn");
        }
    }

    // Finder control

    public void nextTarget()
    {
       if(computer.getNumTargets() > 0)
        {
            // Wraps past the last target. For example, with 3 targets, id 2 becomes 0, and -1 left
            // by clearTargetFocus also becomes 0.
            targetId = (targetId + 1) % computer.getNumTargets();
            focusTarget(targetId);
        }

    }

    public void prevTarget()
    {
        if(computer.getNumTargets() > 0)
        {
            targetId--;
            // Wraps below zero to the last index. For example, with 3 targets, 0 becomes 2, and -1
            // becomes -2 and also lands on 2.
            if(targetId < 0)
            {
                targetId = computer.getNumTargets() -1;
            }
            focusTarget(targetId);
        }
    }

    public bool isSwitchedOn()
    {
        // Reports what setDisplayOn last applied, not the value requested through switchOn.
        return switchedOn;
    }
}
