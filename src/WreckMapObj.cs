/*
 * Models a destroyed wreck as an always-open access point that holds zeppelin signals and field
 * notes alongside the inherited records, weapon codes and resources. It is filled either from a
 * previous player's data or with random loot, and each add method ignores duplicates. On
 * connection, doAutoDownload copies signals, field notes and a map that the ship lacks, and
 * drawJammerMenu pages through the contents by currentMenu. setData and initFromData carry the two
 * lists and two flags through save data.
 */
using System.Collections.Generic;
using UnityEngine;

public class WreckMapObj : BaseAccessPointMapObj
{
	private List<ZeppelinSignal> zeppelinSignals = new List<ZeppelinSignal>();

	private List<FieldNote> fieldNotes = new List<FieldNote>();

	public bool isPreviousPlayer;
	
	protected override void start()
	{
		base.start();
		initStates();
	}
	private void initStates()
	{
		// Integrity is forced to 0 whenever states are initialised, including after loading.
		integrity = 0f;
		shouldDisplayLog = true;
	}
	public override int obtainConnectionClearance(LandShip ship,bool query)
	{
		return MapObject.connectionOpen;
	}
	public void addRecord(Record record)
	{
		// Records dedupe by id, weapon codes by id, signals by encounterClassName and field notes
		// by header; a match makes the add a no-op.
		int index = Record.findRecordById(record.id,records);
		if(index != -1)
		{
			return;
		}
		records.Add(record);
	}
	private void addWeaponCode(WeaponCode weaponCode)
	{
		int index = WeaponCode.findWeaponCodeById(weaponCode.id,weaponCodes);
		if(index != -1)
		{
			return;
		}
		weaponCodes.Add(weaponCode);
	}
	private void addZeppelinSignal(ZeppelinSignal signal)
	{
		int index = ZeppelinSignal.findSignal(signal.encounterClassName,zeppelinSignals);
		if(index != -1)
		{
			return;
		}
		zeppelinSignals.Add(signal);
	}
	public void addFieldNote(FieldNote note)
	{
		int index = FieldNote.findFieldNoteByName(note.header,fieldNotes);
		if(index != -1)
		{
			return;
		}
		fieldNotes.Add(note);
	}
	public void transferPlayerData(PlayerData playerData)
	{
		// The player's salt becomes one salt resource of that amount.
		Resource newSalt = ResourcesCatalogue.newSaltResource(playerData.salt);
		addResource(newSalt);
		
		for(int i=0;i<playerData.resources.Count;i++)
		{
			Resource resource = playerData.resources[i];
			// Crystals stay behind; every other resource is unequipped before it is stored.
			if(resource.name != "crystal")
			{
				resource.equipped = false;
				addResource(resource);
			}
		}
		// The loop starts at 1, so the first weapon code is never transferred.
		for(int i=1;i<playerData.weaponCodes.Count;i++)
		{
			WeaponCode code = playerData.weaponCodes[i];
			addWeaponCode(code);
		}
		for(int i=0;i<playerData.zeppelinSignals.Count;i++)
		{
			ZeppelinSignal signal = playerData.zeppelinSignals[i];
			addZeppelinSignal(signal);
		}
		for(int i=0;i<playerData.fieldNotes.Count;i++)
		{
			FieldNote fieldNote = playerData.fieldNotes[i];
			addFieldNote(fieldNote);
		}
		for(int i=0;i<playerData.records.Count;i++)
		{
			Record record = playerData.records[i];
			addRecord(record);
		}
	}
	public void addRandomResources(int maxSalt)
	{
		// Integer Range excludes the upper bound: 1 to 2 each of random resources, fuels and
		// batteries, 0 to 2 each of scrap and repair kits, and for maxSalt 10 a salt amount from 1
		// to 9.
		int amount = UnityEngine.Random.Range(1, 3);
		for (int i = 0; i < amount; i++)
		{
			Resource resource = ResourcesCatalogue.instanciateRandomResource();
			resources.Add(resource);
		}
		amount = UnityEngine.Random.Range(1, 3);
		for (int i = 0; i < amount; i++)
		{
			resources.Add(ResourcesCatalogue.newFuelResource());
		}
		amount = UnityEngine.Random.Range(1, 3);
		for (int i = 0; i < amount; i++)
		{
			resources.Add(ResourcesCatalogue.newBatteryResource());
		}
		int rndSalt = UnityEngine.Random.Range(1, maxSalt);
		if (rndSalt > 0)
		{
			Resource newSalt = ResourcesCatalogue.newSaltResource(rndSalt);
			addResource(newSalt);
		}
		amount = UnityEngine.Random.Range(0, 3);
		for (int i = 0; i < amount; i++)
		{
			resources.Add(ResourcesCatalogue.newScrapMetalResource());
		}
		amount = UnityEngine.Random.Range(0, 3);
		for (int i = 0; i < amount; i++)
		{
			resources.Add(ResourcesCatalogue.newRepairKitResource());
		}
	}

