/*
 * Drives a TapComp's value from 0 to 1 over duration frames; TapComp clamps the value and maps it
 * to a rotation.
 */
using UnityEngine;


//=============================
public class TapAnimTask : BaseTask
{
	public int duration = 100;
	public TapComp tap;

	//====================
	public override void run()
	{

		float step = 1.0f / duration;

		tap.setValue(step * enlapsedFrames);

		if (enlapsedFrames == duration)
		{
			isDone = true;
		}
	}
}
