/*
 * Turns a gauge needle around its z axis to show a value read by reflection from a dotted
 * valueQuery. Each FixedUpdate moves currentValue a fraction tightness of the remaining gap toward
 * the reading, then maps it onto the angles from indicatorMinDeg to indicatorMaxDeg.
 */
using UnityEngine;
using System;
using System.Reflection;

public class ManometerComp : BaseComp {
    public string valueQuery;
    public Transform indicator;
    public float indicatorMinDeg;
    public float indicatorMaxDeg;
    public float valueMax;
    public float tightness = 0.01f;
    
    private Component component;
    private MethodInfo method;
    private float currentValue;

    public override void Awake () {
        base.Awake();
        if (valueQuery != "") {
            string objName = valueQuery.Split('.')[0];
            GameObject gameObj = GameObject.Find(objName);
            string component = valueQuery.Split('.')[1];
            string methodName = valueQuery.Split('.')[2];
            this.component = gameObj.GetComponent(component);
            this.method = this.component.GetType().GetMethod(methodName);
            if (this.method == null) {
                Debug.Log("Manometer: failed to find method " + this.valueQuery);
            }
        }
        reset();
    }

    public override void reset() {
        base.reset();
        // reset sets the value to zero and draws the needle at indicatorMinDeg.
        currentValue = 0f;
        updateVal();
    }

    private void updateVal() {
        float fraction = currentValue / valueMax;
        // Mathf.Lerp clamps the fraction to 0..1, so values outside 0..valueMax pin the needle at
        // one end. For example, -90 to 90 degrees with value 25 of 100 gives -45.
        float newRot = Mathf.Lerp(indicatorMinDeg, indicatorMaxDeg, fraction);
        indicator.localEulerAngles = new Vector3(0f, 0f, newRot);
    }

    private void FixedUpdate() {
        float newVal = 0f;
        if (this.method != null) {
            newVal = (float) this.method.Invoke(component, null);
        }
        if (newVal == currentValue) {
            return;
        }
        // Both branches amount to adding (newVal - currentValue) * tightness. A gap of 10 with
        // tightness 0.01 moves 0.1 on the first step, and the value approaches the reading without
        // overshooting it.
        if (newVal > currentValue) {
            currentValue = currentValue + ((newVal - currentValue) * tightness);
        } else if (newVal < currentValue) {
            currentValue = currentValue - ((currentValue - newVal) * tightness);
        } 
        updateVal();
    }
}
