/*
 * A draggable pull handle: dragging the mouse down raises a 0..1 value, and while it is above zero
 * each fixed update eases it back toward zero. The handle is moved along local y to match. Each
 * change calls an optional method found by reflection. On release, a zero value counts as a click
 * and runs clickAction, while a non-zero value runs releaseAction. pull() and release() drive the
 * same state from code.
 */
using System;
using System.Reflection;
using UnityEngine;

public class PullerComp : BaseComp
{
    public Transform puller;
    public float minShift;

    public string action;
    public string releaseAction;
    public string clickAction;
    public string valueQuery;

    public string sound;
    public string clickSound;

    public float max = 1f;
    public float maxShift = 1f;
    public float mouseScrollMult = 0.01f;

    private float mouseStartY;
    private bool mouseDown;

    private float value;
    private float mousePressValue;

    private Component comp;
    private MethodInfo method;

    private bool soundPlayed = false;

    public override void Awake()
    {
        base.Awake();
        value = 0f;

        // action has the form "GameObject.Component.Method". The method is looked up by name on
        // the component and later invoked with no arguments, so it must take no parameters.
        if (action != "")
        {
            string[] tokens = action.Split(new char[] { '.' });
            GameObject compHolder = GameObject.Find(tokens[0]);
            comp = compHolder.GetComponent(tokens[1]);
            method = comp.GetType().GetMethod(tokens[2]);
        }

        reset();
    }

    public override void reset()
    {
        base.reset();
        mousePressValue = 0f;
        soundPlayed = false;

        // The value is cleared after the update, so a pulled handle is moved back to rest.
        updatePuller(0);
        value = 0f;
    }

    public void FixedUpdate()
    {
        if (value == 0)
            return;

        // The smaller the step, the slower the return. val is the query result divided by a tenth
        // of max, and Lerp clamps it to 0..1. For example, with max 1 and a query result of 0.05,
        // val is 0.5 and the step is 0.055. Once val reaches 1 the step is 0.01.
        float val = (float)executeAction(valueQuery);
        val /= (max * 0.1f);
        float step = Mathf.Lerp(0.1f, 0.01f, val);
        updatePuller(value - step);
    }

    public override void compMouseDown()
    {
        base.compMouseDown();

        mouseStartY = Input.mousePosition.y;
        mouseDown = true;

        mousePressValue = value;
    }

    /// <summary>
    /// value is set directly and mouseDown is held, so the fixed-update decay keeps the handle at
    /// max until release().
    /// </summary>
    public void pull()
    {
        value = max;
        mouseDown = true;
    }

    public void release()
    {
        mouseDown = false;
    }

    private void updatePuller(float newVal)
    {
        if (newVal > 1)
            newVal = 1;
        else if (newVal < 0)
            newVal = 0f;

        if (newVal != value)
        {
            // While held, value is left as the drag or pull set it, so only the handle position
            // follows.
            if (!mouseDown)
                value = newVal;

            // The handle is placed at the value this update leaves.
            float shift = Mathf.Lerp(minShift, maxShift, value);
            puller.localPosition = new Vector3(puller.localPosition.x, shift, puller.localPosition.z);

            if (method != null)
                method.Invoke(comp, null);
        }
    }

    public override void compMouseDrag()
    {
        if (mouseDown)
        {
            // Dragging down makes transition negative, which raises value. With mult 0.01, moving
            // down 50 pixels adds 0.5 to the value held at press.
            float transition = Input.mousePosition.y - mouseStartY;
            value = mousePressValue - (transition * mouseScrollMult);
            if (value < 0)
                value = 0f;
        }

        if (!soundPlayed && value>0)
        {
            playSound(sound, 1f);
            soundPlayed = true;
        }
    }

    public override void compMouseUp()
    {
        base.compMouseUp();
        mouseDown = false;
        soundPlayed = false;

        // A handle that is still at zero when released was clicked, not pulled.
        if(value==0)
        {
            if(clickAction!="")
            {
                executeAction(clickAction);
                playSound(clickSound);
            }
        }
        else
        {
            if(releaseAction != "")
                executeAction(releaseAction);
        }
    }
}