	// jammer action menu
	private void drawSignals(ref int vCursor)
	{
		sysMenu.drawLine(vCursor,"zeppelin signals");
		vCursor++;
		if(zeppelinSignals.Count > 0)
		{
			for(int i=0;i<zeppelinSignals.Count;i++)
			{
				ZeppelinSignal signal = zeppelinSignals[i];
				sysMenu.drawText(vCursor,signal.label);
				vCursor++;
			}
			// After the list come a blank row and then the download note; vCursor is not advanced
			// past the note.
			vCursor++;
			sysMenu.drawText(vCursor,"data auto-downloaded");
		}
		else
		{
			vCursor++;
			sysMenu.drawLongText(vCursor,"empty",out vCursor);
		}
	}
	private void fieldNoteSelected(System.Object fieldNoteIdObj)
	{
		Computer computer = Computer.getInstance();
		// The argument is the index into fieldNotes passed by drawFieldNotes; the unread list
		// holds indices into the player's field notes, hence the lookup by header.
		int fieldNoteId = (int)fieldNoteIdObj;
		FieldNote fieldNote = fieldNotes[fieldNoteId];
		int fieldNoteIndex = FieldNote.findFieldNoteByName(fieldNote.header,GameManager.gameData.playerData.fieldNotes);
		if(fieldNoteIndex > -1 && GameManager.gameData.shipData.unreadFieldNotes.Contains(fieldNoteIndex))
		{
			GameManager.gameData.shipData.unreadFieldNotes.Remove(fieldNoteIndex);
		}
		string notesText = "";
		// Only filled notes show their translated text and unlock the achievement.
		if(fieldNote.filled)
		{
			GameManager.getInstance().unlockFieldNoteAchievement(fieldNote);
			notesText += computer.translateString(Computer.landMenuBuffer,fieldNote.text);
		}
		else
		{
			notesText += computer.translateString(Computer.landMenuBuffer,"data is still insufficient to resolve meaning.");
		}
		sysMenu.setCustomMessageScreen(fieldNote.header,notesText,"back","",sysMenu.returnToJammerMenu);
	}
	private void drawFieldNotes(ref int vCursor)
	{
		sysMenu.drawLine(vCursor,"field-notes");
		vCursor++;
		if(fieldNotes.Count > 0)
		{
			sysMenu.drawText(0,"data auto-downloaded:");
			for(int i=0;i<fieldNotes.Count;i++)
			{
				FieldNote fieldNote = fieldNotes[i];
				sysMenu.drawMenuItem(0,fieldNote.header,fieldNoteSelected,i);
				vCursor++;
			}
		}
		else
		{
			vCursor++;
			sysMenu.drawLongText(vCursor,"empty",out vCursor);
		}
	}
	public override void drawJammerMenu(int vCursor)
	{
		// Pages: 0 root, 1 storage, 2 knots, 3 records, 4 signals, 5 field-notes, 100 log. Each
		// root item passes its page number to selectedMenu, and back on any sub-page passes 0.
		if(currentMenu > 0)
		{
			sysMenu.drawMenuItem(0,"back",selectedMenu,0);
		}
		else
		{
			sysMenu.drawMenuItem(0,"unhook (exit)",sysMenu.unhookJammerSelected);
		}
		if(currentMenu==0)
		{
			sysMenu.drawLine(0,"");
			sysMenu.drawMenuItem(vCursor,"storage",selectedMenu,1);
			vCursor++;
			// Storage is always listed; the other pages appear only when they hold something.
			if(weaponCodes.Count>0)
			{
				sysMenu.drawMenuItem(vCursor,"knots",selectedMenu,2);
				vCursor++;
			}
			if(records.Count>0)
			{
				sysMenu.drawMenuItem(vCursor,"records",selectedMenu,3);
				vCursor++;
			}
			if(zeppelinSignals.Count>0)
			{
				sysMenu.drawMenuItem(vCursor,"signals",selectedMenu,4);
				vCursor++;
			}
			if(fieldNotes.Count>0)
			{
				sysMenu.drawMenuItem(vCursor,"field-notes",selectedMenu,5);
				vCursor++;
			}

			if(shouldDisplayLog)
			{
				// in case data has not been downloaded
				Computer.getInstance().skipTranslation(Computer.landMenuBuffer);
				sysMenu.drawLine(vCursor,"sys");
				vCursor++;
				sysMenu.drawMenuItem(vCursor,"display log",selectedMenu,100);
				vCursor++;
			}
		}
		else if(currentMenu == 1)
		{
			drawResourcesMenu(ref vCursor);
		}
		else if(currentMenu == 2)
		{
			drawWeaponCodes(ref vCursor);
		}
		else if(currentMenu == 3)
		{
			drawRecordsMenu(ref vCursor);
		}
		else if(currentMenu == 4)
		{
			drawSignals(ref vCursor);
		}
		else if(currentMenu == 5)
		{
			drawFieldNotes(ref vCursor);
		}
		else if(currentMenu == 100)
		{
			sysMenu.drawLine(vCursor,"last log rec.");
			vCursor++;
			// A log containing '@' is translated and passed through extractFieldNoteData, and the
			// result replaces log.
			if(log.Contains("@"))
			{
				log = LandShip.getInstance().extractFieldNoteData(Computer.getInstance().translateString(Computer.landMenuBuffer,log));
			}
			sysMenu.drawLongText(vCursor,log,out vCursor);
		}
	}
	protected override void doAutoDownload()
	{
		int mapResourceIndex = Resource.findResourceByName("map",resources);
		
		// The flag is set before base.doAutoDownload runs. Weapon codes count here, while
		// connected checks records instead.
		if(this.zeppelinSignals.Count > 0 || fieldNotes.Count > 0 || mapResourceIndex > -1 || weaponCodes.Count > 0)
		{
			autoDownload = true;
		}

		base.doAutoDownload();
		
		Ship ship = Ship.getInstance();
		Computer computer = Computer.getInstance();
		if(this.zeppelinSignals.Count > 0)
		{
			bool signalsAdded = false;
			for(int i=0;i<zeppelinSignals.Count;i++)
			{
				ZeppelinSignal zeppelinSignal = zeppelinSignals[i];
				// Only signals and notes not already on the ship are added, and each log line is
				// sent at most once per download.
				if(ZeppelinSignal.findSignal(zeppelinSignal.encounterClassName,ship.getSignals()) == -1)
				{
					ship.addZeppelinSignal(zeppelinSignal);
					signalsAdded = true;
				}
			}
			if(signalsAdded)
			{
				computer.sendLogInternal("added new signals");
			}
		}
		
		if(this.fieldNotes.Count > 0)
		{
			bool notesAdded = false;
			for(int i=0;i<fieldNotes.Count;i++)
			{
				FieldNote fieldNote = fieldNotes[i];
				if(FieldNote.findFieldNoteByName(fieldNote.header,ship.getFieldNotes()) == -1)
				{
					// Notes are tagged with this wreck's displayName as their source.
					fieldNote.downloadedFrom = displayName;
					ship.addFieldNote(fieldNote);
					notesAdded = true;
				}
			}
			if(notesAdded)
			{
				computer.sendLogInternal("added new field-notes");
			}
		}
		// The map is handed over only when the ship has none.
		if(mapResourceIndex > -1 && ship.findResourceByName("map")==null)
		{
			computer.sendLogInternal("added map coordinates");
			ship.addResource(resources[mapResourceIndex]);
		}
		if(isPreviousPlayer)
		{
			// Marks a previous player's wreck as picked up in game data.
			GameManager.gameData.previousDataPicked = true;
		}
	}
	public override void connected()
	{
		int mapResourceIndex = Resource.findResourceByName("map",resources);
		
		// Set before base.connected so that the base connection sees it.
		if(this.records.Count > 0 || zeppelinSignals.Count > 0 || fieldNotes.Count > 0 || mapResourceIndex > -1)
		{
			autoDownload = true;
		}
		base.connected();
	}
	public void setShouldDisplayLog(bool state)
	{
		shouldDisplayLog = state;
	}

	protected override void setData(MapObjData data)
	{
		base.setData(data);
		// The lists are assigned by reference, so the data and the wreck share them.
		data.fieldNotes = fieldNotes;
		data.zeppelinSignals = zeppelinSignals;
		data.wreckIsPreviousPlayer = isPreviousPlayer;
		data.wreckShouldDisplayLog = shouldDisplayLog;
	}
	public override void initFromData(MapObjData data)
	{
		base.initFromData(data);
		fieldNotes = data.fieldNotes;
		zeppelinSignals = data.zeppelinSignals;
		isPreviousPlayer = data.wreckIsPreviousPlayer;
		// initStates resets shouldDisplayLog to true, so the saved value is applied after it.
		initStates();
		shouldDisplayLog = data.wreckShouldDisplayLog;
	}
}
