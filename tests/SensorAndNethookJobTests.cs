using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Land: sensors and navigation, nethook and access points (jobs J19-J25).
public class SensorAndNethookJobTests
{
	// A booted cockpit on a new island (tutorial motion check over).
	static Play bootedRun()
	{
		Play play = new Play();
		play.newRun();
		play.powerOn();
		play.boot();
		play.run("wait 600");
		return play;
	}

	static MapObject find(Func<MapObject, bool> match)
	{
		return GameSimulator.getInstance().getMapObjs().First(match);
	}

	// Map objects lie at random: the pawn is put in the open 1 to 1.5 from one, in its sight and
	// nearer to it than to any other, where a long walk would bring it.
	internal static Transform walkTo(MapObject mapObj)
	{
		Transform pawn = GameObject.Find("mapPlayerPawn").transform;
		Vector3 at = mapObj.transform.position;
		List<GameObject> walls = GameObject.sceneObjects.Where(o => o.layer == 10 && o.activeInHierarchy).ToList();
		for (int i = 0; i < 48; i++)
		{
			Vector3 from = at + Quaternion.AngleAxis(i * 15f, Vector3.forward) * Vector3.up * (i < 24 ? 1.5f : 1f);
			float dist(MapObject m) => new Vector3(m.transform.position.x - from.x, m.transform.position.y - from.y, 0).magnitude;
			RaycastHit hit;
			if (Physics.Raycast(new Ray(from, at - from), out hit, 5f, (1 << 9) | (1 << 10)) && hit.collider.gameObject == mapObj.gameObject
				&& !walls.Any(w => inWall(w, from)) && GameSimulator.getInstance().getMapObjs().All(m => m == mapObj || dist(m) > dist(mapObj)))
			{
				pawn.position = new Vector3(from.x, from.y, pawn.position.z);
				return pawn;
			}
		}
		throw new Exception("no open ground in sight of " + mapObj.name);
	}

	// A spot 2 from a still map object, with no wall within 1.2 nor anything moving within 3, where
	// a sweep ray meets the object with no wall behind it in the radar's reach (5.6).
	static Vector3 openSightOfStillObject()
	{
		Transform pawn = GameObject.Find("mapPlayerPawn").transform;
		List<MapObject> mapObjs = GameSimulator.getInstance().getMapObjs();
		foreach (MapObject mapObj in mapObjs.Where(m => !m.isMovingObject()))
			for (int a = 0; a < 24; a++)
			{
				Vector3 from = mapObj.transform.position + Quaternion.AngleAxis(a * 15f, Vector3.forward) * Vector3.up * 2f;
				from.z = pawn.position.z;
				bool wallNear = false, openBehind = false;
				RaycastHit hit;
				for (int i = 0; i <= 100; i++)
				{
					Ray ray = new Ray(from, new Vector3((float)Math.Cos(Math.PI * 2 / 100 * i), (float)Math.Sin(Math.PI * 2 / 100 * i), 0));
					wallNear |= Physics.Raycast(ray, out hit, 1.2f, 1 << 10);
					openBehind |= Physics.Raycast(ray, out hit, 5.6f, (1 << 9) | (1 << 10)) && hit.collider.gameObject == mapObj.gameObject
						&& !Physics.Raycast(ray, out hit, 5.6f, 1 << 10);
				}
				if (!wallNear && openBehind && mapObjs.All(m => !m.isMovingObject() || (m.transform.position - from).magnitude > 3f))
					return from;
			}
		throw new Exception("no still object in open sight");
	}

	// Within a wall's box, or less than the pawn's half size from it.
	static bool inWall(GameObject wall, Vector3 p)
	{
		p.z = wall.transform.position.z;
		Vector3 local = Quaternion.Inverse(wall.transform.rotation) * (p - wall.transform.position);
		Vector3 half = Vector3.Scale(wall.GetComponent<BoxCollider>().size, wall.transform.lossyScale) * 0.5f;
		return Mathf.Abs(local.x) < Mathf.Abs(half.x) + 0.3f && Mathf.Abs(local.y) < Mathf.Abs(half.y) + 0.3f && Mathf.Abs(local.z) < Mathf.Abs(half.z) + 0.3f;
	}

