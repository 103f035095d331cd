/*
 * Rotates a BigSwitchComp from its current angle to targetRot over duration frames with sounds
 * suppressed, using LerpAngle so the turn takes the shortest way around.
 */
using UnityEngine;


//================================
public class BigSwitchAnim : BaseTask
{
	public int duration = 50;
	public BigSwitchComp bigSwitch;
	public float targetRot;
	public bool execAction;

	private float startRot;
	private float step;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			startRot = bigSwitch.getRot ();
			step = 1.0f / duration;
		}

		float rot = Mathf.LerpAngle (startRot, targetRot, step * enlapsedFrames);
		bool soundOff = true;
		bigSwitch.forceRot (rot, soundOff);

		if (enlapsedFrames == duration)
		{
			// On the final frame, execAction chooses setRot for the target angle instead of
			// forceRot; both calls pass soundOff.
			if (execAction)
			{
				bigSwitch.setRot (targetRot, soundOff);
			}
			else
				bigSwitch.forceRot (targetRot, soundOff);
			isDone = true;
		}
	}
}
