using System;
using System.Collections.Generic;
using UnityEngine;


//==========================
public class EmitBroadcastTask : BaseTask
{
	List<ButtonComp> alreadyPressedButtons = new List<ButtonComp>();

	public List<ButtonComp> buttons;
	public ZeppelinShip zeppShip;
	public string code = "";
	public Ship ship;

	private int buttonId;
	
	//=============
	public override void run()
	{
		//animate lighting of all the keys
		if (buttonId < buttons.Count)
		{
			ButtonComp button = buttons [buttonId];

			//we first gather which ones were already pressed, in order to bring them to their original state later
			if (button.isLightOn ())
				alreadyPressedButtons.Add (button);
			
			button.lightOn (1.0f);
			buttonId++;
			ship.playSound ("beepSound", 1f, false, UnityEngine.Random.Range(0.5f, 1.5f));
		}
		//wait for fade away of lights
		else if (enlapsedFrames < buttons.Count + 100)
		{
			if (enlapsedFrames % 3 == 0)
			{
				//toggle back the lights of the buttons that were already pressed in order to enhance the effect of a sequence input
				for (int i = 0; i < alreadyPressedButtons.Count; i++)
				{
					ButtonComp button = alreadyPressedButtons [i];
					
					if (button.isLightOn ())
					{
						button.lightOff ();

					}
					else
					{
						button.lightOn (1.0f);
						ship.playSound ("beepSound", 1f, false, 1.7f);
					}
				}
			}
		}
		//emit the actual broadcast
		else
		{
			isDone = true;
			
			zeppShip.emitBroadcast (code);

			ship.playSound ("beepSound", 1f, false, 2f);
		}
	}
}