	// Nethook lever on until the target is in the hook's range, then the nethook button.
	static void hook(Play play, MapObject target)
	{
		walkTo(target);
		// A moving contact shows only in the light zone, which a walk reveals and the pawn put
		// down does not: the radar lever off and on redraws it.
		if (target.isMovingObject())
			play.run("click radarSwitchObj\nclick radarSwitchObj");
		play.run("click jammerSwitchObj");
		play.waitFor(() => LandShip.getInstance().getJammedMapObject() == target, 600);
		play.run("click jammerButtonObj");
	}

	// The menu monitor's entry that reads label, reached with the next/prev buttons, then selected.
	static void choose(Play play, string label)
	{
		string move = "click nextMenuButtonObj";
		int last = -1;
		for (int i = 0; i < 40; i++)
		{
			string[] lines = play.monitor(Computer.landMenuBuffer).Split('\n');
			int row = Array.FindIndex(lines, l => l.StartsWith(">"));
			if (row >= 0 && lines[row].Substring(1).Trim() == label)
			{
				play.run("click selectMenuButtonObj");
				return;
			}
			if (row >= 0 && row == last)
				move = "click prevMenuButtonObj";
			last = row;
			play.run(row < 0 ? "wait 5" : move);
		}
		Assert.Fail("no entry " + label + " in:\n" + play.monitor(Computer.landMenuBuffer));
	}

	static void waitForMenu(Play play, string line)
	{
		play.waitFor(() => text(play, Computer.landMenuBuffer).Contains(line), 600);
	}

	// A monitor's text with its wrapped lines joined.
	static string text(Play play, int bufferId)
	{
		return string.Join(" ", play.monitor(bufferId).Split('\n').Select(l => l.Trim()));
	}

	static string radar(Play play)
	{
		return play.run("show").Split('\n').First(l => l.StartsWith("=== radar"));
	}

