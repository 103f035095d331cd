/*
 * Moves a bar toward a value read by reflection from a dotted valueQuery. The bar either scales on
 * y or slides between its authored y and maxPos. reset snaps the bar to the current value.
 * FixedUpdate then moves currentValue toward each new reading by at most Time.deltaTime *
 * tighteness per step.
 */
using UnityEngine;
using System;
using System.Reflection;

public class LevelIndicatorComp : BaseComp {
    public float tighteness = 0.01f;
    public string valueQuery;
    public float valueMax;
    public Transform bar;
    public float maxPos;
    public bool useScale = true;
    
    private Component component;
    private MethodInfo method;
    /// <summary>
    /// This sentinel differs from any real reading until reset or FixedUpdate replaces it.
    /// </summary>
    private float currentValue = -999f;
    
    private Vector3 defaultScale;
    private Vector3 defaultPos;

    public override void Awake () {
        base.Awake();
        if (this.valueQuery != "") {
            string objName = this.valueQuery.Split('.')[0];
            GameObject gameObj = GameObject.Find(objName);
            string component = this.valueQuery.Split('.')[1];
            string methodName = this.valueQuery.Split('.')[2];
            this.component = gameObj.GetComponent(component);
            this.method = this.component.GetType().GetMethod(methodName);
        }
        // The authored scale and position are captured before reset. Every later size is then a
        // fraction of the authored scale, and every position is measured from the authored
        // position.
        this.defaultScale = this.bar.localScale;
        this.defaultPos = this.bar.localPosition;
        reset();
    }

    public override void reset() {
        base.reset();
        if (this.valueQuery != "") {
            this.currentValue = (float)method.Invoke(component, null);
            if (this.useScale) {
                this.bar.localScale = new Vector3(this.defaultScale.x, this.defaultScale.y * (this.currentValue / this.valueMax), 1f);
            } else {
                // For example, authored y 0, maxPos 2 and a value of 30 out of valueMax 60 place
                // the bar at y 1.
                float newPos = (this.maxPos - this.defaultPos.y) * (this.currentValue / this.valueMax) + this.defaultPos.y;
                this.bar.localPosition = new Vector3(this.defaultPos.x, newPos, this.defaultPos.z);
            }
        }
    }

    private void FixedUpdate() {
        float newVal = 0f;
        if (this.method != null) {
            newVal = (float) this.method.Invoke(component, null);
        }
        // An unchanged reading leaves the bar as it is.
        if (newVal == currentValue) {
            return;
        }
        if (newVal > this.valueMax) {
            newVal = this.valueMax;
        }
        // For example, with deltaTime 0.02 and tighteness 0.01 the value moves at most 0.0002 per
        // step.
        this.currentValue = Mathf.MoveTowards(currentValue, newVal, Time.deltaTime * tighteness);
        float scaleY;
        if (this.useScale) {
            scaleY = this.defaultScale.y * (this.currentValue / this.valueMax);
            // The scale never exceeds the authored height.
            if (scaleY > this.defaultScale.y) {
                scaleY = this.defaultScale.y;
            }
            this.bar.localScale = new Vector3(this.defaultScale.x, scaleY, 1f);
        } else {
            float newPos = (this.maxPos - this.defaultPos.y) * (this.currentValue / this.valueMax) + this.defaultPos.y;
            this.bar.localPosition = new Vector3(this.defaultPos.x, newPos, this.defaultPos.z);
        }
    }
}
