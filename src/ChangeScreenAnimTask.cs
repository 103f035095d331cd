/*
 * Draws a screen transition on a computer buffer: two one-row bars start at the middle row and
 * move apart by one row per frame, with the buffer cleared and redrawn each frame.
 */
using UnityEngine;


//================================
public class ChangeScreenAnimTask : BaseTask
{
	public Computer computer;
	public int bufferId;

	private int verticalLines;
	private int halfVerticalLines;
	private int numHorizontalChars;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			computer.getBufferRenderSize (bufferId, ref numHorizontalChars, ref verticalLines);

			halfVerticalLines = verticalLines / 2;
		}

		// With 25 lines, halfVerticalLines is 12, so at frame 5 the bars sit on rows 7 and 17; at
		// frame 13 line1 would be -1, so it is pinned to 0 and the task ends.
		int line1 = halfVerticalLines - enlapsedFrames;
		if (line1 < 0)
		{
			isDone = true;
			line1 = 0;
		}
		int line2 = halfVerticalLines + enlapsedFrames;
		if (line2 > verticalLines - 1)
			line2 = verticalLines - 1;


		computer.clearBuffer (bufferId);

		int color = 69;
		computer.drawRect (bufferId, 0, line1, numHorizontalChars, line1 + 1, color);
		computer.drawRect (bufferId, 0, line2, numHorizontalChars, line2 + 1, color);


		computer.bufferUpdateComplete (bufferId);
		
	}

}
