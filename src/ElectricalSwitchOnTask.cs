/*
 * Advances the electrical group's turn-on animation once per run for eleven runs, frames 0 through
 * 10.
 */
using UnityEngine;


//================================
public class ElectricalSwitchOnTask : BaseTask
{
	public ElectricalGroup electricalGrp;
	
	//=============
	public override void run()
	{
		electricalGrp.advanceTurnOnAnim ();
		if (enlapsedFrames == 10)
		{
			isDone = true;

		}
		
	}
	
}
