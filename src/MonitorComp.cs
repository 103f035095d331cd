using UnityEngine;
using System.Collections.Generic;

/** A monitor that can be turned on and off. It will delegate the displaying functionality
 * to another class.
 * @see Computer
 * @see SystemMenu */
public class MonitorComp : BaseComp{

	/** Name of the text buffer to activate and deactivate. */
	public string computerTextBufferName = "";
	/** Direct light objects that should be switched on/off. */
	public List<Light> lightObjs;
	/** Render texture to be displayed on this monitor's surface. */
	public RenderTexture renderTexture;
	/** The rate of electricity consumption until it gets to 0, in percentage. **/
	public float electricityConsumption = 1f;
	private bool state;
	private bool switchedOn;
	private ElectricalGroup electricalGrp;
	private Computer computer;
	private int bufferId;
	/** Enable mouse selection on monitors. */
	public bool mouseEnabled = false;
	/// <summary>
	/// -1 means no row is under the mouse yet.
	/// </summary>
	private int currentRowId = -1;

	public override void Awake(){
		base.Awake();
		computer = Computer.getInstance();
		// Buffers are allocated before the buffer id lookup and render texture binding that use
		// them.
		computer.allocateBuffers();
		bufferId = Computer.getBufferId(computerTextBufferName);
		computer.setBufferRenderTexture(bufferId, renderTexture);
		// Monitors with zero consumption never need the electrical group and are switched directly
		// in switchOn.
		if(electricityConsumption != 0){
			electricalGrp = ElectricalGroup.getInstance();
		}
		reset();
	}

	public override void reset(){
		base.reset();
		setDisplayOn(false);
		state = false;
		switchedOn = false;
		// menuMode is not declared here, so it is expected from BaseComp.
		menuMode = false;
	}

	public override void compMouseEnter(){
		if(!mouseEnabled){
			return;
		}
		if(switchedOn){
			base.compMouseEnter();
			Cursor.SetCursor(game.cursorMonitorTexture, Vector2.zero, CursorMode.Auto);
		}
	}

	public override void compMouseExit(){
		if(!mouseEnabled){
			return;
		}
		base.compMouseExit();
		SystemMenu menu = SystemMenu.getInstance();
		// -1 clears the menu's mouse highlight when the pointer leaves.
		menu.setMouseRow(-1);
		currentRowId = -1;
	}

	public override void compMouseDown(){
		if(!mouseEnabled){
			return;
		}
		if(!game.isMouseClickEnabled()){
			return;
		}
		if(inside){
			base.compMouseDown();
			Cursor.SetCursor(game.cursorMonitorTexture, Vector2.zero, CursorMode.Auto);
			int width = 0;
			int height = 0;
			computer.getBufferRenderSize(bufferId, ref width, ref height);
			SystemMenu menu = SystemMenu.getInstance();
			if(menu.isLongPage()){
				// On long pages, clicking the top or bottom row scrolls when more content lies
				// that way, instead of selecting the row.
				if(currentRowId == 0){
					if(menu.hasStartScroll()){
						menu.scrollBufferUp();
						return;
					}
				}
				if(currentRowId == height-1){
					if(menu.hasEndScroll()){
						menu.scrollBufferDown();
						return;
					}
				}
			}
			SystemMenu.getInstance().selectMenuPressed();
		}
	}

	public override void compMouseUp(){
		if(!mouseEnabled){
			return;
		}
		if(inside){
			base.compMouseUp();
			Cursor.SetCursor(game.cursorMonitorTexture, Vector2.zero, CursorMode.Auto);
		}
	}

	private void FixedUpdate(){
		if(mouseEnabled && inside){
			updateMousePick();
		}
		// In menu mode, or with zero consumption, power state is not followed and the display
		// stays as last set.
		if(electricityConsumption == 0 || menuMode){
			return;
		}
		// Display is on only while requested by switchOn and the electrical group is powered.
		if(state){
			if(!electricalGrp.isSwitchedOn()){
				if(switchedOn){
					setDisplayOn(false);
				}
			}else{
				if(!switchedOn){
					setDisplayOn(true);
				}
			}
		}else{
			if(switchedOn){
				setDisplayOn(false);
			}
		}
	}

	private void updateMousePick(){
		// Camera.current is null outside rendering, so the main camera, which renders the cockpit,
		// is used; picking is skipped without one.
		Camera cam = Camera.main;
		if(cam == null){
			return;
		}
		if(!game.isMouseClickEnabled()){
			return;
		}
		int width = 0;
		int height = 0;
		computer.getBufferRenderSize(bufferId, ref width, ref height);
		BoxCollider collider = gameObject.GetComponent<BoxCollider>();
		/** Top of monitor. */
		Vector3 top = collider.bounds.center;
		Vector3 edgePos = top;
		edgePos.y += collider.bounds.extents.y;
		Vector3 screenTopPos = cam.WorldToScreenPoint(edgePos);
		/** Bottom of monitor. */
		Vector3 bottom = collider.bounds.center;
		edgePos = bottom;
		edgePos.y -= collider.bounds.extents.y;
		Vector3 screenBottomPos = cam.WorldToScreenPoint(edgePos);
		/** Get monitor's vertical size as screen position. */
		Vector3 monVertical = screenBottomPos - screenTopPos;
		// Only vertical screen distance counts, so the monitor height is measured in pixels.
		monVertical.x = 0f;
		float monitorSize = monVertical.magnitude;
		/** Determine how much nevative space we will have due to the  vertical black stripsat the margin. */
		float pixSize = monitorSize / height;
		// A small margin based on the height of one row.
		float negativeSpaceLength = pixSize * 0.01f;
		/** Mouse position relative to the monitor ( mouse pos - top monitor position ). */
		Vector3 mouseMonVert = Input.mousePosition - screenTopPos;
		mouseMonVert.x = 0f;
		/** Normalize value between 0 and 1. */
		float rowTopToBottomRatio = mouseMonVert.magnitude / monitorSize;
		// Maps mouse height to a row; for example a 400 pixel monitor, 20 rows and the mouse 130
		// pixels below the top gives row 6.
		int row = (int)((height + negativeSpaceLength) * rowTopToBottomRatio);
		// Only valid, changed rows are sent, so the menu is not updated every tick.
		if(row != currentRowId && row > -1 && row < height){
			currentRowId = row;
			SystemMenu.getInstance().setMouseRow(currentRowId);
		}
	}

	private void setDisplayOn(bool val){
		computer.enableBuffer(bufferId, val);
		/** Enable light objects. */
		int size = lightObjs.Count;
		for(int i = 0;i < size;i++){
			lightObjs[i].enabled = val;
		}
		// Signal and stats update fire only on a real change, though buffer and lights are set
		// every call.
		if(val != switchedOn){
			switchedOn = val;
			signal.emit("isSwitchedOn");
			if(electricityConsumption > 0){
				ship.updateStats();
			}
		}
	}

	/** Returns true if this monitor is on. Otherwise, the monitor is in stand by mode. */
	public bool isSwitchedOn(){
		return switchedOn;
	}

	/** Turn device on or off. The monitor might not go on if the system does not have enough electricity. */
	public void switchOn(bool val){
		state = val;
		if(electricityConsumption == 0){
			setDisplayOn(val);
		}
	}

	public void setMenuMode(bool state){
		menuMode = state;
		if(state){
			// Menu mode forces only the main and land menu buffers on; other monitors keep their
			// state.
			if(bufferId == Computer.mainBuffer){
				setDisplayOn(true);
			}else if(bufferId == Computer.landMenuBuffer){
				setDisplayOn(true);
			}
		}
	}

}
