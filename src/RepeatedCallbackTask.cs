/*
 * Calls callback every numFrames frames, numTimes times, by resetting enlapsedFrames after each
 * call; it finishes at the next numFrames mark after the last call.
 */
using UnityEngine;


//================================
public class RepeatedCallbackTask : BaseTask
{
	public int numTimes;
	public int numFrames;
	//=============
	public override void run()
	{
		if (numFrames == enlapsedFrames)
		{
			if (numTimes > 0)
			{
				callback ();
				numTimes--;
				enlapsedFrames = 0;
			}
			else
			{
				isDone = true;
			}
		}
		
	}
	
}
