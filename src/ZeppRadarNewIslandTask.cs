/*
 * Passes the current frame and totalFrames to the radar drawer each frame to animate finding
 * nextIslandId, and finishes at totalFrames.
 */
using UnityEngine;


//==================
public class ZeppRadarNewIslandTask : BaseTask
{
	public int totalFrames = 30;
	public int nextIslandId;
	public ZeppelinShip zeppShip;
	public ZeppelinRadarCameraDraw radarDraw;
	
	
	//=============
	public override void run()
	{
		radarDraw.findIslandAnim (enlapsedFrames, totalFrames, nextIslandId);
		
		if (enlapsedFrames == totalFrames)
			isDone = true;
	}
}
