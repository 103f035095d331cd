/*
 * Drives one panel LED by setting the emission color of one material on ledObject. In Awake, an
 * "object.component.method" action string is resolved by reflection. Each time the signalPlug
 * signal fires, the method's result is compared with valueCheck to pick colorIsMoreThan or
 * colorIsLessThan, shown steady or blinking. Power gates the LED: the electricity signal runs
 * electricalSwitched, which blanks the LED when the queried battery value is zero or less, or
 * shows a startup flash before readings start. The component stays disabled except while blinking,
 * so FixedUpdate runs only then.
 */
using UnityEngine;
using System;
using System.Reflection;

public class LedComp : BaseComp {

    /// <summary>
    /// This is the number of FixedUpdate steps between color toggles.
    /// </summary>
    public int blinkWait = 100;
    public string action;
    public string signalPlug;
    /// <summary>
    /// A value strictly above valueCheck picks the more-than color, and a value equal to it or
    /// below picks the less-than color.
    /// </summary>
    public float valueCheck;
    public Color colorIsLessThan;
    public Color colorIsMoreThan;
    public bool blinkMoreThan;
    public bool blinkLessThan;
    public bool startupLit = true;
    public GameObject ledObject;
    public int materialId;
    public bool checkElectricity = true;
    
    private Color offColor = new Color(0f, 0f, 0f);
    public string electricityCheckSignal = "landGame.ElectricalGroup.isSwitchedOn";
    public string electricityQueryAction = "landGame.ElectricalGroup.getBatteryLevel";

    public bool playWarnSound;

    private Component component;
    private MethodInfo method;
    private Material ledMaterial;
    private int blinkTimer;
    private ElectricalGroup electricalGrp;
    private bool electricalSwitchedOn;
    private Signal ledSignal = new Signal();
    private TimedCallbackTask startupTask;
    
    private float currentValue;

    public override void Awake () {
        base.Awake();
        electricalGrp = ElectricalGroup.getInstance();
        game = GameManager.getInstance();

        if (action != "") {
            // The action needs three dot-separated parts: GameObject name, component type name and
            // the name of a method taking no arguments.
            string objName = action.Split('.')[0];
            GameObject gameObj = GameObject.Find(objName);
            if (gameObj == null) {
                Debug.Log("LedComp could not find gameObject " + objName);
                return;
            }
            string component = action.Split('.')[1];
            string methodName = action.Split('.')[2];
            this.component = gameObj.GetComponent(component);
            this.method = this.component.GetType().GetMethod(methodName);
            if (this.method == null) {
                Debug.Log("LedComp could not find action " + action);
            }

        }
        
        // The LED is the material at index materialId in the renderer's materials array.
        this.ledMaterial = ledObject.GetComponent<Renderer>().materials[this.materialId];

        if (checkElectricity && electricityCheckSignal != "" && electricityQueryAction != "") {
            // electricalSwitched then runs each time the electricity signal fires, through the
            // inherited signal.
            this.signal.connect(electricityCheckSignal, this.electricalSwitched);
        }

        if (signalPlug != "") {
            this.ledSignal.connect(signalPlug, this.signalPlugInvoked);
        }
        // Disabled so Unity does not call FixedUpdate. Only the blinking branch of
        // signalPlugInvoked turns it back on.
        this.enabled = false;
    }

    public void Start() {
        reset();
    }

    public override void reset() {
        base.reset();
        blinkTimer = 0;
        offColor = new Color(0f, 0f, 0f);

        // Without the electricity check, the LED counts as powered at once. With it, the LED
        // starts unpowered and the current battery level is evaluated immediately.
        electricalSwitchedOn = true;
        startupTask = null;
        currentValue = 0f;
        if (checkElectricity) {
            electricalSwitchedOn = false;
            electricalSwitched();
        }
    }

    public void switchOff() {
        this.ledMaterial.SetColor("_EmissionColor", this.colorIsLessThan);
    }

    public void switchOn() {
        this.ledMaterial.SetColor("_EmissionColor", this.colorIsMoreThan);
    }

    public void setLedColor(Color color) {
        ledMaterial.SetColor("_EmissionColor", color);
    }

