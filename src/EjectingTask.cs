/*
 * Moves the camera Bloom threshold toward bloomMaxThreshold and finishes once it is at or below
 * LandShip's static bloomMaxThreshold, where the threshold is pinned.
 */
using UnityEngine;


//====================================
public class EjectingTask : BaseTask
{
	public float bloomMaxThreshold;
	public UnityStandardAssets.ImageEffects.Bloom cameraBloom;
	
	//=============
	public override void run()
	{
		float bloomSpeed = 5.0f;

		// Scaling by Time.deltaTime gives a rate of 5 units per second regardless of frame rate.
		cameraBloom.bloomThreshold =  Mathf.MoveTowards (cameraBloom.bloomThreshold, bloomMaxThreshold, (Time.deltaTime * bloomSpeed));

		if (cameraBloom.bloomThreshold <= LandShip.bloomMaxThreshold)
		{
			cameraBloom.bloomThreshold = LandShip.bloomMaxThreshold;
			isDone = true;
		}
		
		
	}
}
