/*
 * A friendly merchant that sells and buys resources and answers questions tied to the player's
 * unfilled field notes. The map costs the player's current salt plus 100 to 199, so at creation it
 * exceeds what the player holds. Buying it fills the lighthouse note, records progress and sets
 * shouldUploadMap, and the zeppelin receives the map in unhook. When the ship holds a map or one
 * is pending, init switches to the alternate root menu.
 */
using UnityEngine;

public class InformerEncounter : BaseEncounter {

	bool shouldUploadMap;
	public InformerEncounter() {
		secretType = entityFriend;
		nauticlass = "merchant";
		name = "Spare Parts Oasis";
		petsciiFlag = "merchantPetscii";
		descriptionId = 0;
		speed = 0.008f;
		shipModelName = "merchantShip";

		int mapPrice = GameManager.gameData.playerData.salt + Random.Range(100, 200);

		addSellingResource(ResourcesCatalogue.newMapResource(), mapPrice);
		addSellingResource(ResourcesCatalogue.newTowResource(), 5);
		addSellingResource(ResourcesCatalogue.newFuelResource(), 3);
		addSellingResource(ResourcesCatalogue.newRepairKitResource(), 4);
		addSellingResource(ResourcesCatalogue.newBatteryResource(), 3);

		addSellingResource(ResourcesCatalogue.newEngineBoostResource(), 10);
		addSellingResource(ResourcesCatalogue.newCloakBoostResource(), 12);
		addSellingResource(ResourcesCatalogue.newHullDeflectorResource(), 8);
		addSellingResource(ResourcesCatalogue.newEnergyFlowUnlockerResource(), 20);
		addSellingResource(ResourcesCatalogue.newHeatBoostResource(), 8);
		addSellingResource(ResourcesCatalogue.newFuelAutoRefillResource(), 5);
		addSellingResource(ResourcesCatalogue.newBatteryAutoChargeResource(), 5);
		addSellingResource(ResourcesCatalogue.newDecryptResource(), 5);
		
		addBuyingResource(ResourcesCatalogue.newBatteryResource(), 2);
		addBuyingResource(ResourcesCatalogue.newFuelResource(), 2);
		addBuyingResource(ResourcesCatalogue.newScrapMetalResource(), 1);
		addBuyingResource(ResourcesCatalogue.newRepairKitResource(), 2);
		addBuyingResource(ResourcesCatalogue.newDecryptResource(), 2);
	}

	public override void init() {
		if(hasMap()) {
			// The menu id is the type name plus .menu2, so it follows the class name.
			rootMenu = this.GetType().Name + ".menu2";
		} else {
			// Without a map, a blank lighthouse note is added unless one already exists; the
			// lookup returns -1 when absent.
			if(FieldNote.findFieldNoteByName("the lighthouse",
					 GameManager.gameData.playerData.fieldNotes) == -1) {
				FieldNote fn = new FieldNote();
				fn.header = "the lighthouse";
				Ship.getInstance().addFieldNote(fn);
			}
		}

		base.init();
	}

	public override void updatePos(Vector3 playerPos) {
		base.updatePos(playerPos);
		if(!doneInteracting) {
			// Within discovery range the speed drops from 0.008 to 0.005. Within connect range the
			// encounter connects once, guarded by the connected flag.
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
		// The bought map reaches the zeppelin only here, when the encounter is unhooked.
		if(shouldUploadMap) {
			zeppelinShip.obtainMap();
		}
	}

	public void showQuestionsMenu() {
		currentMenu = customMenu;
		sysMenu.refresh();
	}

	void selectedQuestion(object questionStrObj) {
		currentMenu = treeMenu;
		string question = (string)questionStrObj;
		jumpToMenu("InformerEncounter.questions." + question, false);
	}

	protected override void drawCustomMenu(int vCursor) {
		sysMenu.drawLine(vCursor, "enquiries");
		sysMenu.drawMenuItem(0, "back", backToRootMenuPressed, null);
		sysMenu.drawLine(0, "");
		StoryScript script = StoryScript.getInstance();
		int numItems = 0;
		for(int i = 0; i < GameManager.gameData.playerData.fieldNotes.Count; i++) {
			FieldNote fn = GameManager.gameData.playerData.fieldNotes[i];
			if(!fn.filled) {
				// A note is listed only if it is unfilled and the story script returns a non-empty
				// entry for InformerEncounter.questions plus its header. Choosing it jumps to that
				// same key.
				string questionPseudoTree = script.readText("InformerEncounter.questions." + fn.header, -1);
				if(questionPseudoTree != "") {
					vCursor++;
					sysMenu.drawMenuItem(vCursor, fn.header, selectedQuestion, fn.header);
					numItems++;
				}
			}
		}
		if(numItems == 0) {
			sysMenu.drawText(0, "empty");
		}
	}

	public void askedQuestion(string fieldNoteHeader) {
		StoryScript script = StoryScript.getInstance();
		FieldNote fnFound = null;
		// The matching note's index is flagged as new in the menu, and its text is loaded from the
		// fieldNotes script key.
		for(int i = 0; i < GameManager.gameData.playerData.fieldNotes.Count; i++) {
			fnFound = GameManager.gameData.playerData.fieldNotes[i];
			if(fnFound.header == fieldNoteHeader) {
				sysMenu.setHasNewFieldNote(i);
				break;
			}
		}
		fnFound.filled = true;
		fnFound.text = script.readText("fieldNotes." + fnFound.header, -1);
	}

	public bool noMap() {
		if(hasMap()) {
			return false;
		}
		return true;
	}

	public bool hasMap() {
		// A map counts as owned if the ship's inventory holds one, or one has been bought and is
		// waiting for unhook.
		if(zeppelinShip.getShip().findResourceByName("map") != null
				|| shouldUploadMap) {
			return true;
		}
		return false;
	}

	public void obtainMap() {
		// The note, record and upload flag are set in this call, apart from the progress bar's
		// callback.
		sysMenu.startProgress(100, "item transaction", "uploading map coordinates:",
				 "thank you!", backToMainMenu);
		zeppelinShip.getShip().playSound("beepOnSound", 1, false, 0.5f);
		askedQuestion("the lighthouse");
		addRecord(2);
		showQuestionsMenu();
		shouldUploadMap = true;
	}
}
