/*
 * Waits waitFrames frames and then plays an eject wind-up sound. Over the next 200 frames it
 * rotates the lid switch from its starting angle to -30 and finishes there.
 */
using UnityEngine;


//================================
public class ShouldEjectTask : BaseTask
{
	public int waitFrames = 200;
	public LandShip ship;
	public BigSwitchComp lidSwitch;
	private float startVal;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			startVal = lidSwitch.getRot ();
		}
		else if (enlapsedFrames == waitFrames)
		{
			Ship.getInstance ().playSound ("ejectWindup", 0.5f);
		}

		if (enlapsedFrames > waitFrames)
		{
			float lidRot = 0;

			// At 0.005 per frame, progress reaches exactly 1 after 200 frames, and is 0.5 at frame
			// waitFrames + 100.
			float progress = 0.005f * (enlapsedFrames - waitFrames);

			bool execAction = true;
			if (enlapsedFrames == (waitFrames + 200))
			{
				// Every step passes true to forceRot except the final one, which passes false.
				execAction = false;
			}

			lidRot = GameUtils.remap (progress, 0f, 1f, startVal, -30f);
			lidSwitch.forceRot (lidRot, execAction);

			if (enlapsedFrames == (waitFrames + 200))
			{
				isDone = true;
			}
		}
		
	}
	
}
