/*
 * Sets an Image's alpha to start, waits delayFrames, then fades the alpha from start to end over
 * numFrames, finishing on frame delayFrames + numFrames.
 */
using UnityEngine;
using UnityEngine.UI;


//================================
public class ImageFadeTask : BaseTask
{
	public Image image;
	public float start;
	public float end;
	public int numFrames;
	public int delayFrames;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			image.color = new Color (image.color.r, image.color.g, image.color.b, start);
		}

		if (enlapsedFrames > delayFrames)
		{
			
			// With delayFrames 10 and numFrames 20, frame 20 passes a fraction of 0.5 to remap.
			float val = GameUtils.remap (((1f / numFrames) * (enlapsedFrames - delayFrames)), 0f, 1f, start, end);
			image.color = new Color (image.color.r, image.color.g, image.color.b, val);
		}

		if (enlapsedFrames == (delayFrames + numFrames))
			isDone = true;
	}
}
