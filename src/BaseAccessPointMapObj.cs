/*
 * Base for map access points reached through the jammer menu. Connection clearance depends on the
 * ship's heraldry level, except that a destroyed point is always open. On connect, a point holding
 * records or weapon codes runs a progress bar. When the bar is done, doAutoDownload is scheduled
 * 200 ticks later to copy anything the ship lacks. currentMenu selects the menu page (0 root, 1
 * storage, 100 log), and subclasses add their own ids. Subclasses use the timeout bar and sentinel
 * alert to punish slow scanning. log, records and weaponCodes go through setData and initFromData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using TMPro;

public class BaseAccessPointMapObj : MapObject {

    /// <summary>
    /// Page id drawn by drawJammerMenu, set by selectedMenu callbacks. Subclasses use further ids
    /// such as 2, 3 and negative values.
    /// </summary>
    protected int currentMenu;
    
    protected bool sentinelsAlerted;
    /// <summary>
    /// Once set on a connect, nothing here clears it, so later connects run the download again.
    /// </summary>
    protected bool autoDownload;
    protected bool shouldDisplayLog;

    protected string log = "";

    protected List<Record> records = new List<Record>();
    protected List<WeaponCode> weaponCodes = new List<WeaponCode>();

    /// <summary>
    /// Remaining width of the scanning bar. It starts at the menu buffer width and shrinks on each
    /// draw.
    /// </summary>
    private int timeoutBarCount;

    protected override void start() {

        nethookCompatible = true;
    }


    public void setLog(string log) {
        this.log = log;
    }

    public string getLog() {
        return log;
    }


    #region jammerMenu

    public override int obtainConnectionClearance(LandShip ship, bool query) {


        // A destroyed access point accepts any ship regardless of heraldry.
        if (integrity == 0.0f) {
            return MapObject.connectionOpen;
        }

        int heraldryLevel = ship.getHeraldryLevel();

        // Heraldry 1 is monitored, 2 is open, and any other value, such as 0 or 3, is refused.
        if (heraldryLevel == 1) {
            return MapObject.connectionMonitored;
        }else if (heraldryLevel == 2) {
            return MapObject.connectionOpen;
        }

        return MapObject.connectionRefused;
    }

    /// <summary>
    /// Menu callback; the argument is the page id. Choosing page 100 also tells StoryScript that
    /// this point's log was read.
    /// </summary>
    protected void selectedMenu(object menuIdObj) {
        sysMenu.resetSelection();
        currentMenu = (int)menuIdObj;

        if (currentMenu == 100) {
            StoryScript.getInstance().consumedAccessPointLog(this);
        } 



    }

    #endregion


    public override void disconnected() {
        base.disconnected();
        if (getNumResources() == 0) {
            setResourcesDepleatedIconColor();
        }
    }

    public override void connected() {
        base.connected();

        if(records.Count > 0 || weaponCodes.Count > 0) {
            autoDownload = true;
        }

        // Reset on each connect, so sentinels can be alerted once per connection.
        sentinelsAlerted = false;
        currentMenu = 0;

        if (autoDownload) {
            // The progress bar runs first; autoDownloadDone fires when it finishes.
            sysMenu.startProgress(100, "automatic data download", "progress", "done", autoDownloadDone);
        }
    }

    protected void startTimeoutBar() {
        if(integrity == 0) {
            timeoutBarCount = 1;
        }
        // The bar starts full, one unit per character of the menu buffer width.
        timeoutBarCount = sysMenu.getBufferWidth();
    }

    protected void drawTimeoutBar(string msg, ref int vCursor) {
        // A destroyed point draws no bar and does not count down, so vCursor is left unchanged.
        if(integrity == 0) {
            return;
        }
        sysMenu.drawLine(vCursor, msg);
        sysMenu.drawBar(vCursor+1, timeoutBarCount);
        sysMenu.drawLine(vCursor + 2, "");
        vCursor += 3;
        dropTimeoutBarCount();
    }

    protected void dropTimeoutBarCount() {
        var heraldryLevel = LandShip.getInstance().getHeraldryLevel();

        // Integer Random.Range excludes the top. At heraldry 0 or 1, each draw removes 1..4, so a
        // 40-wide bar empties in 10 to 40 draws. At heraldry 2, each draw removes 0 or 1. At
        // higher levels the bar never drops.
        if (heraldryLevel <= 1) {
            timeoutBarCount -= Random.Range(1, 5);
        } else if (heraldryLevel == 2) {
            timeoutBarCount -= Random.Range(0, 2);
        }
        if (timeoutBarCount < 0)
            timeoutBarCount = 0;
    }

    protected void drawTimeoutBarResult(string headerMsg, string msg, ref int vCursor) {
        sysMenu.drawText(vCursor, headerMsg);
        sysMenu.drawText(vCursor + 1, msg);
        sysMenu.drawLine(vCursor + 2, "");
        vCursor += 3;
    }

    protected int getTimeoutBarCount() {
        return timeoutBarCount;
    }

    public override void drawJammerMenu(int vCursor) {

        // Item 0 is "back" on sub-pages and "unhook" on the root page.
        if(currentMenu > 0) {
            sysMenu.drawMenuItem(0, "back", selectedMenu, 0);
        } else {
            sysMenu.drawMenuItem(0, "unhook (exit)", sysMenu.unhookJammerSelected);
        }
        

        if (currentMenu == 0) {

            // The storage entry appears only while resources remain.
            if(resources.Count > 0) {
                sysMenu.drawMenuItem(vCursor, "access storage", selectedMenu, 1);
                vCursor++;
            }


            if (shouldDisplayLog) {
                Computer.getInstance().skipTranslation(Computer.landMenuBuffer);
                sysMenu.drawLine(vCursor, "sys");
                vCursor++;
                sysMenu.drawMenuItem(vCursor, "display recent logs", selectedMenu, 100);
                vCursor++;
            }
        } else if (currentMenu == 1) {
            drawResourcesMenu(ref vCursor);
        } else if(currentMenu == 100) {
            sysMenu.drawLine(vCursor, "last log rec.");
            vCursor++;
            // The translated form replaces log itself, so the '@' processing runs once and the
            // result is what setData saves.
            if(log.Contains("@")) {
                log = LandShip.getInstance().extractFieldNoteData(Computer.getInstance().translateString(Computer.landMenuBuffer, log));
            }
            sysMenu.drawLongText(vCursor, log, out vCursor);
        }

    }

    protected override void setData(MapObjData data) {
        base.setData(data);
        data.log = log;
        data.records = records;
        data.weaponCodes = weaponCodes;
    }

    public override void initFromData(MapObjData data) {
        base.initFromData(data);
        nethookCompatible = true;
        log = data.log;
        // The lists are taken from the save data as they are, replacing the ones built in start.
        records = data.records;
        weaponCodes = data.weaponCodes;
    }

    /// <summary>
    /// Spawns 1 or 2 sentinels, because integer Range(1,3) gives 1..2, capped by the number of
    /// radar-edge positions. They are named sentinel-0 and sentinel-1 and set to target the player.
    /// </summary>
    public void spawnSentinels() {

        var edgePositions = RadarComp.getInstance().getRandomPositionsAtRadarEdge();

        var gameSimulator = GameSimulator.getInstance();

        var numSentinels = Random.Range(1,3);

        if (edgePositions.Count < numSentinels) {
            numSentinels = edgePositions.Count;
        }

        for (int i = 0; i < numSentinels; i++) {

            var sentinel = (SentinelMapObj)gameSimulator.spawnMapObject("sentinelMapObj", "sentinel-" + i, edgePositions[i]);
            sentinel.forceTargetPlayer();

        }
    }

    protected void alertSentinels() {
        sentinelsAlerted = true;
        Computer.getInstance().showPetscii("sentinelsInvokedPetscii");
        var ship = Ship.getInstance();
        ship.playSound("gateSound", 0.5f);
        ship.playSound("beepSound", 1.0f, false, 0.5f);
        // Sentinels arrive after a random delay of 200..399 ticks.
        GameManager.getInstance().addTimedCallback(Random.Range(200, 400), spawnSentinels);

    }

    #region weapon codes

    /// <summary>
    /// Index into weaponCodes of the code being moved to the land ship; -1 means none.
    /// </summary>
    private int itemIdToTransfer = -1;
    /// <summary>
    /// Progress callback: it gives the code at itemIdToTransfer to the land ship, removes it here
    /// and resets the index.
    /// </summary>
    private void transferWeaponCodeDone(object subject) {
        var weaponCode = weaponCodes[itemIdToTransfer];
        LandShip.getInstance().addWeaponCode(weaponCode);
        weaponCodes.RemoveAt(itemIdToTransfer);
        itemIdToTransfer = -1;
        sysMenu.displayJammerMenu();

    }


    private void transferWeaponCodeSelected(object subject) {


        sysMenu.startProgress(100, "transferring knot",
                    "progress", "done",
                    transferWeaponCodeDone);

        Ship.getInstance().playSound("beepOnSound", 0.5f);

    }

    private void cancelTransferWeaponCode(object subject) {
        sysMenu.displayJammerMenu();


    }

    /// <summary>
    /// The weapon text must read "name: content". Split cuts at every ": ", so index 0 is the name
    /// and index 1 is the content, and any text after a second ": " is dropped. Text without ": "
    /// makes index 1 throw.
    /// </summary>
    protected void weaponCodeSelected(object weaponCodeEntryIdObj) {

        var computer = Computer.getInstance();

        int weaponCodeEntryId = (int)weaponCodeEntryIdObj;

        var weaponCode = weaponCodes[weaponCodeEntryId];

        var weaponNameAndContent = computer.translateString(Computer.landMenuBuffer, readText("weapons", weaponCode.id)).Split(new string[] { ": " }, StringSplitOptions.None);

        var weaponName = weaponNameAndContent[0];
        var weaponContent = weaponNameAndContent[1];

        sysMenu.setCustomMessageScreen(weaponName, weaponContent, "back", "",
                    sysMenu.returnToJammerMenu);


    }

    protected void drawWeaponCodes(ref int vCursor) {


        sysMenu.drawLine(vCursor, "knot-configs");
        vCursor++;

        var computer = Computer.getInstance();

        // With no codes, an "empty" line is shown one row lower.
        if (weaponCodes.Count > 0) {


            sysMenu.drawText(vCursor, "data auto-downloaded");

            for (int i = 0; i < weaponCodes.Count; i++) {

                var weaponCode = weaponCodes[i];

                var weaponName = computer.translateString(-1, readText("weapons", weaponCode.id)).Split(new string[] { ": " }, StringSplitOptions.None)[0];
                computer.skipTranslation(Computer.landMenuBuffer);
                sysMenu.drawMenuItem(vCursor,
                                     weaponName,
                                     weaponCodeSelected,
                                     i);
                vCursor++;
            }
        } else {
            vCursor++;
            sysMenu.drawLongText(vCursor, "empty", out vCursor);
        }

    }

    #endregion

    #region records

    /// <summary>
    /// Opening a record also drops its index in the player's records from the ship's unread list.
    /// The screen shows the record text plus a translated completed or in-progress status.
    /// </summary>
    private void recordSelected(object recordEntryIdObj) {
        var computer = Computer.getInstance();

        int recordEntryId = (int)recordEntryIdObj;

        var record = records[recordEntryId];

        var recordIndex = Record.findRecordById(record.id, GameManager.gameData.playerData.records);
        if(recordIndex > -1){
            if(GameManager.gameData.shipData.unreadRecords.Contains(recordIndex)) {
                GameManager.gameData.shipData.unreadRecords.Remove(recordIndex);
            }
        }

        var recordNameAndContent = computer.translateString(Computer.landMenuBuffer, GameManager.getInstance().storyScript.readText("records", record.id)).Split(new string[] { ": " }, StringSplitOptions.None);

        var recordName = recordNameAndContent[0];

        string content = (recordNameAndContent[1] + "\n\n" + computer.translateString(Computer.landMenuBuffer, "status") + ":");

        if (record.completed) {
            content += computer.translateString(Computer.landMenuBuffer, "completed");
        } else {
            content += computer.translateString(Computer.landMenuBuffer, "in progress");
        }

        sysMenu.setCustomMessageScreen(recordName, content, "back", "",
                    sysMenu.returnToJammerMenu);

    }


    protected void drawRecordsMenu(ref int vCursor) {


        sysMenu.drawLine(vCursor, "records");
        vCursor++;

        var computer = Computer.getInstance();
        var recordsCount = records.Count;

        if (recordsCount > 0) {

            sysMenu.drawText(vCursor, "data auto-downloaded");

            var gameManager = GameManager.getInstance();
            for (int i = 0; i < records.Count; i++) {

                var record = records[i];


                var recordName = computer.translateString(Computer.landMenuBuffer, gameManager.storyScript.readText("records", record.id)).Split(new string[] { ": " }, StringSplitOptions.None)[0];

                sysMenu.drawMenuItem(0, recordName, recordSelected, i);

                vCursor++;
            }
        } else {
            vCursor++;
            sysMenu.drawLongText(vCursor, "empty", out vCursor);
        }
    }

    #endregion

    /// <summary>
    /// Adds to the ship only the records whose id it lacks, stamping them with this point's display
    /// name, and the weapon codes whose id it lacks. Each kind logs a single line if anything new
    /// was added.
    /// </summary>
    protected virtual void doAutoDownload() {

        var ship = Ship.getInstance();
        var computer = Computer.getInstance();

        if (records.Count > 0) {
            var anyNewRecords = false;
            for (int i = 0; i < records.Count; i++) {
                var record = records[i];
                if (Record.findRecordById(record.id, ship.getRecords()) == -1) {
                    record.downloadedFrom = this.displayName;
                    ship.addRecord(record);
                    anyNewRecords = true;
                }
            }

            if (anyNewRecords) {
                computer.sendLogInternal("added new records");
            }
        }
        if (weaponCodes.Count > 0) {
            var anyNewWeaponCodes = false;
            for (int i = 0; i < weaponCodes.Count; i++) {
                var weaponCode = weaponCodes[i];

                if (ship.getWeaponCodeById(weaponCode.id) == null) {
                    ship.addWeaponCode(weaponCode);
                    anyNewWeaponCodes = true;
                }
            }

            if (anyNewWeaponCodes) {
                computer.sendLogInternal("added new knots");
            }
        }
    }

    /// <summary>
    /// The download itself runs 200 ticks after the progress bar finishes, while the menu is shown
    /// again at once.
    /// </summary>
    private void autoDownloadDone(object arg) {

        GameManager.getInstance().addTimedCallback(200, doAutoDownload);
        sysMenu.displayJammerMenu();
    }
}
