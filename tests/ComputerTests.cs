/*
 * Calls the cockpit computer's methods directly on the start-menu scene that Play brings up after
 * its first wait. The tests check three things: queued log lines print one per tick with a single
 * done callback, sendMessage wraps long text and reports rows, and finder target lookups cope with
 * no focus and an empty list.
 */
using UnityEngine;
using Xunit;

// The cockpit computer's log, wrapped writes and finder targets, on the start menu's scene.
public class ComputerTests
{
	[Fact]
	public void LogLinesPrintOnePerTickThenTheDoneCallbackFiresOnce()
	{
		Play play = new Play();
		play.run("wait 200");
		Computer computer = Computer.getInstance();
		computer.clearBuffer(Computer.mainBuffer);
		int done = 0;
		// The three sends queue four lines, because the danger text holds a newline. The done
		// callback is set after all lines are queued.
		computer.sendLogInternal("first line");
		computer.sendLogWarn("warning");
		computer.sendLogDanger("danger\nlast line");
		computer.logDoneCallback = () => done++;
		// After 3 ticks three lines have printed and the fourth row is still empty. Joining the
		// first four rows therefore ends in a trailing newline.
		play.run("wait 3");
		Assert.Equal("first line\nwarning\ndanger\n", string.Join("\n", computer.getBufferLines(Computer.mainBuffer), 0, 4));
		Assert.Equal(0, done);
		// The fourth tick prints 'last line' and fires the callback once. The callback is then
		// null, so five more ticks leave done at 1.
		play.run("wait 1");
		Assert.Equal("last line", computer.getBufferLines(Computer.mainBuffer)[3]);
		Assert.Equal(1, done);
		play.run("wait 5");
		Assert.Equal(1, done);
		Assert.Null(computer.logDoneCallback);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void WrappedMessageReturnsTheRowAfterItsLastLine()
	{
		Play play = new Play();
		play.run("wait 200");
		Computer computer = Computer.getInstance();
		computer.clearBuffer(Computer.mainBuffer);
		// 30 columns from column 4: 26 left, so the text wraps onto a second row.
		Assert.Equal(4, computer.sendMessage(Computer.mainBuffer, 4, 2, "the text is longer than the buffer width"));
		// This overload writes at column 0 of row 4 and reports the row of its last line through
		// lastRow, here 4 for a single line.
		computer.sendMessage(Computer.mainBuffer, 4, "short", out int lastRow);
		Assert.Equal(4, lastRow);
		string[] lines = computer.getBufferLines(Computer.mainBuffer);
		// Both wrapped rows keep the four-space indent of the start column.
		Assert.Equal(new[] { "    the text is longer than", "    the buffer width", "short" }, lines[2..5]);
	}

	// The finder asks for target -1 (no focus) and for target 0 of an empty list.
	[Fact]
	public void FinderTargetsTolerateNoFocusAndAnEmptyList()
	{
		Play play = new Play();
		play.run("wait 5");
		Computer computer = Computer.getInstance();
		FinderComp finder = GameObject.Find("finderObj").GetComponent<FinderComp>();
		computer.clearTargets();
		finder.clearTargetFocus();
		// With no targets, index 0 gives the zero vector and an empty name.
		Assert.Equal(Vector3.zero, computer.getTargetLocation(0));
		Assert.Equal("", computer.getTargetName(0));
		MapObject wreck = new GameObject("wreckObj").AddComponent<MapObject>();
		wreck.setDisplayName("wreck");
		wreck.transform.position = new Vector3(3, 4, 5);
		LandShip.getInstance().addFinderTarget(wreck);
		finder.nextTarget();
		Assert.Equal("wreck", play.monitor(Computer.finderBuffer));
		// The reported location drops the wreck's z: (3, 4, 5) comes back as (3, 4, 0).
		Assert.Equal(new Vector3(3, 4, 0), computer.getTargetLocation(0));
		finder.clearTargetFocus();
		Assert.Equal("", play.monitor(Computer.finderBuffer));
		Assert.Equal("", play.errors.ToString());
	}
}
