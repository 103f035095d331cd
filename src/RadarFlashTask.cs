/*
 * Flashes the radar camera's Bloom by driving its threshold from 0.4 down to 0 at frame apexFrame
 * and back up by frame fadeOffFrame, then leaving it at 0.4.
 */
using UnityEngine;


//================================
public class RadarFlashTask : BaseTask
{
	public UnityEngine.Camera radarCamera;

	private int apexFrame = 20;
	private int fadeOffFrame = 50;
	private UnityStandardAssets.ImageEffects.Bloom bloomComp;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			bloomComp = radarCamera.GetComponent<UnityStandardAssets.ImageEffects.Bloom>();
		}

		float alpha = 0;

		if (enlapsedFrames < apexFrame)
		{
			// Rises to 1 at apexFrame, then falls back to 0 at fadeOffFrame.
			alpha = (1f / apexFrame) * enlapsedFrames;
		}
		else
		{
			// At frame 35 this gives 1 - 15/30 = 0.5, halfway back.
			alpha = (1f / (fadeOffFrame - apexFrame)) * (enlapsedFrames - apexFrame);
			alpha = 1f - alpha;
		}

		// An alpha of 0 maps to a threshold of 0.4 and an alpha of 1 maps to 0, so the threshold
		// is lowest at the apex.
		bloomComp.bloomThreshold = GameUtils.remap (alpha, 0f, 1f, 0.4f, 0f);

		if (enlapsedFrames == fadeOffFrame)
		{
			bloomComp.bloomThreshold = 0.4f;
			isDone = true;
		}
		
	}
}
