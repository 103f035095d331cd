/*
 * Cockpit lever that flips between its recorded off angle and a fixed on angle on one axis. When
 * clicked, it calls a method named in action by reflection, passing the new state.
 */
using System.Reflection;
using UnityEngine;

public class SwitchComp : BaseComp
{
	public Transform leverTrn;
	public string action;
	public int rotAxis;
	public bool forceFeedback = false;
	public float switchedOnRot = -100f;
	/// <summary>
	/// Read from the lever's pose in Awake, before reset moves it.
	/// </summary>
	float switchedOffRot;

	public override void Awake()
	{
		base.Awake();

		if (rotAxis == 0)
		{
			switchedOffRot = leverTrn.localEulerAngles.x;
		}
		else if (rotAxis == 1)
		{
			switchedOffRot = leverTrn.localEulerAngles.y;
		}
		else if (rotAxis == 2)
		{
			switchedOffRot = leverTrn.localEulerAngles.z;
		}

		reset();
	}

	bool state;
	public override void reset()
	{
		base.reset();
		state = false;
		updateLever();
	}
	void updateLever()
	{
		float newRot;
		if (state)
		{
			newRot = switchedOnRot;
		}
		else
		{
			newRot = switchedOffRot;
		}

		if (rotAxis == 0)
		{
			// Only the chosen axis is set; the other two angles become 0.
			leverTrn.localEulerAngles = new Vector3(newRot, 0, 0);
		}
		else if (rotAxis == 1)
		{
			leverTrn.localEulerAngles = new Vector3(0, newRot, 0);
		}
		else if (rotAxis == 2)
		{
			leverTrn.localEulerAngles = new Vector3(0, 0, newRot);
		}
	}

	public override void compMouseUp()
	{
		base.compMouseUp();
		if (forceFeedback)
		{
			updateLever();
		}
	}

	public override void compMouseDown()
	{
		base.compMouseDown();

		if (invalidContext)
		{
			return;
		}

		playSound("switchSound", 0.5f);
		bool newState = !state;
		state = newState;

		updateLever();

		if (action != "")
		{
			// action has the form object.component.method, and the method receives the new bool.
			string[] actionParts = action.Split('.');
			Component com =
				GameObject.Find(actionParts[0]).
				GetComponent(actionParts[1]);

			System.Type type = com.GetType();
			MethodInfo info = type.GetMethod(actionParts[2]);

			// With forceFeedback, the method's bool result becomes the state, and the lever is
			// redrawn on mouse up to show it.
			if (forceFeedback)
			{
				state = (bool)info.Invoke(com, new object[] { newState });
			}
			else
			{
				info.Invoke(com, new object[] { newState });
			}
		}
	}

	public void forceSwitch(bool state, bool execAction = false)
	{
		this.state = state;
		updateLever();
		if (execAction)
		{
			executeAction(action, new object[] { state });
		}
	}

	public bool getState()
	{
		return state;
	}
}
