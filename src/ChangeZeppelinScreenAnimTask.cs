/*
 * Moves an empty label up one row per frame from just above the log start row, redrawing the "log"
 * label on the main buffer each frame; at frame startLogRow - 1 the moving label reaches row 0 and
 * the task finishes.
 */
using UnityEngine;


//================================
public class ChangeZeppelinScreenAnimTask : BaseTask
{
	public Computer computer;
	public int bufferId;

	private int startLogRow;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			startLogRow = computer.getStartLogRow ();
		}

		computer.clearBufferUntilStartLog (Computer.mainBuffer);
		
		computer.drawLabel (bufferId, startLogRow - enlapsedFrames - 1, "", 4);
		computer.drawLabel (Computer.mainBuffer, startLogRow - 1, "log", 4);

		computer.bufferUpdateComplete (bufferId);
		
		if (enlapsedFrames == startLogRow - 1)
			isDone = true;

	}

}
