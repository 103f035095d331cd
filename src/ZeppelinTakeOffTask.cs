/*
 * Updates the ship's zeppelin module every frame; this task never sets isDone.
 */
using UnityEngine;


//============================
public class ZeppelinTakeOffTask : BaseTask
{
	public LandShip ship;
	
	public override void run()
	{
		ship.updateZeppelingModule ();
	}
}
