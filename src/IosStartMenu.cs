/*
 * Drives the start menu's lights and buttons and supplies values for decorative gauges and LEDs.
 * wakeUpMenu flickers the main light through a GameManager task, whose callback wakeUpDone turns
 * on the monitors and, on first access, prompts with the buttons; wakeUpMenuImmediate skips the
 * flicker and those extras. On first access, each button handler updates blinkMenuButtons and
 * emits "firstAccessBlink", and listeners read the phase back through firstAccessBlink1 and
 * firstAccessBlink2. Random gauge readings are returned by getters, and FixedUpdate emits
 * "activateRandomLed" at random.
 */
using UnityEngine;

public class IosStartMenu : MonoBehaviour
{
    Signal outSignal = new Signal();
    /// <summary>
    /// -1 means no prompt; 1 and 2 choose which firstAccessBlink getter returns 1.
    /// </summary>
    int blinkMenuButtons = -1;

    public GameObject downButton;
    public GameObject selectButton;
    public GameObject mainLight;
    public GameObject monitorLight1;
    public GameObject monitorLight2;

    float manometerValue1;
    float manometerValue2;

    public static IosStartMenu getInstance() {
        // Finds the object by name on every call, with no caching.
        return GameObject.Find("iosStartMenu").GetComponent<IosStartMenu>();
    }


    void Start()
    {
        // Starting readings; the getters replace them now and then.
        manometerValue1 = Random.Range(0f, 1f);
        manometerValue2 = Random.Range(0f, 1f);
    }

    public Signal getSignal() {
        return outSignal;
    }


    public void dimmOffMenu() {
        selectButton.GetComponent<ButtonComp>().lightOff();
        downButton.GetComponent<ButtonComp>().lightOff();
        // Dimming leaves the main light at 1 while both monitor lights go dark.
        mainLight.GetComponent<Light>().intensity = 1;
        monitorLight1.GetComponent<Light>().intensity = 0;
        monitorLight2.GetComponent<Light>().intensity = 0;
    }

    public void wakeUpMenuImmediate() {
        blinkMenuButtons = -1;
        monitorLight1.GetComponent<Light>().intensity = 8;
        monitorLight2.GetComponent<Light>().intensity = 25;
        // Unlike wakeUpDone, this leaves the buffer, the menu and any first-access prompt
        // untouched.
        GameObject.Find("monitorMainObj").GetComponent<MonitorComp>().setMenuMode(true);
        GameObject.Find("monitorSecondaryObj").GetComponent<MonitorComp>().setMenuMode(true);
    }

    public void wakeUpMenu() {
        blinkMenuButtons = -1;
        LightFlickerTask flickerTask = new LightFlickerTask();
        flickerTask.light = mainLight.GetComponent<Light>();
        flickerTask.light.intensity = 6;
        flickerTask.duration = 20;
        // The monitors stay dark until this callback runs when the flicker task of duration 20
        // ends.
        flickerTask.callback = wakeUpDone;
        GameManager.getInstance().addTask(flickerTask);
        Ship.getInstance().playSound("lightBuldOnSound", 0.5f);
    }

    void wakeUpDone() {
        monitorLight1.GetComponent<Light>().intensity = 8;
        monitorLight2.GetComponent<Light>().intensity = 25;
        GameObject.Find("monitorMainObj").GetComponent<MonitorComp>().setMenuMode(true);
        GameObject.Find("monitorSecondaryObj").GetComponent<MonitorComp>().setMenuMode(true);
        Computer.getInstance().clearBuffer(Computer.mainBuffer);
        SystemMenu.getInstance().refresh();
        Ship.getInstance().playSound("computerProcessingShort", 0.1f);
        // A first-time player gets blink phase 1 and both buttons lit.
        if(GameManager.gameSettings.firstAccess) {
            blinkMenuButtons = 1;
            outSignal.emit("firstAccessBlink");
            selectButton.GetComponent<ButtonComp>().lightOn(1);
            downButton.GetComponent<ButtonComp>().lightOn(1);
        }
    }

    public void nextMenuPressed() {
        SystemMenu.getInstance().nextMenuPressed();
        if(GameManager.gameSettings.firstAccess) {
            //when in options, we skip straight to select another menu, otherwise if we remain in options we can't exit from it!
            if(SystemMenu.getInstance().getSelectedEntryId() == 1) {
                // Entry 1 switches the prompt to phase 2; any other entry ends the blinking, and
                // both branches relight both buttons.
                blinkMenuButtons = 2;
                outSignal.emit("firstAccessBlink");
                downButton.GetComponent<ButtonComp>().lightOn(1);
                selectButton.GetComponent<ButtonComp>().lightOn(1);
            } else {
                blinkMenuButtons = -1;
                outSignal.emit("firstAccessBlink");
                downButton.GetComponent<ButtonComp>().lightOn(1);
                selectButton.GetComponent<ButtonComp>().lightOn(1);
            }
        }
    }

    public void selectMenuPressed() {
        if(GameManager.gameSettings.firstAccess) {
            // Selecting an entry ends the first-access blinking before the press reaches
            // SystemMenu.
            blinkMenuButtons = -1;
            outSignal.emit("firstAccessBlink");
            selectButton.GetComponent<ButtonComp>().lightOn(1);
            downButton.GetComponent<ButtonComp>().lightOn(1);
        }
        SystemMenu.getInstance().selectMenuPressed();
    }

    public void prevMenuPressed() {
        SystemMenu.getInstance().prevMenuPressed();
        if(GameManager.gameSettings.firstAccess) {
            //when in options, we skip straight to select another menu, otherwise if we remain in options we can't exit from it!
            if(SystemMenu.getInstance().getSelectedEntryId() == 1) {
                blinkMenuButtons = 2;
                outSignal.emit("firstAccessBlink");
                downButton.GetComponent<ButtonComp>().lightOn(1);
                selectButton.GetComponent<ButtonComp>().lightOn(1);
            } else {
                blinkMenuButtons = -1;
                outSignal.emit("firstAccessBlink");
                downButton.GetComponent<ButtonComp>().lightOn(1);
                selectButton.GetComponent<ButtonComp>().lightOn(1);
            }
        }
    }

    /// <summary>
    /// Returns a float flag: 1 only during phase 1, otherwise 0.
    /// </summary>
    public float firstAccessBlink1() {
        if(blinkMenuButtons == 1) {
            return 1;
        }
        return 0;
    }

    public float firstAccessBlink2() {
        if(blinkMenuButtons == 2) {
            return 1;
        }
        return 0;
    }

    public float getRandomManometerValue1() {
        // The int overload excludes 100, so values 96 to 99 pass, which gives a 4% chance per call
        // of a new reading.
        if (Random.Range(0, 100) > 95) {
            manometerValue1 = Random.Range(0f, 1f);
        }
        return manometerValue1;
    }

    public float getRandomManometerValue2() {
        if (Random.Range(0, 100) > 95) {
            manometerValue2 = Random.Range(0f, 1f);
        }
        return manometerValue2;
    }

    public float getRandomLedValue() {
        // Unlike the manometers, this returns a new value on every call.
        return Random.Range(0f, 1f);
    }

    void FixedUpdate()
    {
        // Values 91 to 99 pass, so an LED signal goes out on about 9% of fixed steps.
        if (Random.Range(0, 100) > 90)
            outSignal.emit("activateRandomLed");
    }
}
