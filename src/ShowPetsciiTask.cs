using System;
using UnityEngine;
using SimpleJSON;


//================================
public class ShowPetsciiTask : BaseTask
{
	public int bufferId;
	public Computer computer;
	public bool computerFaulty;
	public JSONNode tiles;

	private int tile = 0;
	private int x = 0;
	private int y = 0;
	
	//=================
	public override void run()
	{
		// Draws 0 to 9 tiles per frame for a typing effect. The upper bound of the int Range is
		// exclusive.
		int tilesPerFrame = UnityEngine.Random.Range (0, 10);
		for (int i = 0; i < tilesPerFrame; i++)
		{
			JSONNode tile = tiles [this.tile];
			int c = tile ["char"].AsInt;
			int bg = tile ["bg"].AsInt;
			int fg = tile ["fg"].AsInt;

			computer.sendAscii (bufferId, x, y, c, bg, fg);

			// About 9% of tiles are overdrawn with character 0 when faulty.
			if (computerFaulty && UnityEngine.Random.Range (0, 100) > 90)
				computer.sendAscii (bufferId, x, y, 0, bg, fg);
			
			x++;
			// Tiles wrap at 30 columns.
			if (x == 30)
			{
				x = 0;
				y++;
			}
			
			// Stops at the last tile. An empty tiles list would fail on the first lookup.
			if (this.tile == tiles.Count - 1)
			{
				isDone = true;
				break;
			}
			
			this.tile++;
		}
		
		computer.bufferUpdateComplete (bufferId);
	}
}
