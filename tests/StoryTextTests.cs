using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game's text read from the shipped gameText file (issue 6).
public class StoryTextTests
{
	[Fact]
	public void ChapterRecordAndMapObjectLogsReadFromTheGameText()
	{
		Play play = new Play();
		play.newRun();
		// The chapter card of a new run.
		Text title = GameObject.Find("titleText").GetComponent<Text>();
		play.waitFor(() => title.text != "", 10);
		Assert.Equal("Records of fugitive worker " + GameManager.gameData.workerId + ":\nWoken up inside a stolen ship.", title.text);
		// A record: "Name: content" split into header and text.
		Record record = Ship.getInstance().makeRecord(ResourcesCatalogue.recordArsenal);
		Assert.Equal("Royal arsenal", record.header);
		Assert.Equal("The arsenal stores weapon knots.", record.text);

		// Wrecks: the description, then the logs in order as each is opened, then the unique log again.
		List<WreckMapObj> wrecks = GameSimulator.getInstance().spawnWrecks(4);
		Assert.Equal("The wreck of a worker ship.", wrecks[0].getDescription());
		foreach (WreckMapObj wreck in wrecks)
			StoryScript.getInstance().consumedAccessPointLog(wreck);
		Assert.Equal(new[] { "Hull melted in the [magmatic seas].@addFieldNoteMagmaticSeas", "Cargo from the [salt mines] lost.@addFieldNoteSaltMines",
			"No recent activity.", "No recent activity." }, wrecks.ConvertAll(w => w.getLog()));
		// Shown as the log view shows it: the keyword's field note is noted a moment later.
		Assert.Equal("Hull melted in the  magmatic seas .", LandShip.getInstance().extractFieldNoteData(wrecks[0].getLog()));
		play.run("wait 60");
		Assert.Equal(0, FieldNote.findFieldNoteByName("magmatic seas", GameManager.gameData.playerData.fieldNotes));
		Assert.Equal("", play.errors.ToString());
	}

	// Selects each entry in turn on the menu monitor, read off it (">" marks the selection).
	static void choose(Play play, params string[] labels)
	{
		foreach (string label in labels)
		{
			for (int i = 0; !play.monitor(Computer.zeppMenuBuffer).Contains(">" + label); i++)
			{
				Assert.True(i < 20, label + " not in menu:\n" + play.monitor(Computer.zeppMenuBuffer));
				play.run("click nextMenuButtonObj");
			}
			play.run("click selectMenuButtonObj\nwait 5");
		}
	}

	[Fact]
	public void EncounterMenuWalkedFromItsRootThroughExecLines()
	{
		// A saved flight with the merchant in radar space; the computer boots in the air.
		Play play = SimulatorTests.flight(d =>
		{
			ZeppelinSignal signal = new ZeppelinSignal();
			signal.encounterClassName = "InformerEncounter";
			signal.codeStr = "1010";
			d.playerData.zeppelinSignals.Add(signal);
			d.zeppelinData.spawnedEncounter = "InformerEncounter";
		});
		play.powerOn();
		play.run("click zeppMenuMonitorSwitchObj");
		string code = Regex.Match(play.monitor(Computer.mainBuffer), @"startup code: (\d+)").Groups[1].Value;
		foreach (char digit in code)
			play.run(string.Concat(Enumerable.Repeat("click nextMenuButtonObj\n", digit - '0')) + "click selectMenuButtonObj");
		play.waitFor(() => Computer.getInstance().isBooted());

		// The merchant comes alongside and connects: its root menu.
		ZeppelinShip.getInstance().getEncounter().radarPos = GameSimulator.getInstance().getSkyMap().getCurrentIslandPos();
		play.waitFor(() => play.monitor(Computer.zeppMenuBuffer).Contains("communication"), 600);
		Assert.Contains("Spare Parts Oasis here.\nWe trade for salt.", play.monitor(Computer.mainBuffer));
		Assert.Equal("InformerEncounter.menu1", GameManager.gameData.zeppelinData.encounterCurrentMenu);
		// "ask" runs @showQuestionsMenu: the enquiries about unfilled notes.
		choose(play, "ask");
		Assert.Contains("enquiries", play.monitor(Computer.zeppMenuBuffer));
		// "the lighthouse": no map yet, so its log and @obtainMap.
		choose(play, "the lighthouse");
		Assert.Contains("It is on my map.\nI upload it to you.", play.monitor(Computer.mainBuffer));
		FieldNote note = GameManager.gameData.playerData.fieldNotes.Find(n => n.header == "the lighthouse");
		Assert.True(note.filled);
		Assert.Equal("The lighthouse stands on the last island.", note.text);
		Assert.Equal("merchant", Ship.getInstance().getRecordById(ResourcesCatalogue.recordLighthouse).downloadedFrom);
		Assert.Equal("", play.errors.ToString());
	}
}
