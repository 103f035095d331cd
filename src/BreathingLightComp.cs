/*
 * Lights an LED by emission on one material: action is both a signal whose firing re-queries the
 * action for a bool, and that query itself. While on, FixedUpdate pulses the colour; switching off
 * writes black once.
 */
using UnityEngine;

public class BreathingLightComp : BaseComp {
    public string action;
    public Color colorOn;
    public GameObject ledObject;
    public int materialId;
    public float multiplier = 1;

    private Material ledMaterial;
    private Color offColor = new Color(0, 0, 0);
    private bool switchedOn;

    public override void Awake() {
        base.Awake();
        ledMaterial = ledObject.GetComponent<Renderer>().materials[materialId];

        if (action != "") {
            signal.connect(action, updateSwitch);
        }
        reset();
    }

    public override void reset() {
        base.reset();
        switchedOn = false;
        ledMaterial.SetColor("_EmissionColor", offColor);
    }

    public void setSwitchedOn(bool state) {
        switchedOn = state;
        if (switchedOn == false) {
            ledMaterial.SetColor("_EmissionColor", offColor);
        }
    }

    private void updateSwitch() {
        switchedOn = (bool)executeAction(action);
        if (switchedOn == false) {
            ledMaterial.SetColor("_EmissionColor", offColor);
        }
    }

    private void FixedUpdate() {
        if (switchedOn) {
            // SmoothStep of |sin(0.8·time)| ranges from 0.8 to 1.1·multiplier, peaking about every
            // 3.9 seconds (pi/0.8).
            float intensity = Mathf.SmoothStep(0.8f, 1.1f * multiplier, Mathf.Abs(Mathf.Sin(Time.time * 0.8f)));
            ledMaterial.SetColor("_EmissionColor", colorOn * intensity);
        }
    }
}
