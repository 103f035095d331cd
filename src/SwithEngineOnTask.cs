/*
 * Calls trySwitchOn every frame until the engine reports it is switched on, and gives up at once
 * if the engine cannot be turned on.
 */
using UnityEngine;
using UnityEngine.UI;


//================================
public class SwithEngineOnTask : BaseTask
{
	public Engine engine;
	
	//=============
	public override void run()
	{
		if (!engine.canBeTurnedOn ())
		{
			isDone = true;
			return;
		}

		if (!engine.isSwitchedOn ())
		{
			engine.trySwitchOn ();
		}
		else
		{
			isDone = true;
		}
	}
}