    private void warnSound() {
        // The warning sound plays only when playWarnSound is set and no warnSound is already
        // playing.
        if (this.playWarnSound && !this.ship.soundIsPlaying("warnSound")) {
            this.ship.playSound("warnSound", 0.1f, false, 1.5f);
        }
    }

    private void blink() {
        // The color toggles only when the timer wraps to 0, so with blinkWait 100 it switches on
        // steps 0, 100, 200 and so on. Any color other than colorIsMoreThan, including the off or
        // startup color, switches to colorIsMoreThan.
        if (this.blinkTimer == 0) {
            if (this.ledMaterial.GetColor("_EmissionColor") == this.colorIsMoreThan) {
                this.ledMaterial.SetColor("_EmissionColor", this.colorIsLessThan);
                if (this.blinkLessThan) {
                    warnSound();
                }
            } else {
                this.ledMaterial.SetColor("_EmissionColor", this.colorIsMoreThan);
                if (this.blinkMoreThan) {
                    warnSound();
                }
            }
        }
        this.blinkTimer = (this.blinkTimer + 1) % this.blinkWait;
    }

    private Color getBrighterColor() {
        // "Brighter" means the larger sum of RGB, and ties go to the more-than color. For example,
        // (1,0,0) sums to 1 and (0,1,1) to 2, so the more-than color wins.
        float lessThanSum = colorIsLessThan.r + colorIsLessThan.g + colorIsLessThan.b;
        float moreThanSum = colorIsMoreThan.r + colorIsMoreThan.g + colorIsMoreThan.b;
        if (lessThanSum > moreThanSum) {
            return this.colorIsLessThan;
        }
        return this.colorIsMoreThan;
    }

    private void startupAnimDone() {
        this.startupTask = null;
        // When the startup timer fires, power is marked on only if the battery is above 0 at that
        // moment. If not, signalPlugInvoked returns at once and the startup color stays.
        if (this.electricalGrp.getBatteryLevel() > 0){
            electricalSwitchedOn = true;
        }
        signalPlugInvoked();
    }

    private void electricalSwitched() {
        
        // The query's result is unboxed, so it must be a float.
        if (((float)executeAction(electricityQueryAction)) <= 0) {
            this.electricalSwitchedOn = false;
            this.ledMaterial.SetColor("_EmissionColor", this.offColor);
            this.enabled = false;

            if (this.startupTask != null) {
                this.startupTask.isDone = true;
            }

            return;
        }
        
        if (this.startupLit) {
            // The delay is an integer from 100 to 199. Until it elapses, the LED shows the
            // brighter of its two colors.
            this.startupTask = this.game.addTimedCallback(UnityEngine.Random.Range(100, 200), this.startupAnimDone);
            this.ledMaterial.SetColor("_EmissionColor", getBrighterColor());
        } else {
            // Without a startup flash, the LED counts as powered, but its color changes only on
            // the next signalPlug call.
            this.electricalSwitchedOn = true;
        }
    }

    public void signalPlugInvoked() {
        if (!this.electricalSwitchedOn) {
            return;
        }
        
        currentValue = 0f;

        if (this.method != null) {
            object ret = this.method.Invoke(this.component, null);
            // A bool result maps to 100 for true and 0 for false. Any other result must be a boxed
            // float. With valueCheck 50, true gives the more-than color and false the less-than
            // color.
            if (ret.GetType() == typeof(bool)) {
                if ((bool)ret) {
                    currentValue = 100f;
                } 
            } else {
                currentValue = (float)ret;
            }
        }

        // FixedUpdate is disabled first, so only a blinking color turns it back on. A steady color
        // needs no work on each step.
        this.enabled = false;

        if (currentValue > this.valueCheck) {
            if (!this.blinkMoreThan) {
                this.ledMaterial.SetColor("_EmissionColor", this.colorIsMoreThan);
            } else {
                this.enabled = true;
            }
        } else {
            if (!this.blinkLessThan) {
                this.ledMaterial.SetColor("_EmissionColor", this.colorIsLessThan);
            } else {
                this.enabled = true;
            }
        }
    }

    private void FixedUpdate() {
        blink();
    }
}
