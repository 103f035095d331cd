/*
 * Flickers a light by setting a random intensity between zero and its starting value each frame,
 * then restores the starting intensity on frame duration.
 */
using System;
using UnityEngine;


//=============================
public class LightFlickerTask : BaseTask
{
	public int duration = 50;
	public UnityEngine.Light light;

	private float originalIntensity;
	
	//====================
	public override void run()
	{
		if (enlapsedFrames == 0)
			originalIntensity = light.intensity;

		light.intensity = UnityEngine.Random.Range (0f, originalIntensity);

		if (enlapsedFrames == duration)
		{
			light.intensity = originalIntensity;
			isDone = true;
		}
	}
}
