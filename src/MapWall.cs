using UnityEngine;

/**
 * Controller class for walls displayed in the ship map.
 * These walls are not physical and only exist in visual format.
 */
public class MapWall : MonoBehaviour{

	/** Defines if the wall has been discovered or not. */
	[HideInInspector]
	public bool discovered = false;

}