	[Fact]
	public void RadarScanShowsContactsAndMapZoom()
	{
		Play play = bootedRun();
		// A wreck not seen yet comes into sight and is marked spotted; walls hit are discovered.
		MapObject wreck = find(m => m.name.StartsWith("wreck-") && !m.isDiscovered());
		Assert.DoesNotContain(wreck.name, radar(play));
		walkTo(wreck);
		play.run("wait 2");
		Assert.Contains(wreck.name, radar(play));
		Assert.True(wreck.isDiscovered());
		Assert.Contains(GameObject.sceneObjects, o => o.GetComponent<MapWall>() != null && o.GetComponent<MapWall>().discovered);

		// Map button, tab key, mouse wheel: zoomed map, world map, back to the radar.
		Camera map = GameObject.Find("mapCamera").GetComponent<Camera>();
		play.run("click mapZoomButtonObj");
		Assert.Equal(12f, map.orthographicSize);
		play.run("key tab\nwait 1");
		Assert.Equal(GameSimulator.getInstance().getWorldSize() * 0.7f, map.orthographicSize);
		Input.scrollWheel = 0.1f;
		play.run("wait 1");
		Input.scrollWheel = 0f;
		Assert.Equal(8f, map.orthographicSize);

		// Once the engine has moved, the sweep closes the porthole only for what is within 1 unit:
		// an object 2 off with open ground behind it leaves it open.
		play.startEngine();
		play.run("drag forwardLeverObj 0 -40\nwait 200");
		GameObject.Find("mapPlayerPawn").transform.position = openSightOfStillObject();
		play.run("wait 100");
		Assert.Equal(0f, LandShip.getInstance().portholeOcclusionObj.transform.localScale.x);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void PeriscopeDescribesContactsNearestFirst()
	{
		Play play = bootedRun();
		walkTo(find(m => m.name.StartsWith("wreck-") && !m.isDiscovered()));
		play.run("wait 5");
		List<MapObject> inSight = RadarComp.getInstance().getVisibleMapObjects().OrderBy(m => m.distance).ToList();
		Assert.NotEmpty(inSight);
		// Button, then key: each press describes the next contact by distance, nearest first.
		for (int i = 0; i < inSight.Count; i++)
		{
			play.run(i == 0 ? "click periscopeButtonObj" : "key space");
			play.waitFor(() => play.monitor(Computer.mainBuffer).Contains("//////"));
			string scan = text(play, Computer.mainBuffer);
			Assert.StartsWith("// periscope scan: " + inSight[i].getDescription(), scan);
			if (inSight[i].canReceiveAttacks())
				Assert.Contains("integrity: " + (int)inSight[i].getIntegrity() + "%", scan);
			Assert.Contains(inSight[i].mapObjName, GameManager.gameData.periscopeCatalogue);
			Assert.False(GameObject.Find("periscopeButtonObj").GetComponent<ButtonComp>().isLightOn());
		}
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void FinderNamesTheTargetAndPointsTheArrowAtIt()
	{
		Play play = bootedRun();
		// The arrow as show prints it: distance, and the angle it points at (left positive).
		float[] arrow() => Regex.Match(play.run("show"), @"=== finder arrow === distance (\S+), angle (\S+)\n").Groups.Values.Skip(1)
			.Select(g => float.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();
		Transform pawn = GameObject.Find("mapPlayerPawn").transform;
		Computer computer = Computer.getInstance();
		Assert.True(computer.getNumTargets() >= 2);
		string first = play.monitor(Computer.finderBuffer).Trim();
		Assert.Equal(computer.getTargetName(0), first);

		// Target 3 units straight ahead (heading north), then 3 units to the left.
		Vector3 target = computer.getTargetLocation(0);
		pawn.position = target - new Vector3(0, 3, 0);
		play.run("wait 2");
		Assert.Equal(new[] { 3f, 0f }, arrow());
		pawn.position = target + new Vector3(3, 0, 0);
		play.run("wait 2");
		Assert.Equal(new[] { 3f, 90f }, arrow());

		play.run("click finderNextButtonObj");
		Assert.Equal(computer.getTargetName(1), play.monitor(Computer.finderBuffer).Trim());
		Assert.Equal((computer.getTargetLocation(1) - pawn.position).magnitude, arrow()[0], 0.01f);
		play.run("click finderPrevButtonObj");
		Assert.Equal(first, play.monitor(Computer.finderBuffer).Trim());
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void NethookChargesHooksAndUnhooks()
	{
		Play play = bootedRun();
		play.startEngine();
		LandShip ship = LandShip.getInstance();
		MapObject worker = find(m => m.getDisplayName().StartsWith("worker"));
		walkTo(worker);
		play.run("click jammerButtonObj");
		Assert.Contains("nethook not charged", play.monitor(Computer.mainBuffer));

		// Charged and beamed: "connecting", then the object's own menu; the lever drops back.
		hook(play, worker);
		Assert.Contains("nethook beamed", play.monitor(Computer.mainBuffer));
		Assert.Contains("connecting", play.monitor(Computer.landMenuBuffer));
		waitForMenu(play, "unhook (exit)");
		Assert.StartsWith(worker.getDisplayName(), play.monitor(Computer.landMenuBuffer).Trim());
		Assert.False(ship.isJammerOn());
		Assert.Contains("WreckMapObj", GameManager.gameData.nethookCatalogue);
		// Unhooking the fugitive worker's wreck moves the story on.
		choose(play, "unhook (exit)");
		Assert.False(ship.isJammerHooked());
		Assert.Contains("target unhooked", play.monitor(Computer.mainBuffer));
		Assert.Equal(1, GameManager.gameData.storyAdvance);

		// A turret reads no coat of arms: refused.
		hook(play, find(m => m is TurretMapObj));
		waitForMenu(play, "connection refused");
		choose(play, "cancel");
		Assert.False(ship.isJammerHooked());
		Assert.DoesNotContain("TurretMapObj", GameManager.gameData.nethookCatalogue);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void HookedWreckDownloadsGivesItsStorageAndLog()
	{
		Play play = bootedRun();
		play.startEngine();
		MapObject wreck = find(m => m.name.StartsWith("wreck-") && !m.getDisplayName().StartsWith("worker"));
		int carried = Ship.getInstance().getResources().Count;
		hook(play, wreck);
		// The first ordinary wreck gives tech note 1, downloaded on connection.
		play.waitFor(() => play.monitor(Computer.mainBuffer).Contains("added new field-notes"));
		Assert.Contains(GameManager.gameData.playerData.fieldNotes, n => n.header == "tech note 1");

		choose(play, "storage");
		choose(play, "acquire all");
		waitForMenu(play, "resources empty");
		Assert.Equal(0, wreck.getNumResources());
		Assert.True(Ship.getInstance().getResources().Count > carried);

		choose(play, "back");
		// The first wreck log: its "[magmatic seas]" mark becomes a field note.
		choose(play, "display log");
		waitForMenu(play, "Hull melted in the");
		int type = GameManager.gameData.mapObjTypeIds.IndexOf("WreckMapObj");
		Assert.Equal(1, GameManager.gameData.consumedLogs[type]);
		play.waitFor(() => GameManager.gameData.playerData.fieldNotes.Exists(n => n.header == "magmatic seas"), 100);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void GateOpensAndStaysOpenAfterReload()
	{
		Play play = bootedRun();
		play.startEngine();
		GateMapObj gate = (GateMapObj)find(m => m is GateMapObj);
		GameObject entrance = GameSimulator.getInstance().getProcMap().getGateEntranceWall(gate.getGateId(), gate.transform.position);
		Assert.True(entrance.activeSelf);
		hook(play, gate);
		waitForMenu(play, "unhook (exit)");
		choose(play, "open gate");
		Assert.True(GameManager.gameData.wasGateEverOpened);
		waitForMenu(play, "unhook (exit)");
		Assert.Contains("gate is open", play.monitor(Computer.landMenuBuffer));
		Assert.False(entrance.activeSelf);
		Assert.Contains("access granted, gate open", text(play, Computer.mainBuffer));

		// Saved and loaded again: the rebuilt gate opens its passage.
		choose(play, "unhook (exit)");
		play.run("key escape\nwait 5");
		choose(play, "save and return to menu");
		play.run("wait 50");
		choose(play, "load previous game");
		play.waitFor(() => !GameManager.getInstance().isMenuMode() && GameManager.getInstance().isMouseClickEnabled());
		gate = (GateMapObj)find(m => m is GateMapObj);
		Assert.False(GameSimulator.getInstance().getProcMap().getGateEntranceWall(gate.getGateId(), gate.transform.position).activeSelf);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void SpecialAccessPointsScanSummonSentinelsAndUnlock()
	{
		// A save carried to the second island (the altar's) with a heraldry scrambler and a battery
		// auto-charge mounted, spare batteries for the hooks' drain, the arsenal and altar records.
		Play play = new Play();
		play.run("wait 200");
		GameData data = GameManager.gameData;
		data.islandsData.Add(new IslandData());
		data.currentIslandId = 1;
		foreach (Resource r in new[] { ResourcesCatalogue.newHeraldry1Resource(), ResourcesCatalogue.newBatteryAutoChargeResource() })
		{
			r.equipped = true;
			data.playerData.resources.Add(r);
		}
		data.playerData.resources.Add(ResourcesCatalogue.newBatteryResource());
		data.playerData.resources.Add(ResourcesCatalogue.newBatteryResource());
		data.playerData.records.Add(Ship.getInstance().makeRecord(ResourcesCatalogue.recordArsenal));
		data.playerData.records.Add(Ship.getInstance().makeRecord(ResourcesCatalogue.recordAltar));
		play.run("click selectMenuButtonObj");
		play.waitFor(() => !GameManager.getInstance().isMenuMode() && GameManager.getInstance().isMouseClickEnabled());
		play.powerOn();
		play.boot();
		play.run("wait 600");
		play.startEngine();
		Ship ship = Ship.getInstance();
		int knots = data.playerData.weaponCodes.Count;

		// Arsenal: a monitored connection downloads its knot and completes the record; browsing
		// wears the scan bar down to a breach that summons sentinels.
		hook(play, find(m => m is ArsenalMapObj));
		waitForMenu(play, "connection untrusted");
		choose(play, "ok");
		waitForMenu(play, "access arsenal");
		Assert.True(ship.getRecordById(ResourcesCatalogue.recordArsenal).completed);
		Assert.Contains("scanning", play.monitor(Computer.landMenuBuffer));
		choose(play, "access arsenal");
		waitForMenu(play, "Single hitch");
		play.waitFor(() => data.playerData.weaponCodes.Count == knots + 1, 300);
		for (int i = 0; i < 60 && !text(play, Computer.landMenuBuffer).Contains("security breach!"); i++)
			play.run(i % 2 == 0 ? "click nextMenuButtonObj" : "click prevMenuButtonObj");
		Assert.Contains("security breach!", text(play, Computer.landMenuBuffer));
		choose(play, "back");
		choose(play, "unhook (exit)");
		// The sentinels come in at the radar's edge where it is open: the pawn goes to the road
		// point with the most open directions.
		Transform pawn = GameObject.Find("mapPlayerPawn").transform;
		pawn.position = GameSimulator.getInstance().getProcMap().getData().roadSpawnPoints.Select(v => new Vector3(v.x, v.y, pawn.position.z))
			.OrderByDescending(p => Enumerable.Range(0, 36).Count(i => !Physics.Raycast(new Ray(p, Quaternion.AngleAxis(i * 10f, Vector3.forward) * Vector3.up), out RaycastHit h, 5f))).First();
		play.waitFor(() => GameSimulator.getInstance().getMapObjs().Exists(m => m is SentinelMapObj), 500);

		// Sentinel: system check, deactivate; its storage opens.
		SentinelMapObj sentinel = (SentinelMapObj)find(m => m is SentinelMapObj);
		hook(play, sentinel);
		waitForMenu(play, "connection untrusted");
		choose(play, "ok");
		waitForMenu(play, "system check");
		choose(play, "system check");
		choose(play, "deactivate");
		play.waitFor(() => sentinel.getIntegrity() == 0f, 300);
		choose(play, "system check");
		waitForMenu(play, "error!");
		choose(play, "back");
		choose(play, "storage");
		waitForMenu(play, "acquire all");
		choose(play, "back");
		choose(play, "unhook (exit)");

		// Pillar: three sub-locks unlocked free its log, which notes the royal arsenal.
		hook(play, find(m => m is AltarPillarMapObj));
		waitForMenu(play, "inspect sub-systems");
		choose(play, "inspect sub-systems");
		for (int i = 0; i < 3; i++)
		{
			choose(play, "sys locked");
			choose(play, "unlock");
		}
		choose(play, "log unlocked");
		waitForMenu(play, "Knots moved to the");
		play.waitFor(() => data.playerData.fieldNotes.Exists(n => n.header == "royal arsenal"), 100);
		choose(play, "back");
		choose(play, "unhook (exit)");

		// Every pillar destroyed (as the knot-matrix's shots do, J26) opens the altar cell; the
		// altar terminal then locates the lighthouse, recorded on unhook.
		AltarPillarMapObj.pillars.ForEach(p => p.takeDamage(100f));
		play.waitFor(() => ship.getRecordById(ResourcesCatalogue.recordAltar).completed, 400);
		MapObject altar = find(m => m is AltarTerminalMapObj);
		hook(play, altar);
		waitForMenu(play, "scanning for lighthouse");
		play.waitFor(() => play.monitor(Computer.mainBuffer).Contains("lighthouse located"), 800);
		choose(play, "unhook (exit)");
		Assert.True(ship.getRecordById(ResourcesCatalogue.recordLighthouse).completed);
		Assert.Equal("", play.errors.ToString());
	}
}
