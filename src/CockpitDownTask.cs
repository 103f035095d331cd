/*
 * Rolls the camera for 30 frames in one direction, picked by a coin flip on the first frame.
 */
using System;
using UnityEngine;


//================================
public class CockpitDownTask : BaseTask
{
	public GameManager gameManager;
	public Transform waterDrip;

	private float rotZ;
	private int dir;
	
	//=============
	public override void run()
	{

		if (enlapsedFrames == 0)
		{
			int rand = UnityEngine.Random.Range (0, 100);
			if (rand > 50)
				dir = 1;
			else
				dir = -1;
		}

		// Frames 0, 5, ..., 30 each add a random step of up to 0.8, giving seven steps; rotZ
		// starts at 0 for a new task instance.
		if (enlapsedFrames % 5 == 0)
		{
			if (dir > 0)
				rotZ += UnityEngine.Random.Range (0, 0.8f);
			else
				rotZ -= UnityEngine.Random.Range (0, 0.8f);
			gameManager.setCamRotZ (rotZ);
		}

		if (enlapsedFrames == 30)
		{
			isDone = true;
		}

	}
}
