/*
 * An access point stocked with repair kit, battery and fuel. Connecting marks the first-crystal
 * record and starts a timeout bar. While the bar still has count left, the jammer menu shows a
 * scanning bar. After that it shows a breach result and alerts sentinels if sentinelsAlerted is
 * still false.
 */
using UnityEngine;

public class CrystalTowerMapObj : BaseAccessPointMapObj {

	protected override void start () {
		base.start();
		addResource(ResourcesCatalogue.newRepairKitResource());
		addResource(ResourcesCatalogue.newBatteryResource());
		addResource(ResourcesCatalogue.newFuelResource());
		initStates();
	}

	void initStates() {
		shouldDisplayLog = true;
	}

	public override void connected() {
		base.connected();
		Ship.getInstance().markRecordCompleted(ResourcesCatalogue.recordFirstCrystal);
		startTimeoutBar();
	}

	public override void drawJammerMenu(int vCursor) {
		if (getTimeoutBarCount() > 0) {
			drawTimeoutBar("scanning", ref vCursor);
		} else {
			drawTimeoutBarResult("error: no heraldry found", "security breach!", ref vCursor);
			if (!sentinelsAlerted) {
				alertSentinels();
			}	
		}
		vCursor++;
		base.drawJammerMenu(vCursor);
	}

	public override void initFromData(MapObjData data) {
		base.initFromData(data);
		// Reapplies the log flag after loading saved data, matching what start sets for a fresh
		// object.
		initStates();
	}

}
