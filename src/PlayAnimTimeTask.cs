/*
 * Samples an AnimationClip on gameObj from startTime to endTime in advanceSteps equal steps, one
 * per frame, and snaps to endTime on the last step.
 */
using UnityEngine;


//================================
public class PlayAnimTimeTask : BaseTask
{
	public GameObject gameObj;
	public AnimationClip animClip;
	public float startTime;
	public float endTime;

	public float advanceSteps = 10;

	private float currentTime;
	private float timeStep;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			currentTime = startTime;
			// From 0 to 1 s with 10 steps, timeStep is 0.1, so the first sample is at 0.1 and the
			// tenth reaches endTime.
			timeStep = (endTime - startTime) / (advanceSteps);
		}

		currentTime += timeStep;

		animClip.SampleAnimation (gameObj, currentTime);
		
		if (currentTime >= endTime)
		{
			animClip.SampleAnimation (gameObj, endTime);

			isDone = true;
		}
	}
}
