/*
 * Pulses a material's emission. The glow multiplier climbs from 1 to 10 and then falls back to 1,
 * at one unit per second, about 18 seconds in all. It scales the emission colour that was read on
 * the first frame.
 */
using UnityEngine;


//==========================
class GlowTask : BaseTask
{
	public Material material;
	
	private float maxGlow = 10.0f;
	private float originalGlow = 1.0f;

	private int state; //0 => glowing up, 1 = going down
	private Color color;
	private float glow;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			glow = originalGlow;
			color = material.GetColor ("_EmissionColor");
		}
		
		if (state == 0)
		{
			glow = Mathf.MoveTowards (glow, maxGlow, Time.deltaTime);
			// Exact equality holds here because MoveTowards returns the target itself once it is
			// within one step of it.
			if (glow == maxGlow)
			{
				state = 1;
			}
		}
		else
		{
			glow = Mathf.MoveTowards (glow, originalGlow, Time.deltaTime);
			if (glow == originalGlow)
			{
				isDone = true;
			}
		}

		material.SetColor ("_EmissionColor", color * glow);
	}
}
