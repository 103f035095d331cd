/*
 * Steps through an AnimationClip by frame number, moving advanceSpeed frames per run forward or
 * backward from startFrame and sampling the pose onto gameObj until endFrame is reached or passed.
 */
using UnityEngine;


//================================
public class PlayAnimTask : BaseTask
{
	public GameObject gameObj;
	public AnimationClip animClip;
	public int startFrame;
	public int endFrame;
	public float advanceSpeed = 1;
	public bool playReverse;
	
	private float currentFrame;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			// The first sample lands at startFrame plus or minus advanceSpeed, not at startFrame
			// itself.
			currentFrame = startFrame;
		}

		if (playReverse)
		{
			currentFrame -= advanceSpeed;
			if (currentFrame < 0)
				currentFrame = 0;
		}
		else
			currentFrame += advanceSpeed;

		// The frame number is converted to seconds through the clip's frameRate, so at 30 fps
		// frame 15 samples t = 0.5; times past the clip length are not sampled.
		float t = (1.0f / animClip.frameRate) * currentFrame;

		if (t <= animClip.length)
			animClip.SampleAnimation (gameObj, t);


		if (!playReverse)
		{
			if (currentFrame >= endFrame)
			{
				isDone = true;
			}
		}
		else
		{
			if (currentFrame <= endFrame)
				isDone = true;
		}
	}
}
