/*
 * Scripts a boot sequence on the computer's main buffer, with a processing sound at each stage.
 * Frames 0 and 1 each print a status line and a dotted separator. Frame initialDelay prints an
 * error line followed by a listing of bound controls and a closing message. The task then keeps
 * running until the mainBuffer list passed in is empty.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


//==============================
public class BootTask : BaseTask
{
	public Computer computer;
	public List<string> mainBuffer;
	public GameManager game;
	public LandShip ship;

	private int initialDelay = 100;
		
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			ship.playSound ("computerProcessingShort", 0.5f);

			// Only this first line goes through translateString; the later messages are sent as
			// literal strings.
			computer.sendMessage (Computer.mainBuffer, computer.translateString(Computer.mainBuffer, "routine check complete"));
			computer.skipTranslation (Computer.mainBuffer);
			computer.sendMessage (Computer.mainBuffer, "..............................");


		}
		else if (enlapsedFrames == 1)
		{
			ship.playSound ("computerProcessingShort", 0.5f);

			computer.sendMessage (Computer.mainBuffer, "scanning pilot's coat of arms");
			computer.skipTranslation (Computer.mainBuffer);
			computer.sendMessage (Computer.mainBuffer, "..............................");

		}
		else if (enlapsedFrames == initialDelay)
		{
			ship.playSound ("computerProcessingShort", 0.5f);
			
			computer.sendMessage (Computer.mainBuffer, "error: no heraldry found");
			computer.skipTranslation (Computer.mainBuffer);
			computer.sendMessage (Computer.mainBuffer, "..............................");

			computer.sendMessage (Computer.mainBuffer, "external controls:");


			// Starting at index 5 leaves the first five entries of getBindedKeys() out of the
			// listing; each remaining key is printed as "key: binding" using
			// getBindedKeyForAction.
			for(int i = 5; i < game.getBindedKeys().Keys.Count; i++)
			{
				string key = game.getBindedKeys().ElementAt (i).Key;
				string msg = key;
				msg += ": " + game.getBindedKeyForAction (key);
				computer.skipTranslation (Computer.mainBuffer);
				computer.sendMessage (Computer.mainBuffer, msg);
			}
			computer.skipTranslation (Computer.mainBuffer);
			computer.sendMessage (Computer.mainBuffer, "mouseWheel: zoom");
			computer.skipTranslation (Computer.mainBuffer);
			computer.sendMessage (Computer.mainBuffer, ".............................");
			computer.sendMessage (Computer.mainBuffer, "boot complete");
		}
		
		// This check runs every frame but cannot pass before frame initialDelay, so an empty
		// buffer during the opening frames does not end the boot early.
		if (mainBuffer.Count == 0 && enlapsedFrames > initialDelay)
			isDone = true;
	}	
}
