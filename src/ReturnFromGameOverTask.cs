/*
 * Lowers the menu camera's Bloom threshold toward bloomMinThreshold at 50 units per second.
 */
using UnityEngine;


//================================
public class ReturnFromGameOverTask : BaseTask
{
	public UnityEngine.Camera menuCamera;
	public float bloomMinThreshold;
	
	//=============
	public override void run()
	{
		float bloomSpeed = 50.0f;
		

		// The Bloom component is fetched again on every frame rather than cached.
		UnityStandardAssets.ImageEffects.Bloom bloomCamera = menuCamera.GetComponent<UnityStandardAssets.ImageEffects.Bloom>();
		bloomCamera.bloomThreshold =  Mathf.MoveTowards (bloomCamera.bloomThreshold, bloomMinThreshold, (Time.deltaTime * bloomSpeed));
		
		// Once the threshold equals LandShip's static bloomMinThreshold, the task finishes and
		// makes the cursor visible.
		if (bloomCamera.bloomThreshold == LandShip.bloomMinThreshold)
		{
			isDone = true;
			Cursor.visible = true;
		}
		
		
	}
	
}
