/*
 * Models a push button: press sinks it along local z by pushLength and runs action, release raises
 * it again and runs releaseAction, and the pressed flag stops repeated calls from shifting it
 * twice. lightOnQuery sets the light: "on" keeps it lit, empty or "off" leaves it dark, and any
 * other value names a signal whose firing re-evaluates it as a bool query.
 */
using UnityEngine;

public class ButtonComp : BaseComp {
    public GameObject button;
    public string action;
    public string releaseAction;
    public string lightOnQuery;
    public Color emissionColorOn;
    public float pushLength = 0.1f;

    private Material material;
    private Color emissionColorOff;
    private bool pressed;

    public override void Awake() {
        base.Awake();
        material = button.GetComponent<Renderer>().material;
        emissionColorOff = new Color(0, 0, 0, 1);

        // Only a real query name is subscribed; the literal "on" and "off" values need no signal.
        if (lightOnQuery != "" && lightOnQuery != "on" && lightOnQuery != "off")
            signal.connect(lightOnQuery, lightOnQueryChanged);
    }

    public void Start() {
        reset();
    }

    public override void reset() {
        base.reset();
        pressed = false;
        Vector3 pos = button.transform.localPosition;
        // Reset puts the button face back at z 0 whatever offset a pending press left.
        button.transform.localPosition = new Vector3(pos.x, pos.y, 0);

        if (lightOnQuery == "on")
            lightOn();
        else if (lightOnQuery != "" && lightOnQuery != "off")
            lightOnQueryChanged();
        else
            lightOff();
    }

    public bool isPressed() {
        return pressed;
    }

    private void lightOnQueryChanged() {
        if (queryLightOn())
            lightOn();
        else
            lightOff();
    }

    private bool queryLightOn() {
        return (bool)executeAction(lightOnQuery);
    }

    public bool isLightOn() {
        Color emColor = material.GetColor("_EmissionColor");

        // Exact colour equality means a button lit with an intensity other than 1 reports as off.
        if (emColor == emissionColorOn)
            return true;

        return false;
    }

    public void lightOff() {
        material.SetColor("_EmissionColor", emissionColorOff);
    }

    public void lightOn(float intensity = 1.0f) {
        material.SetColor("_EmissionColor", emissionColorOn * intensity);
    }

    public void press() {
        // A second press while pressed is ignored so the push offset is applied only once.
        if (pressed)
            return;
        pressed = true;
        Vector3 pos = button.transform.localPosition;
        button.transform.localPosition = new Vector3(pos.x, pos.y, pos.z - pushLength);

        if (action != "")
            executeAction(action);
        playSound("button1Sound", 0.1f);
    }

    public void release() {
        if (!pressed)
            return;
        pressed = false;

        if (releaseAction != "")
            executeAction(releaseAction);

        Vector3 pos = button.transform.localPosition;
        button.transform.localPosition = new Vector3(pos.x, pos.y, pos.z + pushLength);
    }

    public override void compMouseDown() {
        base.compMouseDown();
        if (invalidContext) {
            return;
        }
        press();
    }

    public override void compMouseUp() {
        base.compMouseUp();
        if (invalidContext) {
            return;
        }
        release();
    }

    public Color getEmissionColor() {
        return emissionColorOn;
    }

    public void setEmissionColor(Color color) {
        emissionColorOn = color;

        // The new colour is applied at once only for "on" or query buttons; others keep their
        // current emission.
        if (lightOnQuery == "on")
            lightOn();
        else if (lightOnQuery != "" && lightOnQuery != "off")
            lightOnQueryChanged();
    }
}
