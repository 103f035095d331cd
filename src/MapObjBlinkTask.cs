/*
 * Blinks a map object for numFrames frames, showing double its starting colour on even frames and
 * the starting colour on odd frames, and ends on the base colour.
 */
using UnityEngine;


//============================
public class MapObjBlinkTask : BaseTask
{
	public MapObject mapObj;
	public int numFrames = 50;

	private Color baseColor;
	private Color highlightColor;

	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			baseColor = mapObj.getColor ();
			highlightColor = baseColor * 2.0f;
		}

		if (enlapsedFrames % 2 == 0)
		{
			mapObj.setColor (highlightColor);
		}
		else
		{
			mapObj.setColor (baseColor);
		}

		if (enlapsedFrames == numFrames)
		{
			mapObj.setColor (baseColor);
			isDone = true;
		}
	}
}
