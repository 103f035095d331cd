/*
 * Sets a Steam achievement on the first frame, then calls StoreStats each frame until it returns
 * true or frame 100 is reached.
 */
using UnityEngine;


//=============================
public class SteamAchievementTask : BaseTask
{
	public string achievementName = "";
	
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			Steamworks.SteamUserStats.SetAchievement (achievementName);
		}

		bool done = Steamworks.SteamUserStats.StoreStats ();

		if (done)
		{
			isDone = true;
		}
		else if (enlapsedFrames == 100 && !done)
		{
			isDone = true;
		}
		
	}

}
