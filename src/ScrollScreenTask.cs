/*
 * Wipes a computer buffer to black column by column, speed columns per frame. forth starts from
 * the right edge and takes priority over back, which starts from the left.
 */
using UnityEngine;


//================================
public class ScrollScreenTask : BaseTask
{

	public int speed = 5;
	public int bufferId;
	public bool back;
	public bool forth;
	private Computer computer;

	int width;
	int col;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			computer = Computer.getInstance ();
			width = computer.getBufferRenderWidth (bufferId);
		}
		
		for (int i = 0; i < speed; i++)
		{
			if (forth)
				computer.turnColumnBlack (bufferId, (width - col - 1));
			else if (back)
				computer.turnColumnBlack (bufferId, col);

			// The last column is blackened before the break. With width 40 and speed 5, frame k
			// covers columns 5k to 5k+4, so frame 7 reaches column 39 and the task ends.
			if (col == width - 1)
				break;
			col++;
		}
		
		computer.bufferUpdateComplete (bufferId);
		
		if (col == width - 1)
			isDone = true;
	}
}
