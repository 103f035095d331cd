/*
 * A hostile encounter selling upgrade resources. Its approach logic slows it within discovery
 * range and connects once within connect range. Buying the item named double bowline grants a
 * weapon code instead of the base acquisition handling. The heraldry check runs a progress bar
 * whose callback switches to the alternate root menu.
 */
using UnityEngine;

public class PiratesEncounter : BaseEncounter {
	public PiratesEncounter() {
		secretType = entityEnemy;
		nauticlass = "encripted";
		name = "Undeciphered";
		petsciiFlag = "piratesPetscii";

		descriptionId = 1;

		speed = 0.008f;
		shipModelName = "piratesShip";

		addSellingResource(ResourcesCatalogue.newWeaponLevel2Resource(), 7);
		addSellingResource(ResourcesCatalogue.newEngineBoostResource(), 5);
		addSellingResource(ResourcesCatalogue.newCloakBoostResource(), 9);
		addSellingResource(ResourcesCatalogue.newHullDeflectorResource(), 4);
		addSellingResource(ResourcesCatalogue.newEnergyFlowUnlockerResource(), 10);
	}

	public override void init() {
		// More than one zeppelin signal starts with the alternate menu, the same state
		// checkHeraldryDone reaches.
		if(GameManager.gameData.playerData.zeppelinSignals.Count > 1) {
			rootMenu = this.GetType().Name + ".menu2";
		}
		base.init();
	}

	public override void updatePos(Vector3 playerPos) {
		base.updatePos(playerPos);
		if(!doneInteracting) {
			if(distToPlayer < discoverDist) {
				speed = 0.005f;
			}
			if(distToPlayer < connectDist && !connected) {
				connected = true;
				zeppelinShip.connectToEncounter();
			}
		}
	}

	public override void unhook() {
		base.unhook();
	}

	protected override void shipAcquiredResource(Ship ship, Resource resource) {
		if(resource.name == "double bowline") {
			ship.addWeaponCode(ResourcesCatalogue.newWeaponCode2());
		} else {
			base.shipAcquiredResource(ship, resource);
		}
	}

	void checkHeraldryDone(object arg) {
		rootMenu = this.GetType().Name + ".menu2";
		backToMainMenu(arg);
		// Goes back to the main menu first, then jumps to the heraldry result entry.
		jumpToMenu("PiratesEncounter.heraldryChecked", false);
	}

	public void checkHeraldry() {
		sysMenu.startProgress(100, "salt transaction", "progress:", "aborted", checkHeraldryDone);
		zeppelinShip.getShip().playSound("beepOnSound", 1, false, 0.5f);
	}
}
