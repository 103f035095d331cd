/*
 * Shows a queried level as a row of LEDs on one indicator mesh, where each entry of leds is a
 * material index. The range impedence is split into leds.Length+1 equal steps, and LED i lights
 * when the level is above i steps. Each checkSignal re-queries the value by reflection. A small
 * change repaints every LED at once, while a jump larger than one step schedules a sweep that
 * paints one LED per repeated callback.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;

public class LedsLevelIndicatorComp : BaseComp {
    public float impedence = 100f;
    public string valueQuery;
    public GameObject indicator;
    public int[] leds;
    public Color emissionColorOn;
    public string checkSignal;
    private Color offColor = new Color(0f, 0f, 0f);
    
    private Component queryComponent;
    private MethodInfo queryMethod;
    private MeshRenderer indicatorRenderer;

    private List<Material> materials = new List<Material>();
    private float impedenceStep;
    private float level;
    private int currentStep;
    private int animStep;

    public override void Awake () {
        base.Awake();
        if (valueQuery != "") {
            string objName = valueQuery.Split('.')[0];
            GameObject gameObj = GameObject.Find(objName);
            string component = valueQuery.Split('.')[1];
            string methodName = valueQuery.Split('.')[2];
            this.queryComponent = gameObj.GetComponent(component);
            this.queryMethod = this.queryComponent.GetType().GetMethod(methodName);
        }

        this.indicatorRenderer = indicator.GetComponent<MeshRenderer>();
        for (int i = 0; i < leds.Length; i++) {
            int index = leds[i];
            Material material = indicatorRenderer.materials[index];
            materials.Add(material);
        }

        int numLeds = leds.Length + 1;
        // For example, impedence 100 with 4 LEDs gives steps of 20 and thresholds 0, 20, 40 and
        // 60. Level 0 lights no LED, and level 45 lights the first three.
        this.impedenceStep = this.impedence / numLeds;

        if (checkSignal != "") {
            signal.connect(checkSignal, updateLeds);
        }

        // reset runs after the materials are collected, so every LED starts off.
        reset();
    }

    public override void reset() {
        base.reset();
        level = 0f;
        currentStep = 0;
        animStep = 0;
        for (int i = 0; i < materials.Count; i++) {
            materials[i].SetColor("_EmissionColor", this.offColor);
        }
    }

    private void updateLedsAnim() {
        // Each call paints the LED at currentStep against the stored level, then moves one LED in
        // the direction of animStep. The clamps keep extra calls repainting the end LED.
        if (currentStep > materials.Count -1) {
            currentStep = materials.Count -1;
        } else if (currentStep < 0) {
            currentStep = 0;
        }

        Material material = materials[currentStep];
        float threshold = this.impedenceStep*currentStep;
        if (level > threshold) {
            material.SetColor("_EmissionColor", this.emissionColorOn);
        } else {
            material.SetColor("_EmissionColor", this.offColor);
        }
        currentStep += animStep;
        if (currentStep < 0) {
            currentStep = 0;
        }
    }

    private void updateLeds() {
        float newLevel = (float)queryMethod.Invoke(this.queryComponent, null);
        // Only a change larger than one step starts a sweep.
        if (Mathf.Abs(newLevel - this.level) > this.impedenceStep) {
            // A drop to zero sweeps down from the top LED. Any other jump sweeps up from the first
            // LED.
            if (newLevel == 0f) {
                this.currentStep = this.materials.Count -1;
                this.animStep = -1;
            } else {
                this.currentStep = 0;
                this.animStep = 1;
            }
            // Schedules updateLedsAnim as a repeated callback with materials.Count-1 and 2.
            this.game.addRepeatedCallback(this.materials.Count -1, 2, this.updateLedsAnim);
            // The level is stored before any sweep call, so every sweep step compares against the
            // new value.
            this.level = newLevel;
            return;
        }
        
        for (int i = 0; i < materials.Count; i++) {
            float threshold = this.impedenceStep * i;
            Material material = materials[i];
            if (newLevel > threshold) {
                material.SetColor("_EmissionColor", this.emissionColorOn);
            } else {
                material.SetColor("_EmissionColor", this.offColor);
            }
        }

        this.level = newLevel;
    }
}
