/*
 * Checks GameManager's task runner through the Play harness: timed, repeated and cancelled
 * callbacks against the tick they fire on, and callbacks held while the start menu or pause is up
 * unless flagged for menu mode.
 */
using UnityEngine;
using Xunit;

// GameManager's task runner: callbacks, cancelling, timed and repeated callbacks, menu mode.
public class TaskRunnerTests
{
	[Fact]
	public void CallbacksFireOnTheirTickOnceAndNeverWhenCancelled()
	{
		Play play = new Play();
		play.newRun();
		GameManager game = GameManager.getInstance();
		int start = play.host.getFrame();
		List<int> timed = new List<int>(), repeated = new List<int>(), cancelled = new List<int>();
		// The tick (1 = the first after adding) on which each callback runs.
		game.addTimedCallback(3, () => timed.Add(play.host.getFrame() - start + 1));
		game.addRepeatedCallback(2, 3, () => repeated.Add(play.host.getFrame() - start + 1));
		TimedCallbackTask task = game.addTimedCallback(5, () => cancelled.Add(0));
		play.run("wait 2");
		// Marked done on tick two, before its fifth-tick deadline, the task is dropped and its
		// callback never runs.
		task.isDone = true;
		play.run("wait 20");
		Assert.Equal(new[] { 4 }, timed);
		// Twice from the task, once more as it finishes.
		Assert.Equal(new[] { 4, 7, 10 }, repeated);
		Assert.Empty(cancelled);
		Assert.Equal("", play.errors.ToString());
	}

	[Fact]
	public void MenuModeHoldsTasksUntilItEnds()
	{
		Play play = new Play();
		play.run("wait 5");
		GameManager game = GameManager.getInstance();
		int held = 0, inMenu = 0;
		game.addTimedCallback(0, () => held++);
		game.addTimedCallback(0, () => inMenu++).executeInMenuMode = true;
		play.run("wait 5");
		// Before newRun the start menu is up, so only the callback flagged executeInMenuMode has
		// run.
		Assert.Equal((0, 1), (held, inMenu));
		play.newRun();
		Assert.Equal(1, held);
		play.run("key escape");
		Assert.True(game.isGamePaused());
		// Added while escape has paused the game, this callback waits until the second escape
		// resumes it.
		game.addTimedCallback(0, () => held++);
		play.run("wait 5");
		Assert.Equal(1, held);
		play.run("key escape");
		Assert.False(game.isGamePaused());
		Assert.Equal(2, held);
		Assert.Equal("", play.errors.ToString());
	}
}
