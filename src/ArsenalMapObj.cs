/*
 * Runs the arsenal access point, which holds weapon code 1, a weapon accumulator and fuel, with a
 * further fuel roll of 51..99 out of 0..99. Connecting marks the arsenal record completed and
 * starts the scanning bar. When the bar runs out, it shows the no-heraldry error and summons
 * sentinels once per connection. Menu id 3 lists the weapon codes.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using TMPro;

public class ArsenalMapObj : BaseAccessPointMapObj {




    protected override void start() {
        base.start();

        // Because weaponCodes is not empty, base.connected turns on the automatic download on
        // every connect.
        weaponCodes.Add(ResourcesCatalogue.newWeaponCode1());

        addResource(ResourcesCatalogue.newWeaponAccumulatorResource());
        addResource(ResourcesCatalogue.newFuelResource());

        if(Random.Range(0, 100) > 50) {
            addResource(ResourcesCatalogue.newFuelResource());
        }

        initStates();

    
    }

    private void initStates() {
        // The log entry is hidden, so the root menu offers no "display recent logs" item.
        shouldDisplayLog = false;
    }

    public override void connected() {
        base.connected();
        var ship = Ship.getInstance();
        ship.markRecordCompleted(ResourcesCatalogue.recordArsenal);

        startTimeoutBar();
    }

    #region jammerMenu

    public override void drawJammerMenu(int vCursor) {
        if (getTimeoutBarCount() > 0) {
            drawTimeoutBar("scanning", ref vCursor);
        } else {
            drawTimeoutBarResult("error: no heraldry found", "security breach!", ref vCursor);
            if (!sentinelsAlerted) {
                alertSentinels();
            }
        }

        base.drawJammerMenu(vCursor);

        if(currentMenu == 0) {
            // Menu id 3 is specific to the arsenal and leads to drawWeaponCodes.
            sysMenu.drawMenuItem(0, "access arsenal", selectedMenu, 3);

            sysMenu.drawLine(0, "");

            string msg = readText("ArsenalMapObj.msg1");

            sysMenu.drawLongText(vCursor, msg, out vCursor);
        }   else if(currentMenu == 3) {
            drawWeaponCodes(ref vCursor);
        }

    }



    #endregion

    public override void initFromData(MapObjData data) {
        base.initFromData(data);


        initStates();
    }
}
