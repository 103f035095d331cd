/*
 * Scrolls eight materials horizontally by 0.001 texture units per frame, all sharing one offset.
 * The atmosphere material scrolls its main texture and the rest scroll their bump maps.
 */
using UnityEngine;


//==============================
public class IosIntroMenuAnimsTask : BaseTask
{
	public Material atmosphereMat;
    public Material smokeMat1;
    public Material smokeMat2;
    public Material smokeMat3;
    public Material sunMat;
    public Material haze1;
    public Material haze2;
    public Material atmosphereDistortion;

	private Vector2 animValue;
	
	//=============
	public override void run()
	{
		// Only x changes and y stays 0; at frame 1000 the offset reaches 1.0, one full texture
		// width. This task never sets isDone.
		animValue.x = enlapsedFrames * 0.001f;

		atmosphereMat.SetTextureOffset ("_MainTex", animValue);
		
		smokeMat1.SetTextureOffset ("_BumpMap", animValue);
		smokeMat2.SetTextureOffset ("_BumpMap", animValue);
		smokeMat3.SetTextureOffset ("_BumpMap", animValue);
		
		sunMat.SetTextureOffset ("_BumpMap", animValue);
		haze1.SetTextureOffset ("_BumpMap", animValue);
		haze2.SetTextureOffset ("_BumpMap", animValue);

		atmosphereDistortion.SetTextureOffset ("_BumpMap", animValue);

	}
}
