/*
 * Turns a lever from its current angle toward targetValue over duration frames while keyDown is
 * held.
 */
using UnityEngine;


//============================
public class MovementLeverAnimTask : BaseTask
{
	public int duration = 5;
	public MovementLeverComp lever;
	public string keyDown = "";
	public float targetValue;

	private float startRot;
	private float step;
	
	//=================
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			startRot = lever.getRot ();
			step = 1.0f / duration;
		}
		
		float rot = Mathf.LerpAngle (startRot, targetValue, step * enlapsedFrames);
		lever.setRot (rot);

		if (enlapsedFrames == duration)
		{
			isDone = true;
		}
		else
		{
			// The key is not checked on the final frame. A release before then ends the task early
			// and calls springBack.
			if (!Input.GetKey (keyDown))
			{
				isDone = true;
				lever.springBack ();
			}
		}
		
	}
}
