/*
 * Sets the procedural map's scale and gate count on the first frame, then advances generation one
 * step per frame until it reports done, finalises it and finishes.
 */
using UnityEngine;


//============================
public class IslandGenTask : BaseTask
{
	public GameSimulator gameSim;
	public float islandSize;
	public int numGates;
	
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			ProcMap procMap = gameSim.getProcMap ();
			procMap.mapScaleFactor = islandSize;
			procMap.numGates = numGates;
		}

		if (!gameSim.isProcMapGenerationDone ())
		{
			gameSim.stepProcMapGeneration ();
		}
		else
		{
			gameSim.finaliseMapGeneration ();
			isDone = true;
		}
	}
}
