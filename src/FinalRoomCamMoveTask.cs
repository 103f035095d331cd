/*
 * Slides the camera parent's local z from 1.91 to 1.4 over 30 frames, keeping x at 0 and y at
 * 0.05.
 */
using UnityEngine;


public class FinalRoomCamMoveTask : BaseTask
{
	public GameObject cameraParent;


	//====================
	public override void run()
	{
		float animP = enlapsedFrames / 30f;

		float animVal = GameUtils.remap (animP, 0f, 1f, 1.91f, 1.4f);
		cameraParent.transform.localPosition = new Vector3 (0f, 0.05f, animVal);

		if (enlapsedFrames == 30)
			isDone = true;
	}
}
