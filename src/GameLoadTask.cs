//==========================
public class GameLoadTask : BaseTask
{
	public GameManager game;
	public Computer computer;
	public bool shouldLogMessage = true;
		
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			// The main buffer is cleared only on the first frame, before loading begins.
			computer.clearBuffer (Computer.mainBuffer);
			computer.bufferUpdateComplete (Computer.mainBuffer);
		}
		

		// While the game is not ready, loadGame receives the current frame count, which spreads
		// loading over several frames; the task ends on the first frame that reports ready.
		if (!game.isGameReadyToStart())
			game.loadGame (enlapsedFrames);
		else
			isDone = true;
	}
	
}
