/*
 * Completes once the watched Animation is null or no longer playing, and then releases the
 * reference.
 */
using UnityEngine;


//================================
public class AnimDoneCallbackTask : BaseTask
{
	public Animation anim;
	
	//=============
	public override void run()
	{
		if (anim == null || !anim.isPlaying)
		{
			isDone = true;
			anim = null;
		}
		
	}

}
