/*
 * Dips an object's local y down and back up along a half sine of depth 0.02 over 10 frames, lowest
 * at frame 5, then sets y back to 0.
 */
using UnityEngine;
using UnityEngine.UI;


//=======================
public class PullAnimTask : BaseTask
{

	public GameObject pullerObj;
	
	//=============
	public override void run()
	{
		Vector3 pos = pullerObj.transform.localPosition;
		pos.y = -Mathf.Sin (Mathf.PI * (enlapsedFrames / 10.0f)) * 0.02f;
		pullerObj.transform.localPosition = pos;

		if (enlapsedFrames == 10)
		{
			pos.y = 0;
			pullerObj.transform.localPosition = pos;

			isDone = true;
		}
	}
}
