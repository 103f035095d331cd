using UnityEngine;
using System;
using System.Collections.Generic;

/** A physical object that represents part of the ship's deck. For example, the main doors that can be
 * opened and pipe things that occupy space. */
public class PhysComp : MonoBehaviour{

	/** Aux filed to attach GameObjects that should be randomly turned on and off. Used for random decorative purposes. */
	public List<GameObject> randomVisibility = new List<GameObject>();
	/** Target Transform that should be animated. E.g shaking. */
	public Transform targetTrn;
	private Ship ship;

	private void Awake(){
		ship = Ship.getInstance();
	}

	/**
	 * Turns off all GameObjects attached to randomVisibility and activate one random.
	 */
	public void changeObject(){
		for(int i = 0;i < randomVisibility.Count;i++){
			randomVisibility[i].SetActive(false);
		}
		int index = 0;
		// -1 means no choice stored yet; the first pick is saved in game data so later calls show
		// the same object.
		if(GameManager.gameData.decoObjId == -1){
			// The integer Range excludes the upper bound, so the index is always valid for a
			// non-empty list.
			index = UnityEngine.Random.Range(0, randomVisibility.Count);
			randomVisibility[index].SetActive(true);
			GameManager.gameData.decoObjId = index;
		}else{
			index = GameManager.gameData.decoObjId;
			randomVisibility[index].SetActive(true);
		}
	}

	private void FixedUpdate(){
		if(ship.getShakingAmount() > 0){
			// x and z jitter around zero while y drifts by up to one degree per step for as long
			// as the ship shakes.
			targetTrn.localEulerAngles = new Vector3(UnityEngine.Random.Range(-1f, 1f), targetTrn.localEulerAngles.y + UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
		}
	}

}
