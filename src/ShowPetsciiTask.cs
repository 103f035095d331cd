/*
 * Draws a JSON array of character tiles onto a computer buffer in row-major order, 30 tiles per
 * row, each carrying a char code and background and foreground colours. Each frame draws a random
 * batch and pushes the buffer, and the task finishes after the last tile.
 */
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

	private int tileIndex = 0;
	private int x = 0;
	private int y = 0;
	
	//=================
	public override void run()
	{
		// The int overload of Range excludes the upper bound, so each frame draws 0 to 9 tiles; a
		// frame that draws 0 still pushes the buffer.
		int tilesPerFrame = UnityEngine.Random.Range (0, 10);
		for (int i = 0; i < tilesPerFrame; i++)
		{
			JSONNode tile = tiles [tileIndex];
			int charCode = tile ["char"].AsInt;
			int bg = tile ["bg"].AsInt;
			int fg = tile ["fg"].AsInt;

			computer.sendAscii (bufferId, x, y, charCode, bg, fg);

			// Values 91 to 99 pass, so about 9% of tiles are overwritten with char code 0 in the
			// same colours.
			if (computerFaulty && UnityEngine.Random.Range (0, 100) > 90)
				computer.sendAscii (bufferId, x, y, 0, bg, fg);
			
			x++;
			if (x == 30)
			{
				x = 0;
				y++;
			}
			
			if (tileIndex == tiles.Count - 1)
			{
				isDone = true;
				break;
			}
			
			tileIndex++;
		}
		
		computer.bufferUpdateComplete (bufferId);
	}
}
