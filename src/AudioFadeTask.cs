/*
 * Fades an AudioSource's volume linearly from start to end over numFrames runs; on run numFrames
 * the lerp fraction reaches exactly 1, so the last write lands on end and the task finishes.
 */
using UnityEngine;
using UnityEngine.UI;


//================================
public class AudioFadeTask : BaseTask
{
	public AudioSource audio;
	public float start;
	public float end;
	public int numFrames;
	private float step;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			step = 1.0f / numFrames;
		}

		if (enlapsedFrames == numFrames)
		{
			isDone = true;
		}

		audio.volume = Mathf.Lerp (start, end, step * enlapsedFrames);

	}
}
