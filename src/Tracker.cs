/*
 * Keeps static tracking state gated by enabled: init turns tracking on and disable turns it off.
 * startRun and gameOver write the start time and the restart count into GameManager.gameData, but
 * only while tracking is enabled. The event methods below them return with no further effect.
 */
using System;
using UnityEngine;


public class Tracker
{
	public static bool enabled;
	public static int numRestarts;

	//=============================
	public static void init()
	{
		enabled = true;
	}

	//==============================
	public static void startRun()
	{
		if (!Tracker.enabled)
			return;

		// Zero marks that no start has been recorded, so the first call stores Time.time and later
		// calls keep that value.
		if (GameManager.gameData.trackTimeStart == 0)
		{
			GameManager.gameData.trackTimeStart = Time.time;
		}
	}

	//==============================
	public static void disable()
	{
		enabled = false;
	}

	//===============================
	public static void gameOver()
	{
		if (!Tracker.enabled)
			return;

		GameManager.gameData.trackNumRestarts++;
	}

	//==============
	private static string enlapsedTimeStr()
	{
		// Reads the stored start value as seconds and formats it as hh:mm:ss, so 3725 gives
		// 01:02:05; Hours excludes whole days, so 90000 shows 01:00:00.
		TimeSpan time = TimeSpan.FromSeconds (GameManager.gameData.trackTimeStart);
		
		return string.Format ("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
	}

	//==================
	private static int enlapsedTimeMinutes()
	{
		TimeSpan time = TimeSpan.FromSeconds (GameManager.gameData.trackTimeStart);
		return (int)time.TotalMinutes;
	}

	//==================
	public static void storyAdvance(int step)
	{
		if (!Tracker.enabled)
			return;
		
	}

	//==================
	public static void deathType(string death)
	{
		if (!Tracker.enabled)
			return;
		
	}

	//==================
	public static void engineStarted()
	{
		if (!Tracker.enabled)
			return;
		
	}
	
	//==================
	public static void missingTranslation(string message)
	{
		if (!Tracker.enabled)
			return;
		
	}
}
