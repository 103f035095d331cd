/*
 * Runs the altar terminal, which plays a timed lighthouse sequence on the player computer the
 * first time the player connects. Connecting schedules three steps, 100 then 200 then 200 ticks
 * apart. Each step writes log lines and zeroes electrical tension, and the first also turns forced
 * glitches on. The scheduled tasks are kept in pendingTasks so that a disconnect can flag them and
 * restart the sequence on the next connect. A disconnect after the sequence has finished marks it
 * played, creates or completes the lighthouse record, and stores the result in the saved isOpen
 * field.
 */
using System.Collections.Generic;
using UnityEngine;

public class AltarTerminalMapObj : BaseAccessPointMapObj {

    private Computer playerComputer;
    private bool playedSequence;
    /// <summary>
    /// Tasks from addTimedCallback for the steps still in flight. clearPendingTasks flags and drops
    /// them.
    /// </summary>
    private List<TimedCallbackTask> pendingTasks = new List<TimedCallbackTask>();
    /// <summary>
    /// True from connect until the third step finishes or the player disconnects. It tells
    /// disconnected whether to cancel or to complete.
    /// </summary>
    private bool playingSequence;

    protected override void start() {
        base.start();

        initStates();

        addResource(ResourcesCatalogue.newCrystalResource());
        addResource(ResourcesCatalogue.newRepairKitResource());
        addResource(ResourcesCatalogue.newBatteryResource());
        addResource(ResourcesCatalogue.newFuelResource());


    }


    private void initStates() {

        if( pendingTasks != null) {
            pendingTasks.Clear();
        }

        playerComputer = Computer.getInstance();
        // The terminal cannot be attacked, and transloadAll is enabled for its stored resources.
        canBeAttacked = false;
        executesTurn = false;
        transloadAllEnabled = true;
        playedSequence = false;
        playingSequence = false;
    }

    public override int obtainConnectionClearance(LandShip ship, bool query) {
        return MapObject.connectionOpen;
    }

    /// <summary>
    /// Final step: it reports the lighthouse, turns glitches off and resets the menu to 0 so the
    /// message shows. Clearing playingSequence lets the next disconnect record completion.
    /// </summary>
    private void receiveLighthouseCoords3() {
        // Steps two and three stop and flag the remaining tasks if the player has unhooked in the
        // meantime.
        if (!isConnected) {
            clearPendingTasks();
            return;
        }
            
        ElectricalGroup.getInstance().setTension(0.0f);
        playerComputer.sendLogInternal("signal hooked");
        playerComputer.skipTranslation(Computer.mainBuffer);
        playerComputer.sendLogInternal("------------------------------");
        playerComputer.sendLogInternal("lighthouse located");
        playerComputer.sendLogInternal("sky-map updated");
        Ship.getInstance().playSound("beepOnSound", 0.5f);
        currentMenu = 0;
        sysMenu.refresh();
        playerComputer.setForcedGlitches(false);
        playingSequence = false;
    }

    private void receiveLighthouseCoords2() {

        if (!isConnected) {
            clearPendingTasks();
            return;
        }

        ElectricalGroup.getInstance().setTension(0.0f);
        playerComputer.sendLogInternal("searching coordinates");
        var task = GameManager.getInstance().addTimedCallback(200, receiveLighthouseCoords3);
        pendingTasks.Add(task);
    }

    /// <summary>
    /// First step, scheduled 100 ticks after connect. It clears the main buffer, forces glitches
    /// on, starts the radio-hijack sound and queues step two.
    /// </summary>
    private void receiveLighthouseCoords() {
        ElectricalGroup.getInstance().setTension(0.0f);
        playerComputer.clearBuffer(Computer.mainBuffer);
        playerComputer.setForcedGlitches(true);
        playerComputer.sendLogInternal("receiving instructions");
        playerComputer.skipTranslation(Computer.mainBuffer);
        playerComputer.sendLogInternal("------------------------------");
        var task = GameManager.getInstance().addTimedCallback(200, receiveLighthouseCoords2);
        pendingTasks.Add(task);
        Ship.getInstance().playSound("finalRadioHijackSound", 0.5f);
    }

    public override void connected() {
        base.connected();
        isConnected = true;
        playingSequence = false;

        if( pendingTasks != null) {
            pendingTasks.Clear();
        }

        // The sequence starts only until it has been played once. currentMenu -1 makes
        // drawJammerMenu show only the scanning text.
        if (!playedSequence) {
            playingSequence = true;
            currentMenu = -1;
            var task = GameManager.getInstance().addTimedCallback(100, receiveLighthouseCoords);
            pendingTasks.Add(task);
        }

    }

    /// <summary>
    /// Sets isDone on every stored task, skipping nulls, then empties the list.
    /// </summary>
    private void clearPendingTasks() {
        if (pendingTasks != null) {
            for (int i = 0; i < pendingTasks.Count; i++) {
                var task = pendingTasks[i];
                if(task != null) {
                    task.isDone = true;
                }
            }
            pendingTasks.Clear();
        }
    }

    public override void disconnected() {
        isConnected = false;

        // Unhooking mid-sequence turns glitches off and cancels. playedSequence stays false, so
        // the next connect replays from the start.
        if(playingSequence) {
            playerComputer.setForcedGlitches(false);
            playingSequence = false;
            clearPendingTasks();
        } else if (!playedSequence) {
            playerComputer.clearBuffer(Computer.mainBuffer);
            playerComputer.refresh(Computer.mainBuffer);
            playedSequence = true;
            var ship = Ship.getInstance();
            var record = ship.getRecordById(ResourcesCatalogue.recordLighthouse);
            if(record == null) {
                record = ship.makeRecord(ResourcesCatalogue.recordLighthouse);
                ship.addRecord(record);
            }
            record.completed = true;
        }
    }


    #region jammerMenu

    public override void drawJammerMenu(int vCursor) {
        // Negative menu ids belong to the running sequence, so no items are drawn until step three
        // resets the menu.
        if(currentMenu < 0) {
            sysMenu.drawText(0, "scanning for lighthouse");
            return;
        }

        base.drawJammerMenu(vCursor);

        if (currentMenu == 0) {
            sysMenu.drawLine(0, "");



            var msg = readText("AltarTerminalMapObj.message");
            sysMenu.drawLongText(vCursor, msg, out vCursor);
            vCursor++;
        }
    }

    #endregion

    protected override void setData(MapObjData data) {
        base.setData(data);
        // The isOpen save field is reused to hold whether the lighthouse sequence has been played.
        data.isOpen = playedSequence;

    }

    public override void initFromData(MapObjData data) {
        base.initFromData(data);
        initStates();
        playedSequence = data.isOpen;
        if(playedSequence) {
            // A terminal that has already played opens straight on the message menu.
            currentMenu = 0;
        }
    }
}
