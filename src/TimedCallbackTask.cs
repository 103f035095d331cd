using UnityEngine;


//================================
public class TimedCallbackTask : BaseTask
{
	public int numFrames;
	//=============
	public override void run()
	{
		// Only waits. The frame count must be reached exactly.
		if (numFrames == enlapsedFrames)
			isDone = true;		
	}
	
}
