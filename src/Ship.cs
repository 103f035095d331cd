/*
 * Holds the player's ship as a scene object and reads and edits the save state in
 * GameManager.gameData: stored resources and their weight, salt, weapon codes, records, field
 * notes and zeppelin signals. It also runs the cockpit audio and the cockpit shake. Awake takes
 * the AudioSource components on the object, the first two serving as the background and engine
 * tracks, and playSound lends out whichever source is idle. updateFromPlayerData has to run after
 * game data is loaded so that the storage weight and the parts list match it. Shake is advanced
 * each FixedUpdate from the timers set by timedShake.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Ship : MonoBehaviour {
    public Transform cockpitParentTrn;
    /// <summary>
    /// maxResources is the slot count behind resourceSlotAvailable and numResourceSlotAvailable;
    /// maxStorageWeight is only returned by getMaxStorageWeight.
    /// </summary>
    int maxStorageWeight = 900;
    int maxResources = 20;
    int storageWeight;

    AudioSource[] audioComponents;
    AudioSource backgroundSound;
    AudioSource engineSound;
    List<ShipPart> parts;
    float shakeTime = 0f;
    float shakeTimeAmount = 0f;
    float shakingAmount = 0f;

    //audio states
    bool shouldPlayShakeSound = true;
    float pausedEngineSoundVolume;
    float pausedBackgroundSoundVolume;

    GameData gameData;

    public static Ship getInstance() {
        // Looks up the object named "game" on every call rather than caching it.
        return GameObject.Find("game").GetComponent<Ship>();
    }

    void Awake() {
        audioComponents = GetComponents<AudioSource>();
        // Requires at least two AudioSources on the object; their order in the component list
        // decides which one is background and which is engine.
        backgroundSound = audioComponents[0];
        engineSound = audioComponents[1];
        // reset touches engineSound, so it has to run after the sources are assigned.
        reset();
    }

    /// <summary>
    /// Clears shake and storage weight without reading game data; updateFromPlayerData recomputes
    /// the weight afterwards.
    /// </summary>
    public void reset() {
        shakeTime = 0;
        shakeTimeAmount = 0;
        shakingAmount = 0;
        shouldPlayShakeSound = true;

        storageWeight = 0;
        engineSound.volume = 0;
        engineSound.pitch = 0;
        resetShake();
    }

    /// <summary>
    /// Rebuilds the parts list from shipData; getParts returns null until this has run once.
    /// </summary>
    public void updateFromPlayerData() {
        updateStorageWeight();
        parts = new List<ShipPart>() { 
            GameManager.gameData.shipData.enginePart, 
            GameManager.gameData.shipData.computerPart, 
            GameManager.gameData.shipData.stealthPart,
            GameManager.gameData.shipData.powerPart,
            GameManager.gameData.shipData.radarPart,
            GameManager.gameData.shipData.jammerPart
        };
    }

    public PlayerData getPlayerData() {
        return GameManager.gameData.playerData;
    }

    /// <summary>
    /// Linear search by id: the first match wins, and null means the player does not have that
    /// code.
    /// </summary>
    public WeaponCode getWeaponCodeById(int weaponCodeId) {
        List<WeaponCode> weaponCodes = getPlayerData().weaponCodes;
        for(int i=0;i<weaponCodes.Count;i++) {
            WeaponCode code = weaponCodes[i];
            if(code.id == weaponCodeId)
                return code;
        }
        return null;
    }    

    /// <summary>
    /// Builds a 4-entry code over a 4x4 grid of cells 0 to 15. Slot i2 first gets i2 + 4k with k
    /// from 0 to 3, so each slot starts in its own column; for example, k = 0, 1, 2, 3 gives {0, 5,
    /// 10, 15}. One to three random swaps then mix the slots, and a swap may pick the same index
    /// twice. A candidate is rejected if any slot equals the same slot of any stored code, and up
    /// to 100 candidates are tried.
    /// </summary>
    int[] genUniqueWeaponCode() {
        
        int[] code = new int[] {-1,-1,-1,-1};
        for(int i=0;i<100;i++) {    
            //generate random code
            for(int i2=0;i2<4;i2++) {
                code[i2] = i2 + UnityEngine.Random.Range(0, 4) * 4;
            }

            //shuffle it
            int numTries = UnityEngine.Random.Range(1, 4); //shuffle indexes 1-3 times
            for(int sh = 0; sh < numTries; sh++) {
                int i1 = UnityEngine.Random.Range(0, 4);
                int i2 = UnityEngine.Random.Range(0, 4);

                int temp = code[i1];
                code[i1] = code[i2];
                code[i2] = temp;
            }

            //see if its unique
            List<WeaponCode> weaponCodes = getPlayerData().weaponCodes;
            bool unique = true;

            for(int c=0;c < weaponCodes.Count;c++) {
                int[] storedCode = weaponCodes[c].code;
                
                for(int j = 0; j < storedCode.Length; j++) {
                    if(storedCode[j] == code[j]) {
                        unique = false;
                        break;
                    }
                }
                
                if(!unique)
                    break;
            }
            

            if(unique)
                return code;
        }
        // After 100 failed tries this returns the last code tried, which may share a position
        // with a stored code.
        return code;
    }

    /// <summary>
    /// Turns each cell into a row letter from value / 4 and a column digit from value % 4, so {0,
    /// 5, 10, 15} becomes X0Y1Z2W3. Each value has to lie in 0 to 15 for the letter lookup to stay
    /// in range.
    /// </summary>
    string matrixCodeToStr(int[] matrixCode) {
        string[] textCols = new string[] {
            "X","Y","Z","W"
        };
        int i1ColIndex = matrixCode[0] % 4;
        int i1RowIndex = matrixCode[0] / 4;

        int i2ColIndex = matrixCode[1] % 4;
        int i2RowIndex = matrixCode[1] / 4;

        int i3ColIndex = matrixCode[2] % 4;
        int i3RowIndex = matrixCode[2] / 4;

        int i4ColIndex = matrixCode[3] % 4;
        int i4RowIndex = matrixCode[3] / 4;

        return textCols[i1RowIndex] + i1ColIndex + textCols[i2RowIndex] + i2ColIndex + textCols[i3RowIndex] + i3ColIndex + textCols[i4RowIndex] + i4ColIndex;
    }

    /// <summary>
    /// Ignores a code whose id is already stored. Id 1 keeps the code array it arrives with, which
    /// has to be set already because matrixCodeToStr reads it; every other id gets a generated
    /// code.
    /// </summary>
    public void addWeaponCode(WeaponCode weaponCode) {
        if(getWeaponCodeById(weaponCode.id) != null)
            return;

        if(weaponCode.id != 1)
            weaponCode.code = genUniqueWeaponCode();
        
       
        weaponCode.codeStr = matrixCodeToStr(weaponCode.code);

        
            
        getPlayerData().weaponCodes.Add(weaponCode);
    }

    public void markRecordCompleted(int recordId) {
        Record rec = getRecordById(recordId);
        if(rec != null) {
            rec.completed = true;
        }
    }

    /// <summary>
    /// Splits the translated record text on ": ". The first piece becomes the header and the second
    /// the text, so the text needs at least one separator, and anything after a second separator is
    /// dropped.
    /// </summary>
    public Record makeRecord(int recordId) {
        Record rec = new Record();
        rec.id = recordId;
        string[] textParts = Computer.getInstance().translateString(-1, GameManager.getInstance().storyScript.readText("records", recordId)).Split(new string[] {": "}, StringSplitOptions.None);

        rec.header = textParts[0];
        rec.text = textParts[1];
        return rec;
    }

    /// <summary>
    /// Ignores a record whose id is already stored; the new record's list index is flagged as new
    /// in the system menu.
    /// </summary>
    public void addRecord(Record record) {
        if(getRecordById(record.id) != null)
            return;

        GameManager.gameData.playerData.records.Add(record);
        SystemMenu.getInstance().setHasNewRecord(GameManager.gameData.playerData.records.Count - 1);
    }

    public Record getRecordById(int id) {
        for(int i=0;i<GameManager.gameData.playerData.records.Count;i++) {
            Record rec = GameManager.gameData.playerData.records[i];
            if(rec.id == id)
                return rec;
        }
        return null;
    }

    public List<Record> getRecords() {
        return GameManager.gameData.playerData.records;
    }

    public bool isEngineFaulty() {
        return GameManager.gameData.shipData.enginePart.faulty;
    }

    public bool isComputerFaulty() {
        return GameManager.gameData.shipData.computerPart.faulty;
    }

    public bool isStealthFaulty() {
        return GameManager.gameData.shipData.stealthPart.faulty;
    }

    public bool isPowerFaulty() {
        return GameManager.gameData.shipData.powerPart.faulty;
    }

    public bool isRadarFaulty() {
        return GameManager.gameData.shipData.radarPart.faulty;
    }

    public bool isJammerFaulty() {
        return GameManager.gameData.shipData.jammerPart.faulty;
    }
    
    public List<ShipPart> getParts() {
        return parts;
    }

    public int getStorageWeight() {
        return storageWeight;
    }

    public int getMaxStorageWeight() {
        return maxStorageWeight;
    }

    public int getMaxResources() {
        return maxResources;
    }    

    public bool resourceSlotAvailable() {
        if(GameManager.gameData.playerData.resources.Count < maxResources)
            return true;
        return false;
    }

    /// <summary>
    /// For example, 17 stored resources leave 20 - 17 = 3 slots.
    /// </summary>
    public int numResourceSlotAvailable() {
        return maxResources - GameManager.gameData.playerData.resources.Count;
    }

    public Resource findResourceByName(string name) {
        for(int i=0;i<GameManager.gameData.playerData.resources.Count;i++) {
            if(GameManager.gameData.playerData.resources[i].name == name) {
                return GameManager.gameData.playerData.resources[i];
            }
        }
        return null;
    }

    /// <summary>
    /// After removal the weight is recomputed and the menu refreshed, so displays stay in step with
    /// storage.
    /// </summary>
    public void discardResource(Resource resource) {
        GameManager.gameData.playerData.resources.Remove(resource);
        updateStorageWeight();
        SystemMenu.getInstance().refresh();
    }

    public List<Resource> getResources() {
        return GameManager.gameData.playerData.resources;
    }

    /// <summary>
    /// A unique resource is refused when any stored resource has the same name. Otherwise it is
    /// appended, the new-resource flag is set and the weight is recomputed.
    /// </summary>
    public void addResource(Resource resource) {
        if(resource.unique && findResourceByName(resource.name) != null)
            return;
        
        GameManager.gameData.playerData.resources.Add(resource);            
        GameManager.gameData.shipData.hasNewResource = true;
        updateStorageWeight();
    }

    public int getSalt() {
        return GameManager.gameData.playerData.salt;
    }

    public void addSalt(int salt) {
        GameManager.gameData.playerData.salt = GameManager.gameData.playerData.salt + salt;
        updateStorageWeight();
    }

    /// <summary>
    /// Clamps at zero: with 30 salt, spending 50 leaves 0, not -20.
    /// </summary>
    public void spendSalt(int salt) {
        GameManager.gameData.playerData.salt = GameManager.gameData.playerData.salt - salt;
        if(GameManager.gameData.playerData.salt < 0)
            GameManager.gameData.playerData.salt = 0;
        updateStorageWeight();
    }

    /// <summary>
    /// Storage weight is every resource's weight plus the salt count; for example, fuel 50 +
    /// battery 80 + 120 salt = 250. Call it after any change to resources or salt.
    /// </summary>
    public void updateStorageWeight() {
        int weight = 0;
        for(int i = 0; i < GameManager.gameData.playerData.resources.Count; i++) {
            Resource r = GameManager.gameData.playerData.resources[i];
            weight += r.weight;
        }
        weight += GameManager.gameData.playerData.salt;
        storageWeight = weight;
    }

    /// <summary>
    /// Saves the current volumes before capping engine at 0.3 and background at 0.1, so
    /// restoreEngineSound can return to them; engine 0.8 drops to 0.3 and comes back as 0.8. A
    /// second call before restoring saves the already capped values.
    /// </summary>
    public void lowerEngineSound() {
        float volumeCap = 0.3f;
        pausedEngineSoundVolume = engineSound.volume;
        if(engineSound.volume > volumeCap)
            engineSound.volume = volumeCap;
        volumeCap = 0.1f;
        pausedBackgroundSoundVolume = backgroundSound.volume;
        if(backgroundSound.volume > volumeCap)
            backgroundSound.volume = volumeCap;
    }

    public void restoreEngineSound() {
        engineSound.volume = pausedEngineSoundVolume;
        backgroundSound.volume = pausedBackgroundSoundVolume;
    }

    public AudioSource getEngineSound() {
        return engineSound;
    }

    /// <summary>
    /// Swaps the clip and always restarts the engine track, whereas changeBackgroundSound only
    /// calls Play when the background track is stopped.
    /// </summary>
    public void changeEngineSound(string name) {
        engineSound.clip = Resources.Load<AudioClip>(name);
        engineSound.Play();
    }

    public AudioSource getBackgroundSound() {
        return backgroundSound;
    }

    public void changeBackgroundSound(string name) {
        backgroundSound.clip = Resources.Load<AudioClip>(name);
        if(!backgroundSound.isPlaying) {
            backgroundSound.Play();
        }
    }

    /// <summary>
    /// Marks any running AudioFadeTask done first, so only the newest fade drives the volume,
    /// starting from the current volume.
    /// </summary>
    public void fadeBackgroundSound(float targetVolume, int numFrames) {
        BaseTask prevFadeSoundTask = GameManager.getInstance().findTaskByType<AudioFadeTask>();
        if(prevFadeSoundTask != null)
            prevFadeSoundTask.isDone = true;
        
        AudioFadeTask audioFade = new AudioFadeTask();
        audioFade.audio = backgroundSound;
        audioFade.start = backgroundSound.volume;
        audioFade.end = targetVolume;
        audioFade.numFrames = numFrames;

        GameManager.getInstance().addTask(audioFade);
    }

    /// <summary>
    /// Borrows the first idle AudioSource, which can be the background or engine source if they are
    /// stopped, and returns null when all are busy. A pitch of 0 means a random pitch between 0.9
    /// and 1.1.
    /// </summary>
    public AudioSource playSound(string name, float volume = 0.5f, bool loop = false, float pitch = 0) {
        
        AudioSource audio = null;
        for(int i=0;i<audioComponents.Length;i++) {
            if(!audioComponents[i].isPlaying) {
                audio = audioComponents[i];
                break;
            }
        }
        
        if(audio != null) {
            audio.clip = Resources.Load<AudioClip>(name);
            if(pitch == 0)
                audio.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
            else 
                audio.pitch = pitch;

            audio.loop = loop;
            audio.Play();
            audio.volume = volume;
        }
        
        return audio;
    }

    public AudioSource getSoundPlaying(string name) {
        AudioSource audio = null;
        for(int i=0;i<audioComponents.Length;i++) {
            audio = audioComponents[i];
            // Matches by clip name among playing sources and returns only the first match.
            if(audio.isPlaying && audio.clip != null && audio.clip.name == name) {
                return audio;
            }
        }
        
        return null;
    }

    public void stopSound(string name) {
        AudioSource audio = null;
        for(int i=0;i<audioComponents.Length;i++) {
            audio = audioComponents[i];
            // Stops only the first playing source with that clip name.
            if(audio.isPlaying && audio.clip != null && audio.clip.name == name) {
                audio.Stop();
                return;
            }
        }         
    }

    public bool soundIsPlaying(string name) {
        AudioSource audio = null;
        for(int i=0;i<audioComponents.Length;i++) {
            audio = audioComponents[i];
            if(audio.isPlaying && audio.clip != null && audio.clip.name == name) {
                return true;
            }
        }
        return false;
    }

    void FixedUpdate() {
        updateTimedShake();
    }

    /// <summary>
    /// While a timed shake runs, each physics step shakes at shakeTimeAmount and counts down;
    /// inside FixedUpdate, Time.deltaTime is the fixed step. Afterwards shakingAmount is halved
    /// each step and reaches exactly 0 only through float underflow, about 150 halvings from 1,
    /// which is when shouldPlayShakeSound is set back to true.
    /// </summary>
    void updateTimedShake() {
        if(shakeTime > 0) {
            shakeTime -= Time.deltaTime;
            if(shakeTime <= 0) {
                shakeTime = 0f;
                resetShake();
            } else {
                shake(shakeTimeAmount, "cockpitTrembleSound");
            }
        } else {
            if(shakingAmount > 0) {
                shakingAmount *= 0.5f;
                if(shakingAmount <= 0f) {
                    shakingAmount = 0f;
                    shouldPlayShakeSound = true;
                }            
            }
        }
    }

    public void resetShake() {
        cockpitParentTrn.localPosition = new Vector3(0, 0, 0);
        cockpitParentTrn.localEulerAngles = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Offsets the cockpit randomly by up to amount * 0.01 vertically and up to amount * 0.1
    /// degrees of roll, so amount 5 gives up to 0.05 and 0.5 degrees. The tremble sound is started
    /// if it is not already playing, and its volume follows amount.
    /// </summary>
    public void shake(float amount, string soundName = "cockpitTrembleSound") {
        cockpitParentTrn.localPosition = new Vector3(0, UnityEngine.Random.Range(-amount * 0.01f, amount * 0.01f), 0);
        cockpitParentTrn.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-amount * 0.1f, amount * 0.1f));
        shakingAmount = amount;
        if(shouldPlayShakeSound) {
            AudioSource sound = getSoundPlaying(soundName);
            if(sound == null) {
                playSound(soundName, shakingAmount, false, 1f);
                sound = getSoundPlaying(soundName);
            }
            if(sound != null)
                sound.volume = amount;
            
        }
    }

    /// <summary>
    /// Only stores the timer and strength; updateTimedShake applies them on the following physics
    /// steps.
    /// </summary>
    public void timedShake(float amount, float time) {
        shakeTime = time;
        shakeTimeAmount = amount;
    }

    public float getShakingAmount() {
        return shakingAmount;
    }
    public void setShakingAmount(float amount) {
        shakingAmount = amount;
    }

    public void setShakeTime(float secs) {
        shakeTime = secs;
    }

    public void setShouldPlayShakeSound(bool state) {
        shouldPlayShakeSound = state;
    }

    public List<FieldNote> getFieldNotes() {
        return GameManager.gameData.playerData.fieldNotes;
    }

    /// <summary>
    /// Notes are matched by header. A stored unfilled note is replaced by a filled one with the
    /// same header and flagged new, any other repeat is ignored, and a note with an unknown header
    /// is appended and flagged.
    /// </summary>
    public void addFieldNote(FieldNote note) {
        bool hasBeenNoted = false;
        for(int i=0;i<GameManager.gameData.playerData.fieldNotes.Count;i++) {
            FieldNote storedNote = GameManager.gameData.playerData.fieldNotes[i];
            if(storedNote.header == note.header) {
                hasBeenNoted = true;
                if(note.filled && !storedNote.filled) {
                    GameManager.gameData.playerData.fieldNotes[i] = note;
                    SystemMenu.getInstance().setHasNewFieldNote(i);
                }
                
                break;
            } 
        }
        if(!hasBeenNoted) {
            GameManager.gameData.playerData.fieldNotes.Add(note);
            SystemMenu.getInstance().setHasNewFieldNote(GameManager.gameData.playerData.fieldNotes.Count - 1);
        }
    }

    /// <summary>
    /// Signals are kept once per encounterClassName; findSignal returning -1 means none is stored
    /// yet.
    /// </summary>
    public void addZeppelinSignal(ZeppelinSignal signal) {
        if(ZeppelinSignal.findSignal(signal.encounterClassName, GameManager.gameData.playerData.zeppelinSignals) == -1) {
            GameManager.gameData.playerData.zeppelinSignals.Add(signal);
        }
    }

    public List<ZeppelinSignal> getSignals() {
        return GameManager.gameData.playerData.zeppelinSignals;
    }
}
