/*
 * Runs the final room as a stage machine held in migrationStage: 0 while the four startup sequence
 * switches are worked, 1 while the trail message is broadcast with the morse key, 2 while the four
 * fusion drives are balanced, 3 for the migration log and credits, and 4 for the last radio
 * message. Public input methods check migrationStage and controlsLocked before acting, and most
 * steps end by scheduling the next one through GameManager timed callbacks, animation-done
 * callbacks or the computer's logDoneCallback, so the sequence advances as a chain rather than in
 * one call. FixedUpdate animates the hyperbar texture and the lights, and from stage 2 on turns
 * drive power into engine sound, shaking and camera roll, enforcing balance during stage 2. reset
 * restores every field and scene object to the starting state, and it uses ship and computer, so
 * it needs Start to have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class FinalRoom : MonoBehaviour
{
    /// <summary>
    /// Shared with listeners through getSignal; the names emitted match this class's public query
    /// methods (isStage2, isRadioEnabled, thrustersPowerChanged and so on).
    /// </summary>
    Signal signal = new Signal();

    public GameObject finalPanelObj;

    public GameObject zeppelinCameraParent;
    public GameObject zeppelinFxObj;

    public GameObject hyperBar;

    /// <summary>
    /// Indexed 0 to 3 in the same order as thrusters and thrustersPower: top-left, bottom-left,
    /// top-right, bottom-right, as the switch*Pressed handlers pass them.
    /// </summary>
    public List<GameObject> thrusterSwitches;

    /// <summary>
    /// Four startup switches; switchSequenceN requires switches 0 to N-1 to all report on, which
    /// enforces their activation order.
    /// </summary>
    public List<GameObject> sequenceSwitches;

    /// <summary>
    /// Parallel to lights and indexed together by setLightColor; index 0 is the left status light
    /// and index 1 the right, matching the sides tested in updateThrusterValues.
    /// </summary>
    public List<GameObject> lightObjs;
    public List<Light> lights;

    /// <summary>
    /// Status colours for the two lights: safe when full thrust or fusion is reached, warn while a
    /// stage waits for input, danger when balance is lost.
    /// </summary>
    public Color safeColor;
    public Color warnColor;
    public Color dangerColor;

    /// <summary>
    /// Only entries 0 and 1 are read or written.
    /// </summary>
    public List<Light> thrusterLights;

    public List<GameObject> thrusters;

    public GameObject zeppelinSky;
    public GameObject starsParticles;
    public GameObject spacePlane;

    public Light cosmicLight;
    public Light roomLight;

    /// <summary>
    /// The capacity only reserves room; the list stays empty until Start adds four zeros, so any
    /// index into it before Start throws. Each entry is the drive lever value times 0.4 while that
    /// drive's switch is on, and 0 otherwise.
    /// </summary>
    List<float> thrustersPower = new List<float>(4);

    Ship ship;
    Computer computer;

    bool finalPanelLedOn = false;
    /// <summary>
    /// Set by migrationButtonPushed or debug_enterRoom so the room entry runs only once per reset.
    /// </summary>
    bool enteredRoom = false;

    /// <summary>
    /// Third material of the hyperBar renderer, whose main texture offset FixedUpdate scrolls.
    /// </summary>
    Material hyperbarMat;
    /// <summary>
    /// hyperbarSpeed eases toward this target each physics step; from stage 2 on FixedUpdate
    /// derives the target from totalThrustPower.
    /// </summary>
    float hyperbarTargetSpeed = 0.001f;
    float hyperbarSpeed = 0.001f;
    Vector2 hyperbarTextureOffset;

    /// <summary>
    /// Index of the next trail message step morsePressed will log.
    /// </summary>
    int morseCounter = 0;
    /// <summary>
    /// Larger than any step index, so it never matches until the last step stores the final count
    /// here; from then on every press is refused.
    /// </summary>
    int morseFinalMessageId = 999;

    int migrationStage = 0;
    bool migrationStage1Displayed = false;

    /// <summary>
    /// True while a timed step or a control reset is pending; input handlers return early or refuse
    /// while it is set.
    /// </summary>
    bool controlsLocked = false;
    /// <summary>
    /// Ranges 0 to 1 with 0.5 as centred; FixedUpdate drifts it toward a side when the two sides
    /// differ and maps it to a camera roll of -15 to 15 degrees.
    /// </summary>
    float thrustersBalance = 0.5f;
    float leftSideThrust = 0.0f;
    float rightSideThrust = 0.0f;
    /// <summary>
    /// Mean of the four raw lever values, not of thrustersPower; compared against 0.8 to decide
    /// when full thrust is reached.
    /// </summary>
    float totalThrust = 0f;

    /// <summary>
    /// Count of accepted startup switches, 0 to 4; each switchSequenceN accepts only when the count
    /// equals N-1.
    /// </summary>
    int startupSequence = 0;

    AudioSource engineSound;
    AudioSource backgroundSound;
    /// <summary>
    /// In stage 2 the mean of thrustersPower; in stage 3 and later it decays toward 0. It drives
    /// engine sound, shake and hyperbar speed.
    /// </summary>
    float totalThrustPower = 0;

    /// <summary>
    /// Set when the sides went out of balance, so the next return to centre at zero power logs a
    /// launch sequence reset once.
    /// </summary>
    bool thrustersOutOfBalance = false;

    /// <summary>
    /// Turned on by logStage3_3; FixedUpdate then fades in and recolours cosmicLight.
    /// </summary>
    bool shouldUpdateCosmicLight = false;
    Color cosmicLightColor;
    /// <summary>
    /// Blend weight toward cosmicLightColor; at 1 a new target colour is picked and this restarts
    /// from 0.
    /// </summary>
    float cosmicLightLerp = 1f;
    
    /// <summary>
    /// Makes pressedRadioButton work once per reset.
    /// </summary>
    bool pressedFinalRadioButton = false;

    /// <summary>
    /// Looks up the object named finalRoom on every call rather than caching it; if no such object
    /// exists, GetComponent is called on null and throws.
    /// </summary>
    public static FinalRoom getInstance()
    {
        return GameObject.Find("finalRoom").GetComponent<FinalRoom>();
    }
    /// <summary>
    /// Caches the ship, computer and their audio sources, which reset and the stage methods use
    /// without checks.
    /// </summary>
    void Start()
    {   
        ship = Ship.getInstance();
        hyperbarMat = hyperBar.GetComponent<Renderer>().materials[2];

        computer = Computer.getInstance();
        
        // These four entries give thrustersPower the fixed size that every index 0 to 3 below
        // relies on.
        thrustersPower.Add(0.0f);
        thrustersPower.Add(0.0f);
        thrustersPower.Add(0.0f);
        thrustersPower.Add(0.0f);

        engineSound = ship.getEngineSound();
        backgroundSound = ship.getBackgroundSound();
    }
    public void reset()
    {
        // Disabling the component stops FixedUpdate until something enables it again.
        enabled = false;
        
        pressedFinalRadioButton = false;

        // Stops and disables the camera rig animation so the roll written below is not overwritten
        // by a playing clip.
        Animation anim = zeppelinCameraParent.GetComponent<Animation>();
        anim.Stop();
        anim.enabled = false;

        // Stage 3 turns looping off when it swaps in the music; this turns it back on.
        ship.getBackgroundSound().loop = true;
        roomLight.intensity = 0.0f;
        cosmicLightLerp = 1f;
        cosmicLight.intensity = 0f;
        // Starting reddish tint, with each channel given as a fraction of 255.
        cosmicLight.color = new Color(208f / 255f, 144f / 255f, 144f / 255f);
        shouldUpdateCosmicLight = false;
        zeppelinSky.SetActive(true);
        starsParticles.SetActive(false);
        spacePlane.SetActive(false);
        
        computer.resetMainBufferFromFinalRoom();

        thrustersOutOfBalance = false;
        
        totalThrustPower = 0;
        startupSequence = 0;
        
        // Clears the camera roll that FixedUpdate sets from thrustersBalance.
        Vector3 rot = zeppelinCameraParent.transform.localEulerAngles;
        rot.z = 0f;
        zeppelinCameraParent.transform.localEulerAngles = rot;

        totalThrust = 0f;

        thrustersBalance = 0.5f;
        leftSideThrust = 0.0f;
        rightSideThrust = 0.0f;
        
        thrusterLights[0].intensity = 0f;
        thrusterLights[1].intensity = 0f;
        
        hyperbarTargetSpeed = 0.001f;
        hyperbarSpeed = 0.001f;
        
        thrustersPower[0] = 0.0f;
        thrustersPower[1] = 0.0f;
        thrustersPower[2] = 0.0f;
        thrustersPower[3] = 0.0f;
        
        controlsLocked = false;
        migrationStage = 0;
        migrationStage1Displayed = false;
        // Restores the sentinel so a new broadcast can run through all its steps.
        morseFinalMessageId = 999;
        morseCounter = 0;

        hyperbarTextureOffset = new Vector2();

        // Later unlockFinalPanel turns the LED on and releases the switch.
        finalPanelLedOn = false;
        // Puts the big switch at 90 degrees without its switch sound and locks it until
        // unlockFinalPanel is called.
        finalPanelObj.GetComponent<BigSwitchComp>().setRot(90f, true);
        finalPanelObj.GetComponent<BigSwitchComp>().setLocked(true);

        enteredRoom = false;
        // Emitted after migrationStage is back to 0 so listeners read the reset stage.
        signal.emit("isStage2");
        
        // Sampling each clip at time 0 poses the room, and the zeppelin shield, at the start of
        // their animations without playing them.
        this.gameObject.GetComponent<Animation>()["finalRoomTransform"].clip.SampleAnimation(this.gameObject, 0.0f);
        this.gameObject.GetComponent<Animation>()["finalRoomTransform2"].clip.SampleAnimation(this.gameObject, 0.0f);
        zeppelinFxObj.GetComponent<Animation>()["zeppelinSolarShield"].clip.SampleAnimation(zeppelinFxObj, 0.0f);
        
        for (int i = 0; i < thrusterSwitches.Count; i++)
        {
            thrusterSwitches[i].GetComponent<SwitchComp>().forceSwitch(false, false);
        }
        for (int i = 0; i < sequenceSwitches.Count; i++)
        {
            sequenceSwitches[i].GetComponent<SwitchComp>().forceSwitch(false, false);
        }
        // Writes thrustersPower[i] for every lever, so thrusters must not hold more than the four
        // entries Start created.
        for (int i = 0; i < thrusters.Count; i++)
        {
            thrusters[i].GetComponent<TapComp>().setValue(0.0f);
            
            thrustersPower[i] = 0.0f;
        }
        
        // Black at intensity 0 turns both status lights off and disables their breathing effect.
        setLightColor(0, Color.black, 0.0f);
        setLightColor(1, Color.black, 0.0f);
        
        // These emits come after all state is reset, so listeners that query back read the new
        // values.
        signal.emit("thrustersPowerChanged");
        
        signal.emit("isSequenceSwitch1On");
        signal.emit("isSequenceSwitch2On");
        signal.emit("isSequenceSwitch3On");
        signal.emit("isSequenceSwitch4On");
        signal.emit("isRadioEnabled");
    }

    public Signal getSignal()
    {
        return signal;
    }

    /// <summary>
    /// Turns the panel LED on and releases the big switch so it can be thrown; listeners are told
    /// through shouldFinalPanelBeOpen.
    /// </summary>
    public void unlockFinalPanel()
    {
        finalPanelLedOn = true;
        finalPanelObj.GetComponent<BigSwitchComp>().setLocked(false);
        signal.emit("shouldFinalPanelBeOpen");
    }
    public bool shouldFinalPanelBeOpen()
    {
        return finalPanelLedOn;
    }

    public void panelUnlocked() {
    }
    /// <summary>
    /// Ignores state and only tells listeners to re-read migrationButtonOn, which returns true in
    /// every case.
    /// </summary>
    public void panelUnlockedDone(bool state)
    {
        signal.emit("migrationButtonOn");
    }
    public bool migrationButtonOn()
    {
        return true;
    }

    /// <summary>
    /// Scheduled by switchSequence4 after the fourth switch is accepted. It zeroes the controls and
    /// lights, starts stage 1, and only then marks it as displayed, which morsePressed requires
    /// before it will send.
    /// </summary>
    void displaySoloVoyageMode()
    {
        resetAllControlsDone();

        computer.clearBuffer(Computer.mainBuffer);
        
        computer.sendLogInternal("switching to solo-voyage mode");
        computer.sendLogInternal("wormhole tunnel generator started");
        
        displayMigrationStage1();

        migrationStage1Displayed = true;

        // resetAllControlsDone already clears the lock; this keeps the stage open to input even if
        // that changes.
        controlsLocked = false;

        ship.playSound("crystalSound", 0.5f, false, 0f);
    }

    void displayMigrationStage1()
    {
        computer.sendLogInternal("proceed to step 1:");
        computer.sendLogInternal("broadcast trail message to other migrants");

        migrationStage = 1;
        
        setLightColor(0, warnColor, 1f);
        setLightColor(1, warnColor, 1f);
    }

    /// <summary>
    /// Drives one status light and its glowing mesh together. The emission colour is colour times
    /// intensity and the light gets twice the intensity, so warnColor at 1 gives emission warnColor
    /// and light intensity 2. A flicker task is queued on every call. Any intensity above 0 enables
    /// the breathing effect with the new colour; 0 disables it.
    /// </summary>
    void setLightColor(int lightId, Color color, float intensity)
    {
        GameObject lightObj = lightObjs[lightId];
        lightObj.GetComponent<Renderer>().materials[0].SetColor("_EmissionColor", (color * intensity));

        Light l = lights[lightId];
        l.intensity = intensity * 2f;
        l.color = color;

        LightFlickerTask task = new LightFlickerTask();
        task.light = l;

        GameManager.getInstance().addTask(task);

        BreathingLightComp breath = lightObj.GetComponent<BreathingLightComp>();
        if (intensity > 0f)
        {
            breath.enabled = true;

            breath.colorOn = color;
            breath.setSwitchedOn(true);
        }
        else
        {
            breath.enabled = false;
        }
    }

    /// <summary>
    /// Called after the camera reaches the room; starts logging from row 0 on a cleared buffer and
    /// sets the buffer up for this room.
    /// </summary>
    void displayMigrationLog()
    {
        computer.setStartLogRow(0);
        computer.clearBuffer(Computer.mainBuffer);
        computer.setupMainBufferForFinalRoom();
        computer.sendLogInternal("migration protocol activated");
        computer.sendLogInternal("awaiting instructions");
    }
    
    /// <summary>
    /// Animation-done callback for the camera move that portholeClosed starts.
    /// </summary>
    void cameraMoveDone()
    {
        ship.playSound("hatchSound", 0.5f, false, 0.5f);

        displayMigrationLog();
    }
    /// <summary>
    /// Each accepted press plays one of three morse sounds and logs the next line of the trail
    /// message, advancing morseCounter by one. The local counter climbs through the steps in order
    /// and is compared with morseCounter, so inserting or removing a block shifts every later step.
    /// A press is refused with a warning outside stage 1, while controls are locked, before stage 1
    /// is displayed, or after the last step.
    /// </summary>
    public void morsePressed()
    {
        // From stage 3 on the key is ignored without a warning.
        if ((migrationStage >= 3))
        {
            return;
        }

        bool canSend = true;

        if (migrationStage != 1)
        {
            canSend = false;
        }
        if (controlsLocked)
        {
            canSend = false;
        }
        if (!migrationStage1Displayed)
        {
            canSend = false;
        }

        if (morseCounter == morseFinalMessageId)
        {
            canSend = false;
        }

        if (!canSend)
        {
            computer.sendLogWarn("broadcast off, channel closed");

            return;
        }

       
        int counter = 0;

        // The int overload excludes the upper bound, so this picks 1, 2 or 3.
        int randomSoundId = UnityEngine.Random.Range(1, 4);
        ship.playSound("morse"+randomSoundId+"Sound", 0.5f, false, 0f);

        // Step 0 clears the screen and logs the header; for example the first press turns
        // morseCounter from 0 to 1, so the next press falls to the step after it.
        if (morseCounter == counter)
        {
            computer.clearBuffer(Computer.mainBuffer);
            computer.sendLogInternal("begin of trail message:");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.sendLogInternal("this machine");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.sendLogInternal("they taught us we were meant to be enslaved");
            morseCounter++;            
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.sendLogInternal("that the aristocrats were the rightful owners of this world");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            // Glitches are forced on here and turned off again at a later step; several later
            // steps toggle them the same way.
            computer.setForcedGlitches(true);
            computer.sendLogInternal("but this machine");
            morseCounter++;
            return;
        }
        counter++;        
        if (morseCounter == counter)
        {            
            computer.sendLogInternal("it was meant for all of us");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.sendLogInternal("and this world");
            morseCounter++;            
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.sendLogInternal("this dying planet");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.setForcedGlitches(false);
            computer.sendLogInternal("was never meant for anyone at all");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.sendLogInternal("the coordinates of the lighthouse are");
            morseCounter++;
            return;
        }
        counter++;  
        if (morseCounter == counter)
        {
            computer.setForcedGlitches(true);
            computer.sendLogWarn("broadcast error");

            ship.playSound("finalRadioFailSound", 1f, false, 1f);

            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.sendLogWarn("channel closed");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.setForcedGlitches(false);
            computer.sendLogWarn("signal sent to base: retrieval of stolen Nauticrawl");
            morseCounter++;
            return;
        }
        counter++;
        // This step turns both status lights off and leaves an empty screen before the channel
        // reopens.
        if (morseCounter == counter)
        {
            setLightColor(0, Color.black, 0.0f);
            setLightColor(1, Color.black, 0.0f);

            computer.clearBuffer(Computer.mainBuffer);
            computer.bufferUpdateComplete(Computer.mainBuffer);
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.setForcedGlitches(false);
            computer.clearBuffer(Computer.mainBuffer);
            computer.sendLogInternal("channel reopened");
            morseCounter++;

            ship.playSound("finalRadioHijackSound", 0.5f, false, 1f);
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.setForcedGlitches(true);
            computer.sendLogInternal("signal hijacked");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.setForcedGlitches(false);
            computer.sendLogInternal("interference identified");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.sendLogInternal("nauticlass: merchant");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.sendLogInternal("ID: Jalalh");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.sendLogInternal("lighthouse coordinates:");
            morseCounter++;
            return;
        }
        counter++;
        if (morseCounter == counter)
        {
            computer.sendLogInternal("received and broadcasted successfully");
            morseCounter++;
            return;
        }
        counter++;
        // Step 21, the twenty-second press, queues stage 2. Storing the new count, 22, as
        // morseFinalMessageId makes every later press match it and be refused, even before the
        // screen animation sets migrationStage to 2.
        if (morseCounter == counter)
        {
            startMigrationStage2();
            morseCounter++;
            morseFinalMessageId = morseCounter;
            return;
        }
    }

    /// <summary>
    /// Callback of the screen change task queued by startMigrationStage2; stage 2 begins only here,
    /// which turns on thruster input and the power logic in FixedUpdate.
    /// </summary>
    void displayMigrationStage2()
    {
        computer.clearBuffer(Computer.mainBuffer);
        
        computer.sendLogInternal("all systems ready");
        computer.sendLogInternal("proceed to step 2:");
        computer.sendLogInternal("balance fusion drives");
        
        migrationStage = 2;
        
        signal.emit("isStage2");
    }

    /// <summary>
    /// Runs after the final radio message finishes logging; freezes the camera rig and ends the
    /// game after a delay of 50.
    /// </summary>
    void logFinalRadioMessage()
    {
        Animation anim = zeppelinCameraParent.GetComponent<Animation>();
        anim.Stop();
        anim.enabled = false;

        GameManager.getInstance().addTimedCallback(50, GameManager.getInstance().gameFinished);
    }
    /// <summary>
    /// Random noise from 0 to 1 only while the final radio is enabled; 0 in every other stage.
    /// </summary>
    public float getRadioSignal()
    {
        if (migrationStage != 4)
        {
            return 0.0f;
        }
        return UnityEngine.Random.Range(0.0f, 1.0f);
    }
    /// <summary>
    /// Acts only in stage 4 and only on the first press; the computer calls logFinalRadioMessage
    /// once these lines are logged.
    /// </summary>
    public void pressedRadioButton()
    {
        if (migrationStage != 4)
        {
            return;
        }

        if (pressedFinalRadioButton)
        {
            return;
        }
        pressedFinalRadioButton = true;

        computer.clearBuffer(Computer.mainBuffer);
        
        computer.sendLogInternal("receiving radio message:");
        computer.sendLogInternal("you are not supposed to be here");

        computer.logDoneCallback = this.logFinalRadioMessage;
    }
    public bool isRadioEnabled()
    {
        if (migrationStage == 4)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Last link of the credits chain: stage 4 makes isRadioEnabled and getRadioSignal report the
    /// radio as live.
    /// </summary>
    void enableFinalRadio()
    {
        migrationStage = 4;
        signal.emit("isRadioEnabled");

        computer.clearBuffer(Computer.mainBuffer);
        computer.sendLogInternal("incoming broadcast");
    }

    /// <summary>
    /// Third credits page; after a delay of 400 it enables the final radio.
    /// </summary>
    void finalCredits3()
    {
        computer.sendLogInternal("");
        computer.sendLogInternal("with petscii art by:");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("Sam Fielding");
        computer.sendLogInternal("");
        computer.sendLogInternal("and original music score by:");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("Lee Marsh");

        GameManager.getInstance().addTimedCallback(400, enableFinalRadio);
    }
    /// <summary>
    /// Second credits page; queues the third after 200.
    /// </summary>
    void finalCredits2()
    {
        computer.sendLogInternal("");
        computer.sendLogInternal("a game by");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("Robin Vale");
        computer.sendLogInternal("");
        computer.sendLogInternal("published by");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("Northwind Publishing");

        GameManager.getInstance().addTimedCallback(200, finalCredits3);
    }
    /// <summary>
    /// First credits page; each skipTranslation call sits directly before the line it applies to.
    /// </summary>
    void finalCredits1()
    {
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("Nauticrawl:");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("20,000 Atmospheres");

        GameManager.getInstance().addTimedCallback(200, finalCredits2);
    }
    /// <summary>
    /// Animation-done callback of the shield closing in logStage3_2. Starts the slow final camera
    /// move at a hundredth of normal speed and the credits chain 200 later.
    /// </summary>
    void finalCreditsStarted()
    {
        string animName = "zeppelinFinalCamAnim";
        Animation a = zeppelinCameraParent.GetComponent<Animation>();
        a.enabled = true;
        a[animName].speed = 0.01f;
        a.Play(animName);
        GameManager.getInstance().addPlayingAnim(a);

        GameManager.getInstance().addTimedCallback(200, finalCredits1);
    }

    void clearFinalLog()
    {
        computer.clearBuffer(Computer.mainBuffer);
    }
    /// <summary>
    /// Last migration log step; clears the screen after 200 and starts the cosmic light colour
    /// cycling in FixedUpdate.
    /// </summary>
    void logStage3_3()
    {
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("------------------------------");
        computer.sendLogInternal("final migration: started");
        
        GameManager.getInstance().addTimedCallback(200, clearFinalLog);

        shouldUpdateCosmicLight = true;
    }
    /// <summary>
    /// Second migration log step. Besides queueing the third step, it turns the status lights off,
    /// closes the zeppelin shield at 0.4 speed with finalCreditsStarted as its done callback, and
    /// restarts the background track so it fades in over the credits.
    /// </summary>
    void logStage3_2()
    {
        computer.sendLogInternal("detached");

        ship.playSound("engineShutdown", 1f, false, 0.5f);
        ship.playSound("steamSound2", 0.5f, false, 0.5f);
      
        GameManager.getInstance().addTimedCallback(200, logStage3_3);

        setLightColor(0, Color.black, 0.0f);
        setLightColor(1, Color.black, 0.0f);

        Animation fxAnim = zeppelinFxObj.GetComponent<Animation>();
        fxAnim["zeppelinSolarShield 1"].speed = 0.4f;
        fxAnim.Play("zeppelinSolarShield 1");
        GameManager.getInstance().addPlayingAnim(fxAnim);

        GameManager.getInstance().addAnimDoneCallback(fxAnim, finalCreditsStarted);

        ship.getBackgroundSound().Stop();
        ship.getBackgroundSound().Play();
        ship.fadeBackgroundSound(1.0f, 800);
    }
    /// <summary>
    /// First migration log step, queued by migrationLogStart; queues logStage3_2 after 200.
    /// </summary>
    void logStage3_1()
    {
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("------------------------------");
        computer.sendLogInternal("crawl module:");

        GameManager.getInstance().addTimedCallback(200, logStage3_2);
    }
    /// <summary>
    /// Runs once the coordinate log from displayMigrationStage3 finishes; starts the chain
    /// logStage3_1, logStage3_2, logStage3_3, each 200 after the last, and shows the safe colour.
    /// </summary>
    void migrationLogStart()
    {
        computer.setForcedGlitches(false);
        computer.clearBuffer(Computer.mainBuffer);
        computer.setForcedGlitches(false);
        computer.sendLogInternal("god-speed fusion:");
        computer.sendLogInternal("achieved");

        GameManager.getInstance().addTimedCallback(200, logStage3_1);
        
        setLightColor(0, safeColor, 1f);
        setLightColor(1, safeColor, 1f);
    }
    /// <summary>
    /// Screen change callback for stage 3. It logs ten pairs of lines, each a heading and two
    /// random numbers from 0 to 998, with glitches forced, and hands on to migrationLogStart when
    /// logging ends. It also swaps the zeppelin sky for the star field and space plane.
    /// </summary>
    void displayMigrationStage3()
    {
        computer.clearBuffer(Computer.mainBuffer);
        computer.setForcedGlitches(true);

        for (int i = 0; i < 10; i++)
        {
            computer.sendLogInternal("computing coordinates");
            computer.skipTranslation(Computer.mainBuffer);
            computer.sendLogInternal(UnityEngine.Random.Range(0, 999)+" "+UnityEngine.Random.Range(0, 999));
        }

        computer.logDoneCallback = this.migrationLogStart;

        // Lets listeners see that the stage is no longer 2.
        signal.emit("isStage2");

        zeppelinSky.SetActive(false);
        starsParticles.SetActive(true);
        spacePlane.SetActive(true);
    }

    /// <summary>
    /// Locks controls and sets stage 3 at once, so FixedUpdate starts decaying totalThrustPower and
    /// ignores balance, while the screen change to displayMigrationStage3 runs as a task. The
    /// background track is swapped at volume 0 and set not to loop; reset sets looping back on.
    /// </summary>
    void startMigrationStage3()
    {
        controlsLocked = true;

        migrationStage = 3;

        ChangeScreenAnimTask task = new ChangeScreenAnimTask();
        task.computer = computer;
        task.bufferId = Computer.mainBuffer;
        task.callback = this.displayMigrationStage3;
        GameManager.getInstance().addTask(task);

        ship.playSound("beepSound", 1f, false, 1f);
        ship.getBackgroundSound().volume = 0.0f;
        ship.getBackgroundSound().pitch = 1f;
        ship.changeBackgroundSound("NauticrawlIntroMusic");
        ship.getBackgroundSound().loop = false;
    }
    /// <summary>
    /// Queued by the last morse step. The screen change task sets stage 2 later through
    /// displayMigrationStage2; meanwhile the thruster lights come on, the hyperbar speeds up and
    /// the pause menu is locked.
    /// </summary>
    void startMigrationStage2()
    {
        ChangeScreenAnimTask task = new ChangeScreenAnimTask();
        task.computer = computer;
        task.bufferId = Computer.mainBuffer;
        task.callback = this.displayMigrationStage2;
        GameManager.getInstance().addTask(task);

        thrusterLights[0].intensity = 0.2f;
        thrusterLights[1].intensity = 0.2f;

        // Only holds until stage 2 starts, when FixedUpdate replaces the target every step.
        hyperbarTargetSpeed = 0.01f;

        ship.timedShake(0.5f, 1.0f);
        
        GameManager.getInstance().setPauseMenuLocked(true);
    }
    /// <summary>
    /// Jumps straight to stage 3. It resets, marks the room as entered, samples the camera and both
    /// room transforms at their end so the room appears fully opened, and starts stage 3 at full
    /// thrust power so the decay in FixedUpdate runs from 1.
    /// </summary>
    public void debug_enterRoom()
    {
        reset();

        enteredRoom = true;

        ZeppelinShip zeppelinShip = ZeppelinShip.getInstance();
        zeppelinShip.enabled = false;

        Animation anim = zeppelinCameraParent.GetComponent<Animation>();
        zeppelinCameraParent.GetComponent<Animation>()["zeppelinCamUpAnim2"].clip.SampleAnimation(zeppelinCameraParent, (anim["zeppelinCamUpAnim2"].length));

        displayMigrationLog();

        anim = this.gameObject.GetComponent<Animation>();
        anim["finalRoomTransform"].clip.SampleAnimation(this.gameObject, (anim["finalRoomTransform"].length));

        anim = this.gameObject.GetComponent<Animation>();
        anim["finalRoomTransform2"].clip.SampleAnimation(this.gameObject, (anim["finalRoomTransform2"].length));
        
        enteredFinalRoom();
        
        totalThrust = 1f;
        totalThrustPower = 1f;

        migrationStage = 2;
        engineSound.volume = 1.0f;
        engineSound.pitch = 1.0f;

        startMigrationStage3();
    }
    
    /// <summary>
    /// Entry into the final room, done once per reset. The zeppelin control is disabled and the
    /// shield clip plays backwards at -0.3 from the porthole's current opening, so it closes from
    /// wherever it is; portholeClosed runs when it finishes. The big switch is locked again so it
    /// cannot restart this.
    /// </summary>
    public void migrationButtonPushed()
    {
        if (enteredRoom)
        {
            return;
        }
        enteredRoom = true;
        ZeppelinShip zeppelinShip = ZeppelinShip.getInstance();
        zeppelinShip.enabled = false;

        Animation fxAnim = zeppelinFxObj.GetComponent<Animation>();
        fxAnim["zeppelinSolarShield"].speed = -0.3f;
        fxAnim["zeppelinSolarShield"].time = zeppelinShip.getPortHoleOpenValue();
        fxAnim.Play("zeppelinSolarShield");
        GameManager.getInstance().addPlayingAnim(fxAnim);

        GameManager.getInstance().addAnimDoneCallback(fxAnim, this.portholeClosed);

        finalPanelObj.GetComponent<BigSwitchComp>().setLocked(true);

        ship.playSound("engineShutdown", 1f, false, 0.5f);
    }

    /// <summary>
    /// Animation-done callback of finalRoomTransform; plays the second transform at a fifth of
    /// normal speed.
    /// </summary>
    void finalRoomTransformDone()
    {
        ship.playSound("steamSound2", 0.5f, false, 0.5f);

        Animation anim = this.gameObject.GetComponent<Animation>();
        anim["finalRoomTransform2"].speed = 0.2f;
        anim.Play("finalRoomTransform2");
        GameManager.getInstance().addPlayingAnim(anim);
    }
    /// <summary>
    /// Runs when the shield has closed. It raises the camera with cameraMoveDone as its done
    /// callback, animates the big switch to its on limit, turns the panel LED off, and starts the
    /// room transform with finalRoomTransformDone chained after it.
    /// </summary>
    void portholeClosed()
    {
        Animation camAnim = zeppelinCameraParent.GetComponent<Animation>();
        camAnim.enabled = true;
        camAnim["zeppelinCamUpAnim2"].speed = 0.5f;
        camAnim.Play("zeppelinCamUpAnim2");
        GameManager.getInstance().addPlayingAnim(camAnim);
        GameManager.getInstance().addAnimDoneCallback(camAnim, this.cameraMoveDone);

        BigSwitchAnim bigSwitchAnim = new BigSwitchAnim();
        bigSwitchAnim.bigSwitch = finalPanelObj.GetComponent<BigSwitchComp>();
        bigSwitchAnim.targetRot = bigSwitchAnim.bigSwitch.limitOn;
        GameManager.getInstance().addTask(bigSwitchAnim);

        finalPanelLedOn = false;
        signal.emit("shouldFinalPanelBeOpen");

        Animation anim = this.gameObject.GetComponent<Animation>();
        anim.Play("finalRoomTransform");
        GameManager.getInstance().addPlayingAnim(anim);

        GameManager.getInstance().addAnimDoneCallback(anim, this.finalRoomTransformDone);

        enteredFinalRoom();
        ship.playSound("repairSound", 1f, false, 1f);
    }

    /// <summary>
    /// Mutes the engine and swaps in the thruster sound; FixedUpdate raises its volume and pitch
    /// from totalThrustPower once stage 2 begins.
    /// </summary>
    void enteredFinalRoom() {
        signal.emit("isStage2");

        engineSound.volume = 0.0f;
        engineSound.pitch = 0.0f;

        ship.changeEngineSound("finalThrustersSound");
    }

    /// <summary>
    /// Fades cosmicLight up to 0.005 at 0.01 per second, so from 0 it takes half a second. Each
    /// time cosmicLightLerp reaches 1 a random target colour is picked and the weight restarts at
    /// 0, climbing back to 1 over about one second. The current colour is blended toward the target
    /// by that weight every step, so the blend speeds up as the weight rises.
    /// </summary>
    void updateCosmicLight()
    {
        if (cosmicLight.intensity < 0.005f)
        {
            cosmicLight.intensity = Mathf.MoveTowards(cosmicLight.intensity, 0.005f, Time.deltaTime * 0.01f);
        }

        if (cosmicLightLerp < 1f)
        {
            cosmicLightLerp = Mathf.MoveTowards(cosmicLightLerp, 1f, Time.deltaTime);
        }
        else
        {
            cosmicLightColor = new Color(UnityEngine.Random.Range(0, 255), UnityEngine.Random.Range(0, 255), UnityEngine.Random.Range(0, 255));

            cosmicLightLerp = 0f;
        }

        cosmicLight.color = Color.Lerp(cosmicLight.color, cosmicLightColor, cosmicLightLerp);
    }
    /// <summary>
    /// Runs even before stage 2: fades the room light in over ten seconds and scrolls the hyperbar.
    /// From stage 2 it turns drive power into sound, shake, hyperbar speed and camera roll; in
    /// stage 2 alone it also drifts the balance toward the stronger side and locks the controls
    /// when the balance leaves 0.2 to 0.8.
    /// </summary>
    void FixedUpdate()
    {
        if (roomLight.intensity < 1f)
        {
            roomLight.intensity = Mathf.MoveTowards(roomLight.intensity, 1f, Time.deltaTime * 0.1f);
        }

        if (shouldUpdateCosmicLight)
        {
            updateCosmicLight();
        }

        // Eases the scroll speed at 0.2 per second and wraps the offset to 0 once it passes 1.
        hyperbarSpeed = Mathf.MoveTowards(hyperbarSpeed, hyperbarTargetSpeed, Time.deltaTime * 0.2f);
        hyperbarTextureOffset.x += hyperbarSpeed;
        if (hyperbarTextureOffset.x > 1.0f)
        {
            hyperbarTextureOffset.x = 0.0f;
        }
        hyperbarMat.SetTextureOffset("_MainTex", hyperbarTextureOffset);
        
        if (migrationStage > 1)
        {
            if (migrationStage == 2)
            {
                totalThrustPower = 0f;
                // Mean power of the four drives; for example powers 0.4, 0.4, 0 and 0 give 0.2.
                // The background sound is mapped from 0.2 at no power down to 0 at full power.
                for (int i = 0; i < thrustersPower.Count; i++)
                {
                    totalThrustPower += thrustersPower[i];
                }
                totalThrustPower /= thrustersPower.Count;

                backgroundSound.volume = GameUtils.remap(totalThrustPower, 0f, 1f, 0.2f, 0f);
            }
            else
            {
                // Outside stage 2 power decays at 0.03 per second, so from 1 it reaches 0 in about
                // 33 seconds.
                totalThrustPower = Mathf.MoveTowards(totalThrustPower, 0f, Time.deltaTime * 0.03f);
            }

            hyperbarTargetSpeed = GameUtils.remap(totalThrustPower, 0f, 1f, 0.02f, 0.1f);
            if(totalThrustPower > 0.1f)
                ship.shake(totalThrustPower, "");

            engineSound.volume = GameUtils.remap(totalThrustPower, 0f, 1f, 0f, 2f);
            engineSound.pitch = GameUtils.remap(totalThrustPower, 0f, 1f, 0.5f, 1f);

            // The target stays at centre unless the sides differ by more than 0.1 in stage 2; then
            // it is 0 when the left is stronger and 1 when the right is. At 0.1 per second the
            // balance needs three seconds to go from 0.5 to 0.2.
            float thrustersBalanceTarget = 0.5f;
            if (migrationStage == 2)
            {
                if (Mathf.Abs(leftSideThrust - rightSideThrust) > 0.1f)
                {
                    thrustersOutOfBalance = true;

                    if (leftSideThrust > rightSideThrust)
                    {
                        thrustersBalanceTarget = 0f;
                    }
                    else
                    {
                        thrustersBalanceTarget = 1f;
                    }
                }
            }
            thrustersBalance = Mathf.MoveTowards(thrustersBalance, thrustersBalanceTarget, Time.deltaTime * 0.1f);
            
            Vector3 rot = zeppelinCameraParent.transform.localEulerAngles;
            rot.z = GameUtils.remap(thrustersBalance, 0f, 1f, -15f, 15f);
            zeppelinCameraParent.transform.localEulerAngles = rot;
            
            if (migrationStage == 2) {
                
                // MoveTowards lands exactly on its target, so the balance can equal 0.5 exactly;
                // this logs the reset once after an imbalance, when the balance is back at centre
                // and every drive is at zero power.
                if ((thrustersBalance == 0.5f) && thrustersOutOfBalance && (totalThrustPower == 0f)) {
                    ship.timedShake(1f, 1.0f);
                    
                    thrustersOutOfBalance = false;

                    computer.sendLogInternal("launch sequence reset");
                }

                // Outside 0.2 to 0.8 the balance is critical; the controlsLocked check lets the
                // warning fire only once until resetAllControlsDone unlocks.
                if ((thrustersBalance < 0.2f) || (thrustersBalance > 0.8f)) {
                    if (!controlsLocked)
                    {
                        setLightColor(0, dangerColor, 1f);
                        setLightColor(1, dangerColor, 1f);

                        ship.playSound("finalThrusterWarning", 1f, false, 1f);
                        
                        computer.sendLogWarn("critical balance!");
                        resetAllControls();
                        controlsLocked = true;
                    }
                }
            }
        }
    }
    public float getThrustersBalance() {
        return thrustersBalance;
    }
    public float getTotalThrust()
    {
        return totalThrust;
    }
    /// <summary>
    /// Completes a control reset queued by resetAllControls. It unlocks the controls, turns all
    /// switches off, sets every lever and drive power to 0, turns the status lights off, and zeroes
    /// both side thrusts.
    /// </summary>
    void resetAllControlsDone()
    {
        controlsLocked = false;

        for (int i = 0; i < thrusterSwitches.Count; i++)
        {
            thrusterSwitches[i].GetComponent<SwitchComp>().forceSwitch(false, false);
        }
        for (int i = 0; i < sequenceSwitches.Count; i++)
        {
            sequenceSwitches[i].GetComponent<SwitchComp>().forceSwitch(false, false);
        }
        for (int i = 0; i < thrusters.Count; i++)
        {
            thrusters[i].GetComponent<TapComp>().setValue(0.0f);
            
            thrustersPower[i] = 0.0f;
        }
        
        setLightColor(0, Color.black, 0.0f);
        setLightColor(1, Color.black, 0.0f);
        
        leftSideThrust = 0f;
        rightSideThrust = 0f;

        signal.emit("thrustersPowerChanged");
    }
    /// <summary>
    /// Locks the controls and schedules the actual reset after 50; a call while already locked does
    /// nothing, so overlapping triggers give only one reset.
    /// </summary>
    void resetAllControls()
    {
        if (controlsLocked)
        {
            return;
        }

        controlsLocked = true;
        GameManager.getInstance().addTimedCallback(50, resetAllControlsDone);
    }

    /// <summary>
    /// Switching a drive on takes the lever's current value as power straight away, with the 0.4
    /// scale that setThruster applies. Switching it off zeroes the power.
    /// </summary>
    void setThrusterSwitch(int id, bool state)
    {
        if (migrationStage >= 3)
        {
            return;
        }

        if (controlsLocked)
        {
            return;
        }

        // Before stage 2 any drive switch is refused with a warning and the controls are reset,
        // which turns the switch back off.
        if (migrationStage < 2)
        {
            computer.sendLogWarn("fusion drive locked");
            
            resetAllControls();
            return;
        }
        
        if (state)
        {
            computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "unlocked fusion drive") + " " + id);
            // The drive takes its lever's current value as power straight away.
            thrustersPower[id] = thrusters[id].GetComponent<TapComp>().getValue() * 0.4f;
        }
        else
        {
            thrustersPower[id] = 0f;
            computer.sendLogInternal(computer.translateString(Computer.mainBuffer, "locked fusion drive") + " " + id);
        }

        signal.emit("thrustersPowerChanged");
        // Side thrusts are recomputed after every change, which may trip the imbalance lock.
        updateThrusterValues();
    }
    /// <summary>
    /// Each corner handler maps its switch to drive index 0 to 3; the stage check is repeated
    /// inside setThrusterSwitch.
    /// </summary>
    public void switchTopLeftPressed(bool state)
    {
        if (migrationStage >= 3)
        {
            return;
        }
        setThrusterSwitch(0, state);
    }
    /// <summary>
    /// A drive counts as locked while its switch is off.
    /// </summary>
    bool isFusionDriveLocked(int id)
    {
        return !thrusterSwitches[id].GetComponent<SwitchComp>().getState();
    }
    public void switchBottomLeftPressed(bool state)
    {
        if (migrationStage >= 3)
        {
            return;
        }
        setThrusterSwitch(1, state);
    }
    public void switchTopRightPressed(bool state)
    {
        if (migrationStage >= 3)
        {
            return;
        }
        setThrusterSwitch(2, state);
    }
    public void switchBottomRightPressed(bool state)
    {
        if (migrationStage >= 3)
        {
            return;
        }
        setThrusterSwitch(3, state);
    }
    /// <summary>
    /// Silent lever update used by the public setThruster* methods: only in stage 2 and only while
    /// the drive's switch is on, with no check of controlsLocked. Power is the lever value times
    /// 0.4.
    /// </summary>
    void setThruster(int id, float value)
    {
        if (migrationStage != 2)
        {
            return;
        }

        if (isFusionDriveLocked(id))
        {
            return;
        }

        thrustersPower[id] = value * 0.4f;
        
        updateThrusterValues();

        signal.emit("thrustersPowerChanged");

    }
    /// <summary>
    /// Lever update that logs why input is refused: locked controls and stage 3 or later are
    /// silent, while earlier stages and a switched-off drive are reported. After the update, total
    /// thrust above 0.8 with the balance exactly centred queues the stage 3 check 100 later; for
    /// example four levers at 0.85 give a total of 0.85.
    /// </summary>
    void setThrusterVerbose(int id, float value)
    {
        if (migrationStage >= 3)
        {
            return;
        }

        if (controlsLocked)
        {
            return;
        }
        if (migrationStage >= 3)
        {
            return;
        }

        if (migrationStage < 2)
        {
            computer.sendLogInternal("fusion reactor offline");
            return;
        }
        if (isFusionDriveLocked(id))
        {
            computer.sendLogInternal("fusion drive locked");
            return;
        }

        setThruster(id, value);
        
        if ((totalThrust > 0.8f) && (thrustersBalance == 0.5f))
        {
            GameManager.getInstance().addTimedCallback(100, checkIfStage3Cleared);
        }
    }
    /// <summary>
    /// Tests again after the delay, since the controls, stage, thrust or balance may have changed
    /// since the check was queued. On success it locks the controls and starts stage 3 after 100.
    /// </summary>
    void checkIfStage3Cleared()
    {
        if (controlsLocked)
        {
            return;
        }

        if (migrationStage != 2)
        {
            return;
        }

        if ((totalThrust > 0.8) && (thrustersBalance == 0.5f))
        {
            controlsLocked = true;
            setLightColor(0, safeColor, 1f);
            setLightColor(1, safeColor, 1f);

            computer.sendLogInternal("full thrust reached");
            
            GameManager.getInstance().addTimedCallback(100, startMigrationStage3);
            setLightColor(0, warnColor, 1f);
            setLightColor(1, warnColor, 1f);
        }
    }
    /// <summary>
    /// Each side's thrust is its two drives' mean plus the gap between them, so mismatched pairs
    /// are penalised. Top at 0.4 and bottom at 0 give 0.2 + 0.4 = 0.6, over 0.5, which trips the
    /// lock and shows danger on that side; both at 0.4 give 0.4 and pass.
    /// </summary>
    void updateThrusterValues()
    {
        float leftGap = Mathf.Abs(thrustersPower[0] - thrustersPower[1]);

        float rightGap = Mathf.Abs(thrustersPower[2] - thrustersPower[3]);

        leftSideThrust = (thrustersPower[0] + thrustersPower[1]) / 2f + leftGap;
        rightSideThrust = (thrustersPower[2] + thrustersPower[3]) / 2f + rightGap;

        if ((leftSideThrust > 0.5f) || (rightSideThrust > 0.5f))
        {
            if (!controlsLocked)
            {
                computer.sendLogWarn("thrusters out of balance");
                computer.sendLogWarn("reverting safety lock");
                
                resetAllControls();
                if (leftSideThrust > 0.5f) {
                    setLightColor(0, dangerColor, 1f);
                    ship.playSound("finalThrusterWarning", 1f, false, 1f);
                }
                if (rightSideThrust > 0.5f) {
                    setLightColor(1, dangerColor, 1f);
                    ship.playSound("finalThrusterWarning", 1f, false, 1f);
                }
            }
        }
        // totalThrust averages the raw lever values over a fixed four, whether or not each drive
        // is switched on.
        totalThrust = 0f;
        for (int i = 0; i < thrusters.Count; i++)
        {
            totalThrust += thrusters[i].GetComponent<TapComp>().getValue();
        }
        totalThrust /= 4.0f;
    }
    
    public float getThrustTopLeftPower()
    {
        return thrustersPower[0];
    }
    public void setThrusterTopLeft(float value)
    {
        setThruster(0, value);
    }
    public void setThrusterTopLeftVerbose(float value)
    {
        setThrusterVerbose(0, value);
    }

    public float getThrustBottomLeftPower()
    {
        return thrustersPower[1];
    }
    public void setThrusterBottomLeft(float value)
    {
        setThruster(1, value);
    }
    public void setThrusterBottomLeftVerbose(float value)
    {
        setThrusterVerbose(1, value);
    }

    public float getThrustTopRightPower()
    {
        return thrustersPower[2];
    }
    public void setThrusterTopRight(float value)
    {
        setThruster(2, value);
    }
    public void setThrusterTopRightVerbose(float value)
    {
        setThrusterVerbose(2, value);
    }

    public float getThrustBottomRightPower()
    {
        return thrustersPower[3];
    }
    public void setThrusterBottomRight(float value)
    {
        setThruster(3, value);
    }
    public void setThrusterBottomRightVerbose(float value)
    {
        setThrusterVerbose(3, value);
    }

    /// <summary>
    /// Listeners re-read this when isStage2 is emitted.
    /// </summary>
    public bool isStage2()
    {
        if (migrationStage == 2)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    public float getLeftSideThrust()
    {
        return leftSideThrust;
    }
    public float getRightSideThrust()
    {
        return rightSideThrust;
    }

    
    /// <summary>
    /// Completes the first startup step after 100: logs the migration status, emits the switch
    /// state, counts the step and unlocks the controls.
    /// </summary>
    void switch1Done()
    {
        computer.sendLogInternal("days to complete migration before final planet core collapse:");
        computer.sendLogWarn("error!");
        computer.sendLogInternal("final migration overdue by:");
        computer.sendLogInternal("328500 days");
        computer.sendLogInternal("planet core integrity: 5%");

        signal.emit("isSequenceSwitch1On");
        startupSequence++;
        controlsLocked = false;
    }
    /// <summary>
    /// First startup switch. It logs a status check and locks the controls until switch1Done runs,
    /// and is accepted only while no step is counted and no reset is pending. It returns true in
    /// every path and does not read state.
    /// </summary>
    public bool switchSequence1(bool state)
    {
        if (migrationStage >= 3)
        {
            return true;
        }
        
        if (startupSequence > 0 || controlsLocked)
        {
            return true;
        }
        
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("------------------------------");
        computer.sendLogInternal("checking migration status");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("..............................");

        GameManager.getInstance().addTimedCallback(100, switch1Done);
        controlsLocked = true;
        return true;
    }
    public bool isSequenceSwitch1On()
    {
        return sequenceSwitches[0].GetComponent<SwitchComp>().getState();
    }

    /// <summary>
    /// Completes the second startup step after 100, counting it and unlocking the controls.
    /// </summary>
    void switch2Done()
    {
        computer.sendLogWarn("error!");
        computer.sendLogInternal("piers not found");
        computer.sendLogInternal("final migration convoy departed");
        computer.sendLogInternal("disabling exodus instructions");

        signal.emit("isSequenceSwitch2On");
        startupSequence++;
        controlsLocked = false;
    }    
    /// <summary>
    /// Returns false, refusing the switch, when a lock is pending before the first step is done or
    /// when switches 0 and 1 do not both report on, which is logged as wrong activation order. It
    /// returns true when the step is already done or succeeds, and then locks the controls until
    /// switch2Done runs.
    /// </summary>
    public bool switchSequence2(bool state)
    {
        if (migrationStage >= 3)
        {
            return true;
        }

        if (controlsLocked)
        {
            if (startupSequence < 1)
            {
                return false;
            }
            return true;
        }

        if (startupSequence > 1)
        {
            return true;
        }

        for (int i = 0; i < 2; i++)
        {
            if (!sequenceSwitches[i].GetComponent<SwitchComp>().getState())
            {
                computer.sendLogWarn("wrong activation order");
                return false;
            }
        }

        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("------------------------------");
        computer.sendLogInternal("scanning atmosphere for orbiting piers");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("..............................");

        GameManager.getInstance().addTimedCallback(100, switch2Done);
        controlsLocked = true;
        return true;
    }
    public bool isSequenceSwitch2On()
    {
        return sequenceSwitches[1].GetComponent<SwitchComp>().getState();
    }

    /// <summary>
    /// Completes the third startup step with engine start sounds and a shake, counting it and
    /// unlocking the controls.
    /// </summary>
    void switch3Done()
    {
        computer.sendLogInternal("wormhole tunnel opening");
        computer.sendLogInternal("hypercharged crystal energy redirected");

        signal.emit("isSequenceSwitch3On");
        startupSequence++;
        controlsLocked = false;

        ship.playSound("atomicEngineStartBeginSound", 1f, false, 0.5f);
        ship.playSound("atomicEngineStartSound", 1f, false, 0.5f);
        ship.playSound("atomicEngineStartSound", 1f, false, 0.5f);
        ship.playSound("crystalSound", 1f, false, 0.5f);
        ship.timedShake(0.5f, 1.0f);
    }
    /// <summary>
    /// Same gate as switchSequence2, moved up one step: it needs the first two steps counted and
    /// switches 0 to 2 all on.
    /// </summary>
    public bool switchSequence3(bool state)
    {
        if (migrationStage >= 3)
        {
            return true;
        }

        if (controlsLocked)
        {
            if (startupSequence < 2)
            {
                return false;
            }
            return true;
        }

        if (startupSequence > 2)
        {
            return true;
        }

        for (int i = 0; i < 3; i++)
        {
            if (!sequenceSwitches[i].GetComponent<SwitchComp>().getState())
            {
                computer.sendLogWarn("wrong activation order");
                return false;
            }
        }

        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("------------------------------");
        computer.sendLogInternal("switching to solo-voyage mode");
        computer.skipTranslation(Computer.mainBuffer);
        computer.sendLogInternal("..............................");

        GameManager.getInstance().addTimedCallback(100, switch3Done);
        controlsLocked = true;
        return true;
    }
    public bool isSequenceSwitch3On()
    {
        return sequenceSwitches[2].GetComponent<SwitchComp>().getState();
    }


    /// <summary>
    /// Final startup switch: once switches 0 to 3 are all on, it counts the step at once and keeps
    /// the controls locked. displaySoloVoyageMode runs 100 later and unlocks them as it enters
    /// stage 1.
    /// </summary>
    public bool switchSequence4(bool state)
    {
        if ((migrationStage >= 3))
        {
            return true;
        }

        if (controlsLocked)
        {
            if (startupSequence < 3)
            {
                return false;
            }
            return true;
        }

        if (startupSequence > 3)
        {
            return true;
        }

        for (int i = 0; i < 4; i++)
        {
            if (!sequenceSwitches[i].GetComponent<SwitchComp>().getState())
            {
                computer.sendLogWarn("wrong activation order");
                return false;
            }
        }

        GameManager.getInstance().addTimedCallback(100, displaySoloVoyageMode);

        signal.emit("isSequenceSwitch4On");
        startupSequence++;
        controlsLocked = true;
        return true;
        
    }
    public bool isSequenceSwitch4On()
    {
        return sequenceSwitches[3].GetComponent<SwitchComp>().getState();
    }
}
